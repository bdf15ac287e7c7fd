/*
 * Builds an Oracle ageing query over ledger detail rows, fills a DataTable with the result, and
 * then reshapes its pay buckets in memory. The query joins those rows to contract, account-year
 * and scrip tables. Debtcredanalysis first checks the shared connection and the firm filter. It
 * then turns the Ldcommon session's branch and sub-broker settings into SQL filter text, and
 * derives bucket cut-off dates from the transaction date and six day counts. The absolute angle
 * selection picks one of three query shapes, and the data criteria picks payable ("A") or
 * receivable rules for both the SQL and the row pass. Ldcommon is shared state: its connection,
 * adapter and message fields are read and written here, and the caller's method name decides
 * whether the connection survives.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Ageing
{
    public partial class Ageingdetails : BLL.BllDisposable
    {
        /// <summary>
        /// Doubles every single quote so that a value can sit inside a SQL string literal; for
        /// example AB'C becomes AB''C. A null value comes back as null. C# string concatenation
        /// renders null as nothing, so a null session value ends up as the empty literal '' in the
        /// statements below.
        /// </summary>
        private static string SqlValue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        /// <summary>
        /// Returns the grouped bucket table, or null after writing the reason to
        /// loLdcommon.gcErrormessage. tcDatacriteria "A" selects the payable rules and "R" the
        /// receivable rules. Any other value shares the receivable SQL and cut-off steps but skips
        /// the R cleanup block. tnTotaldays1 to tnTotaldays6 are day counts back from
        /// tdTransactiondate that set the bucket edges. tnAmount is the cut-off each bucket is
        /// compared with, and tcSebiageingdate receives the six calendar edge dates as text.
        /// </summary>
        public DataTable Debtcredanalysis(int tnDatasessionid, DateTime tdTransactiondate , string tcDatacriteria, int tnTotaldays1 , int tnTotaldays2,
            int tnTotaldays3 , string tcDbfalias, int tnAngleselection, double tnAmount , string tcBackend, int tnIgnorefirmnumber, string tcMainstring ,
            string tcSubstring, int tnTotaldays4, int tnTotaldays5, int tnTotaldays6, string tcFirmfilter, Ldcommon.ldclasslibrary loLdcommon , out string tcSebiageingdate)
        {
            // Declared before the try so that the catch block can hand the statement that was
            // being built or run to the error log.
            string lcSqlstatement = string.Empty;
            // Set first so that every early return and the catch leave the out value null. It is
            // only filled once the cut-off dates have been computed.
            tcSebiageingdate = null;
            try
            {
                // The queries run on the connection already held by loLdcommon. This method never
                // opens it, so the caller must open it first. When it is not open the method
                // returns null without closing anything, and the finally block still disposes the
                // connection unless the caller is one of the two overview methods named there.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Unable to connect to server...";
                    return null;
                }

                // Refuses to run when a 32-bit process is hosted on a 64-bit operating system. A
                // 64-bit process, or a 32-bit process on a 32-bit system, passes this check. The
                // connection is closed before the null return.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "This utility will not work under 32-Bit Operating System. Please install 64-Bit version of Oracle Utility Software or make sure that this file is installed under 64-Bit Operating System.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                // With tnIgnorefirmnumber equal to 1, the queries match firms through tcFirmfilter
                // instead of the session firm number. An empty or null filter is therefore
                // rejected here; without it, the firm condition appended to the WHERE clause would
                // end right after the column name.
                if (tnIgnorefirmnumber == 1)
                {
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        loLdcommon.gcErrormessage = "Mandatory to pass firmnumber filter as company account are ignored while generating data for debtors or creditors report ...";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                 //--	 Build filter for user and home offices.
                string lcSubbranchfilter = string.Empty;
                // Both filters start empty. A branch id that does not start with "O", or the id
                // "FJ02" itself, therefore adds no branch or sub-broker condition to any of the
                // queries.
                string lcSubbranchcodefilter = string.Empty;

                // Substring(0,1) needs at least one character. An empty or null gcBranchid throws
                // here, and the catch turns that into a logged error and a null result.
                if (loLdcommon.gcBranchid.Substring(0,1) == "O")
                { // Treasury Loggedin
                   // if FJ02
                    if (loLdcommon.gcBranchid != "FJ02")
                    {
                        // With gnSubho equal to 1, the filters come from the gaSubbranchho and
                        // gaSubbranchcode arrays. Any other value gives the single DATADEALER
                        // comparison on the session branch code in the else branch further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Subho Login
                            //--	 Build branch filter for Subho
                            int i;

                            // Lists of 75 entries or fewer become an explicit branchcode IN list,
                            // and so does a list of any length when gnIndividuallogin is 1. Longer
                            // lists for other logins take the else path instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcSubbranchfilter = " AND branchcode in ( ";
                                // Each entry is escaped, quoted and followed by a comma until a
                                // blank entry follows. For {"B1", "B2", ""}, B1 is followed by the
                                // non-blank B2, so a comma is added. B2 is followed by a blank, so
                                // ")" closes the list and the loop breaks. The text becomes " AND
                                // branchcode in (  'B1' , 'B2' )". For {"B1", "B2"} the loop runs
                                // out without a blank, and the check after the loop supplies the
                                // ")".
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcSubbranchfilter = lcSubbranchfilter + " '" + SqlValue(loLdcommon.gaSubbranchho[i]) + "' ";
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        // Trim makes an entry of only spaces count as blank too.
                                        // Such an entry ends the list, and any entries after it
                                        // are ignored.
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchfilter += ",";
                                        }
                                        else
                                        {
                                            lcSubbranchfilter += ")";
                                            break;
                                        }
                                    }
                                }
                                // A list that no blank entry ended is closed here; an empty one
                                // matches no branch.
                                if (!lcSubbranchfilter.EndsWith(")"))
                                {
                                    lcSubbranchfilter += loLdcommon.gaSubbranchho.Length == 0 ? "NULL)" : ")";
                                }
                            }
                            else
                            {
                                lcSubbranchfilter = "(";
                                lcSubbranchfilter = lcSubbranchfilter + " userid = '" + SqlValue(loLdcommon.gcFirmnumber) + "' and userlogin = '" + SqlValue(loLdcommon.gcUserid) + "')";
                                lcSubbranchfilter = lcSubbranchfilter + " or (branchcode in (";
                            }

                            // Any one of seven flags enables the sub-broker code filter. Inside
                            // the loop, the first set flag chooses the compared column, in this
                            // order: family, sub-family, dealer, current dealer, team leader,
                            // introducer. When only gnRelationshipfilter is set, the comparison
                            // falls through to B.SB_GROUPCODE. Every choice compares a column on
                            // alias B, which each query below binds to actlite.cntdetails. The
                            // non-short-circuit | evaluates all seven flags, which gives the same
                            // result here as ||.
                            if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 |
                                loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1)
                            {
                                lcSubbranchcodefilter += " AND ( ";
                                // The codes are joined with OR inside one parenthesised group that
                                // is appended with AND. Take the family flag and codes {"C1",
                                // "C2"}. The first pass adds " B.FAMILYHEAD = 'C1' " and then " OR
                                // ", because C2 is not blank. The second pass adds the C2
                                // comparison, and the closing check below adds ")". The result is
                                // " AND (  B.FAMILYHEAD = 'C1'  OR  B.FAMILYHEAD = 'C2' )". The
                                // flags do not change during the loop, so every entry is compared
                                // with the same column.
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    //FOr SubBrokers - Family code
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        // Each code is passed through SqlValue before quoting, so
                                        // a code containing a quote still yields a well-formed
                                        // literal.
                                        lcSubbranchcodefilter = lcSubbranchcodefilter + " B.FAMILYHEAD = '" + SqlValue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        //FOr SubBrokers - SubFamily code
                                        lcSubbranchcodefilter = lcSubbranchcodefilter + " B.SUBHEADCODE = '" + SqlValue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        //-----Div
                                        lcSubbranchcodefilter = lcSubbranchcodefilter + " B.BRANCHCODE = '" + SqlValue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        //----As On Date
                                        lcSubbranchcodefilter = lcSubbranchcodefilter + " B.curbranchcode = '" + SqlValue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        //-----Div
                                        lcSubbranchcodefilter = lcSubbranchcodefilter + " B.SUBTRADERNAME = '" + SqlValue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        //-----Div
                                        lcSubbranchcodefilter = lcSubbranchcodefilter + " B.introducer = '" + SqlValue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                    }
                                    else
                                    {
                                        //----SB_GROUPCODE
                                        lcSubbranchcodefilter = lcSubbranchcodefilter + " B.SB_GROUPCODE = '" + SqlValue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                    }

                                    // As with the branch list, a blank next entry closes the group
                                    // and stops the loop. On the last entry nothing is appended
                                    // here.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchcodefilter += " OR ";
                                        }
                                        else
                                        {
                                            lcSubbranchcodefilter += ")";
                                            break;
                                        }
                                    }
                                 }
                                // Closes the group when the array ran out without a blank entry.
                                // If a blank entry already closed it, the text ends with ")" and
                                // nothing more is added.
                                if (!lcSubbranchcodefilter.EndsWith(")"))
                                {
                                    lcSubbranchcodefilter += ")";
                                }
                            }
                        }
                        else
                        {
                            // Users of an "O" branch id other than FJ02 who are not Subho logins
                            // are limited to rows whose DATADEALER equals their own session branch
                            // code.
                            lcSubbranchfilter = "  AND DATADEALER = '" + SqlValue(loLdcommon.gcBranchcode) + "'";
                        }
                    }
                }

                // Filled by the main query after the switch and returned to the caller once the
                // row pass and the deletions are done.
                DataTable loDatatable = new DataTable();

                // The day after the transaction date is the upper bound. The WHERE clauses compare
                // each row date against it with <=. rec0 counts rows strictly before it, which is
                // every row dated up to and including the transaction date.
                DateTime ldDate = tdTransactiondate.AddDays(1);
                // ldDate1 to ldDate6 lie tnTotaldays1 to tnTotaldays6 days before the transaction
                // date and are the cut-offs of the pay columns. A pay column counts only rows
                // strictly before its date, so with tnTotaldays1 = 30, pay0 covers rows 31 or more
                // days old. A day count of 0 puts the cut-off on the transaction date itself. A
                // negative count moves it after that date.
                DateTime ldDate1 = (tdTransactiondate.AddDays(tnTotaldays1 * -1));
                DateTime ldDate2 = (tdTransactiondate.AddDays(tnTotaldays2 * -1));
                DateTime ldDate3 = tdTransactiondate.AddDays(tnTotaldays3 * -1);
                DateTime ldDate4 = (tdTransactiondate.AddDays(tnTotaldays4 * -1));
                DateTime ldDate5 = (tdTransactiondate.AddDays(tnTotaldays5 * -1));
                DateTime ldDate6 = tdTransactiondate.AddDays(tnTotaldays6 * -1);

                // ldDate7 to ldDate12 are the same cut-offs moved one day later, and they feed
                // rec1 to rec6. With tnTotaldays1 = 30, ldDate7 is 29 days before the transaction
                // date. rec1 therefore counts rows 30 or more days old, one day more than pay0
                // covers for the same day count.
                DateTime ldDate7 = tdTransactiondate.AddDays(tnTotaldays1 * -1).AddDays(1);
                DateTime ldDate8 = tdTransactiondate.AddDays(tnTotaldays2 * -1).AddDays(1);
                DateTime ldDate9 = tdTransactiondate.AddDays(tnTotaldays3 * -1).AddDays(1);
                DateTime ldDate10 = tdTransactiondate.AddDays(tnTotaldays4 * -1).AddDays(1);
                DateTime ldDate11 = tdTransactiondate.AddDays(tnTotaldays5 * -1).AddDays(1);
                DateTime ldDate12 = tdTransactiondate.AddDays(tnTotaldays6 * -1).AddDays(1);

                // The out text lists ldDate1 to ldDate6 in order, each followed by " - ", so it
                // ends with a trailing separator. In a .NET custom format, "/" is the current
                // culture's date separator and "MMM" its abbreviated month name, so this text and
                // every SQL date literal below depend on the thread culture. The string is built
                // before the angle 2 lookup, so it always shows the calendar-based ldDate1.
                tcSebiageingdate = ldDate1.ToString("dd/MMM/yyyy") + " - " + ldDate2.ToString("dd/MMM/yyyy") + " - " + ldDate3.ToString("dd/MMM/yyyy") + " - " + ldDate4.ToString("dd/MMM/yyyy") + " - " + ldDate5.ToString("dd/MMM/yyyy") + " - " + ldDate6.ToString("dd/MMM/yyyy") + " - ";

                // Only a value of exactly 2 runs this trading-date lookup. A value of -2 also
                // reaches case 2 of the switch through Math.Abs, but it keeps the calendar
                // cut-offs computed above.
                if (tnAngleselection == 2)
                {
                    lcSqlstatement = string.Empty;
                    DataTable ldataTable = new DataTable();
                    //Shifting the account lite
                    lcSqlstatement = "SELECT ENDDATE,FINANCIALYEAR ";
                    lcSqlstatement += "FROM account.account ";
                    lcSqlstatement = lcSqlstatement + "WHERE FIRMNUMBER = '" + SqlValue(loLdcommon.gcFirmnumber) + "' ";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                    // Reads every account row for the session firm; only the first row's
                    // FINANCIALYEAR is used below.
                    loLdcommon.moDataadapter.Fill(ldataTable);
                    // A firm with no account row ends the call with a null result and a message
                    // naming the firm. The connection is closed first, and the finally block may
                    // then dispose it.
                    if (ldataTable.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "Financial year data not present for the firm " + loLdcommon.gcFirmnumber + ".";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }

                    // Convert.ToInt16 throws on a null FINANCIALYEAR or on a value outside the
                    // Int16 range, and the catch then returns null.
                    Int16 lnFinancialyear = Convert.ToInt16(ldataTable.Rows[0]["FINANCIALYEAR"]);

                    DataTable ldataTable2 = new DataTable();
                    lcSqlstatement = string.Empty;

                    // Collects distinct transaction dates for the firm from the ledger detail
                    // table, up to the transaction date. Only the date is selected, so DISTINCT
                    // folds any repeats that the join to account.account produces for the same
                    // date.
                    lcSqlstatement += " SELECT DISTINCT(A.TRANSACTIONDATE) AS TRANSACTIONDATE";
                    lcSqlstatement += " FROM actlite.ACCDETAILS A";
                    lcSqlstatement += " LEFT OUTER JOIN account.ACCOUNT B ON A.FINANCIALYEAR = B.FINANCIALYEAR  AND A.FIRMNUMBER = B.FIRMNUMBER";
                    lcSqlstatement += "  ";
                    lcSqlstatement = lcSqlstatement + " WHERE A.FIRMNUMBER = '" + SqlValue(loLdcommon.gcFirmnumber) + "' ";
                    if (lnFinancialyear == 1)
                    {
                        lcSqlstatement += "  ";
                        lcSqlstatement += "   ";
                    }
                    else
                    {
                        lcSqlstatement += "    ";
                        lcSqlstatement += "     ";
                    }
                    lcSqlstatement += "  ";
                    // Here the transaction date is compared as a text literal in the
                    // culture-dependent dd/MMM/yyyy form, with no to_date mask of its own.
                    lcSqlstatement = lcSqlstatement + " AND A.TRANSACTIONDATE <= '" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'";
                    lcSqlstatement += "  ";
                    // The clause reads "AND ROWNUM < 31" when tnTotaldays1 is 30. Oracle applies
                    // ROWNUM in the WHERE step, before DISTINCT, so at most 30 joined rows are
                    // read and at most 30 distinct dates come back. A tnTotaldays1 of 0 gives
                    // ROWNUM < 1, which returns no rows.
                    lcSqlstatement = lcSqlstatement + " AND ROWNUM < " + (tnTotaldays1 + 1).ToString() + " ";

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldataTable2);

                    // When any date comes back, the first row in the order the database returns
                    // them replaces ldDate1, and ldDate7 becomes the day after it. Case 2 uses
                    // only ldDate, ldDate7 and ldDate1, so this lookup sets both of its bucket
                    // edges. With no rows, both dates keep their calendar values.
                    if (ldataTable2.Rows.Count != 0)
                    {
                        ldDate7 = Convert.ToDateTime(ldataTable2.Rows[0]["TRANSACTIONDATE"]).AddDays(1);
                        ldDate1 = Convert.ToDateTime(ldataTable2.Rows[0]["TRANSACTIONDATE"]);
                    }

                    lcSqlstatement = string.Empty;
                    // Both lookup tables are released here; only the two dates carry on into the
                    // main query.
                    ldataTable?.Dispose();
                    ldataTable = null;
                    ldataTable2?.Dispose();
                    ldataTable2 = null;
                }

                // Stays empty, so it adds nothing where it is concatenated into each WHERE clause.
                string lcQuickpickcriteria = "";

                string lcDatacriteria;
                // The criteria text completes the "(CASE" that each pay column opens and is
                // followed by "END". "A" gives CASE WHEN PAY>0 THEN PAY ELSE 0 END, which sums
                // only positive PAY amounts. Any other value sums PAY, negative amounts included,
                // on rows where REC or PAY is positive. A null PAY adds nothing to the sum in
                // either form. Trim() on a null tcDatacriteria throws, and the catch then returns
                // null.
                if (tcDatacriteria.Trim() == "A")
                {
                    lcDatacriteria = "WHEN PAY>0 THEN PAY ELSE 0 ";
                }
                else
                {
                    lcDatacriteria = "WHEN (REC>0 OR PAY>0) THEN PAY ELSE 0 ";
                }

                // The sign of tnAngleselection is dropped here, so -1, -2 and -3 pick the same
                // query shapes as 1, 2 and 3. Any other value matches no case and leaves
                // lcSqlstatement empty when it reaches the fill below. Cases 1 and 3 group by
                // account and scrip code; case 2 groups by account and scrip name.
                switch (Math.Abs(tnAngleselection))
                {
                    //--Client
                    case 1:
                        // Only 0 selects the session firm. Any other value builds the condition
                        // from tcFirmfilter, which the check above tested for emptiness only when
                        // the flag is exactly 1. Every FIRMNUMBER inside the filter text is
                        // rewritten to J.FIRMNUMBER, and the column name is put in front. So "IN
                        // ('F01','F02')" becomes "  AND J.FIRMNUMBER IN ('F01','F02') ". A null
                        // filter with a flag other than 0 or 1 makes Replace throw, and the catch
                        // returns null.
                        string lcSubfirmfilter = tnIgnorefirmnumber == 0 ? " AND J.FIRMNUMBER = '" + SqlValue(loLdcommon.gcFirmnumber) + "' " :
                                                "  AND J.FIRMNUMBER " + tcFirmfilter.Replace("FIRMNUMBER", "J.FIRMNUMBER") + " ";
                        if (tnIgnorefirmnumber == 0)
                        {
                            // The firm-specific client query selects scrip code before the derived
                            // scrip group. The query in the else branch has the same columns with
                            // these two swapped, so only lookups by column name see the same
                            // layout from both branches.
                            lcSqlstatement = "      SELECT ";
                            lcSqlstatement += "J.firmnumber,\t ";
                            lcSqlstatement += "      B.billingaccount,\t ";
                            lcSqlstatement += "      D.scripcode,\t ";
                            lcSqlstatement += "      CASE\t ";
                            // Scrip groups E and D map to DERIVATIVES, and M, S, Z, B, T and Y map
                            // to SHARES. Every other group becomes MUTUALFUNDS, including the null
                            // that appears when the left join finds no scrip row.
                            lcSqlstatement += "         WHEN D.scripgroup IN ('E', 'D') THEN ('DERIVATIVES')\t ";
                            lcSqlstatement += "         WHEN D.scripgroup IN ('M', 'S', 'Z', 'B', 'T', 'Y') THEN ('SHARES')\t ";
                            lcSqlstatement += "         ELSE 'MUTUALFUNDS'\t ";
                            lcSqlstatement += "      END as scripgroup,\t ";
                            lcSqlstatement += "      exchange, segment,\t ";
                            lcSqlstatement += "      SUM(\t ";

                            // Each bucket column is SUM(DECODE(SIGN(row date - cut-off), -1,
                            // amount, 0)). A row adds its amount only when its date is strictly
                            // before the cut-off; otherwise it adds 0. rec0 uses the day after the
                            // transaction date, so it is the receipt total up to and including
                            // that date, with null REC values counted as 0.
                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec0,\t ";
                            lcSqlstatement += "      SUM(\t ";

                            // rec1 to rec6 repeat this pattern with ldDate7 to ldDate12, so each
                            // is the cumulative receipt total for rows at least tnTotaldays1 to
                            // tnTotaldays6 days old. With tnTotaldays2 = 60, ldDate8 is 59 days
                            // back, so rec2 counts rows dated 60 or more days before the
                            // transaction date.
                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate7.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec1,\t ";
                            lcSqlstatement += "      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate8.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec2,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate9.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec3,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate10.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec4,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate11.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec5,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate12.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec6,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            // pay0 to pay5 use ldDate1 to ldDate6 and sum the criteria amount
                            // chosen above. Each cut-off is one day earlier than the rec column
                            // built from the same day count. With tnTotaldays1 = 30, pay0 counts
                            // rows 31 or more days old, while rec0 counts every row up to the
                            // transaction date. The row pass later combines PAY0 with REC0, PAY1
                            // with REC1, and so on.
                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate1.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            // Inserting the criteria text here completes CASE ... END. Changing
                            // its WHEN clause changes all six pay columns of every query at once.
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay0,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate2.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay1,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate3.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay2,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate4.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t  ";
                            lcSqlstatement += "            )\t ";
                            lcSqlstatement += "AS pay3,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate5.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay4,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate6.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay5,\t ";
                            lcSqlstatement += "      b.broker_exc\t ";

                            // Ledger rows (alias A) join contract details (B) on broker exchange,
                            // instrument type and trade code. They join account rows (J) on firm
                            // number and B's financial year. Scrip details (D) are a left join, so
                            // rows without a scrip match stay, with null scrip fields. The firm
                            // condition built above is appended directly after the date bound.
                            lcSqlstatement += "      FROM actlite.accdetails a inner join actlite.cntdetails b ON A.broker_exc = B.broker_exc AND a.instrumenttype = B.instrumenttype AND A.tradecode = B.tradecode " +
                                              "inner join account.account j ON a.firmnumber = j.firmnumber AND j.financialyear = B.financialyear " +
                                              "LEFT OUTER JOIN basexpressmain.SCRIPDETAILS D ON A.instrumenttype = D.instrumenttype AND A.broker_exc = D.broker_exc AND A.tradecode = D.tradecode " +
                                              "WHERE to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') <= to_date('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')  " + lcSubfirmfilter;
                            // gnFinancialyear is appended as plain number text, so a.FINANCIALYEAR
                            // is compared with a numeric literal rather than a quoted one.
                            lcSqlstatement += "      and a.FINANCIALYEAR = " + loLdcommon.gnFinancialyear + "  ";
                            // These fragments are appended unchanged and in this order, so each
                            // must already be valid SQL at this point. tcMainstring and
                            // tcSubstring come from the caller. lcSubbranchfilter and
                            // lcSubbranchcodefilter come from the session settings above, and
                            // their IN-list, DATADEALER and code-group forms each begin with AND.
                            lcSqlstatement += lcQuickpickcriteria + tcMainstring + tcSubstring + lcSubbranchfilter + lcSubbranchcodefilter + "  ";
                            // Keeps only firms whose number starts with F or P, and drops broker
                            // exchange codes starting with P. B.INSTRUMENTTYPE <> 'CASH' is not
                            // true for a null instrument type, so contract rows with a null
                            // instrument type are dropped here as well as CASH rows.
                            lcSqlstatement += "      AND SUBSTR(J.FIRMNUMBER,1,1) IN ('F','P') ";
                            lcSqlstatement += "      AND SUBSTR(B.BROKER_EXC,1,1) <> 'P' ";
                            lcSqlstatement += "      AND B.INSTRUMENTTYPE <> 'CASH' ";
                            // nvl turns a null billing account into 'X', which sorts above a
                            // single space, so null billing accounts pass this test along with
                            // non-blank ones.
                            lcSqlstatement += "      AND nvl(B.BILLINGACCOUNT, 'X') > ' '\t ";
                            lcSqlstatement += "      AND B.LEDGERAMOUNT <> 0\t ";
                            lcSqlstatement += "      AND B.LEDGERAMOUNT IS NOT NULL\t ";
                            // Grouping uses the raw D.SCRIPGROUP, not the derived label. Two raw
                            // groups that map to the same label, such as M and S, therefore give
                            // two rows that both read SHARES.
                            lcSqlstatement += "      GROUP BY ";
                            lcSqlstatement += "J.FIRMNUMBER, ";
                            lcSqlstatement += "B.BILLINGACCOUNT, ";
                            lcSqlstatement += "D.SCRIPCODE, ";
                            lcSqlstatement += "D.SCRIPGROUP, ";
                            lcSqlstatement += "D.EXCHANGE, ";
                            lcSqlstatement += "D.SEGMENT, ";
                            lcSqlstatement += "B.BROKER_EXC\t ";
                            lcSqlstatement += "  ";
                            lcSqlstatement += "   ";
                        }
                        else
                        {
                            // Used when firms come from tcFirmfilter. The nested CASE gives the
                            // same three labels as the single CASE above, and the joins, filters
                            // and grouping match the firm-specific query.
                            lcSqlstatement = "      SELECT ";
                            lcSqlstatement += "J.firmnumber,\t ";
                            lcSqlstatement += "      B.billingaccount, \t";
                            lcSqlstatement += "      CASE \t";
                            lcSqlstatement += "         WHEN D.scripgroup IN ('E', 'D') THEN ('DERIVATIVES') \t";
                            lcSqlstatement += "         ELSE \t";
                            lcSqlstatement += "      CASE \t";
                            lcSqlstatement += "         WHEN D.scripgroup IN ('M', 'S', 'Z', 'B', 'T', 'Y') THEN ('SHARES') \t";
                            lcSqlstatement += "         ELSE \t";
                            lcSqlstatement += "      'MUTUALFUNDS' END END as scripgroup, \t";
                            lcSqlstatement += "      D.scripcode, \t";
                            lcSqlstatement += "      D.exchange, \t";
                            lcSqlstatement += "      D.segment, \t";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec0,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate7.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec1,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate8.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec2,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate9.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec3,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate10.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec4,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate11.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec5,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date('" + ldDate12.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS rec6,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate1.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay0,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate2.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay1,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate3.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay2,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate4.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay3,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate5.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay4,\t ";
                            lcSqlstatement += "      \t      SUM(\t ";

                            lcSqlstatement += "            DECODE(SIGN(to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') - to_date( '" + ldDate6.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                            lcSqlstatement += lcDatacriteria + "  ";
                            lcSqlstatement += "                    END), 0)\t ";
                            lcSqlstatement += "            ) ";
                            lcSqlstatement += "AS pay5,\t  ";
                            lcSqlstatement += "  \t";
                            lcSqlstatement += "      b.broker_exc  ";

                            lcSqlstatement += "      FROM actlite.accdetails a inner join actlite.cntdetails b ON A.broker_exc = B.broker_exc AND a.instrumenttype = B.instrumenttype AND A.tradecode = B.tradecode " +
                                              "inner join account.account j ON a.firmnumber = j.firmnumber AND j.financialyear = B.financialyear " +
                                              "LEFT OUTER JOIN basexpressmain.SCRIPDETAILS D ON A.instrumenttype = D.instrumenttype AND A.broker_exc = D.broker_exc AND A.tradecode = D.tradecode " +
                                              "WHERE to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') <= to_date('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')  " + lcSubfirmfilter;
                            lcSqlstatement += "      and a.FINANCIALYEAR = " + loLdcommon.gnFinancialyear + "  ";
                            lcSqlstatement += lcQuickpickcriteria + tcMainstring + tcSubstring + lcSubbranchfilter + lcSubbranchcodefilter + "  ";
                            lcSqlstatement += "      AND SUBSTR(J.FIRMNUMBER,1,1) IN ('F','P')\t ";
                            lcSqlstatement += "      AND SUBSTR(B.BROKER_EXC,1,1) <> 'P'\t ";
                            lcSqlstatement += "      AND B.INSTRUMENTTYPE <> 'CASH'\t ";
                            lcSqlstatement += "      AND nvl(B.BILLINGACCOUNT, 'X') > ' '  ";
                            lcSqlstatement += "      AND B.LEDGERAMOUNT <> 0\t ";
                            lcSqlstatement += "      AND B.LEDGERAMOUNT IS NOT NULL  ";
                            lcSqlstatement += "      GROUP BY J.FIRMNUMBER, B.BILLINGACCOUNT, D.SCRIPCODE, D.SCRIPGROUP, D.EXCHANGE, D.SEGMENT, B.BROKER_EXC\t ";
                        }

                        break;
                    case 2:
                        // Case 2 puts the firm condition on the ledger alias A instead of J. The
                        // join still requires J.FIRMNUMBER to equal A.FIRMNUMBER, so both forms
                        // select the same firms.
                        string lcSubfirmfilter1 = tnIgnorefirmnumber == 0 ? " AND A.FIRMNUMBER = '" + SqlValue(loLdcommon.gcFirmnumber) + "' " :
                                                "  AND A.FIRMNUMBER " + tcFirmfilter.Replace("FIRMNUMBER", "A.FIRMNUMBER") + " ";

                        // Case 2 returns the raw scrip name, group, exchange and segment without
                        // the label mapping, and computes only two buckets: rec1 and pay1. rec0,
                        // pay0 and pay2 to pay5 are the constant 0. rec2 to rec6 are not selected,
                        // and the row pass reads them only for angles 1 and 3.
                        lcSqlstatement += "      SELECT A.firmnumber,";
                        lcSqlstatement += "      B.billingaccount,\t ";
                        lcSqlstatement += "      c.scripname,\t ";
                        lcSqlstatement += "\t\t ";
                        lcSqlstatement += "      c.scripgroup,\t ";
                        lcSqlstatement += "      c.exchange,\t ";
                        lcSqlstatement += "      c.segment,";
                        lcSqlstatement += "\t\t  ";
                        lcSqlstatement += "      0 AS rec0,\t ";
                        lcSqlstatement += "      SUM(\t  ";

                        // rec1 here is the receipt total for rows before ldDate7. After the angle
                        // 2 lookup, ldDate7 is the day after the first returned trading date.
                        // Otherwise it is tnTotaldays1 - 1 days before the transaction date.
                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate7.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec1,\t ";
                        lcSqlstatement += "      SUM(\t  ";

                        // pay1 in case 2 uses ldDate1, the same cut-off that pay0 uses in cases 1
                        // and 3, and sums the criteria amount for rows strictly before it.
                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate1.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay1,\t  ";
                        // Because these columns are constant, PAY0 is 0 for every angle 2 row, and
                        // the PAYTOTAL column added after the fill equals PAY1 for these rows
                        // unless the row pass changes it.
                        lcSqlstatement += "      0 AS pay0, 0 AS pay2, 0 AS pay3, 0 AS pay4, 0 AS pay5,\t ";
                        lcSqlstatement += "      b.broker_exc  ";

                        // Same joins as case 1, with the scrip table under alias C.
                        lcSqlstatement += "      FROM actlite.ACCDETAILS A INNER JOIN actlite.CNTDETAILS B ON A.BROKER_EXC = B.BROKER_EXC AND A.INSTRUMENTTYPE = B.INSTRUMENTTYPE AND A.TRADECODE=B.TRADECODE " +
                                          "INNER JOIN account.account j ON a.firmnumber = j.firmnumber AND j.financialyear = B.financialyear " +
                                          "LEFT OUTER JOIN basexpressmain.SCRIPDETAILS C ON A.INSTRUMENTTYPE = C.INSTRUMENTTYPE AND A.BROKER_EXC = C.BROKER_EXC AND A.TRADECODE = C.TRADECODE " +
                                          "WHERE to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') <= TO_DATE('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')  " + lcSubfirmfilter1;
                        lcSqlstatement += "      and a.FINANCIALYEAR = \t" + loLdcommon.gnFinancialyear + "  ";
                        lcSqlstatement += lcQuickpickcriteria + tcMainstring + tcSubstring + lcSubbranchfilter + lcSubbranchcodefilter + "  ";
                        // nvl(B.INSTRUMENTTYPE, 'X') keeps contract rows with a null instrument
                        // type, which the plain comparison used in cases 1 and 3 drops.
                        lcSqlstatement += "      AND SUBSTR(J.FIRMNUMBER,1,1) IN ('F','P') AND SUBSTR(B.BROKER_EXC,1,1) <> 'P' AND nvl(B.INSTRUMENTTYPE, 'X') <> 'CASH' AND nvl(B.BILLINGACCOUNT, 'X') > ' ' ";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT <> 0\t ";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT IS NOT NULL  ";
                        // Grouping by scrip name rather than scrip code gives one row per account,
                        // scrip name and broker exchange.
                        lcSqlstatement += "      GROUP BY A.FIRMNUMBER, B.BILLINGACCOUNT, C.SCRIPNAME, C.SCRIPGROUP, C.EXCHANGE, C.SEGMENT, B.BROKER_EXC ";

                        break;
                    case 3:
                        // Same firm condition as case 1, on alias J, shared by all three parts of
                        // the union.
                        string lcSubfirmfilter3 = tnIgnorefirmnumber == 0 ? " AND J.FIRMNUMBER = '" + SqlValue(loLdcommon.gcFirmnumber) + "' " :
                                                "  AND J.FIRMNUMBER " + tcFirmfilter.Replace("FIRMNUMBER", "J.FIRMNUMBER") + " ";

                        // These appends add only whitespace ahead of the first SELECT.
                        lcSqlstatement += "   ";
                        lcSqlstatement += "    ";
                        lcSqlstatement += "     ";
                        lcSqlstatement += "      ";
                        lcSqlstatement += "       ";
                        lcSqlstatement += "        ";
                        lcSqlstatement += "         ";
                        lcSqlstatement += "          ";
                        lcSqlstatement += "\t";
                        lcSqlstatement += "\t ";
                        lcSqlstatement += "\t  ";
                        lcSqlstatement += "\t   ";
                        lcSqlstatement += "\t    ";
                        lcSqlstatement += "\t     ";
                        lcSqlstatement += "\t      ";
                        lcSqlstatement += "\t\t";
                        lcSqlstatement += "\t\t  ";
                        lcSqlstatement += "\t\t   ";
                        lcSqlstatement += "\t\t    ";
                        lcSqlstatement += "\t\t     ";
                        lcSqlstatement += "\t\t      ";
                        lcSqlstatement += "\t\t\t";
                        // Case 3 unions three grouped selects. Each puts DATADEALER in front of
                        // the case 1 columns and returns the raw scrip group without the label
                        // mapping. This first part filters only on a non-blank billing account and
                        // on the ledger amount. It has no firm-prefix, broker-exchange or CASH
                        // condition.
                        lcSqlstatement += "      SELECT ";
                        lcSqlstatement += "DATADEALER, J.firmnumber, B.billingaccount, D.scripcode, D.scripgroup, D.exchange, D.segment,\t ";
                        lcSqlstatement += "\t ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec0,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate7.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec1,\t ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate8.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec2,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate9.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec3,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate10.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec4,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate11.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec5,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate12.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec6,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate1.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay0,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate2.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay1,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate3.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay2,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate4.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay3,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate5.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay4,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate6.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay5,\t  ";
                        lcSqlstatement += "   \t";
                        lcSqlstatement += "      b.broker_exc \t";

                        lcSqlstatement += "      FROM actlite.accdetails a inner join actlite.cntdetails b ON A.broker_exc = B.broker_exc AND a.instrumenttype = B.instrumenttype AND A.tradecode = B.tradecode " +
                                          "inner join account.account j ON a.firmnumber = j.firmnumber AND j.financialyear = B.financialyear " +
                                          "LEFT OUTER JOIN basexpressmain.SCRIPDETAILS D ON A.instrumenttype = D.instrumenttype AND A.broker_exc = D.broker_exc AND A.tradecode = D.tradecode " +
                                          "WHERE to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') <= to_date('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')  " + lcSubfirmfilter3;
                        lcSqlstatement += "      and a.FINANCIALYEAR = " + loLdcommon.gnFinancialyear + "  ";
                        lcSqlstatement += lcQuickpickcriteria + tcMainstring + tcSubstring + lcSubbranchfilter + lcSubbranchcodefilter + "  ";
                        lcSqlstatement += "      AND nvl(B.BILLINGACCOUNT, 'X') > ' '\t ";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT <> 0\t ";
                        lcSqlstatement += "  \t";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT IS NOT NULL  ";
                        lcSqlstatement += "      GROUP BY DATADEALER, J.FIRMNUMBER, B.BILLINGACCOUNT, D.SCRIPCODE, D.SCRIPGROUP, D.EXCHANGE, D.SEGMENT, B.BROKER_EXC ";
                        // UNION ALL keeps every row from each part. A group that passes the
                        // filters of more than one part therefore appears once for each such part
                        // in the result.
                        lcSqlstatement += "      UNION ALL ";

                        lcSqlstatement += "      SELECT ";
                        lcSqlstatement += "DATADEALER, J.firmnumber, B.billingaccount, D.scripcode, D.scripgroup, D.exchange, D.segment, \t";
                        lcSqlstatement += "\t  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec0,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate7.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec1,\t ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate8.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec2,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate9.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec3,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate10.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec4,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate11.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec5,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate12.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec6,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate1.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay0,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate2.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay1,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate3.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay2,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate4.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay3,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate5.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay4,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate6.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay5,\t  ";
                        lcSqlstatement += "   \t";
                        lcSqlstatement += "      b.broker_exc\t  ";

                        lcSqlstatement += "      FROM actlite.accdetails a inner join actlite.cntdetails b ON A.broker_exc = B.broker_exc AND a.instrumenttype = B.instrumenttype AND A.tradecode = B.tradecode " +
                                          "inner join account.account j ON a.firmnumber = j.firmnumber AND j.financialyear = B.financialyear " +
                                          "LEFT OUTER JOIN basexpressmain.SCRIPDETAILS D ON A.instrumenttype = D.instrumenttype AND A.broker_exc = D.broker_exc AND A.tradecode = D.tradecode " +
                                          "WHERE to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') <= to_date('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')  " + lcSubfirmfilter3;
                        lcSqlstatement += "      and a.FINANCIALYEAR = " + loLdcommon.gnFinancialyear + "  ";
                        lcSqlstatement += lcQuickpickcriteria + tcMainstring + tcSubstring + lcSubbranchfilter + lcSubbranchcodefilter + "  ";
                        // The second part drops the billing-account test and applies the
                        // firm-prefix, broker-exchange and CASH conditions instead.
                        lcSqlstatement += "      AND SUBSTR(J.FIRMNUMBER,1,1) IN ('F','P')\t  ";
                        lcSqlstatement += "\t  ";
                        lcSqlstatement += "      AND SUBSTR(B.BROKER_EXC,1,1) <> 'P'\t ";
                        lcSqlstatement += "      AND B.INSTRUMENTTYPE <> 'CASH'  \t";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT <> 0  \t";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT IS NOT NULL  \t";
                        lcSqlstatement += "      GROUP BY DATADEALER, J.FIRMNUMBER, B.BILLINGACCOUNT, D.SCRIPCODE, D.SCRIPGROUP, D.EXCHANGE, D.SEGMENT, B.BROKER_EXC ";
                        lcSqlstatement += "      UNION ALL ";

                        lcSqlstatement += "      SELECT ";
                        lcSqlstatement += "DATADEALER, J.firmnumber, B.billingaccount, D.scripcode, D.scripgroup, D.exchange, D.segment, \t";
                        lcSqlstatement += "\t  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec0,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate7.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec1,\t ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate8.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec2,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate9.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec3,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate10.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec4,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate11.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec5,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE('" + ldDate12.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += "                    WHEN REC IS NULL THEN 0 ELSE REC\t  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS rec6,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate1.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay0,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate2.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay1,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate3.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay2,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate4.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay3,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate5.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay4,  ";
                        lcSqlstatement += "      SUM(\t  ";

                        lcSqlstatement += "            DECODE(SIGN(TO_DATE(A.TRANSACTIONDATE, 'DD/MM/YYYY') - TO_DATE( '" + ldDate6.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')),  -1, (CASE\t ";
                        lcSqlstatement += lcDatacriteria + "  ";
                        lcSqlstatement += "                    END), 0)\t  ";
                        lcSqlstatement += "            )\t ";
                        lcSqlstatement += "AS pay5,\t  ";
                        lcSqlstatement += "   \t";
                        lcSqlstatement += "      b.broker_exc\t  ";

                        lcSqlstatement += "      FROM actlite.accdetails a inner join actlite.cntdetails b ON A.broker_exc = B.broker_exc AND a.instrumenttype = B.instrumenttype AND A.tradecode = B.tradecode " +
                                          "inner join account.account j ON a.firmnumber = j.firmnumber AND j.financialyear = B.financialyear " +
                                          "LEFT OUTER JOIN basexpressmain.SCRIPDETAILS D ON A.instrumenttype = D.instrumenttype AND A.broker_exc = D.broker_exc AND A.tradecode = D.tradecode " +
                                          "WHERE to_date(A.TRANSACTIONDATE,'DD/MM/YYYY') <= to_date('" + ldDate.ToString("dd/MMM/yyyy") + "', 'DD/MM/YYYY')  " + lcSubfirmfilter3;
                        lcSqlstatement += "      and a.FINANCIALYEAR = " + loLdcommon.gnFinancialyear + "  ";
                        lcSqlstatement += lcQuickpickcriteria + tcMainstring + tcSubstring + lcSubbranchfilter + lcSubbranchcodefilter + "  ";
                        // The third part applies the same firm-prefix, broker-exchange and CASH
                        // conditions as the second. Its ledger amount tests appear twice, which
                        // does not change the rows it selects.
                        lcSqlstatement += "      AND SUBSTR(J.FIRMNUMBER,1,1) IN ('F','P')\t  ";
                        lcSqlstatement += "\t   ";
                        lcSqlstatement += "      AND SUBSTR(B.BROKER_EXC,1,1) <> 'P'\t ";
                        lcSqlstatement += "      AND B.INSTRUMENTTYPE <> 'CASH'  \t";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT <> 0  \t";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT IS NOT NULL \t ";
                        lcSqlstatement += "   \t ";
                        lcSqlstatement += "    \t ";
                        lcSqlstatement += "     \t ";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT <> 0\t ";
                        lcSqlstatement += "      AND B.LEDGERAMOUNT IS NOT NULL \t";
                        lcSqlstatement += "      GROUP BY DATADEALER, ";
                        lcSqlstatement += "J.FIRMNUMBER, ";
                        lcSqlstatement += "B.BILLINGACCOUNT, ";
                        lcSqlstatement += "D.SCRIPCODE, \t";
                        lcSqlstatement += "D.SCRIPGROUP, ";
                        lcSqlstatement += "D.EXCHANGE, ";
                        lcSqlstatement += "D.SEGMENT, ";
                        lcSqlstatement += "B.BROKER_EXC\t ";

                        break;
                }

                // A new adapter replaces the one held on loLdcommon, and Fill runs the finished
                // statement on the shared connection. An Oracle error here goes to the catch,
                // which logs this statement.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                // Oracle returns unquoted aliases in upper case, so the result columns are named
                // PAY0, REC1 and so on. Those are the names that the PAYTOTAL expression and the
                // row pass use.
                loLdcommon.moDataadapter.Fill(loDatatable);
                // PAYTOTAL follows the pay columns as the loop below changes them. An account has a
                // row for each scrip, so the table has no key.
                loDatatable.Columns.Add("PAYTOTAL", typeof(double), "PAY0+PAY1+PAY2+PAY3+PAY4+PAY5");


                // The row pass visits every row once and rewrites the PAY columns in place, in two
                // stages. First, negative or offsetting amounts are cleaned up according to the
                // criteria. Then the tnAmount cut-off zeros buckets from the first failing one
                // onwards.
                int lnRow = 0;
                while (lnRow <= loDatatable.Rows.Count - 1)
                {
                    // Payable criteria: a negative PAY0 is reset to 0 for every angle. PAY1 to
                    // PAY5 are reset only for angle 1; for angle 3 they stay as the query returned
                    // them.
                    if (tcDatacriteria.Trim() == "A")
                    {
                        //--Pay Only
                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) < 0)
                        {
                            loDatatable.Rows[lnRow]["PAY0"] = 0;
                        }

                        if (Math.Abs(tnAngleselection) == 1) //--client
                        {
                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) < 0)
                            {
                                loDatatable.Rows[lnRow]["PAY1"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) < 0)
                            {
                                loDatatable.Rows[lnRow]["PAY2"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) < 0)
                            {
                                loDatatable.Rows[lnRow]["PAY3"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) < 0)
                            {
                                loDatatable.Rows[lnRow]["PAY4"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) < 0)
                            {
                                loDatatable.Rows[lnRow]["PAY5"] = 0;
                            }
                        }

                        // A negative receipt total is netted into a positive PAY0. With PAY0 = 500
                        // and REC0 = -200, PAY0 becomes 300. With REC0 = -700 it becomes -200,
                        // which the tnAmount step below sets to 0 whenever tnAmount is above -200.
                        // A zero or positive REC0, or a PAY0 of 0 or less, leaves PAY0 unchanged.
                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC0"]) < 0)
                        {
                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) > 0
                            ) //--if transaction was payment but it has become -ve due to payment receipt outside the range. Changes done on Jul-19-07
                            {
                                loDatatable.Rows[lnRow]["PAY0"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) +
                                                                  Convert.ToDouble(loDatatable.Rows[lnRow]["REC0"]);
                            }
                        }

                        // Angles 1 and 3 apply the same netting to PAY1 through PAY5 with REC1
                        // through REC5. Angle 2 skips it, and its query selects no REC2 to REC6
                        // columns for these reads to find.
                        if (Math.Abs(tnAngleselection) == 1 | Math.Abs(tnAngleselection) == 3)
                        {
                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC1"]) < 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) > 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY1"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) +
                                                                      Convert.ToDouble(loDatatable.Rows[lnRow]["REC1"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC2"]) < 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) > 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY2"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) +
                                                                      Convert.ToDouble(loDatatable.Rows[lnRow]["REC2"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC3"]) < 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) > 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY3"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) +
                                                                      Convert.ToDouble(loDatatable.Rows[lnRow]["REC3"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC4"]) < 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) > 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY4"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) +
                                                                      Convert.ToDouble(loDatatable.Rows[lnRow]["REC4"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC5"]) < 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) > 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY5"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) +
                                                                      Convert.ToDouble(loDatatable.Rows[lnRow]["REC5"]);
                                }
                            }
                        }
                    }
                    else if (tcDatacriteria.Trim() == "R")
                    {
                        //--Rec Only
                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) > 0)
                        {
                            // Receivable criteria: every positive PAY column, PAY0 through PAY5,
                            // is reset to 0 for all angles. That includes the constant columns of
                            // angle 2, which are already 0. Criteria other than "A" and "R" skip
                            // both cleanup blocks and go straight to the cut-off stage.
                            loDatatable.Rows[lnRow]["PAY0"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) > 0)
                        {
                            loDatatable.Rows[lnRow]["PAY1"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) > 0)
                        {
                            loDatatable.Rows[lnRow]["PAY2"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) > 0)
                        {
                            loDatatable.Rows[lnRow]["PAY3"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) > 0)
                        {
                            loDatatable.Rows[lnRow]["PAY4"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) > 0)
                        {
                            loDatatable.Rows[lnRow]["PAY5"] = 0;
                        }

                        // A positive receipt total is netted into a negative PAY0. With PAY0 =
                        // -800 and REC0 = 300, PAY0 becomes -500. With REC0 = 1000 it becomes 200,
                        // which the receivable cut-off below zeros whenever tnAmount is under 200.
                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC0"]) > 0)
                        {
                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) < 0
                            ) //--If transaction was receivable but it became -ve due to cheque returns outside the period. Change done on Jul-19-07
                            {
                                loDatatable.Rows[lnRow]["PAY0"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) +
                                                               Convert.ToDouble(loDatatable.Rows[lnRow]["REC0"]);
                            }
                        }

                        // Angles 1 and 3 repeat this netting for PAY1 through PAY5 with REC1
                        // through REC5. Angle 2 has no REC2 to REC6 columns and skips it.
                        if (Math.Abs(tnAngleselection) == 1 | Math.Abs(tnAngleselection) == 3)
                        {
                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC1"]) > 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) < 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY1"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) +
                                                                   Convert.ToDouble(loDatatable.Rows[lnRow]["REC1"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC2"]) > 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) < 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY2"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) +
                                                                   Convert.ToDouble(loDatatable.Rows[lnRow]["REC2"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC3"]) > 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) < 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY3"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) +
                                                                   Convert.ToDouble(loDatatable.Rows[lnRow]["REC3"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC4"]) > 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) < 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY4"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) +
                                                                   Convert.ToDouble(loDatatable.Rows[lnRow]["REC4"]);
                                }
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["REC5"]) > 0)
                            {
                                if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) < 0)
                                {
                                    loDatatable.Rows[lnRow]["PAY5"] = Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) +
                                                                   Convert.ToDouble(loDatatable.Rows[lnRow]["REC5"]);
                                }
                            }
                        }
                    }

                    // The cut-off stage runs for every row after cleanup. For payables, a bucket
                    // below tnAmount is zeroed together with every later bucket. For any criteria
                    // other than "A", a bucket above tnAmount is zeroed in the same way.
                    if (tcDatacriteria.Trim() == "A") //--Pay Only
                    {
                        if (Math.Abs(tnAngleselection) == 1 | Math.Abs(tnAngleselection) == 3)
                        {
                            // Take tnAmount = 1000, PAY0 = 1500, PAY1 = 800 and PAY2 = 1200. PAY0
                            // passes. PAY1 fails and zeros PAY1 through PAY5. The later checks
                            // then see zeros that also fail, so the row ends with only PAY0 =
                            // 1500. With a positive tnAmount, all buckets after the first failing
                            // one end at 0. With tnAmount = 0, a bucket of exactly 0 passes.
                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) < tnAmount)
                            {
                                loDatatable.Rows[lnRow]["PAY0"] = 0;
                                loDatatable.Rows[lnRow]["PAY1"] = 0;
                                loDatatable.Rows[lnRow]["PAY2"] = 0;
                                loDatatable.Rows[lnRow]["PAY3"] = 0;
                                loDatatable.Rows[lnRow]["PAY4"] = 0;
                                loDatatable.Rows[lnRow]["PAY5"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) < tnAmount)
                            {
                                loDatatable.Rows[lnRow]["PAY1"] = 0;
                                loDatatable.Rows[lnRow]["PAY2"] = 0;
                                loDatatable.Rows[lnRow]["PAY3"] = 0;
                                loDatatable.Rows[lnRow]["PAY4"] = 0;
                                loDatatable.Rows[lnRow]["PAY5"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) < tnAmount)
                            {
                                loDatatable.Rows[lnRow]["PAY2"] = 0;
                                loDatatable.Rows[lnRow]["PAY3"] = 0;
                                loDatatable.Rows[lnRow]["PAY4"] = 0;
                                loDatatable.Rows[lnRow]["PAY5"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) < tnAmount)
                            {
                                loDatatable.Rows[lnRow]["PAY3"] = 0;
                                loDatatable.Rows[lnRow]["PAY4"] = 0;
                                loDatatable.Rows[lnRow]["PAY5"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) < tnAmount)
                            {
                                loDatatable.Rows[lnRow]["PAY4"] = 0;
                                loDatatable.Rows[lnRow]["PAY5"] = 0;
                            }

                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) < tnAmount)
                            {
                                loDatatable.Rows[lnRow]["PAY5"] = 0;
                            }
                        }
                        else
                        {
                            // For angle 2 only PAY0 is compared here; its PAY1 bucket is not
                            // tested against tnAmount under the payable criteria.
                            if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) < tnAmount)
                            {
                                loDatatable.Rows[lnRow]["PAY0"] = 0;
                            }
                        }
                    }
                    else //--Receipt Only
                    {
                        // Take tnAmount = -1000, PAY0 = -1500 and PAY1 = -400. PAY0 stays, while
                        // PAY1 is above the cut-off and zeros PAY1 through PAY5, leaving PAYTOTAL
                        // at -1500. This branch runs for every angle. For angle 2, whose PAY0 is
                        // 0, any tnAmount below 0 zeros PAY1 at the first check.
                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY0"]) > tnAmount)
                        {
                            loDatatable.Rows[lnRow]["PAY0"] = 0;
                            loDatatable.Rows[lnRow]["PAY1"] = 0;
                            loDatatable.Rows[lnRow]["PAY2"] = 0;
                            loDatatable.Rows[lnRow]["PAY3"] = 0;
                            loDatatable.Rows[lnRow]["PAY4"] = 0;
                            loDatatable.Rows[lnRow]["PAY5"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY1"]) > tnAmount)
                        {
                            loDatatable.Rows[lnRow]["PAY1"] = 0;
                            loDatatable.Rows[lnRow]["PAY2"] = 0;
                            loDatatable.Rows[lnRow]["PAY3"] = 0;
                            loDatatable.Rows[lnRow]["PAY4"] = 0;
                            loDatatable.Rows[lnRow]["PAY5"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY2"]) > tnAmount)
                        {
                            loDatatable.Rows[lnRow]["PAY2"] = 0;
                            loDatatable.Rows[lnRow]["PAY3"] = 0;
                            loDatatable.Rows[lnRow]["PAY4"] = 0;
                            loDatatable.Rows[lnRow]["PAY5"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY3"]) > tnAmount)
                        {
                            loDatatable.Rows[lnRow]["PAY3"] = 0;
                            loDatatable.Rows[lnRow]["PAY4"] = 0;
                            loDatatable.Rows[lnRow]["PAY5"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY4"]) > tnAmount)
                        {
                            loDatatable.Rows[lnRow]["PAY4"] = 0;
                            loDatatable.Rows[lnRow]["PAY5"] = 0;
                        }

                        if (Convert.ToDouble(loDatatable.Rows[lnRow]["PAY5"]) > tnAmount)
                        {
                            loDatatable.Rows[lnRow]["PAY5"] = 0;
                        }
                    }

                    lnRow += 1;
                }

                // Rows are removed only for angles 1 and 3. Angle 2 rows are all returned,
                // whatever their totals.
                if (Math.Abs(tnAngleselection) == 1 || Math.Abs(tnAngleselection) == 3)
                {
                    if (tcDatacriteria.Trim() == "A")
                    {
                        // The walk runs from the last index down. Delete marks a row that came
                        // from Fill as deleted and removes a row still in the Added state at once.
                        // Walking backwards reads each remaining row exactly once in both cases.
                        // Payable results keep only rows with a positive PAYTOTAL.
                        for (int i = loDatatable.Rows.Count - 1; i >= 0; i--)
                        {
                            if (Convert.ToDouble(loDatatable.Rows[i]["PAYTOTAL"]) <= 0)
                            {
                                loDatatable.Rows[i].Delete();
                            }
                        }
                    }
                    else
                    {
                        // Receivable results keep only rows with a negative PAYTOTAL. A total of
                        // exactly 0 is removed under both criteria.
                        for (int i = loDatatable.Rows.Count - 1; i >= 0; i--)
                        {
                            if (Convert.ToDouble(loDatatable.Rows[i]["PAYTOTAL"]) >= 0)
                            {
                                loDatatable.Rows[i].Delete();
                            }
                        }
                    }
                }


                // Deleted rows stay in Rows until AcceptChanges, so this call makes Rows.Count
                // below equal the number of kept rows. It also leaves every remaining row
                // Unchanged for the caller.
                loDatatable.AcceptChanges();

                // Frame 1 of a trace taken here is the method that called this one. When that
                // caller's name, upper-cased and trimmed, is DEBTOVERVIEWOVERALL or
                // DEBTOVERVIEWSEBI, the connection is left open. Any other caller has it closed
                // here and disposed in the finally block.
                StackTrace loStack = new StackTrace();
                if (loStack.GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "DEBTOVERVIEWOVERALL")
                {
                    if (loStack.GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "DEBTOVERVIEWSEBI")
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    }
                }

                // The message field is written on success too, for example "Total Records 12". A
                // null return, not the message, is what signals failure.
                loLdcommon.gcErrormessage = "Total Records " + loDatatable.Rows.Count;
                lcSqlstatement = string.Empty;
                // The returned table is a new object created in this call, and no field of
                // loLdcommon keeps a reference to it.
                return loDatatable;
            }
            catch (Exception loError)
            {
                // Errors from any step above land here, including the angle 2 lookups, the main
                // fill and the row pass, and the call returns null.
                string lccallstack = string.Empty;
                // The call-stack text keeps what follows a point six characters past the first
                // match of "at " followed by a word. When there is no match, or the match starts
                // at index 0, the call-stack part stays empty.
                if (Regex.IsMatch(loError.StackTrace, @"at \w+.+"))
                {
                    if (Regex.Match(loError.StackTrace, @"at \w+.+").Index > 0)
                    {
                        lccallstack = loError.StackTrace.Substring(Regex.Match(loError.StackTrace, @"at \w+.+").Index + 6);
                    }
                }
                // GetCurrentMethod reports this method's own name as the error source in the
                // message.
                loLdcommon.gcErrormessage = "Process Error. \r\n Error Desc: " + loError.Message + Environment.NewLine + "Error Source: " + MethodBase.GetCurrentMethod().Name + "\r\nCall Stack: " + lccallstack;
                // The statement text last built or run goes to the log with the firm number. A
                // failure inside the angle 2 lookup logs that lookup; a failure in the main fill
                // or the row pass logs the main query.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSqlstatement);
                // On errors the connection is closed for every caller, including the two overview
                // methods; the finally block then decides on disposal.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return null;
            }
            finally
            {
                // The finally block runs after every return above, including the early ones. For
                // callers other than the two overview methods, it disposes the adapter and the
                // connection and sets both fields to null.
                StackTrace loStack = new StackTrace();
                if (loStack.GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "DEBTOVERVIEWOVERALL")
                {
                    if (loStack.GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "DEBTOVERVIEWSEBI")
                    {
                        loLdcommon.moDataadapter?.Dispose();
                        loLdcommon.moDataadapter = null;
                        // After this gcConn is null, so any later call that uses the same Ldcommon
                        // object needs a new open connection assigned first.
                        loLdcommon.gcConn.Dispose();
                        loLdcommon.gcConn = null;
                    }
                }
            }
        }
    }
}
