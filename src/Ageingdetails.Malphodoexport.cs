/*
 * Reads rows from an XML file into a DataTable and writes each row with a non-zero render_amt into
 * text files in a chosen or temporary folder. Rows with a BRS value go to an Ag file; the others
 * go to an Ex file with a running sequence number. The export runs twice: pass 1 ends each line
 * with 1, and pass 2 writes a second pair of files ending each line with 2. The caller gets a
 * DataTable whose first row is the database date and whose next rows are the four file paths. On
 * any failure the method sets loLdcommon.gcErrormessage and returns null.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using BLL;
using System.Reflection;

namespace Ageing
{
    public partial class Ageingdetails : BllDisposable
    {
        /// <summary>
        /// Returns null on every failure and leaves the reason in gcErrormessage. The finally block
        /// disposes gcConn and sets it to null on every path, including the early returns, so a
        /// caller must assign a fresh connection before calling again.
        /// </summary>
        public DataTable Malphodoexport(ldclasslibrary loLdcommon, string tcXmlfilename, string tcFilepath)
        {
            // Starts empty so the error log written during folder creation records no query,
            // because the query is not yet set at that point.
            string lcSql = string.Empty;
            StreamWriter loStreamWriter = null;
            StreamWriter loStreamWriter1 = null;
            try
            {
                #region connection checking & check 64bit compatibility
                // Requires the shared connection to be open before any work starts, because the
                // only query below runs on it.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection failed! Please check \r\n Unable to retrieve records!";
                    return null;
                }
                // Rejects a 32-bit process running on a 64-bit operating system before touching
                // any files.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "It seems that your Operating System is 64bit."
                                                 + "\n" + "Please compile the project as x86 as well or select the AnyCpu option Under the 'Projectname-Properties-Build' variable 'Platform Target'"
                                                  + "\n" + "Unable to retrieve records!";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                #endregion

                #region check folder existence

                string lcPath;
                // An empty or blank path falls back to the user's temp folder. A null path throws
                // on Trim and ends in the catch block.
                if (tcFilepath.Trim() == "")
                {
                    lcPath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcPath = tcFilepath.Trim();
                }
                if (!Directory.Exists(lcPath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcPath);
                    }
                    catch (Exception ex)
                    {
                        loLdcommon.gcErrormessage = "Access denied! Unable to create FOLDER " + lcPath + "\n" + "Please change the folder path!";

                        // Logged with lcSql still empty, since no query has run yet.
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "ageing", lcSql);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }


                #endregion
                if (string.IsNullOrEmpty(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "Please provide a valid file name including \r\n the extension eg., abc.xml";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // The name is checked exactly as given, so a relative name resolves against the
                // process's current directory, not against lcPath.
                if (!System.IO.File.Exists(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "File" + "  " + tcXmlfilename.Trim() + "  " + "doesn't exist , Please check \r\n Unable to retrieve records!";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                DataTable loXmldata = new DataTable();
                // The XML must define the columns read below: render_amt, BRS, Description,
                // SEG_CODE and GST_IN. A missing column throws when it is accessed, which routes
                // to the catch block and returns null.
                loXmldata.ReadXml(tcXmlfilename);
                if (loXmldata.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No records in the Xml file , Please check the Xml file";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                string lcagfilename = string.Empty;
                string lcexfilename = string.Empty;

                DataTable loFilenames = new DataTable();

                // Fill gives loFilenames its columns, and the file-name rows added below are
                // written into the val_data column of that layout. lcSql also goes to the
                // error log, so a failure here records the query text.
                lcSql = "select to_char(sysdate,'dd/mm/yyyy') val_data from dual";

                // The adapter is stored on loLdcommon, so the finally block can dispose it
                // whichever path exits.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loFilenames);

                // The files are made inside lcPath, with or without a trailing separator. The stamp
                // ddMMyyyyHHmmss is always 14 digits and is followed by the trimmed user id.
                lcagfilename = Path.Combine(lcPath, "Ag_file_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + loLdcommon.gcUserid.Trim() + ".txt");
                loStreamWriter = new StreamWriter(lcagfilename);
                // The Ag and Ex names each read the clock separately, so a second boundary between
                // the two calls gives them different stamps.
                lcexfilename = Path.Combine(lcPath, "Ex_file_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + loLdcommon.gcUserid.Trim() + ".txt");
                loStreamWriter1 = new StreamWriter(lcexfilename);

                // Row 0 of loFilenames already holds the date from Fill, so these become rows 1
                // and 2.
                DataRow loFilerow = loFilenames.NewRow();
                loFilerow["val_data"] = lcagfilename;
                loFilenames.Rows.Add(loFilerow);
                loFilerow = loFilenames.NewRow();
                loFilerow["val_data"] = lcexfilename;
                loFilenames.Rows.Add(loFilerow);

                // Numbers only the exception lines, and restarts at 1 for each pass.
                int count = 1;

                for (int loRowcount = 0; loRowcount <= loXmldata.Rows.Count - 1; loRowcount++)
                {
                    // Zero-amount rows are skipped in both files. A value that cannot convert to a
                    // double throws and aborts the whole export.
                    if (Convert.ToDouble(loXmldata.Rows[loRowcount]["render_amt"]) != 0)
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(loXmldata.Rows[loRowcount]["BRS"])))
                        {
                            // Example: render_amt 150, BRS "A1 " and Description "x" give the line
                            // BRS|150|150|A1|x|1. The amount appears twice, and BRS and
                            // Description are trimmed.
                            loStreamWriter.WriteLine("BRS|" + Convert.ToString(loXmldata.Rows[loRowcount]["render_amt"]) + "|" + Convert.ToString(loXmldata.Rows[loRowcount]["render_amt"]) + "|" + Convert.ToString(loXmldata.Rows[loRowcount]["BRS"]).Trim() + "|" + Convert.ToString(loXmldata.Rows[loRowcount]["Description"]).Trim() + "|1");
                        }
                        else
                        {
                            // Example: the first exception row, with SEG_CODE S, GST_IN G,
                            // render_amt 150 and Description x, gives BRS_CODE:1
                            // ;SEG_CODE:S,G;PORT_CODE:150:DT:x;1. PadRight(7) pads the counter to
                            // seven characters, and Description is not trimmed here.
                            loStreamWriter1.WriteLine("BRS_CODE:" + count.ToString().PadRight(7, ' ') + ";SEG_CODE:" + Convert.ToString(loXmldata.Rows[loRowcount]["SEG_CODE"]) + "," + Convert.ToString(loXmldata.Rows[loRowcount]["GST_IN"]) + ";PORT_CODE:" + Convert.ToString(loXmldata.Rows[loRowcount]["render_amt"]) + ":DT:" + Convert.ToString(loXmldata.Rows[loRowcount]["Description"]) + ";1");
                            count += 1;
                        }
                    }
                }

                // Closing flushes pass 1 to disk before the variables are reused for the pass 2
                // writers.
                if (loStreamWriter != null)
                {
                    loStreamWriter.Close();
                }

                if (loStreamWriter1 != null)
                {
                    loStreamWriter1.Close();
                }

                // Pass 2 repeats pass 1 over the same XML rows, using Ag_file2_ and Ex_file2_
                // names and a trailing 2 on each line.
                lcagfilename = Path.Combine(lcPath, "Ag_file2_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + loLdcommon.gcUserid.Trim() + ".txt");
                loStreamWriter = new StreamWriter(lcagfilename);
                lcexfilename = Path.Combine(lcPath, "Ex_file2_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + loLdcommon.gcUserid.Trim() + ".txt");
                loStreamWriter1 = new StreamWriter(lcexfilename);

                // These paths become rows 3 and 4 of the returned table.
                loFilerow = loFilenames.NewRow();
                loFilerow["val_data"] = lcagfilename;
                loFilenames.Rows.Add(loFilerow);
                loFilerow = loFilenames.NewRow();
                loFilerow["val_data"] = lcexfilename;
                loFilenames.Rows.Add(loFilerow);

                count = 1;

                for (int loRowcount = 0; loRowcount <= loXmldata.Rows.Count - 1; loRowcount++)
                {
                    if (Convert.ToDouble(loXmldata.Rows[loRowcount]["render_amt"]) != 0)
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(loXmldata.Rows[loRowcount]["BRS"])))
                        {
                            loStreamWriter.WriteLine("BRS|" + Convert.ToString(loXmldata.Rows[loRowcount]["render_amt"]) + "|" + Convert.ToString(loXmldata.Rows[loRowcount]["render_amt"]) + "|" + Convert.ToString(loXmldata.Rows[loRowcount]["BRS"]).Trim() + "|" + Convert.ToString(loXmldata.Rows[loRowcount]["Description"]).Trim() + "|2");
                        }
                        else
                        {
                            loStreamWriter1.WriteLine("BRS_CODE:" + count.ToString().PadRight(7, ' ') + ";SEG_CODE:" + Convert.ToString(loXmldata.Rows[loRowcount]["SEG_CODE"]) + "," + Convert.ToString(loXmldata.Rows[loRowcount]["GST_IN"]) + ";PORT_CODE:" + Convert.ToString(loXmldata.Rows[loRowcount]["render_amt"]) + ":DT:" + Convert.ToString(loXmldata.Rows[loRowcount]["Description"]) + ";2");
                            count += 1;
                        }
                    }
                }

                if (loStreamWriter != null)
                {
                    loStreamWriter.Close();
                }

                if (loStreamWriter1 != null)
                {
                    loStreamWriter1.Close();
                }


                // Nulling the writers leaves nothing for the catch block to close if a later step
                // throws.
                if (loStreamWriter != null)
                {
                    loStreamWriter.Dispose();
                    loStreamWriter = null;
                }

                if (loStreamWriter1 != null)
                {
                    loStreamWriter1.Dispose();
                    loStreamWriter1 = null;
                }

                loFilerow = null;

                if (loXmldata != null)
                {
                    loXmldata.Dispose();
                    loXmldata = null;
                }

                // On success the count is 5: the date row plus four file paths.
                loLdcommon.gcErrormessage = "Number of records retrieved " + "  " + loFilenames.Rows.Count.ToString();

                return loFilenames;
            }
            catch (Exception loErr)
            {
                string lcLinenumber = string.Empty;

                if (Regex.IsMatch(loErr.StackTrace, "line"))
                {
                    if (Regex.Match(loErr.StackTrace, "line").Index > 0)
                    {
                        // Keeps the stack-trace text that starts six characters after the first
                        // "line" match. A match at index 0 leaves lcLinenumber empty.
                        lcLinenumber = loErr.StackTrace.Substring((Regex.Match(loErr.StackTrace, "line").Index) + 6);
                    }

                }
                loLdcommon.gcErrormessage = "Error while retrieving records! " + loErr.Message + Environment.NewLine + "ERROR IN METHOD : " + MethodBase.GetCurrentMethod().Name + " , " + lcLinenumber;
                #region Cleanup
                // The writers may be open or still null, depending on where the exception was
                // thrown, so each one is checked before it is closed.
                if (loStreamWriter != null)
                {
                    loStreamWriter.Close();
                }

                if (loStreamWriter1 != null)
                {
                    loStreamWriter1.Close();
                }


                if (loStreamWriter != null)
                {
                    loStreamWriter.Dispose();
                    loStreamWriter = null;
                }

                if (loStreamWriter1 != null)
                {
                    loStreamWriter1.Dispose();
                    loStreamWriter1 = null;
                }

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // lcSql holds the date query only if the exception happened after it was assigned;
                // otherwise the log records it empty.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);



                #endregion CleanUp

                return null;
            }


            finally
            {
                // Runs after every return, including the validation returns, so the adapter and
                // connection are released on every exit.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }

}
