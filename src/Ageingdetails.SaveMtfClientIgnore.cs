/*
 * Reads client rows from an XML file and flags, in the Oracle PARAMETER table, the clients with
 * positive outstanding dues to be ignored in ageing for one position date. It first clears the
 * flag for the firm's clients on that date, then sets it to 'Y' for each collected client code,
 * with both updates in one transaction on the shared connection held by loLdcommon. That
 * connection must be open on entry, and the finally block disposes it and sets it to null on every
 * return path, so each call needs a fresh connection. It returns COMMONMSG_256 on success, or null
 * with gcErrormessage set on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Ldcommon;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace Ageing
{
    public partial class Ageingdetails : BllDisposable
    {
        #region MTF client wise ageing

        /// <summary>
        /// function to flag clients with outstanding dues to be ignored in ageing
        /// </summary>
        public string SaveMtfClientIgnore(ldclasslibrary loLdcommon, string tcXmlfile, DateTime tdTransactiondate)
        {
            string lcSqlCommand = string.Empty;
            OracleTransaction myTrans = null;
            DataTable loDataTable;
            List<string> lolistoFclient;
            List<double> lolistoFamount;
            OracleCommand loCommand;

            try
            {
                loDataTable = new DataTable();
                // The connection is not closed on this return, but the finally block still
                // disposes it.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Functionconstants.COMMONMSG_000 + Validationconstants.CONNECTIONCLOSED + Functionconstants.COMMONMSG_001;
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected. On a 32-bit OS this check is
                // skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = Functionconstants.COMMONMSG_000 + Validationconstants.COMMONMSG_205 + Functionconstants.COMMONMSG_001;

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        return null;
                    }
                }

                if (!File.Exists(tcXmlfile))
                {
                    loLdcommon.gcErrormessage = Functionconstants.COMMONMSG_000 + "File -" + tcXmlfile + Functionconstants.COMMONMSG_501;

                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return null;
                }

                //create data table from xml file
                loDataTable.ReadXml(tcXmlfile);

                // An XML file that loads no rows ends the call before any database change is made.
                if (loDataTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Functionconstants.COMMONMSG_000 + "Data Not Available in provided Excel File" + Functionconstants.COMMONMSG_001;

                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    loDataTable?.Dispose();
                    loDataTable = null;

                    return null;
                }

                lolistoFclient = new List<string>();
                lolistoFamount = new List<double>();
                //check amount is greater than zero
                for (int i = 0; i <= loDataTable.Rows.Count - 1; i++)
                {
                    // Only rows with dues above zero are kept, so dues of 1500, 0 and -20 keep
                    // only the first client. A blank value or a missing "OS DUES" column throws
                    // and lands in the catch block.
                    if (Convert.ToDouble(loDataTable.Rows[i]["OS DUES"]) > 0)
                    {
                        lolistoFclient.Add(Convert.ToString(loDataTable.Rows[i]["Client Code"]));
                        lolistoFamount.Add(Convert.ToDouble(loDataTable.Rows[i]["OS DUES"]));
                    }
                }

                //update previous record of flag for ignore in ageing then flag new clients
                loCommand = loLdcommon.gcConn.CreateCommand();
                myTrans = loLdcommon.gcConn.BeginTransaction();
                loCommand.Transaction = myTrans;
                // Clearing first means a client flagged earlier for this date but left out of the
                // new file loses its flag. The later update then sets the flag again for clients
                // still listed.
                loCommand.CommandText = "UPDATE PARAMETER SET IGNORE_IN_AGING = NULL WHERE TYPE = 0 AND FIRM_GROUP IN ('MDS','MCX','NSE','MCD','BSE') AND EXISTS (SELECT PARTY_CODE FROM CONTACT_MASTER WHERE FIRM_NAME = :firm AND BEN_CD = PARTY_CODE) ";
                // The date is written into the SQL as a dd/MM/yyyy literal, and Oracle parses it
                // back with the matching 'dd/mm/yyyy' mask.
                loCommand.CommandText = loCommand.CommandText + " AND POS_DATE = TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                loCommand.Parameters.Add(new OracleParameter("firm", loLdcommon.gcFirmnumber));
                loCommand.ExecuteNonQuery();

                if (lolistoFclient.Count > 0)
                {
                    OracleParameter arrclientcodes = new OracleParameter("id", OracleDbType.Char, 10, ParameterDirection.Input);
                    OracleParameter arramount = new OracleParameter("level", OracleDbType.Double);

                    lcSqlCommand = "UPDATE PARAMETER SET IGNORE_IN_AGING = 'Y' ";
                    lcSqlCommand += "WHERE PARTY_CODE = :id";
                    lcSqlCommand += " AND FIRM_GROUP IN ('MDS','MCX','NSE','MCD','BSE') ";
                    lcSqlCommand += "AND EXISTS (SELECT PARTY_CODE FROM CONTACT_MASTER WHERE FIRM_NAME = :firm AND BEN_CD = PARTY_CODE) ";
                    lcSqlCommand += "AND TYPE = 0 ";
                    lcSqlCommand += " AND POS_DATE = TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                    loCommand.CommandText = lcSqlCommand;
                    loCommand.CommandType = CommandType.Text;
                    loCommand.BindByName = true;
                    // With ArrayBindCount set to n, the single ExecuteNonQuery runs the statement
                    // n times, and every bound parameter must carry an array of n values.
                    loCommand.ArrayBindCount = lolistoFclient.Count;
                    arrclientcodes.Value = lolistoFclient.ToArray();
                    arramount.Value = lolistoFamount.ToArray();

                    OracleParameter arrfirm = new OracleParameter("firm", OracleDbType.Varchar2);
                    // The firm number is repeated once per client so it matches the array length.
                    // For 3 clients this gives an array of 3 identical firm numbers.
                    arrfirm.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, lolistoFclient.Count).ToArray();

                    // This removes the scalar firm parameter left over from the clearing update,
                    // so only the array parameters are bound.
                    loCommand.Parameters?.Clear();
                    loCommand.Parameters.Add(arrclientcodes);
                    loCommand.Parameters.Add(arramount);
                    loCommand.Parameters.Add(arrfirm);

                    loCommand.ExecuteNonQuery();

                    loCommand.Parameters?.Clear();

                    loCommand?.Dispose();
                    loCommand = null;
                    arrclientcodes?.Dispose();
                    arramount?.Dispose();
                    arrfirm.Dispose();
                    arrclientcodes = null;
                    arramount = null;
                }

                // This covers the case where the flagging block was skipped. When that block ran,
                // loCommand is already null, so nothing happens here.
                loCommand?.Dispose();

                if (myTrans != null)
                {
                    // Commit is reached only after both updates have succeeded, so the clear and
                    // the new flags take effect together.
                    myTrans.Commit();
                }

                myTrans?.Dispose();
                myTrans = null;

                loDataTable?.Dispose();
                loDataTable = null;

                lolistoFclient?.Clear();
                lolistoFamount?.Clear();
                lolistoFclient = null;
                lolistoFamount = null;

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return Validationconstants.COMMONMSG_256;

            }
            catch (Exception ex)
            {
                string lsline = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line") == true)
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        lsline = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line") + 5);
                    }
                }
                loLdcommon.gcErrormessage = Functionconstants.COMMONMSG_021 + ex.Message + Environment.NewLine + Functionconstants.COMMONMSG_010 + System.Reflection.MethodBase.GetCurrentMethod().Name + " in" + lsline;
                // lcSqlCommand is empty here unless the exception came after the flagging SQL was
                // built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", Functionconstants.EXCEPTIONMSG, lcSqlCommand);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // The finally block runs on every return, including the early ones, so callers
                // always get gcConn set to null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        #endregion
    }
}
