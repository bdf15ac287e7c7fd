/*
 * Reads branch, product and client relationship rows for one firm from Oracle and works out twelve
 * cut-off dates counted back from a transaction date. It returns the rows with a per-broker remark
 * column, a second table of from/to settlement rows through an out parameter, and the cut-off
 * dates as comma-joined text. The caller's shared ldclasslibrary object supplies the connection,
 * the firm, user and financial year, and the branch and sub-broker filter settings. Each query is
 * built as a new adapter and passed through BindSessionParameters, which releases the previous
 * adapter and binds the session values by name before Fill runs. Failures and the final row count
 * are reported through gcErrormessage. The connection must already be open, and the finally block
 * disposes and clears both the connection and the adapter on every exit, so each call needs a
 * fresh connection.
 */
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Ageing
{
    public partial class Ageingdetails : BllDisposable
    {
        /// <summary>
        /// Returns the filled row table, or null when a check, a lookup or a query fails, with the
        /// reason left in loLdcommon.gcErrormessage. tnEntirebranch and tnEntireproduct set to 0
        /// limit the rows to the comma lists in tcBranchcode and tcProductcode. tnTotaldays1 to
        /// tnTotaldays12 are day counts back from tdTransactiondate, one for each cut-off date.
        /// tnSebiAgeing set to 1 replaces those day-count dates with dates read from the schedule
        /// table.
        /// </summary>
        public DataTable CuspaAgeing(int tnEntirebranch, int tnEntireproduct, string tcBranchcode, string tcProductcode, DateTime tdTransactiondate, ldclasslibrary loLdcommon, int tnIgnorebounced, int tnTotaldays1, int tnTotaldays2, int tnTotaldays3, int tnTotaldays4, int tnTotaldays5, int tnTotaldays6, int tnTotaldays7, int tnTotaldays8, int tnTotaldays9, int tnTotaldays10, int tnTotaldays11, int tnTotaldays12, int tnSebiAgeing, out string tcSebiageingdate, out string tcCashpayindate, out string tcFopayindate, DateTime tdMarketdate, out DataTable tblSettlepick)
        {
            // C# requires out parameters to be assigned before any return, so all four are set
            // here and every early return below is legal. tcCashpayindate and tcFopayindate stay
            // null unless the tnSebiAgeing path finds a date for them.
            tblSettlepick = new DataTable();
            tcSebiageingdate = null;
            tcCashpayindate = null;
            tcFopayindate = null;
            var tbldata = new DataTable();
            string lcCommandText = string.Empty;
            try
            {
                // Only a 32-bit process on a 64-bit system is rejected. On a 32-bit system this
                // check is skipped. The return still passes through the finally block, which
                // disposes the connection.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "E:2 bit Wrapper in 64Bit Environment";
                        return null;
                    }
                }
                // The method never opens the connection itself, so the caller must open gcConn
                // before calling.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Oracle Connection Problem";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // "1 = 1" is always true, so appending "AND " + lcsebibranch to the queries stays
                // valid SQL when no branch restriction applies. An empty lcSubbrok adds nothing.
                string lcsebibranch = "1 = 1";
                string lcSubbrok = string.Empty;
                // Substring(0, 1) needs gcBranchid to hold at least one character, and an empty id
                // throws into the catch block. Only ids that start with H, apart from the one id
                // excluded next, receive a branch restriction. Every other id keeps "1 = 1".
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H330001")
                    {
                        // With gnSubho set to 1, the filter covers the list of sub-branches and
                        // may add a sub-broker clause. Any other value restricts to the single
                        // gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;
                            // An explicit IN list is used when there are at most 75 entries or
                            // when the individual-login flag is 1. Larger lists switch to the
                            // subquery below, so the SQL text does not grow with the list.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1) //For individual Group Login
                            {
                                // Each entry gets an H prefix and has its single quotes doubled.
                                // For example, entries "01", "02", "" produce BROKCODE IN
                                // ('H01','H02'): "02" is not blank, so "','H" follows "01", and
                                // the blank after "02" closes the list and stops the loop. An
                                // empty array yields BROKCODE IN ('H').
                                lcsebibranch = "BROKCODE IN ('H";
                                for (i = 0; i < loLdcommon.gaSubbranchho.Length; i++)
                                {
                                    lcsebibranch += loLdcommon.gaSubbranchho[i].Replace("'", "''");
                                    // This looks one entry ahead. A blank next entry closes the
                                    // list and ends the loop, so blank slots at the end of the
                                    // array are ignored. The last array entry appends nothing here
                                    // and is closed after the loop.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcsebibranch += "','H";
                                        }
                                        else
                                        {
                                            lcsebibranch += "')";
                                            break;
                                        }
                                    }
                                }
                                // A list that no blank entry ended is closed here.
                                if (!lcsebibranch.EndsWith(")"))
                                {
                                    lcsebibranch += "')";
                                }
                            }
                            else
                            {
                                // The subquery keeps broker codes whose network-and-broker pair
                                // appears among the user's B-type login rows for the firm and
                                // whose OWCTYPE is H or B. :FIRMNUMBER and :USERID are bound later
                                // by BindSessionParameters.
                                lcsebibranch = "BROKCODE IN (SELECT BROKCODE FROM LDEBSEBIBRANCH WHERE (NETWORKCODE||BROKCODE IN ";
                                lcsebibranch += "(SELECT networkcode||branchcode FROM LDCOMMON.LDBRANCHDETAIL WHERE FIRMNUMBER=:FIRMNUMBER AND USERID=:USERID AND LOGINTYPE='B'))";
                                lcsebibranch += "AND OWCTYPE IN ('H','B'))";
                            }
                            // The sub-broker clause is built only on this sub-HO path, and only
                            // when at least one of the seven filter flags is 1.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                lcSubbrok += " AND (";
                                for (i = 0; i < loLdcommon.gaSubbranchcode.Length; i++)
                                {
                                    // One column is chosen for every entry: the first set flag in
                                    // the order family, subfamily, dealer, current dealer, team
                                    // leader, introducer wins, and relationship is used otherwise.
                                    // Note that current dealer is checked before team leader here.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubbrok = lcSubbrok + "SUBBROKERCODE = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbrok = lcSubbrok + "SUBFAMILYCODE = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbrok = lcSubbrok + "DEALERCODE = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbrok = lcSubbrok + "CURDEALERCODE = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbrok = lcSubbrok + "TEAMLEADERCODE = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbrok = lcSubbrok + "INRTODUCERCODE = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else
                                    {
                                        lcSubbrok = lcSubbrok + "RELATIONSHIPCODE = '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }        
                                    // Entries are joined with OR and stop at the first blank
                                    // entry. With the family flag and entries "S1", "S2", the text
                                    // becomes " AND (SUBBROKERCODE = 'S1' OR SUBBROKERCODE = 'S2'
                                    // " and the check after the loop adds the closing parenthesis.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbrok += "OR ";
                                        }
                                        else
                                        {
                                            lcSubbrok += ")";
                                            break;
                                        }
                                    }
                                }
                                // A list that ran to its last entry without meeting a blank is
                                // closed here.
                                if (!lcSubbrok.EndsWith(")"))
                                {
                                    lcSubbrok += ")";
                                }
                            }
                        }
                        else
                        {
                            // Quotes in gcBranchcode are doubled before it goes into the literal.
                            lcsebibranch = "BROKCODE = '" + loLdcommon.gcBranchcode.Replace("'", "''") + "'";
                        }
                    }
                }

                DateTime UptoDay, tday_1, tday_2, tday_3, tday_4, tday_5, tday_6, tday_7, tday_8, tday_9, tday_10, tday_11, tday_12;
                DateTime fday_1, fday_2, fday_3, fday_4, fday_5, fday_6, fday_7, fday_8, fday_9, fday_10, fday_11, fday_12;

                // UptoDay is the day after the transaction date.
                UptoDay = tdTransactiondate.AddDays(1);

                // Each cut-off is the transaction date moved back by its day count. For example,
                // with the transaction on the 31st of a 31-day month and tnTotaldays1 = 30, tday_1
                // is the 1st of that month. A negative count moves the date forward.
                tday_1 = tdTransactiondate.AddDays(tnTotaldays1 * -1);
                tday_2 = tdTransactiondate.AddDays(tnTotaldays2 * -1);
                tday_3 = tdTransactiondate.AddDays(tnTotaldays3 * -1);
                tday_4 = tdTransactiondate.AddDays(tnTotaldays4 * -1);
                tday_5 = tdTransactiondate.AddDays(tnTotaldays5 * -1);
                tday_6 = tdTransactiondate.AddDays(tnTotaldays6 * -1);

                // Each fday is the day after the matching tday. In the example above, fday_1 is
                // the 2nd.
                fday_1 = tdTransactiondate.AddDays(tnTotaldays1 * -1).AddDays(1);
                fday_2 = tdTransactiondate.AddDays(tnTotaldays2 * -1).AddDays(1);
                fday_3 = tdTransactiondate.AddDays(tnTotaldays3 * -1).AddDays(1);
                fday_4 = tdTransactiondate.AddDays(tnTotaldays4 * -1).AddDays(1);
                fday_5 = tdTransactiondate.AddDays(tnTotaldays5 * -1).AddDays(1);
                fday_6 = tdTransactiondate.AddDays(tnTotaldays6 * -1).AddDays(1);

                // Buckets 7 to 12 follow the same rule with their own day counts.
                tday_7 = tdTransactiondate.AddDays(tnTotaldays7 * -1);
                tday_8 = tdTransactiondate.AddDays(tnTotaldays8 * -1);
                tday_9 = tdTransactiondate.AddDays(tnTotaldays9 * -1);
                tday_10 = tdTransactiondate.AddDays(tnTotaldays10 * -1);
                tday_11 = tdTransactiondate.AddDays(tnTotaldays11 * -1);
                tday_12 = tdTransactiondate.AddDays(tnTotaldays12 * -1);

                fday_7 = tdTransactiondate.AddDays(tnTotaldays7 * -1).AddDays(1);
                fday_8 = tdTransactiondate.AddDays(tnTotaldays8 * -1).AddDays(1);
                fday_9 = tdTransactiondate.AddDays(tnTotaldays9 * -1).AddDays(1);
                fday_10 = tdTransactiondate.AddDays(tnTotaldays10 * -1).AddDays(1);
                fday_11 = tdTransactiondate.AddDays(tnTotaldays11 * -1).AddDays(1);
                fday_12 = tdTransactiondate.AddDays(tnTotaldays12 * -1).AddDays(1);

                // tbldate is declared outside the tnSebiAgeing branch so that the later error path
                // at the control-row check and the success path can dispose it.
                var tbldate = new DataTable();
                
                // Only when the flag is 1 are the day-count dates replaced by payin dates read
                // from LDEBSCHPICK. Otherwise the dates computed above are used as they stand.
                if (tnSebiAgeing == 1)
                {
                    lcCommandText = string.Empty;
                    // This reads the firm's holiday flag: the HOLIDAY row with a null STRDDATE and
                    // field width 2.
                    lcCommandText = "SELECT STRFLDISTVALUE FROM LDCOMMON.LDSETTVALUE ";
                    lcCommandText += "WHERE STRNFLDNAME='HOLIDAY'";
                    lcCommandText += "   AND STRDDATE IS NULL ";
                    lcCommandText += "   AND STRNFLDWIDTH=2 AND FIRMNUMBER = :FIRMNUMBER";

                    // Each query gets a new adapter. BindSessionParameters disposes the previous
                    // one, and the new adapter is kept on the shared object so the finally block
                    // can dispose the last one.
                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(tbldate);
                    // Without the holiday row, the method reports the firm number, disposes its
                    // tables and returns null. tblSettlepick is set to null, so the caller's out
                    // table is null too.
                    if (tbldate.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "F:F:G:D:S:Set Value Table Problem" + loLdcommon.gcFirmnumber + "Holiday Flag Not found";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        if (tbldate != null)
                        {
                            tbldate.Dispose();
                            tbldate = null;
                        }
                        if (tbldata != null)
                        {
                            tbldata.Dispose();
                            tbldata = null;
                        }
                        if (tblSettlepick != null)
                        {
                            tblSettlepick.Dispose();
                            tblSettlepick = null;
                        }
                        return null;
                    }
                    // A non-numeric flag value throws in Convert.ToInt16 and ends in the catch
                    // block. Only the value 1 selects the exclusion form of the lookups below. Any
                    // other value selects the inclusion form.
                    int tcholiday = Convert.ToInt16(tbldate.Rows[0]["STRFLDISTVALUE"]);
                    tbldate?.Clear();

                    // One table is reused for all twelve lookups and is cleared after each one.
                    var Fromdate = new DataTable();

                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    // With the flag at 1, rows whose trimmed classification is B or H and whose
                    // payin date lies between the two bounds returned by functions over the
                    // database link are dropped, and all other rows are kept. With any other flag
                    // value, only B and H rows are kept.
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    // Oracle date minus a number subtracts days, so the cut-off lies tnTotaldays1
                    // + 1 days before the transaction date. For example, a count of 5 gives six
                    // days before. MIN returns the earliest qualifying payin date on or before
                    // that cut-off. The date is sent as day/month/year text, so its time part is
                    // dropped.
                    lcCommandText += "   STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays1 + 1).ToString() + " ";
                    lcCommandText += "   AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    // An aggregate without GROUP BY returns one row even when nothing matches,
                    // holding a null. The DBNull test keeps the day-count dates in that case.
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_1 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_1 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                        // Bucket 1's date is also returned through tcFopayindate. Bucket 2 sets
                        // tcCashpayindate, and the other buckets set neither.
                        tcFopayindate = tday_1.ToString("dd/MMM/yyyy");
                    }
                    // Fill appends to a table that already has rows. Without this Clear, Rows[0]
                    // would keep the first lookup's result for every later bucket.
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    // Bucket 2 uses its own count, so its cut-off is tnTotaldays2 + 1 days before
                    // the transaction date.
                    lcCommandText += "    STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays2 + 1).ToString() + " ";
                    lcCommandText += "    AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_2 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_2 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                        tcCashpayindate = tday_2.ToString("dd/MMM/yyyy");
                    }
                    Fromdate?.Clear();

                    // Buckets 3 to 12 repeat the same lookup with their own day counts and change
                    // only their tday and fday values.
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "   STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays3 + 1).ToString() + " ";
                    lcCommandText += "   AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_3 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_3 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "   STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays4 + 1).ToString() + " ";
                    lcCommandText += "   AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_4 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_4 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "   STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays5 + 1).ToString() + " ";
                    lcCommandText += "   AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_5 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_5 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "    STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays6 + 1).ToString() + " ";
                    lcCommandText += "    AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_6 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_6 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "    STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays7 + 1).ToString() + " ";
                    lcCommandText += "    AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_7 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_7 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "    STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays8 + 1).ToString() + " ";
                    lcCommandText += "    AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_8 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_8 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "    STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays9 + 1).ToString() + " ";
                    lcCommandText += "    AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_9 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_9 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "   STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays10 + 1).ToString() + " ";
                    lcCommandText += "   AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_10 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_10 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "   STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays11 + 1).ToString() + " ";
                    lcCommandText += "   AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_11 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_11 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }
                    Fromdate?.Clear();

                    lcCommandText = string.Empty;
                    lcCommandText = string.Empty;
                    lcCommandText += "SELECT   MIN (STRDPAYINDATE) STRDPAYINDATE ";
                    lcCommandText += "    FROM LDEBSCHPICK ";
                    lcCommandText += "    WHERE  ";
                    if (tcholiday == 1)
                    {
                        lcCommandText += " NOT (TRIM(PAYINCLASSIFICATION) IN('B','H') AND ";
                        lcCommandText += "             STRDPAYINDATE  BETWEEN ldf.get_fromdt@ldfmcftdb.world AND ldf.get_todt@ldfmcftdb.world )";
                        lcCommandText += "   AND ";
                    }
                    else
                    {
                        lcCommandText += "   TRIM(PAYINCLASSIFICATION) IN('B','H') AND  ";
                    }
                    lcCommandText += "   STRDPAYINDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') - " + (tnTotaldays12 + 1).ToString() + " ";
                    lcCommandText += "   AND FIRMNUMBER = :FIRMNUMBER";

                    loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);
                    loLdcommon.moDataadapter.Fill(Fromdate);
                    // The last lookup's rows are not cleared, because the table is disposed just
                    // below.
                    if (Fromdate.Rows.Count != 0 && Fromdate.Rows[0]["STRDPAYINDATE"] != DBNull.Value)
                    {
                        fday_12 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]).AddDays(1);
                        tday_12 = Convert.ToDateTime(Fromdate.Rows[0]["STRDPAYINDATE"]);
                    }

                    lcCommandText = string.Empty;
                    // The result is the twelve tday values in bucket order, each followed by a
                    // comma, so the string ends with a comma. Splitting it on commas gives
                    // thirteen parts, the last one empty.
                    tcSebiageingdate = tday_1.ToString("dd/MMM/yyyy") + "," + tday_2.ToString("dd/MMM/yyyy") + "," + tday_3.ToString("dd/MMM/yyyy") + "," + tday_4.ToString("dd/MMM/yyyy") + "," + tday_5.ToString("dd/MMM/yyyy") + "," + tday_6.ToString("dd/MMM/yyyy") + "," + tday_7.ToString("dd/MMM/yyyy") + "," + tday_8.ToString("dd/MMM/yyyy") + "," + tday_9.ToString("dd/MMM/yyyy") + "," + tday_10.ToString("dd/MMM/yyyy") + "," + tday_11.ToString("dd/MMM/yyyy") + "," + tday_12.ToString("dd/MMM/yyyy") + ",";
                    Fromdate?.Dispose();
                    Fromdate = null;
                }
                else
                {
                    // Without the schedule lookups, the same twelve-date format is built from the
                    // day-count dates.
                    tcSebiageingdate = tday_1.ToString("dd/MMM/yyyy") + "," + tday_2.ToString("dd/MMM/yyyy") + "," + tday_3.ToString("dd/MMM/yyyy") + "," + tday_4.ToString("dd/MMM/yyyy") + "," + tday_5.ToString("dd/MMM/yyyy") + "," + tday_6.ToString("dd/MMM/yyyy") + "," + tday_7.ToString("dd/MMM/yyyy") + "," + tday_8.ToString("dd/MMM/yyyy") + "," + tday_9.ToString("dd/MMM/yyyy") + "," + tday_10.ToString("dd/MMM/yyyy") + "," + tday_11.ToString("dd/MMM/yyyy") + "," + tday_12.ToString("dd/MMM/yyyy") + ",";
                }

                // tbl holds the control row that decides the payout type.
                var tbl = new DataTable();

                // This reads the control row for BCODE XDSSP in the session's firm and financial
                // year. Of its sixteen fields, only index 14 is used below.
                lcCommandText = @"  SELECT LBDUMMYFIELD1, LBDUMMYFIELD2, LBDUMMYFIELD3, LBDUMMYFIELD4,
                                        LBDUMMYFIELD5, LBDUMMYFIELD6, LBDUMMYFIELD7, LBDUMMYFIELD8,
                                        LBDUMMYFIELD9, LBDUMMYFIELD10, LBDUMMYFIELD11, LBDUMMYFIELD12,
                                        LBDUMMYFIELD13,LBDUMMYFIELD14, LBDUMMYFIELD15,LBDUMMYFIELD16                            
                                    FROM LDEBCTRAGE   
                                    WHERE BCODE = 'XDSSP'
                                    AND FIRMNUMBER = :FIRMNUMBER";
                lcCommandText += " AND FINANCIALYEAR = :FINANCIALYEAR";

                loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);

                loLdcommon.moDataadapter.Fill(tbl);

                // Without a control row, there is no payout type, so every table is disposed and
                // null is returned.
                if (tbl.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "F:F:G:D:S:Configuration File Problem - Contract not found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (tbldate != null)
                    {
                        tbldate.Dispose();
                        tbldate = null;
                    }
                    if (tbldata != null)
                    {
                        tbldata.Dispose();
                        tbldata = null;
                    }
                    if (tblSettlepick != null)
                    {
                        tblSettlepick.Dispose();
                        tblSettlepick = null;
                    }
                    if (tbl != null)
                    {
                        tbl.Dispose();
                        tbl = null;
                    }
                    return null;
                }
                string lcPayoutType = string.Empty;
                // Index 14 is the fifteenth column, LBDUMMYFIELD15. The value 5 maps to EOD, the
                // values 2, 6, 7, 10 and 11 map to EOW, and anything else maps to EOD. A null or
                // negative value throws in Convert.ToUInt32 and ends in the catch block.
                switch (Convert.ToUInt32(tbl.Rows[0][14]))
                {
                    case 5:
                        lcPayoutType = "EOD";
                        break;
                    case 6:
                    case 10:
                    case 11:
                        lcPayoutType = "EOW";
                        break;
                    case 2:
                        lcPayoutType = "EOW";
                        break;
                    case 7:
                        lcPayoutType = "EOW";
                        break;
                    default:
                        lcPayoutType = "EOD";
                        break;
                }

                string tcRelXNSEBROK = string.Empty;
                string lcRelationship = string.Empty;
                // The comma list has its quotes doubled and each comma turned into a
                // quote-comma-quote. For example, "B1,B2" becomes AND BROKERCODE IN ('B1','B2'). A
                // nonzero flag leaves brokers unrestricted.
                if (tnEntirebranch == 0)
                {
                    lcRelationship += "  AND BROKERCODE IN ('" + tcBranchcode.Replace("'", "''").Replace(",", "','") + "')";
                }
                if (tnEntireproduct == 0)
                {
                    // The product list is handled the same way. For example, "P1,P2" becomes AND
                    // P.PRODCODE IN ('P1','P2').
                    tcRelXNSEBROK = "AND P.PRODCODE IN ('" + tcProductcode.Replace("'", "''").Replace(",", "','") + "') ";
                }
                lcCommandText = string.Empty;
                lcCommandText = "";
                // DISTINCT removes rows that repeat every selected column.
                lcCommandText += "   SELECT DISTINCT BROKERCODE, BROKERNAME, RELTYPE, RELDESCRIPTION, RELCATEGORY, ";
                lcCommandText += "           CLIENTCODE, CLIENTNAME, CONTRACTNUMBER, RELEASENUMBER, P.PRODTYPE, P.PRODCODE, ";
                lcCommandText += "           PRODUNIQUECODE, PRODDESCRIPTION, BCATEGORY, MARTYPE, ALLOWGROUPBILL || ALLOWGROUPBILLF TRANSAPPLICABLITYF, ";
                lcCommandText += "           PAYINTBASECODE, PAYINTTYPECODE, PAYINTSTARTDATE, PAYINTENDDATE, NVL(UPPERFLOWRATE, 0) ";
                // TNPAYOUTCYCLE is INVOICETYPE, a comma, then a cycle. Products in the
                // lcFoztprodcode list get lcPayoutType in any category. Other products get EOD in
                // categories 01 and 05 and BPO elsewhere. For example, invoice type M in category
                // 03 with an unlisted product gives "M,BPO". lcFoztprodcode goes inside IN ( ) as
                // it stands, so it must be a non-empty, already quoted SQL list.
                lcCommandText += "           UPPERFLOWRATE, INVOICELIMIT, INVOICETYPE || ',' || (CASE WHEN RELCATEGORY IN ('01','05') THEN (CASE WHEN P.PRODCODE IN (" + loLdcommon.lcFoztprodcode + ") THEN '" + lcPayoutType + "' ELSE 'EOD' END) ELSE (CASE WHEN P.PRODCODE IN (" + loLdcommon.lcFoztprodcode + ") THEN '" + lcPayoutType + "' ELSE 'BPO' END) END) TNPAYOUTCYCLE ";
                // Rows whose relationship code is in this list are excluded. Product and
                // relationship rows are matched on firm number plus the filters that follow.
                lcCommandText += "   FROM LDEBPRODUCT1 P, XNSEBROK R WHERE R.RELATIONSHIP NOT IN ('9','10','11','24','12','13','14','22','16','28','30','31','32','33') ";
                lcCommandText += "   AND P.FIRMNUMBER = R.FIRMNUMBER ";
                // This is the branch filter built above. It is "1 = 1" when no branch restriction
                // applies.
                lcCommandText += "   AND " + lcsebibranch + "";
                lcCommandText += "   AND R.EFFDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') ";
                lcCommandText += "   AND R.CLIENTCODE NOT IN ('*LDF*','LDF') ";
                lcCommandText += lcRelationship;
                lcCommandText += tcRelXNSEBROK;
                lcCommandText += lcSubbrok;
                // A row marked as deleted is still kept when its delete date is on or after the
                // transaction date, or when the date is null.
                lcCommandText += "   AND (R.DELFLAG <> 'Y' OR R.DELDATE >=TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') OR R.DELDATE IS NULL) ";
                // :FIRMNUMBER appears twice here but is bound once, by name.
                lcCommandText += "   AND R.FIRMNUMBER = :FIRMNUMBER AND P.FIRMNUMBER = :FIRMNUMBER";
                loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);

                // Fill adds the query rows to the still-empty tbldata.
                loLdcommon.moDataadapter.Fill(tbldata);
                // TCFROMTO stays null except on the last row of each broker block, which the loop
                // below fills.
                tbldata.Columns.Add("TCFROMTO");

                // This table receives the from/to rows returned through the out parameter.
                tblSettlepick = new DataTable();
                lcCommandText = string.Empty;
                // PAYOUTCYCLECODE joins F.FROMDATE, " to ", T.TODATE (or empty), " * Downgrade to
                // ", and the result of FETCH_CUSPA_PARA. When the inner call returns null, the
                // effective date of the broker's ACLINK 'C' XNSEBROK row is used instead. The text
                // ends with " to " and the {*} marker.
                lcCommandText += "   SELECT BROKERCODE, F.FROMDATE||' to '||NVL(T.TODATE,'')||' * Downgrade to '||LDF.FETCH_CUSPA_PARA (12, 4, 1, BROKERCODE, P.PRODTYPE, CONTRACTNUMBER,";
                lcCommandText += "           CLIENTCODE,RELEASENUMBER,NVL(LDF.FETCH_CUSPA_PARA(12,2,2,BROKERCODE, P.PRODTYPE,CONTRACTNUMBER,CLIENTCODE,RELEASENUMBER,F.FROMDATE), ";
                lcCommandText += "           (SELECT TO_CHAR(effdate,'dd-Mon-yy') FROM XNSEBROK WHERE ACLINK='C' AND BROKCODE=P.BROKERCODE AND INVESTORCODE=CLIENTCODE AND FIRMNUMBER = :FIRMNUMBER))), NVL(T.TODATE,'') ||' to ' ||'{*}'  PAYOUTCYCLECODE, ";
                lcCommandText += "           LDF.FETCH_CUSPA_PARA(3,1,0,BROKERCODE,P.PRODTYPE,CONTRACTNUMBER,CLIENTCODE,RELEASENUMBER,F.FROMDATE) PAYOUTCYCLECODE_PREV,P.FIRMNUMBER ";
                // The left join pairs each from/to row F with the row T that has the same keys and
                // starts the day after F ends. When T.EDITNUMBER is 1, the date match is reduced
                // to T.FROMDATE equal to itself. F rows without such a T still appear, with T's
                // columns null.
                lcCommandText += "   FROM LDEBPRODUCT1 P, XNSEBROK R, LDEBPRODUCTFROMTO F LEFT OUTER JOIN LDEBPRODUCTFROMTO T ON F.FIRMNUMBER=T.FIRMNUMBER AND F.PRODTYPE=T.PRODTYPE AND F.PRODCODE=T.PRODCODE AND F.CONTRACTNUMBER=T.CONTRACTNUMBER AND ";
                lcCommandText += "           F.RELEASENUMBER=T.RELEASENUMBER AND F.EDITNUMBER=T.EDITNUMBER AND F.PARATYPE=T.PARATYPE AND F.PARACODE=T.PARACODE AND T.FROMDATE=CASE WHEN T.EDITNUMBER=1 THEN T.FROMDATE ELSE F.TODATE+1 END ";
                lcCommandText += "   WHERE R.RELATIONSHIP NOT IN ('9','10','11','24','12','13','14','22','16','28','30','31','32','33') ";
                lcCommandText += "   AND P.FIRMNUMBER = R.FIRMNUMBER ";
                lcCommandText += "  AND " + lcsebibranch + "";
                lcCommandText += "   AND R.EFFDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') ";
                lcCommandText += "   AND R.CLIENTCODE NOT IN ('*LDF*','LDF') ";
                // These filters match the main query's. They are appended in a different order,
                // but since they are all joined by AND, the result is the same.
                lcCommandText += tcRelXNSEBROK;
                lcCommandText += lcRelationship;
                lcCommandText += lcSubbrok;
                lcCommandText += "   AND (R.DELFLAG <> 'Y' OR R.DELDATE >=TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','dd/Mon/yyyy') OR R.DELDATE IS NULL) ";
                lcCommandText += "   AND R.FIRMNUMBER = :FIRMNUMBER AND P.FIRMNUMBER = :FIRMNUMBER AND F.FIRMNUMBER = :FIRMNUMBER";

                loLdcommon.moDataadapter = BindSessionParameters(new OracleDataAdapter(lcCommandText, loLdcommon.gcConn), loLdcommon);

                loLdcommon.moDataadapter.Fill(tblSettlepick);  //Settlement Opto
                
                string tcBrokerCode = string.Empty;
                string tcRemarks = string.Empty;
                int tnRow = 0;
                // Adjacent rows that share a BROKERCODE are merged into one remark, which is
                // written on the block's last row. For example, with rows A, A, B: rows 0 and 1
                // build A's text, and row 2 starts B and writes A's text to row 1. After the loop,
                // B's text goes to row 2.
                for (tnRow = 0; tnRow < tbldata.Rows.Count; tnRow++)
                {
                    // Rows with an empty or null broker code neither start nor end a block, and
                    // they add no client line.
                    if (!string.IsNullOrEmpty(Convert.ToString(tbldata.Rows[tnRow]["BROKERCODE"])))
                    {
                        // Only a change from the previous broker code starts a new block, so a
                        // broker whose rows are not adjacent gets more than one block.
                        if (tcBrokerCode != Convert.ToString(tbldata.Rows[tnRow]["BROKERCODE"]))
                        {
                            if (!string.IsNullOrEmpty(tcBrokerCode))
                            {
                                // The finished text goes to row tnRow - 1, the row just before the
                                // one carrying the new code.
                                tbldata.Rows[tnRow - 1]["TCFROMTO"] = tcRemarks;
                            }
                            tcBrokerCode = Convert.ToString(tbldata.Rows[tnRow]["BROKERCODE"]);
                            // With broker B1 and payout type EOW, the header is "{*}-B1 *
                            // Downgrade to EOW{*}EOW".
                            tcRemarks = "{*}-" + Convert.ToString(tbldata.Rows[tnRow]["BROKERCODE"]) + " * Downgrade to " + lcPayoutType;
                            tcRemarks = tcRemarks + "{*}" + lcPayoutType;
                        }
                        // Each row adds a CRLF, the trimmed client code, a tab, and the contract
                        // number with the payout type directly after it. For example,
                        // "\r\nC1\tK9EOW".
                        tcRemarks = tcRemarks + "\r\n" + Convert.ToString(tbldata.Rows[tnRow]["CLIENTCODE"]).Trim() + "\t" + Convert.ToString(tbldata.Rows[tnRow]["CONTRACTNUMBER"]) + lcPayoutType;
                    }
                }
                // After the loop, tnRow equals the row count, so tnRow - 1 is the last row, and
                // the final block is written there. The check is false when no broker code was
                // seen, which also covers an empty table, where the index would be -1.
                if (!string.IsNullOrEmpty(tcBrokerCode))
                {
                    tbldata.Rows[tnRow - 1]["TCFROMTO"] = tcRemarks;
                }

                // On success, gcErrormessage also carries a status: the number of returned rows.
                loLdcommon.gcErrormessage = "Total Trades Billed : " + tbldata.Rows.Count;

                // The connection is closed here, and the finally block disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcCommandText = null;
                if (tbldate != null)
                {
                    tbldate.Dispose();
                    tbldate = null;
                }
                if (tbl != null)
                {
                    tbl.Dispose();
                    tbl = null;
                }
                // The caller receives tbldata and the out tblSettlepick and becomes responsible
                // for disposing them.
                return tbldata;
            }
            catch (Exception ex)
            {
                // lcSource holds the stack-trace text starting six characters into the first
                // "line" plus digits match. It stays empty when there is no match or the match is
                // at the very start.
                string lcSource = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"line \d+"))
                {
                    if (Regex.Match(ex.StackTrace, @"line \d+").Index > 0)
                    {
                        lcSource = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @"line \d+").Index + 6);
                    }
                }
                // The message has the form "F:01:P:" plus the exception message, a newline, "MF:",
                // the method name and lcSource.
                loLdcommon.gcErrormessage = "F:01:P:" + ex.Message + Environment.NewLine + "MF:" + MethodBase.GetCurrentMethod().Name + " " + lcSource;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // lcCommandText holds the query text last assigned before the exception, so the
                // log shows which query was running. The login IP address is appended to the user
                // id without a separator.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcCommandText);
                // Any exception returns null. The out tables keep whatever they held when the
                // exception was thrown.
                return null;

            }
            finally
            {
                // This runs after every return, including the early ones. It disposes the last
                // adapter and the connection and sets both fields to null, so the shared object
                // holds neither afterwards.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }

        /// <summary>
        /// This prepares an adapter for Fill. It releases the adapter previously stored on the
        /// shared object and binds the session values for any of the three placeholders that appear
        /// in the query text.
        /// </summary>
        private static OracleDataAdapter BindSessionParameters(OracleDataAdapter toAdapter, ldclasslibrary toLdcommon)
        {
            // The adapter of the previous query is released before the caller replaces it.
            toLdcommon.moDataadapter?.Dispose();
            // SelectCommand is the command that the OracleDataAdapter(string, connection)
            // constructor created from the query text.
            OracleCommand loCommand = toAdapter.SelectCommand;
            // Without BindByName, parameters bind by position. Binding by name lets one parameter
            // serve a placeholder that repeats, such as :FIRMNUMBER appearing four times in the
            // settlement query.
            loCommand.BindByName = true;
            // This is a plain substring test. Only placeholders found in the text get a parameter,
            // each added once and passed as a Varchar2 string from the shared object.
            if (loCommand.CommandText.Contains(":FIRMNUMBER"))
            {
                loCommand.Parameters.Add("FIRMNUMBER", OracleDbType.Varchar2).Value = toLdcommon.gcFirmnumber;
            }
            if (loCommand.CommandText.Contains(":USERID"))
            {
                loCommand.Parameters.Add("USERID", OracleDbType.Varchar2).Value = toLdcommon.gcUserid;
            }
            if (loCommand.CommandText.Contains(":FINANCIALYEAR"))
            {
                loCommand.Parameters.Add("FINANCIALYEAR", OracleDbType.Varchar2).Value = toLdcommon.gcFinancialyear;
            }
            return toAdapter;
        }

    }
}
