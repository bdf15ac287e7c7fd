/*
 * Builds block-list CSV files from an ageing XML dataset and each client's block status in the
 * Oracle client master. A cash file and a derivatives file are written in four passes: the chosen
 * folder and its Backup folder for status 2, the Cash and Deriv folders for status 5, and the RISK
 * folder for status 7. Clients from the XML are matched by client_code against rows fetched for
 * the bound firm list, and tnIgnoreprovider = 1 drops the status test. After each pass both files
 * are closed and their sizes and line counts are recorded through loLdcommon, which also carries
 * the error text, the connection and the adapter that is disposed at the end.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Ageing
{
    public partial class Ageingdetails : BLL.BllDisposable
    {
        /// <summary>
        ///     This method is used to create Dpmode Block Purchase files.
        /// </summary>
        /// <param name="tcFirmfilter">
        ///     Please Pass firmid in 'Filter' String separated by 'Comma'. e.g. (firmid1,firmid2)
        /// </param>
        /// <param name="tcFilepath">Please Pass path for Text File. e.g. Empty for the temporary folder.</param>
        /// <param name="tblFilename">It returns files names with their path set in a DataTable.</param>
        /// <param name="loLdcommon">
        ///     Please pass LDCOMMON class reference.
        /// </param>
        /// <param name="tcAgeingfile">Please Pass Ageing XML File as a Parameter.</param>
        /// <param name="tcBlockcashfile">Please Pass Block Cash File as Parameter to save File.</param>
        /// <param name="tcBlockderfile">Please Pass Block Deriativefile as Parameter to save file.</param>
        /// <param name="tnIgnoreprovider">
        ///     pass tnIgnoreprovider = 1 to include every client regardless of block status and 0 to filter by block status
        /// </param>
        public void Sebiblocknewpurchase(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, Ldcommon.ldclasslibrary loLdcommon, string tcAgeingfile, string tcBlockcashfile,
            string tcBlockderfile, int tnIgnoreprovider, DateTime tdFinancedate)
        {
            // An out parameter must be assigned on every return path, so the table is created
            // first and set back to null on each failure exit.
            tblFilename = new DataTable();
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = Sentence.NoConnection;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                tblFilename = null;
                return;
            }

            // Only a 64-bit OS paired with a 32-bit process is rejected; a 32-bit OS passes this
            // check. These early exits sit outside the try, so the finally block does not dispose
            // the connection for them.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = Sentence.PlatformTargetMismatch;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return;
                }
            }

            //start of main try
            StreamWriter loWriterCash = null;
            // Both writers are declared outside the try so the catch block can close whichever
            // pair is open when a failure occurs.
            StreamWriter loWriterDeriv = null;
            // lcStr holds the latest SQL text and is passed to the error log from the catch block.
            var lcStr = string.Empty;
            try
            {
                // Both output file names are needed to build every path below, so an empty value
                // for either one stops the run before any query is made.
                if (string.IsNullOrEmpty(tcBlockcashfile))
                {
                    loLdcommon.gcErrormessage = "Invalid Parameter";
                    tblFilename = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return;
                }

                if (string.IsNullOrEmpty(tcBlockderfile))
                {
                    loLdcommon.gcErrormessage = "Invalid Parameter";
                    tblFilename = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return;
                }

                //Query to client code
                var loClients = new DataTable();
                // The XML must supply client_code, buy_client_code and net_client columns, because
                // every pass reads them by name; a missing column throws and ends in the catch
                // block.
                loClients.ReadXml(tcAgeingfile);
                var loClicodes = new DataTable();
                // BindByName makes Oracle match the :firmN placeholders by name rather than by
                // position.
                var loCommand = new OracleCommand { Connection = loLdcommon.gcConn, BindByName = true };
                // Each comma-separated entry gets its own bind variable. For example, "A, 'B'"
                // yields the filter "(:firm0,:firm1) " with the values "A" and "B", because spaces
                // and then single quotes are trimmed from each entry.
                var laFirms = tcFirmfilter.Split(',');
                var lcFilter = "(";
                for (var lnIdx = 0; lnIdx < laFirms.Length; lnIdx++)
                {
                    lcFilter = lcFilter + (lnIdx > 0 ? "," : string.Empty) + ":firm" + lnIdx;
                    loCommand.Parameters.Add("firm" + lnIdx, laFirms[lnIdx].Trim().Trim('\''));
                }
                lcFilter = lcFilter + ") ";
                lcStr =
                    @"
                select client_code ,nvl(sebi_block_status,0) sebi_block_status from
                fin_cli_mstr where client_code in ";
                lcStr = lcStr + lcFilter;
                lcStr = lcStr + "order by client_code";
                loCommand.CommandText = lcStr;
                // The adapter is kept on loLdcommon so the finally block can dispose it on every
                // exit from the try.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loClicodes);
                // The column is added empty after the fill, and nothing shown here writes to it.
                // The ddpi_no lookups in the passes therefore fall back to buy_client_code.
                loClicodes.Columns.Add("ddpi_no");
                // An empty master result means no client can match, so the run stops with the
                // no-record message and without writing any file.
                if (loClicodes.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Sentence.NoRecord;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    tblFilename = null;
                    loClients.Dispose();
                    loClients = null;
                    loClicodes.Dispose();
                    loClicodes = null;
                    return;
                }

                // Rows.Find needs this primary key. If client_code holds duplicate values, setting
                // the key throws and the run ends in the catch block.
                loClicodes.PrimaryKey = new[] { loClicodes.Columns["client_code"] };
                string lcPath;
                // A null tcFilepath throws here and is handled by the catch block; only a blank
                // path falls back to the system temp folder.
                if (tcFilepath.Trim() == "")
                {
                    lcPath = Path.GetTempPath();
                }
                else
                {
                    lcPath = tcFilepath.Trim();
                }

                //Checking for directory
                if (Directory.Exists(lcPath) == false)
                {
                    // If the folder cannot be created, the run returns a null table without
                    // setting a message here. The finally block still disposes the connection.
                    if (loLdcommon.Createdirectory(lcPath) == false)
                    {
                        tblFilename = null;
                        return;
                    }
                }

                // The passes below write to these four subfolders, so any that is missing is made.
                foreach (var lcSubfolder in new[] { "/Backup", "/Cash", "/Deriv", "/RISK" })
                {
                    Directory.CreateDirectory(lcPath + lcSubfolder);
                }

                //start of calculation filenames and directories
                //Create raw text filename and path
                string lcFilenameandPathCash = lcPath + @"/" + tcBlockcashfile;
                // Paths are joined with "/", so the file names are taken relative to lcPath and
                // are not checked.
                string lcFilenameandPathDeriv = lcPath + @"/" + tcBlockderfile;
                // The returned table is first filled with active clients whose broker-detail
                // status is not 'N'. The file-path rows added after it carry only flname and
                // flstatus, so callers can tell the two kinds of row apart by a non-null flname.
                lcStr = "select client_code,sebi_block_status ";
                lcStr = lcStr + "from finsys.client_brok_details ";
                lcStr = lcStr + "where sebi_block_status <>  'N' and nvl(isactive,1) = 1 ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcStr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);
                tblFilename.Columns.Add("flname");
                // flstatus is set to 0 on all eight file rows: the root, Backup, Cash/Deriv and
                // RISK pairs, cash before deriv.
                tblFilename.Columns.Add("flstatus", typeof(int));
                var loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathCash;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);
                loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathDeriv;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);
                //end of calculation filenames and directories

                //Create raw data file oracle
                var lnSr = 0;
                var lnMf = 0;
                // lnSr counts every XML row, lnMf counts qualifying clients written to the cash
                // file, and lnDebitbalancesr counts lines written to the derivatives file.
                var lnDebitbalancesr = 0;

                //For Cash
                loWriterCash = new StreamWriter(lcFilenameandPathCash);

                //For Deriv
                loWriterDeriv = new StreamWriter(lcFilenameandPathDeriv);

                // Each pass walks every XML row. Rows whose client_code is not found among the
                // fetched master rows still raise lnSr but write nothing.
                for (var lnCntr = 0; lnCntr <= loClients.Rows.Count - 1; lnCntr++)
                {
                    lnSr++;
                    var loRow1 = loClicodes.Rows.Find(loClients.Rows[lnCntr]["client_code"]);
                    if (loRow1 != null)
                    {
                        // Status 2 selects clients for the root and Backup files; tnIgnoreprovider
                        // = 1 writes every matched client whatever its status.
                        if (Convert.ToInt32(loRow1["sebi_block_status"]) == 2
                            || tnIgnoreprovider == 1)
                        {//client Block                                   
                            // Convert.ToString turns DBNull into an empty string, so a missing or
                            // blank value skips the cash line instead of failing in the number
                            // conversion below.
                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"])))
                            {
                                // Only positive values are written, so zero or negative values are
                                // skipped; a non-numeric value throws a FormatException and ends
                                // the run in the catch block.
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["buy_client_code"]) > 0)
                                {
                                    lnMf++;
                                    // The line takes the form "quoted id, value, 0". For example,
                                    // a buy_client_code of " 1500 " with an empty ddpi_no gives
                                    // "1500" in quotes, then 1500, then 0.
                                    loWriterCash.WriteLine(
                                    "\"" +
                                    Convert.ToString(string.IsNullOrWhiteSpace(Convert.ToString(loRow1["ddpi_no"])) == false
                                        ? loRow1["ddpi_no"]
                                        : loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "\"" + "," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim()
                                    + "," + 0);
                                }
                            }

                            // net_client only decides whether the derivatives line is written. The
                            // line itself is built from buy_client_code, so a blank
                            // buy_client_code yields an empty quoted field followed by an empty
                            // second field.
                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["net_client"])))
                            {
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["net_client"]) > 0)
                                {
                                    lnDebitbalancesr++;
                                    loWriterDeriv.WriteLine("\"" +
                                    Convert.ToString(string.IsNullOrWhiteSpace(Convert.ToString(loRow1["ddpi_no"])) == false
                                        ? loRow1["ddpi_no"]
                                        : loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "\"" + "," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim()
                                    + "," + 0);
                                }
                            }
                        }
                    }
                }

                //Closing stream writer 
                loWriterCash?.Close();
                // Closing flushes the buffered text, so the file length and last-write time read
                // just below match the finished file. Closing a StreamWriter a second time has no
                // effect, so the catch block can safely close these again.
                loWriterDeriv?.Close();

                // The status value returned here is never checked, so failing to record
                // statistics doesn't stop the run.
                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathCash,
                    "CSV", "CSV", 0, lnSr, lnMf, new FileInfo(lcFilenameandPathCash).Length, File.GetLastWriteTime(lcFilenameandPathCash), 0, 0);
                // Both statistics calls pass lnSr as the total row count and the pass's own line
                // count for that file.
                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathDeriv,
                    "CSV", "CSV", 0, lnSr, lnDebitbalancesr, new FileInfo(lcFilenameandPathDeriv).Length, File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0);

                // The Backup pass repeats the first pass with the same status test and line
                // format, so its files match the root files built from the same data.
                lcFilenameandPathCash = lcPath + @"/Backup/" + tcBlockcashfile;
                lcFilenameandPathDeriv = lcPath + @"/Backup/" + tcBlockderfile;
                loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathCash;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);
                loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathDeriv;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);

                //For Cash
                loWriterCash = new StreamWriter(lcFilenameandPathCash);

                //For Deriv
                loWriterDeriv = new StreamWriter(lcFilenameandPathDeriv);

                // The counters are reset so that each pass's statistics count only that pass's
                // lines.
                lnSr = 0;
                lnMf = 0;
                lnDebitbalancesr = 0;
                for (var lnCntr = 0; lnCntr <= loClients.Rows.Count - 1; lnCntr++)
                {
                    lnSr++;
                    var loRow1 = loClicodes.Rows.Find(loClients.Rows[lnCntr]["client_code"]);
                    if (loRow1 != null)
                    {
                        if (Convert.ToInt32(loRow1["sebi_block_status"]) == 2
                            || tnIgnoreprovider == 1)
                        {//client Block                                   
                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"])))
                            {
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["buy_client_code"]) > 0)
                                {
                                    lnMf++;
                                    loWriterCash.WriteLine(
                                    "\"" +
                                    Convert.ToString(string.IsNullOrWhiteSpace(Convert.ToString(loRow1["ddpi_no"])) == false
                                        ? loRow1["ddpi_no"]
                                        : loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "\"" + "," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim()
                                    + "," + 0);
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["net_client"])))
                            {
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["net_client"]) > 0)
                                {
                                    lnDebitbalancesr++;
                                    loWriterDeriv.WriteLine("\"" +
                                    Convert.ToString(string.IsNullOrWhiteSpace(Convert.ToString(loRow1["ddpi_no"])) == false
                                        ? loRow1["ddpi_no"]
                                        : loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "\"" + "," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim()
                                    + "," + 0);
                                }
                            }
                        }
                    }
                }

                //Closing stream writer 
                loWriterCash?.Close();
                loWriterDeriv?.Close();

                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathCash,
                    "CSV", "CSV", 0, lnSr, lnMf, new FileInfo(lcFilenameandPathCash).Length, File.GetLastWriteTime(lcFilenameandPathCash), 0, 0);
                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathDeriv,
                    "CSV", "CSV", 0, lnSr, lnDebitbalancesr, new FileInfo(lcFilenameandPathDeriv).Length, File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0);

                // The third pass writes to the Cash and Deriv subfolders under the same file
                // names.
                lcFilenameandPathCash = lcPath + @"/Cash/" + tcBlockcashfile;
                lcFilenameandPathDeriv = lcPath + @"/Deriv/" + tcBlockderfile;
                loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathCash;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);
                loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathDeriv;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);

                //For Cash
                loWriterCash = new StreamWriter(lcFilenameandPathCash);

                //For Deriv
                loWriterDeriv = new StreamWriter(lcFilenameandPathDeriv);

                lnSr = 0;
                lnMf = 0;
                lnDebitbalancesr = 0;
                for (var lnCntr = 0; lnCntr <= loClients.Rows.Count - 1; lnCntr++)
                {
                    lnSr++;
                    var loRow1 = loClicodes.Rows.Find(loClients.Rows[lnCntr]["client_code"]);
                    if (loRow1 != null)
                    {
                        // This pass and the RISK pass use the plain GHO_R_CLIENT line format
                        // instead of the quoted id.
                        if (Convert.ToInt32(loRow1["sebi_block_status"]) == 5
                            || tnIgnoreprovider == 1)
                        {//client Block                                   
                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"])))
                            {
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["buy_client_code"]) > 0)
                                {
                                    lnMf++;
                                    // Each qualifying client produces two identical lines in the
                                    // cash file, but lnMf rises only once for that client.
                                    loWriterCash.WriteLine("GHO_R_CLIENT," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "," + 0);
                                    loWriterCash.WriteLine("GHO_R_CLIENT," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "," + 0);
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["net_client"])))
                            {
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["net_client"]) > 0)
                                {
                                    lnDebitbalancesr++;
                                    // The derivatives file gets a single line per client whose
                                    // net_client is positive.
                                    loWriterDeriv.WriteLine("GHO_R_CLIENT," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "," + 0);
                                }
                            }
                        }
                    }
                }

                //Closing stream writer 
                loWriterCash?.Close();
                loWriterDeriv?.Close();

                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathCash,
                    "CSV", "CSV", 0, lnSr, lnMf, new FileInfo(lcFilenameandPathCash).Length, File.GetLastWriteTime(lcFilenameandPathCash), 0, 0);
                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathDeriv,
                    "CSV", "CSV", 0, lnSr, lnDebitbalancesr, new FileInfo(lcFilenameandPathDeriv).Length, File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0);

                //RISK Archive Location Files path & name                    
                lcFilenameandPathCash = lcPath + @"/RISK/" + tcBlockcashfile;
                // The RISK pass selects status 7 and otherwise writes exactly as the third pass
                // does.
                lcFilenameandPathDeriv = lcPath + @"/RISK/" + tcBlockderfile;
                loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathCash;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);
                loRow = tblFilename.NewRow();
                loRow["flname"] = lcFilenameandPathDeriv;
                loRow["flstatus"] = 0;
                tblFilename.Rows.Add(loRow);


                //For Cash
                loWriterCash = new StreamWriter(lcFilenameandPathCash);

                //For Deriv
                loWriterDeriv = new StreamWriter(lcFilenameandPathDeriv);

                lnSr = 0;
                lnMf = 0;
                lnDebitbalancesr = 0;
                for (var lnCntr = 0; lnCntr <= loClients.Rows.Count - 1; lnCntr++)
                {
                    lnSr++;
                    var loRow1 = loClicodes.Rows.Find(loClients.Rows[lnCntr]["client_code"]);
                    if (loRow1 != null)
                    {
                        // With tnIgnoreprovider = 1, all four passes select the same clients, and
                        // only the folder and line format differ between them.
                        if (Convert.ToInt32(loRow1["sebi_block_status"]) == 7
                            || tnIgnoreprovider == 1)
                        {//client Block                                   
                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"])))
                            {
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["buy_client_code"]) > 0)
                                {
                                    lnMf++;
                                    loWriterCash.WriteLine("GHO_R_CLIENT," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "," + 0);
                                    loWriterCash.WriteLine("GHO_R_CLIENT," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "," + 0);
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(Convert.ToString(loClients.Rows[lnCntr]["net_client"])))
                            {
                                if (Convert.ToDouble(loClients.Rows[lnCntr]["net_client"]) > 0)
                                {
                                    lnDebitbalancesr++;
                                    loWriterDeriv.WriteLine("GHO_R_CLIENT," + Convert.ToString(loClients.Rows[lnCntr]["buy_client_code"]).Trim() + "," + 0);
                                }
                            }
                        }
                    }
                }
                //Closing stream writer 
                loWriterCash?.Close();
                loWriterDeriv?.Close();
                loWriterCash?.Dispose();
                loWriterDeriv?.Dispose();
                loWriterCash = null;
                // Setting the writers to null means a failure in the statistics calls below leaves
                // the catch block nothing to close.
                loWriterDeriv = null;
                loClients.Dispose();
                loClients = null;
                loClicodes.Dispose();
                loClicodes = null;
                loRow = null;
                // Because lcStr is now null, a failure in the final statistics calls is logged
                // without any SQL text.
                lcStr = null;
                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathCash,
                    "CSV", "CSV", 0, lnSr, lnMf, new FileInfo(lcFilenameandPathCash).Length, File.GetLastWriteTime(lcFilenameandPathCash), 0, 0);
                loLdcommon.setUserImportFilesstat(tdFinancedate, "Please Find Attached ", lcFilenameandPathDeriv,
                    "CSV", "CSV", 0, lnSr, lnDebitbalancesr, new FileInfo(lcFilenameandPathDeriv).Length, File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0);
                // The success message is set only after all eight statistics calls have returned.
                loLdcommon.gcErrormessage = Sentence.FileGenerated;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return;
            }
            //end of main try
            catch (Exception e)
            {
                // lnStep stays 0 when the stack trace has no line information or lacks the marker.
                var lnStep = 0;
                // A trace includes file and line text only when debug symbols are available. The
                // marker must also appear after the first character of the trace.
                if (Regex.IsMatch(e.StackTrace, "ig.cs:line "))
                {
                    if (Regex.Match(e.StackTrace, "ig.cs:line ").Index > 0)
                    {
                        // The number runs from the end of the marker to the end of its line.
                        lnStep = Convert.ToInt32(e.StackTrace
                                .Substring(e.StackTrace.IndexOf("ig.cs:line ", 0) + 11).Split('\r', '\n')[0]);
                    }
                }

                //start of closing opened connections
                //closing opened streamwriter
                loWriterCash?.Close();
                // The catch block does not reset tblFilename, so a failed run returns whatever
                // rows were added before the error.
                loWriterDeriv?.Close();
                loWriterCash?.Dispose();
                loWriterDeriv?.Dispose();
                loWriterCash = null;
                loWriterDeriv = null;
                //end of closing opened connections

                loLdcommon.gcErrormessage = "Unable to process your request. Please contact Backoffice ITeam." + e.Message + Environment.NewLine
                        + "Function:: " + MethodBase.GetCurrentMethod().Name + "    Step:: " + lnStep;

                // The log entry receives the method name, the full trace, the composed message,
                // the firm filter and the last SQL text held in lcStr.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage,
                    tcFirmfilter, Sentence.NoFile, lcStr);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return;
            }
            finally
            {
                // The finally block runs after every return inside the try, including the
                // validation exits, so loLdcommon always ends without an adapter and with a null
                // gcConn. A caller must supply a new connection before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
