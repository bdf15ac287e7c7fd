// Stand-in for the suite's Ldcommon library: the context object that the calling program fills
// and hands to every Ageingdetails method (an open connection, the user's firm, branch and
// filters, gcErrormessage for the outcome), with the members that the methods use.
using System;
using System.IO;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        private OracleDataAdapter moHeldadapter;

        /// <summary>
        /// The adapter that the methods fill through; a new one is made whenever none is held.
        /// </summary>
        public OracleDataAdapter moDataadapter
        {
            get
            {
                if (moHeldadapter == null)
                {
                    moHeldadapter = new OracleDataAdapter(new OracleCommand());
                }
                return moHeldadapter;
            }
            set
            {
                moHeldadapter = value;
            }
        }
        public string gcFirmnumber;
        public string gcUserid;
        public string gcBranchid;
        public string gcBranchcode;
        public string gcLoginipaddress;
        public string gcFinancialyear;
        public string lcFoztprodcode;
        public string gcErrormessage;
        public string[] gaSubbranchho;
        public string[] gaSubbranchcode;
        public int gnSubho;
        public int gnIndividuallogin;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnFinancialyear;

        /// <summary>
        /// Appends one dated entry to the error log in the temporary folder.
        /// </summary>
        public void WriteToErrorLog(string tcMethodname, string tcStacktrace, string tcErrormessage, string tcFirmnumber, string tcUserid, string tcSqlstatement)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "Ldcommon_errorlog.txt"),
                DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " | " + tcMethodname + " | Firm: " + tcFirmnumber + " | User: " + tcUserid + Environment.NewLine
                + tcErrormessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSqlstatement + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Creates the folder; on failure sets gcErrormessage and returns false.
        /// </summary>
        public bool Createdirectory(string tcPath)
        {
            try
            {
                Directory.CreateDirectory(tcPath);
                return true;
            }
            catch (Exception ex)
            {
                gcErrormessage = "Unable to create folder " + tcPath + ". " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Records one generated file's statistics as a row of USER_IMPORT_FILESSTAT and returns
        /// the new row's id, or an empty string with gcErrormessage set when it cannot.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdFinancedate, string tcRemarks, string tcFilename, string tcFiletype, string tcFileformat,
            int tnErrorrecords, int tnTotalrecords, int tnFilerecords, long tnFilesize, DateTime tdLastwritetime, int tnUploadstatus, double tnAmount)
        {
            string lcSql = "SELECT NVL(MAX(IMPORT_ID),0)+1 FROM USER_IMPORT_FILESSTAT";
            try
            {
                OracleCommand loCommand = new OracleCommand(lcSql, gcConn);
                string lcImportid = Convert.ToString(loCommand.ExecuteScalar());
                lcSql = "INSERT INTO USER_IMPORT_FILESSTAT (IMPORT_ID, FINANCE_DATE, REMARKS, FILE_NAME, FILE_TYPE, FILE_FORMAT, ERROR_RECORDS, TOTAL_RECORDS, FILE_RECORDS, FILE_SIZE, FILE_WRITE_TIME, UPLOAD_STATUS, TOTAL_AMOUNT) ";
                lcSql = lcSql + "VALUES (:IMPORTID, :FINANCEDATE, :REMARKS, :FILENAME, :FILETYPE, :FILEFORMAT, :ERRORRECORDS, :TOTALRECORDS, :FILERECORDS, :FILESIZE, :FILEWRITETIME, :UPLOADSTATUS, :TOTALAMOUNT)";
                loCommand.CommandText = lcSql;
                loCommand.BindByName = true;
                loCommand.Parameters.Add("IMPORTID", lcImportid);
                loCommand.Parameters.Add("FINANCEDATE", tdFinancedate);
                loCommand.Parameters.Add("REMARKS", tcRemarks);
                loCommand.Parameters.Add("FILENAME", tcFilename);
                loCommand.Parameters.Add("FILETYPE", tcFiletype);
                loCommand.Parameters.Add("FILEFORMAT", tcFileformat);
                loCommand.Parameters.Add("ERRORRECORDS", tnErrorrecords);
                loCommand.Parameters.Add("TOTALRECORDS", tnTotalrecords);
                loCommand.Parameters.Add("FILERECORDS", tnFilerecords);
                loCommand.Parameters.Add("FILESIZE", tnFilesize);
                loCommand.Parameters.Add("FILEWRITETIME", tdLastwritetime);
                loCommand.Parameters.Add("UPLOADSTATUS", tnUploadstatus);
                loCommand.Parameters.Add("TOTALAMOUNT", tnAmount);
                loCommand.ExecuteNonQuery();
                loCommand.Dispose();
                return lcImportid;
            }
            catch (Exception ex)
            {
                gcErrormessage = "Unable to record the file statistics. " + ex.Message;
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid, lcSql);
                return string.Empty;
            }
        }
    }
}
