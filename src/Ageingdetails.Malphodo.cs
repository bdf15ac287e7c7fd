/*
 * Builds a client-wise ageing report of outstanding bill-settlement amounts from an Oracle
 * database, using an already-open connection held in the shared loLdcommon object. Malphodo first
 * works out which clients the logged-in branch may see. It then computes twelve cut-off dates
 * counted back from the transaction date, by calendar days or, when SEBI ageing is requested, by
 * ranking rows of BUSINESS_DAYS. Those dates feed one large WITH query that buckets bill amounts
 * and quantities and attaches ledger, cheque, funding, payout, margin, holding and settlement
 * figures per client; a second query fills the settlement-pick table returned through an out
 * parameter. A final pass writes a per-client remarks string into the last row of each client run,
 * and every exit disposes the shared connection, so each call needs a fresh open one.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using BLL;

namespace Ageing
{
    public partial class Ageingdetails : BllDisposable
    {
        #region "Method"

        /// <summary>
        /// Returns the aged rows, or null after writing the reason into loLdcommon.gcErrormessage.
        /// tnTotaldays1 to tnTotaldays12 are day counts taken back from tdTransactiondate.
        /// tnEntirebranch and tnEntireproduct set to 0 narrow the rows to the tree under
        /// tcBranchcode or tcProductcode. The DP id and code only filter the settlement-obligation
        /// figures, tdMarketdate caps the ledger balance, and tlTplus2 picks the T2 or T1
        /// settlement rules.
        /// </summary>
        public DataTable Malphodo(int tnEntirebranch, int tnEntireproduct, string tcBranchcode, string tcProductcode, DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnIgnorebounced, int tnTotaldays1, int tnTotaldays2, int tnTotaldays3, int tnTotaldays4, int tnTotaldays5, int tnTotaldays6, int tnTotaldays7, int tnTotaldays8, int tnTotaldays9, int tnTotaldays10, int tnTotaldays11, int tnTotaldays12, int tnSebiAgeing, out string tcSebiageingdate, out string tcCashpayindate, out string tcFopayindate, string tcBeneficiarydpid, string tcBeneficiarydpcode, DateTime tdMarketdate, out DataTable tblSettlepick, bool tlTplus2, int tnonlyReconciledentries)
        {
            // Every out parameter gets a value first because C# requires each one to be assigned
            // before any return, including the early null returns below; the two pay-in strings
            // stay null unless a business-day lookup fills them.
            tblSettlepick = new DataTable();
            tcSebiageingdate = null;
            tcCashpayindate = null;
            tcFopayindate = null;

            // Receives the main result, which is the only table handed back on success.
            DataTable ldtbl = new DataTable();
            // Declared outside the try so the catch block can pass whichever query text was last
            // built into the error log.
            string lcQry = string.Empty;
            try
            {
                // A 32-bit process on a 64-bit OS is refused with a setup message and a null
                // result; the finally block still disposes the connection.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Please build Project with Platform = x64 in Compile Tab. (Step -1.2 in Installation)";
                    return null;
                }

                // The method never opens the connection itself: the caller must hand over an open
                // one, otherwise the call ends here with a null result and the connection is still
                // disposed in finally.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database confuguration failed";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // lcGsm and lcsubs are SQL fragments that begin with AND and are pasted into the
                // final WHERE clause; both stay empty, leaving every client of the firm visible,
                // when the branch id is "HO" or does not start with "H".
                string lcGsm = "";

                string lcsubs = string.Empty;
                // Substring(0, 1) needs at least one character, so an empty branch id throws here
                // and the catch block turns that into a null result.
                if ((loLdcommon.gcBranchid.Substring(0, 1)) == "H")
                {
                    if (loLdcommon.gcBranchid != "HO")
                    {
                        // With gnSubho set to 1 the client scope comes from the arrays held in
                        // loLdcommon; otherwise clients are limited to the introducer tree under
                        // gcBranchcode built further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnX = 0;
                            // More than 75 sub-branch entries, outside an individual login, switch
                            // from an explicit branch list to an introducer subquery, so the
                            // statement does not carry one OR term per entry.
                            if (loLdcommon.gaSubbranchho.Length > 75 && loLdcommon.gnIndividuallogin != 1)
                            {
                                // Clients pass when their introducer is a GSMASTER entry
                                // introduced by the current user, or the FROM_EMP of a
                                // TEMPCLIENTADDITIONALDATA row whose END_DATE is still null.
                                lcGsm = "AND CM.INTRODUCER IN (SELECT TRANS_NO FROM GSMASTER ";
                                lcGsm = lcGsm + "WHERE FIRM_NO = '" + loLdcommon.gcFirmnumber + "' AND INTRODUCER = '" + loLdcommon.gcUserid + "' ";
                                lcGsm = lcGsm + " UNION SELECT FROM_EMP FROM TEMPCLIENTADDITIONALDATA WHERE END_DATE IS NULL) ";
                            }
                            else
                            {
                                // Builds CM.BRANCH_CODE IN (SELECT ... WHERE (...)) from
                                // gaSubbranchho; for the entries "B1", "B2", "" the finished text
                                // ends WHERE (BRANCH_CODE='B1' OR BRANCH_CODE='B2' )) after the
                                // closing steps below.
                                lcGsm = "AND CM.BRANCH_CODE IN (SELECT BRANCH_CODE FROM BRANCHES WHERE (";
                                lnX = 0;
                                for (lnX = 0; lnX <= loLdcommon.gaSubbranchho.Length - 1; lnX++)
                                {
                                    lcGsm = lcGsm + "BRANCH_CODE='" + loLdcommon.gaSubbranchho[lnX] + "' ";
                                    // The array is read as ending at its first blank entry: an OR
                                    // is added only when the next entry is non-blank, and a blank
                                    // next entry closes the inner bracket and stops the loop, so
                                    // trailing blank slots never reach the SQL.
                                    if (lnX + 1 <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchho[lnX + 1].Trim() != string.Empty)
                                        {
                                            lcGsm = lcGsm + "OR ";
                                        }
                                        else
                                        {
                                            lcGsm = lcGsm + ")";
                                            break;
                                        }
                                    }
                                }
                                // A list that no blank entry ended is closed here, then the IN.
                                if (!lcGsm.EndsWith(")"))
                                {
                                    lcGsm = lcGsm + ")";
                                }
                                // This last bracket closes the IN subquery; with "B1", "B2" and no
                                // blank, the loop leaves a trailing space, the step above adds the
                                // inner bracket and this line the outer one.
                                lcGsm = lcGsm + ")";
                            }
                            // Any one of these seven flags turns the entries of gaSubbranchcode
                            // into an OR list on a client column; when several are set, the first
                            // match in the chain below decides the column for every entry.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lnX = 0;
                                lcsubs = lcsubs + "AND (";
                                // Entries are joined under the same rule as the branch list,
                                // stopping at the first blank successor; "F1", "F2" with the
                                // family flag gives AND (FAMILYCODE = 'F1' OR FAMILYCODE = 'F2' ).
                                for (lnX = 0; lnX <= loLdcommon.gaSubbranchcode.Length - 1; lnX++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcsubs = lcsubs + "FAMILYCODE = '" + loLdcommon.gaSubbranchcode[lnX] + "' ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcsubs = lcsubs + "SUBFAMILYCODE = '" + loLdcommon.gaSubbranchcode[lnX] + "' ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcsubs = lcsubs + "DEALERCODE = '" + loLdcommon.gaSubbranchcode[lnX] + "' ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcsubs = lcsubs + "CUR_DEALERCODE = '" + loLdcommon.gaSubbranchcode[lnX] + "' ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcsubs = lcsubs + "TEAM_LEADER = '" + loLdcommon.gaSubbranchcode[lnX] + "' ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcsubs = lcsubs + "INTRODUCER = '" + loLdcommon.gaSubbranchcode[lnX] + "' ";
                                    }
                                    else
                                    {
                                        // Reached only when the relationship flag is the one set,
                                        // since every other flag that lets this block run has its
                                        // own branch above; that case filters on CLIENTCODE.
                                        lcsubs = lcsubs + "CLIENTCODE = '" + loLdcommon.gaSubbranchcode[lnX] + "' ";
                                    }
                                    if (lnX + 1 <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnX + 1].Trim() != string.Empty)
                                        {
                                            lcsubs = lcsubs + "OR ";
                                        }
                                        else
                                        {
                                            lcsubs = lcsubs + ")";
                                            break;
                                        }
                                    }
                                }
                                // Closes the OR group when the loop reached the end of the array
                                // without meeting a blank entry.
                                if (!lcsubs.EndsWith(")"))
                                {
                                    lcsubs = lcsubs + ")";
                                }
                            }
                        }
                        else
                        {
                            // Without sub-branch rights, visible clients are those whose
                            // introducer lies in the GSMASTER tree starting at gcBranchcode;
                            // CONNECT BY walks from each TRANS_NO to the rows naming it as
                            // INTRODUCER, and NOCYCLE lets a loop in that chain end the walk
                            // instead of raising an error.
                            lcGsm = "and introducer IN (select gs.TRANS_NO from gsmaster gs start with gs.TRANS_NO = '" + loLdcommon.gcBranchcode + "' connect by nocycle prior gs.TRANS_NO = gs.INTRODUCER) ";
                        }
                    }
                }

                // The day after the transaction date is the exclusive upper bound used throughout
                // the main query, so a test of < ldSebidate keeps everything up to and including
                // the transaction date, whatever time part a date column carries.
                DateTime ldSebidate = tdTransactiondate.AddDays(1);
                // Calendar-day defaults for the twelve ageing cut-offs, each tnTotaldaysN days
                // before the transaction date: with transaction day T and tnTotaldays1 = 5,
                // ld10thday is T-5. The SEBI branch below may replace them with business-day
                // dates.
                DateTime ld10thday = tdTransactiondate.AddDays(tnTotaldays1 * -1);
                DateTime ldCashpayin = tdTransactiondate.AddDays(tnTotaldays2 * -1);
                DateTime ldFcepayin = tdTransactiondate.AddDays(tnTotaldays3 * -1);
                DateTime ld21thday = tdTransactiondate.AddDays(tnTotaldays4 * -1);
                DateTime ld37thday = tdTransactiondate.AddDays(tnTotaldays5 * -1);
                DateTime ld55thday = tdTransactiondate.AddDays(tnTotaldays6 * -1);
                // Each closed value is its day value plus one, so a bucket summing bills dated on
                // or after the closed value and one counting bills dated on or before the day
                // value split the calendar with no overlap or gap: with ld10thday at T-5, a bill
                // dated T-4 lands in the first and one dated T-5 in the second.
                DateTime ld10thclosed = tdTransactiondate.AddDays(tnTotaldays1 * -1).AddDays(1);
                DateTime ldcashclosed = tdTransactiondate.AddDays(tnTotaldays2 * -1).AddDays(1);
                DateTime ldFCEpayin = tdTransactiondate.AddDays(tnTotaldays3 * -1).AddDays(1);
                DateTime ld21thclosed = tdTransactiondate.AddDays(tnTotaldays4 * -1).AddDays(1);
                DateTime ld37thclosed = tdTransactiondate.AddDays(tnTotaldays5 * -1).AddDays(1);
                DateTime ld38thclosed = tdTransactiondate.AddDays(tnTotaldays6 * -1).AddDays(1);

                // The seventh to twelfth cut-offs follow the same pattern for tnTotaldays7 to
                // tnTotaldays12.
                DateTime ld61day = tdTransactiondate.AddDays(tnTotaldays7 * -1);
                DateTime ld76day = tdTransactiondate.AddDays(tnTotaldays8 * -1);
                DateTime ld91day = tdTransactiondate.AddDays(tnTotaldays9 * -1);
                DateTime ld121day = tdTransactiondate.AddDays(tnTotaldays10 * -1);
                DateTime ld151day = tdTransactiondate.AddDays(tnTotaldays11 * -1);
                DateTime ld181day = tdTransactiondate.AddDays(tnTotaldays12 * -1);
                DateTime ld61dayclosed = tdTransactiondate.AddDays(tnTotaldays7 * -1).AddDays(1);
                DateTime ld76dayclosed = tdTransactiondate.AddDays(tnTotaldays8 * -1).AddDays(1);
                DateTime ld91dayclosed = tdTransactiondate.AddDays(tnTotaldays9 * -1).AddDays(1);
                DateTime ld121dayclosed = tdTransactiondate.AddDays(tnTotaldays10 * -1).AddDays(1);
                DateTime ld151dayclosed = tdTransactiondate.AddDays(tnTotaldays11 * -1).AddDays(1);
                DateTime ld181dayclosed = tdTransactiondate.AddDays(tnTotaldays12 * -1).AddDays(1);
                // Declared outside the SEBI branch so the later failure path and the success path
                // can dispose it whichever branch ran.
                DataTable ldtblfirm = new DataTable();
                // With tnSebiAgeing = 1 each cut-off is recomputed as the business day
                // tnTotaldaysN positions back in BUSINESS_DAYS; any other value keeps the calendar
                // defaults and leaves tcFopayindate and tcCashpayindate null.
                if (tnSebiAgeing == 1)
                {
                    lcQry = string.Empty;
                    // The firm's WE_START_ROLLING flag decides which BUSINESS_DAYS rows count as
                    // business days in all twelve lookups below.
                    lcQry = " SELECT WE_START_ROLLING ";
                    lcQry = lcQry + "FROM   FIRMS ";
                    lcQry = lcQry + "WHERE  FIRM_NO ='" + loLdcommon.gcFirmnumber + "' ";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblfirm);
                    // A firm without a FIRMS row cannot be aged: the connection is closed, the
                    // local tables are released, tblSettlepick is set to null and null is
                    // returned.
                    if (ldtblfirm.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "Insufficient data to proceed in FIRMS table for firm=" + loLdcommon.gcFirmnumber + ", Please cross check !";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        // Error paths release every table they created and null the
                        // settlement-pick table, so the caller sees null for both the result and
                        // the out table.
                        ldtblfirm?.Dispose();
                        ldtblfirm = null;
                        ldtbl?.Dispose();
                        ldtbl = null;
                        tblSettlepick?.Dispose();
                        tblSettlepick = null;
                        return null;
                    }

                    // Convert.ToInt16 throws on a DBNull value, so a FIRMS row with an empty
                    // WE_START_ROLLING also ends in the catch block and a null result.
                    Int16 tstartrolling = Convert.ToInt16(ldtblfirm.Rows[0]["WE_START_ROLLING"]);
                    ldtblfirm?.Clear();

                    // One table serves all twelve lookups and is cleared after each read, so a row
                    // left from one lookup is never taken as the answer to the next.
                    DataTable ldtblweeking = new DataTable();
                    lcQry = string.Empty;
                    // The inner query ranks qualifying business days on or before the transaction
                    // date, newest first, and the outer filter keeps one rank. MAX without GROUP
                    // BY always yields exactly one row, holding NULL when too few business days
                    // exist, which is why the result is tested for DBNull and not only for a row
                    // count.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    // For this lookup and the other odd-numbered ones, a rolling firm needs
                    // BRD_CLOSED = '0' and a HOLIDAY_FROM value, a non-rolling firm only the
                    // HOLIDAY_FROM value; EXC_CODE must be present in both cases.
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    // The transaction date goes in as dd-MMM-yyyy text; C# takes the month
                    // abbreviation from the current culture while Oracle reads dd-MON-yyyy in the
                    // session's date language, so the two must agree for every literal built this
                    // way.
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Rank 1 is the latest business day not after the transaction date, so rank N
                    // + 1 lies N business days before it: with tnTotaldays1 = 2 and business days
                    // T, T-1 and T-3, the row picked is T-3.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays1 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // A found date overrides both the FO cut-off and its closed value, which
                        // becomes that business day plus one; without a date the calendar values
                        // computed earlier stay in force.
                        ld10thclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld10thday = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                        // tcFopayindate is written only here, so it stays null whenever this
                        // lookup finds no date.
                        tcFopayindate = ld10thday.ToString("dd-MMM-yyyy");
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    lcQry = string.Empty;
                    // Second lookup, for tnTotaldays2 and the cash pay-in cut-off, built like the
                    // first except for the non-rolling filters.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        // For a non-rolling firm the even-numbered lookups also require BRD_CLOSED
                        // = '0' and drop Saturdays and Sundays; TO_CHAR with 'DAY' returns names
                        // in the session's date language, so these English names only exclude
                        // weekends when that language is English.
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SUNDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   BRD_DATE IS NOT NULL ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SATURDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // The cash cut-off is the business day tnTotaldays2 positions back, under the
                    // same rank rule as the first lookup.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays2 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Sets the cash closed value to the found day plus one, which is the lower
                        // bound of the AMT_CASH bucket in the main query.
                        ldcashclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ldCashpayin = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                        // tcCashpayindate is set only from this lookup, in the same dd-MMM-yyyy
                        // text used for the SQL literals.
                        tcCashpayindate = ldCashpayin.ToString("dd-MMM-yyyy");
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    // Third lookup, for tnTotaldays3, with the odd-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays3 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays3 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // The two similarly named variables swap roles here: ldFCEpayin takes the
                        // business day plus one and ldFcepayin the business day itself, and only
                        // ldFcepayin goes into the date string returned to the caller.
                        ldFCEpayin = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ldFcepayin = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    lcQry = string.Empty;
                    // Fourth lookup, for tnTotaldays4, with the even-numbered filter set that
                    // drops weekends for non-rolling firms.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SUNDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   BRD_DATE IS NOT NULL ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SATURDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays4 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays4 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // A found date replaces ld21thday and ld21thclosed; the day value fills
                        // the fourth slot of tcSebiageingdate.
                        ld21thclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld21thday = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    // Fifth lookup, for tnTotaldays5, with the odd-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays5 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays5 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Sets ld37thday, the fifth slot of the returned date string, and
                        // ld37thclosed one day later.
                        ld37thclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld37thday = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    lcQry = string.Empty;
                    // Sixth lookup, for tnTotaldays6, with the even-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SUNDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   BRD_DATE IS NOT NULL ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SATURDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays6 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays6 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // The sixth cut-off is stored in ld55thday and its following day in
                        // ld38thclosed; the names differ, but both come from the tnTotaldays6
                        // lookup.
                        ld38thclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld55thday = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    // Seventh lookup, for tnTotaldays7, with the odd-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays7 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays7 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Replaces ld61day, the seventh slot of the date string, and its closed
                        // value.
                        ld61dayclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld61day = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    lcQry = string.Empty;
                    // Eighth lookup, for tnTotaldays8, with the even-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SUNDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   BRD_DATE IS NOT NULL ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SATURDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays8 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays8 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);

                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Replaces ld76day, the eighth slot of the date string, and its closed
                        // value.
                        ld76dayclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld76day = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    // Ninth lookup, for tnTotaldays9, with the odd-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays9 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays9 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);
                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Replaces ld91day, the ninth slot of the date string, and its closed
                        // value.
                        ld91dayclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld91day = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    lcQry = string.Empty;
                    // Tenth lookup, for tnTotaldays10, with the even-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SUNDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   BRD_DATE IS NOT NULL ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SATURDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays10 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays10 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);
                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Replaces ld121day, the tenth slot of the date string, and its closed
                        // value.
                        ld121dayclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld121day = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    // Eleventh lookup, for tnTotaldays11, with the odd-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays11 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays11 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);
                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Replaces ld151day, the eleventh slot of the date string, and its closed
                        // value.
                        ld151dayclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld151day = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    ldtblweeking?.Clear();
                    lcQry = string.Empty;
                    lcQry = string.Empty;
                    // Twelfth lookup, for tnTotaldays12, with the even-numbered filter set.
                    lcQry = lcQry + " SELECT DISTINCT MAX(BRD_DATE) AS  BRD_DATE ";
                    lcQry = lcQry + "FROM (SELECT   BRD_DATE, ";
                    lcQry = lcQry + " TO_CHAR (TO_DATE (BRD_DATE), 'D') AS dayno ";
                    lcQry = lcQry + " ,ROW_NUMBER() OVER (ORDER BY BRD_DATE DESC) AS DIFFDAYNO ";
                    lcQry = lcQry + "  FROM   BUSINESS_DAYS WHERE   FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                    if (tstartrolling == 1)
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    else
                    {
                        lcQry = lcQry + " AND   BRD_CLOSED = '0' ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SUNDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   BRD_DATE IS NOT NULL ";
                        lcQry = lcQry + " AND   TRIM(TO_CHAR (TO_DATE (BRD_DATE), 'DAY')) <> '";
                        lcQry = lcQry + "SATURDAY";
                        lcQry = lcQry + "' ";
                        lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                        lcQry = lcQry + " AND   HOLIDAY_FROM is not NULL ";
                    }
                    lcQry = lcQry + " AND   EXC_CODE IS NOT NULL ";
                    lcQry = lcQry + " AND   TO_DATE(BRD_DATE) <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcQry = lcQry + " ) T  ";
                    // Picks the business day tnTotaldays12 positions back.
                    lcQry = lcQry + "  WHERE    DIFFDAYNO = '" + (tnTotaldays12 + 1).ToString() + "'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldtblweeking);
                    //***********Check Closed holidays*******************//
                    if (ldtblweeking.Rows.Count != 0 && ldtblweeking.Rows[0]["BRD_DATE"] != DBNull.Value)
                    {
                        // Replaces ld181day, the last slot of the date string, and its closed
                        // value.
                        ld181dayclosed = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]).AddDays(1);
                        ld181day = Convert.ToDateTime(ldtblweeking.Rows[0]["BRD_DATE"]);
                    }
                    lcQry = string.Empty;
                    // Twelve cut-off days in tnTotaldays1 to tnTotaldays12 order, each as
                    // dd-MMM-yyyy and each followed by a bar, so the string ends with a separator
                    // and splitting it on the bar yields a thirteenth, empty part.
                    tcSebiageingdate = ld10thday.ToString("dd-MMM-yyyy") + "|" + ldCashpayin.ToString("dd-MMM-yyyy") + "|" + ldFcepayin.ToString("dd-MMM-yyyy") + "|" + ld21thday.ToString("dd-MMM-yyyy") + "|" + ld37thday.ToString("dd-MMM-yyyy") + "|" + ld55thday.ToString("dd-MMM-yyyy") + "|" + ld61day.ToString("dd-MMM-yyyy") + "|" + ld76day.ToString("dd-MMM-yyyy") + "|" + ld91day.ToString("dd-MMM-yyyy") + "|" + ld121day.ToString("dd-MMM-yyyy") + "|" + ld151day.ToString("dd-MMM-yyyy") + "|" + ld181day.ToString("dd-MMM-yyyy") + "|";
                    // The lookup table is released once all twelve dates are read.
                    ldtblweeking?.Dispose();
                    ldtblweeking = null;
                }
                else
                {
                    // Without SEBI ageing the same twelve-part string is built from the
                    // calendar-day defaults.
                    tcSebiageingdate = ld10thday.ToString("dd-MMM-yyyy") + "|" + ldCashpayin.ToString("dd-MMM-yyyy") + "|" + ldFcepayin.ToString("dd-MMM-yyyy") + "|" + ld21thday.ToString("dd-MMM-yyyy") + "|" + ld37thday.ToString("dd-MMM-yyyy") + "|" + ld55thday.ToString("dd-MMM-yyyy") + "|" + ld61day.ToString("dd-MMM-yyyy") + "|" + ld76day.ToString("dd-MMM-yyyy") + "|" + ld91day.ToString("dd-MMM-yyyy") + "|" + ld121day.ToString("dd-MMM-yyyy") + "|" + ld151day.ToString("dd-MMM-yyyy") + "|" + ld181day.ToString("dd-MMM-yyyy") + "|";
                }
                // A LOGINS row for the firm and financial year must exist; its HOLIDAY_S value
                // sets the count text written into the remarks.
                DataTable ldtbl2 = new DataTable();
                lcQry = " SELECT TRANSACT_PASSIVE_S,HOLIDAY_S,DEACTIVATE_S,";
                lcQry = lcQry + "TRANSACT_ACTIVE_S,IBT_ENABLED_S ";
                lcQry = lcQry + "FROM   LOGINS ";
                lcQry = lcQry + "WHERE  LOGIN_ID IS NOT NULL ";
                lcQry = lcQry + "AND    HOLIDAY_S IS NOT NULL ";
                lcQry = lcQry + "AND    DEACTIVATE_S IS NOT NULL ";
                lcQry = lcQry + "AND    1 = 1 ";
                lcQry = lcQry + "AND    IBT_ENABLED_S IS NOT NULL ";
                lcQry = lcQry + "AND    FIRM_NO  ='" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + "AND    FY       ='" + loLdcommon.gcFinancialyear + "' ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ldtbl2);

                // No LOGINS row with all the required status columns ends the call with a login
                // message, after the same clean-up as the FIRMS failure.
                if (ldtbl2.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Your login has problem. Please contact your administrator";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    ldtblfirm?.Dispose();
                    ldtblfirm = null;
                    ldtbl?.Dispose();
                    ldtbl = null;
                    tblSettlepick?.Dispose();
                    tblSettlepick = null;
                    ldtbl2?.Dispose();
                    ldtbl2 = null;
                    return null;
                }
                string strycount;
                strycount = string.Empty;
                // HOLIDAY_S maps to the text "90" for 5, "30" for 2, 6, 7, 10 and 11, and "0" for
                // anything else; Convert.ToUInt32 throws on a DBNull or a negative value, which
                // ends in the catch block.
                switch (Convert.ToUInt32(ldtbl2.Rows[0]["HOLIDAY_S"]))
                {
                    case 5:
                        strycount = "90";
                        break;
                    case 6:
                    case 10:
                    case 11:
                        strycount = "30";
                        break;
                    case 2:
                        strycount = "30";
                        break;
                    case 7:
                        strycount = "30";
                        break;
                    default:
                        strycount = "0";
                        break;
                }

                string lcwhe = string.Empty;
                string lcwhe0 = string.Empty;
                // tnEntirebranch = 0 limits rows to delivery branches in the tree under
                // tcBranchcode, where a child row names its parent in CRYNI; quotes in the code
                // are doubled so it stays inside the SQL literal.
                if (tnEntirebranch == 0)
                {
                    lcwhe0 = " and DELV_OUT in (select bsad.BRANCH_CODE from branches bsad start with bsad.BRANCH_CODE = '" + tcBranchcode.Replace("'", "''") + "' connect by nocycle prior bsad.BRANCH_CODE=bsad.CRYNI) ";
                }
                // tnEntireproduct = 0 limits rows to exchanges in the EXCHANGE_RELATIONSHIP tree
                // under tcProductcode, walked the same way through CRYNI.
                if (tnEntireproduct == 0)
                {
                    lcwhe = " and exchange_id in (select er.EXCHANGE_ID from EXCHANGE_RELATIONSHIP er start with er.EXCHANGE_ID = '" + tcProductcode.Replace("'", "''") + "' connect by nocycle prior er.EXCHANGE_ID=er.CRYNI)  ";
                }

                lcQry = string.Empty;
                // The main statement chains common table expressions: BSAD reads the firm's bill
                // settlements, BSCL selects and signs them, BSAG totals them per client, exchange
                // and delivery branch, BSBK splits those totals into ageing buckets, and the
                // remaining ones gather per-client figures that the final SELECT attaches with
                // left joins.
                lcQry = lcQry + " WITH BSAD AS ( ";
                lcQry = lcQry + " SELECT BSAD.CHQ_STATUS, BSAD.DELV_OUT, BSAD.CLIENT_CODE, BSAD.BRANCH_CODE, ";
                lcQry = lcQry + " BSAD.PARTY_TYPE, BSAD.BILL_TAG, BSAD.BILL_NO, BSAD.TRANS_DATE, ";
                lcQry = lcQry + " BSAD.BILL_QTY, BSAD.TRADE_QTY, BSAD.EXCHANGE_ID, BSAD.TRANS_TYPE, ";
                lcQry = lcQry + " BSAD.BILL_AMOUNT AS MARKETAMOUNT, ";
                // BILL_DATE is the closing-rate date when one exists, else the bill date, and
                // every ageing test below compares against this value.
                lcQry = lcQry + " COALESCE(BSAD.CLOSING_RATE_DATE,BSAD.BILL_DATE) AS BILL_DATE, ";
                lcQry = lcQry + " COALESCE(BSAD.BILL_RATE,0) AS BILL_RATE, ";
                lcQry = lcQry + " bm.BRANCH_NAME as BRANCH_NAME ";
                lcQry = lcQry + " FROM BILL_SETTLEMENT BSAD inner join branches bm on bsad.branch_code = bm.branch_code ";
                lcQry = lcQry + " INNER JOIN FIRMS F ON F.FIRM_NO = BSAD.FIRM_NO ";
                lcQry = lcQry + " WHERE BSAD.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                // With tnIgnorebounced = 0 the OR makes this condition always true, so bills of
                // every cheque status are read; any other value keeps only status '0' or 'X'.
                lcQry = lcQry + " AND (BSAD.CHQ_STATUS IN ('0','X') OR 0 = " + tnIgnorebounced.ToString();
                lcQry = lcQry + " ) ";
                // A firm row with a matching or empty FIN_YEAR is accepted, so firms without a
                // year still contribute their bills.
                lcQry = lcQry + " AND (F.FIN_YEAR = " + loLdcommon.gnFinancialyear.ToString() + " OR F.FIN_YEAR IS NULL) ";
                // BSCL stacks five selects over BSAD; the first three keep the stored amount, the
                // last two reverse its sign.
                lcQry = lcQry + " ), BSCL AS ( ";
                lcQry = lcQry + " SELECT BSAD.CLIENT_CODE, BSAD.EXCHANGE_ID, BSAD.DELV_OUT, BSAD.TRANS_DATE, ";
                lcQry = lcQry + " BSAD.BILL_DATE, BSAD.MARKETAMOUNT, BSAD.BILL_QTY, BSAD.PARTY_TYPE, ";
                lcQry = lcQry + " BSAD.BILL_TAG, BSAD.BILL_NO, BSAD.BILL_RATE ";
                lcQry = lcQry + " FROM BSAD ";
                // The first select keeps non-zero-quantity rows of the listed party types that
                // have a client and exchange and no 'C' cheque status.
                lcQry = lcQry + " WHERE BSAD.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND BSAD.CHQ_STATUS <> 'C' ";
                lcQry = lcQry + " AND BSAD.EXCHANGE_ID IS NOT NULL ";
                lcQry = lcQry + " AND BSAD.PARTY_TYPE IN ('C','S','4','A','8','K') ";
                lcQry = lcQry + " AND BSAD.BILL_QTY <> 0 ";
                // Oracle applies UNION and UNION ALL left to right with equal precedence, so each
                // plain UNION here removes duplicates from everything combined so far, not only
                // from the select after it; rows identical in all eleven columns therefore
                // collapse into one.
                lcQry = lcQry + " UNION ALL ";
                lcQry = lcQry + " SELECT BSAD.CLIENT_CODE, BSAD.EXCHANGE_ID, BSAD.DELV_OUT, ";
                lcQry = lcQry + " BSAD.TRANS_DATE, BSAD.BILL_DATE, ";
                lcQry = lcQry + " BSAD.MARKETAMOUNT, BSAD.BILL_QTY, ";
                lcQry = lcQry + " BSAD.PARTY_TYPE, BSAD.BILL_TAG, BSAD.BILL_NO, BSAD.BILL_RATE ";
                lcQry = lcQry + " FROM BSAD ";
                // Every BSAD row on an exchange starting with N is taken here without the status,
                // quantity or party-type tests of the first select.
                lcQry = lcQry + " WHERE BSAD.EXCHANGE_ID LIKE 'N%' ";
                lcQry = lcQry + " UNION ";
                lcQry = lcQry + " SELECT BSAD.CLIENT_CODE, BSAD.EXCHANGE_ID, BSAD.DELV_OUT, BSAD.TRANS_DATE, BSAD.BILL_DATE, ";
                lcQry = lcQry + " BSAD.MARKETAMOUNT, BSAD.BILL_QTY, ";
                lcQry = lcQry + " BSAD.PARTY_TYPE, BSAD.BILL_TAG, BSAD.BILL_NO, BSAD.BILL_RATE ";
                lcQry = lcQry + " FROM BSAD ";
                lcQry = lcQry + " WHERE BSAD.EXCHANGE_ID LIKE 'B%' ";
                lcQry = lcQry + " AND BSAD.TRANS_TYPE IN ('1','5','57','A','72','T','16','V') ";
                lcQry = lcQry + " AND BSAD.TRANS_DATE >= TO_DATE('01-APR-2006','DD-MON-YYYY') ";
                lcQry = lcQry + " AND BSAD.TRANS_TYPE NOT IN ('U','R') ";
                lcQry = lcQry + " AND BSAD.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND BSAD.CHQ_STATUS <> 'C' ";
                // tnonlyReconciledentries = 0 only excludes M-F exchanges; any other value instead
                // demands a bank reconciliation row for the same bill, printed on or before the
                // transaction date and with no resultant code.
                if (tnonlyReconciledentries == 0)
                {
                    lcQry = lcQry + " AND BSAD.EXCHANGE_ID NOT LIKE 'M-F%' ";
                }
                else
                {
                    lcQry = lcQry + " AND EXISTS (select 1 from bank_reconsile_statement br inner join bank_accounts ba on br.acc_no = ba.acc_no and br.firm_no = ba.firm_no ";
                    lcQry = lcQry + " where br.bill_no = bsad.bill_no and bsad.bill_tag = br.bill_tag ";
                    lcQry = lcQry + " and (br.initial_print_date <= TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')) ";
                    lcQry = lcQry + " and br.resultant_code is null ";
                    lcQry = lcQry + " and bsad.CLIENT_CODE is not null ";
                    lcQry = lcQry + " ) ";
                    lcQry = lcQry + " AND BSAD.TRANS_TYPE IN ('1','5','57','A','72','T','16','V') ";
                    lcQry = lcQry + " AND BSAD.TRANS_DATE >= TO_DATE('01-APR-2006','DD-MON-YYYY') ";
                    lcQry = lcQry + " AND BSAD.EXCHANGE_ID NOT LIKE 'N%' ";
                }
                lcQry = lcQry + " AND BSAD.EXCHANGE_ID NOT LIKE 'B%' ";
                lcQry = lcQry + " UNION ALL ";
                lcQry = lcQry + " SELECT BSAD.CLIENT_CODE, BSAD.EXCHANGE_ID, BSAD.DELV_OUT, ";
                lcQry = lcQry + " BSAD.TRANS_DATE, BSAD.BILL_DATE, ";
                // Reversed-sign copies of the rows on exchanges starting with N.
                lcQry = lcQry + " (BSAD.MARKETAMOUNT * -1) AS MARKETAMOUNT, BSAD.BILL_QTY, ";
                lcQry = lcQry + " BSAD.PARTY_TYPE, BSAD.BILL_TAG, BSAD.BILL_NO, BSAD.BILL_RATE ";
                lcQry = lcQry + " FROM BSAD ";
                lcQry = lcQry + " WHERE BSAD.EXCHANGE_ID LIKE 'N%' ";
                lcQry = lcQry + " UNION ";
                lcQry = lcQry + " SELECT BSAD.CLIENT_CODE, BSAD.EXCHANGE_ID, BSAD.DELV_OUT, BSAD.TRANS_DATE, BSAD.BILL_DATE, ";
                lcQry = lcQry + " (BSAD.MARKETAMOUNT * -1) AS MARKETAMOUNT, BSAD.BILL_QTY, ";
                lcQry = lcQry + " BSAD.PARTY_TYPE, BSAD.BILL_TAG, BSAD.BILL_NO, BSAD.BILL_RATE ";
                lcQry = lcQry + " FROM BSAD ";
                // Rows on exchanges starting with C, of the listed party types and from a fixed
                // cut-off date onward, enter with a reversed sign and only when the delivery
                // branch equals the bill's own branch.
                lcQry = lcQry + " WHERE BSAD.EXCHANGE_ID LIKE 'C%' ";
                lcQry = lcQry + " AND BSAD.PARTY_TYPE IN ('P','PS','IS','CS','CZ','CB','FS','H','HS','OS','IZ','IH') ";
                lcQry = lcQry + " AND BSAD.TRANS_DATE >= TO_DATE('01-APR-2006','DD-MON-YYYY') ";
                lcQry = lcQry + " AND BSAD.DELV_OUT = BSAD.BRANCH_CODE ";
                // BSAG keeps one row per client, exchange and delivery branch with the earliest
                // bill date, the summed amount and quantity and the highest bill tag and number;
                // only clients in CLIENT_MASTER with a type and opening date qualify, and
                // zero-amount rows are left out before summing.
                lcQry = lcQry + " ), BSAG AS ( ";
                lcQry = lcQry + " SELECT BSCL.CLIENT_CODE, BSCL.EXCHANGE_ID, BSCL.DELV_OUT, ";
                lcQry = lcQry + " MIN(BSCL.BILL_DATE) AS BILL_DATE, ";
                lcQry = lcQry + " SUM(BSCL.MARKETAMOUNT) AS MARKETAMOUNT, ";
                lcQry = lcQry + " SUM(BSCL.BILL_QTY) AS BILL_QTY, ";
                lcQry = lcQry + " MAX(BSCL.BILL_TAG) AS BILL_TAG, ";
                lcQry = lcQry + " MAX(BSCL.BILL_NO) AS BILL_NO ";
                lcQry = lcQry + " FROM BSCL ";
                lcQry = lcQry + " INNER JOIN CLIENT_MASTER CM ON CM.CLIENT_CODE = BSCL.CLIENT_CODE ";
                lcQry = lcQry + " WHERE CM.CLIENT_TYPE IS NOT NULL ";
                lcQry = lcQry + " AND CM.OPENING_DATE IS NOT NULL ";
                lcQry = lcQry + " AND BSCL.MARKETAMOUNT <> 0 ";
                lcQry = lcQry + " AND BSCL.PARTY_TYPE IS NOT NULL ";
                lcQry = lcQry + " AND BSCL.BILL_DATE IS NOT NULL ";
                lcQry = lcQry + " AND BSCL.BILL_NO IS NOT NULL ";
                lcQry = lcQry + " AND BSCL.DELV_OUT IS NOT NULL ";
                lcQry = lcQry + " AND BSCL.EXCHANGE_ID IS NOT NULL ";
                lcQry = lcQry + " AND CM.CLIENT_CODE IS NOT NULL ";
                // Transactions after the transaction date are left out by the exclusive next-day
                // bound.
                lcQry = lcQry + " AND BSCL.TRANS_DATE < TO_DATE('" + ldSebidate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                lcQry = lcQry + " AND CM.FIN_YEAR <= " + loLdcommon.gnFinancialyear.ToString() + " ";
                lcQry = lcQry + " AND CM.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                // The branch and exchange tree filters slot in after 1 = 1, which keeps the clause
                // valid when both are empty.
                lcQry = lcQry + " AND ( 1 = 1 " + lcwhe0 + " " + lcwhe + " ";
                lcQry = lcQry + " ) ";
                lcQry = lcQry + " GROUP BY BSCL.CLIENT_CODE, BSCL.EXCHANGE_ID, BSCL.DELV_OUT ";
                // BSBK joins each BSAG group back to its raw BSAD rows by client and exchange, not
                // by delivery branch, and sums them into buckets; with transaction day T,
                // AMT_CURRENT holds amounts of the listed party types billed on or after T+1.
                lcQry = lcQry + " ), BSBK AS ( ";
                lcQry = lcQry + " SELECT BSAG.CLIENT_CODE, BSAG.EXCHANGE_ID, BSAG.DELV_OUT, ";
                lcQry = lcQry + " BSAG.BILL_TAG, BSAG.BILL_NO, ";
                lcQry = lcQry + " BSAG.MARKETAMOUNT AS TOTALAMOUNT, ";
                lcQry = lcQry + " BSAG.BILL_QTY AS TOTALQTY, ";
                lcQry = lcQry + " BSAG.BILL_DATE, ";
                lcQry = lcQry + " SUM(CASE WHEN BSAD.BILL_DATE ";
                lcQry = lcQry + " >= TO_DATE('" + ldSebidate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                lcQry = lcQry + " AND BSAD.PARTY_TYPE IN ('C','S','4','A','8','K') THEN ";
                lcQry = lcQry + " BSAD.MARKETAMOUNT ELSE 0 END) ";
                lcQry = lcQry + " AS AMT_CURRENT, ";
                // AMT_FO sums non-zero-quantity bills of the listed party types dated on or after
                // ld10thclosed, and AMT_CASH does the same from ldcashclosed; with ld10thday at
                // T-5 that means bills dated T-4 onward.
                lcQry = lcQry + " SUM(CASE WHEN BSAD.BILL_DATE ";
                lcQry = lcQry + " >= TO_DATE('" + ld10thclosed.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                lcQry = lcQry + " AND BSAD.PARTY_TYPE IN ('C','S','4','A','8','K') ";
                lcQry = lcQry + " AND BSAD.BILL_QTY <> 0 THEN ";
                lcQry = lcQry + " BSAD.MARKETAMOUNT ELSE 0 END) ";
                lcQry = lcQry + " AS AMT_FO, ";
                lcQry = lcQry + " SUM(CASE WHEN BSAD.BILL_DATE ";
                lcQry = lcQry + " >= TO_DATE('" + ldcashclosed.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                lcQry = lcQry + " AND BSAD.PARTY_TYPE IN ('C','S','4','A','8','K') ";
                lcQry = lcQry + " AND BSAD.BILL_QTY <> 0 THEN ";
                lcQry = lcQry + " BSAD.MARKETAMOUNT ELSE 0 END) ";
                lcQry = lcQry + " AS AMT_CASH, ";
                // QTY_FO and QTY_CASH count quantity on bills dated on or before ld10thday and
                // ldCashpayin, the complement of the amount windows, without any party-type test.
                lcQry = lcQry + " SUM(CASE WHEN BSAD.BILL_DATE ";
                lcQry = lcQry + " <= TO_DATE('" + ld10thday.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') THEN ";
                lcQry = lcQry + " BSAD.BILL_QTY ELSE 0 END) ";
                lcQry = lcQry + " AS QTY_FO, ";
                lcQry = lcQry + " SUM(CASE WHEN BSAD.BILL_DATE ";
                lcQry = lcQry + " <= TO_DATE('" + ldCashpayin.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') THEN ";
                lcQry = lcQry + " BSAD.BILL_QTY ELSE 0 END) ";
                lcQry = lcQry + " AS QTY_CASH ";
                lcQry = lcQry + " FROM BSAG ";
                lcQry = lcQry + " INNER JOIN BSAD ON BSAD.CLIENT_CODE = BSAG.CLIENT_CODE AND BSAD.EXCHANGE_ID = BSAG.EXCHANGE_ID ";
                // Raw rows are cut at the transaction date by their transaction date, so a bill
                // dated later but transacted earlier still reaches AMT_CURRENT.
                lcQry = lcQry + " WHERE BSAD.TRANS_DATE < TO_DATE('" + ldSebidate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                lcQry = lcQry + " GROUP BY BSAG.CLIENT_CODE, BSAG.EXCHANGE_ID, BSAG.DELV_OUT, ";
                lcQry = lcQry + " BSAG.BILL_TAG, BSAG.BILL_NO, BSAG.MARKETAMOUNT, ";
                lcQry = lcQry + " BSAG.BILL_QTY, BSAG.BILL_DATE ";
                // BSDP totals free depository holdings of categories A to E, with every
                // restriction flag at '0', per client and ISIN as quantity and as quantity times
                // closing rate; groups whose quantity or value nets to zero are dropped.
                lcQry = lcQry + " ), BSDP AS ( ";
                lcQry = lcQry + " SELECT HOLD.CLIENT_CODE, HOLD.ISIN, ";
                lcQry = lcQry + " SUM(HOLD.QTY) AS HOLD_QTY, ";
                lcQry = lcQry + " SUM(HOLD.QTY * HOLD.CLOSE_RATE) AS HOLD_VALUE ";
                lcQry = lcQry + " FROM DP_HOLDINGS HOLD ";
                lcQry = lcQry + " WHERE HOLD.QTY <> 0 ";
                lcQry = lcQry + " AND HOLD.ISIN IS NOT NULL ";
                lcQry = lcQry + " AND HOLD.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND HOLD.CLOSE_RATE IS NOT NULL ";
                lcQry = lcQry + " AND HOLD.HOLD_TYPE IN ('F','P') ";
                lcQry = lcQry + " AND HOLD.PLEDGED = '0' ";
                lcQry = lcQry + " AND HOLD.FREEZED = '0' ";
                lcQry = lcQry + " AND HOLD.LOCKED = '0' ";
                lcQry = lcQry + " AND HOLD.EARMARKED = '0' ";
                lcQry = lcQry + " AND HOLD.REMAT = '0' ";
                lcQry = lcQry + " AND HOLD.DEMAT = '0' ";
                lcQry = lcQry + " AND HOLD.TRANSIT = '0' ";
                lcQry = lcQry + " AND HOLD.BLOCKED = '0' ";
                lcQry = lcQry + " AND HOLD.LENT = '0' ";
                lcQry = lcQry + " AND HOLD.BORROWED = '0' ";
                lcQry = lcQry + " AND HOLD.CUSPA = '0' ";
                lcQry = lcQry + " AND HOLD.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " AND ( ";
                lcQry = lcQry + " HOLD.CATEGORY = 'A' OR ";
                lcQry = lcQry + " HOLD.CATEGORY = 'B' OR ";
                lcQry = lcQry + " HOLD.CATEGORY = 'C' OR ";
                lcQry = lcQry + " HOLD.CATEGORY = 'D' OR ";
                lcQry = lcQry + " HOLD.CATEGORY = 'E' ";
                lcQry = lcQry + " ) AND ( ";
                lcQry = lcQry + " HOLD.SEGMENT IS NOT NULL ";
                lcQry = lcQry + " OR HOLD.SEGMENT IS NULL ) ";
                lcQry = lcQry + " GROUP BY HOLD.CLIENT_CODE ";
                lcQry = lcQry + " , HOLD.ISIN ";
                lcQry = lcQry + " HAVING SUM(HOLD.QTY) <> 0 ";
                lcQry = lcQry + " AND SUM(HOLD.QTY * HOLD.CLOSE_RATE) <> 0 ";
                lcQry = lcQry + " AND COUNT(*) > 0 ";
                lcQry = lcQry + " AND MAX(HOLD.QTY) IS NOT NULL ";
                lcQry = lcQry + " AND MIN(HOLD.QTY) IS NOT NULL ";
                lcQry = lcQry + " AND MAX(HOLD.CLOSE_RATE) IS NOT NULL ";
                lcQry = lcQry + " AND MIN(HOLD.CLOSE_RATE) IS NOT NULL ";
                lcQry = lcQry + " AND MAX(HOLD.ISIN) IS NOT NULL ";
                lcQry = lcQry + " AND MAX(HOLD.CLIENT_CODE) IS NOT NULL ";
                // BSHC takes approved, active haircut rows per ISIN with complete market data,
                // restricted to the settlement cycle chosen by tlTplus2.
                lcQry = lcQry + " ), BSHC AS ( ";
                lcQry = lcQry + " SELECT HC.ISIN, HC.HAIRCUT_PER, ";
                lcQry = lcQry + " HC.VAR_MARGIN, HC.ELM_MARGIN ";
                lcQry = lcQry + " FROM HAIRCUT_MASTER HC ";
                lcQry = lcQry + " WHERE HC.ISIN IS NOT NULL ";
                lcQry = lcQry + " AND HC.HAIRCUT_PER IS NOT NULL ";
                lcQry = lcQry + " AND HC.VAR_MARGIN IS NOT NULL ";
                lcQry = lcQry + " AND HC.ELM_MARGIN IS NOT NULL ";
                lcQry = lcQry + " AND HC.APPROVED = '1' ";
                lcQry = lcQry + " AND HC.ACTIVE = '1' ";
                lcQry = lcQry + " AND HC.EFFECTIVE_DATE IS NOT NULL ";
                lcQry = lcQry + " AND HC.SEGMENT IS NOT NULL ";
                lcQry = lcQry + " AND HC.EXC_CODE IS NOT NULL ";
                lcQry = lcQry + " AND HC.ISIN_NAME IS NOT NULL ";
                lcQry = lcQry + " AND HC.GROUP_CODE IS NOT NULL ";
                lcQry = lcQry + " AND HC.SERIES IS NOT NULL ";
                lcQry = lcQry + " AND HC.LOT_SIZE IS NOT NULL ";
                lcQry = lcQry + " AND HC.FACE_VALUE IS NOT NULL ";
                lcQry = lcQry + " AND HC.MARKET_LOT IS NOT NULL ";
                lcQry = lcQry + " AND HC.TICK_SIZE IS NOT NULL ";
                lcQry = lcQry + " AND HC.PRICE_BAND IS NOT NULL ";
                lcQry = lcQry + " AND HC.UPPER_BAND IS NOT NULL ";
                lcQry = lcQry + " AND HC.LOWER_BAND IS NOT NULL ";
                lcQry = lcQry + " AND HC.CLOSE_RATE IS NOT NULL ";
                lcQry = lcQry + " AND HC.PREV_CLOSE IS NOT NULL ";
                lcQry = lcQry + " AND HC.OPEN_RATE IS NOT NULL ";
                lcQry = lcQry + " AND HC.HIGH_RATE IS NOT NULL ";
                lcQry = lcQry + " AND HC.LOW_RATE IS NOT NULL ";
                if (tlTplus2)
                {
                    lcQry = lcQry + " AND HC.SETTLEMENT_CYCLE = 'T2' ";
                }
                else
                {
                    lcQry = lcQry + " AND HC.SETTLEMENT_CYCLE = 'T1' ";
                }
                // BSSE totals open, undelivered obligations per client, ISIN and settlement number
                // for the chosen cycle, limited to the bound DP code and id and to pay-in dates up
                // to the transaction date.
                lcQry = lcQry + " ), BSSE AS ( ";
                lcQry = lcQry + " SELECT SE.CLIENT_CODE, SE.ISIN, SE.SETTLEMENT_NO, ";
                lcQry = lcQry + " SUM(SE.QTY) AS SETTLE_QTY, ";
                lcQry = lcQry + " SUM(SE.QTY * SE.RATE) AS SETTLE_VALUE, ";
                lcQry = lcQry + " MAX(SE.PAYIN_DATE) AS PAYIN_DATE, ";
                lcQry = lcQry + " MAX(SE.PAYOUT_DATE) AS PAYOUT_DATE, ";
                lcQry = lcQry + " MAX(SE.TRADE_DATE) AS TRADE_DATE ";
                lcQry = lcQry + " FROM SETTLEMENT_OBLIGATION SE ";
                lcQry = lcQry + " WHERE SE.QTY <> 0 ";
                lcQry = lcQry + " AND SE.ISIN IS NOT NULL ";
                lcQry = lcQry + " AND SE.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND SE.SETTLEMENT_NO IS NOT NULL ";
                lcQry = lcQry + " AND SE.RATE IS NOT NULL ";
                lcQry = lcQry + " AND SE.PAYIN_DATE IS NOT NULL ";
                if (tlTplus2)
                {
                    lcQry = lcQry + " AND SE.SETTLEMENT_TYPE = 'T2' ";
                }
                else
                {
                    lcQry = lcQry + " AND SE.SETTLEMENT_TYPE = 'T1' ";
                }
                lcQry = lcQry + " AND SE.DELIVERED = '0' ";
                lcQry = lcQry + " AND SE.CANCELLED = '0' ";
                if (tlTplus2)
                {
                    lcQry = lcQry + " AND SE.CYCLE_DAYS = 2 ";
                }
                else
                {
                    lcQry = lcQry + " AND SE.CYCLE_DAYS = 1 ";
                }
                lcQry = lcQry + " AND SE.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                // Named placeholders bound from tcBeneficiarydpcode and tcBeneficiarydpid; a null
                // argument is bound as NULL, the equality is then never true, BSSE is empty and
                // the settlement columns of the result come back as 0 or null.
                lcQry = lcQry + " AND SE.DP_CODE = :pDpcode AND SE.DP_ID = :pDpid ";
                lcQry = lcQry + " AND SE.PAYIN_DATE < TO_DATE('" + ldSebidate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                lcQry = lcQry + " GROUP BY SE.CLIENT_CODE, SE.ISIN, SE.SETTLEMENT_NO ";
                // BSMG sums margin statement columns per client; only TOTAL_MARGIN,
                // MARGIN_COLLECTED, SHORTFALL and PENALTY are selected at the end.
                lcQry = lcQry + " ), BSMG AS ( ";
                lcQry = lcQry + " SELECT MG.CLIENT_CODE, ";
                lcQry = lcQry + " SUM(MG.INITIAL_MARGIN) AS INITIAL_MARGIN, ";
                lcQry = lcQry + " SUM(MG.EXPOSURE_MARGIN) AS EXPOSURE_MARGIN, ";
                lcQry = lcQry + " SUM(MG.MTM_LOSS) AS MTM_LOSS, ";
                lcQry = lcQry + " SUM(MG.PREMIUM) AS PREMIUM, ";
                lcQry = lcQry + " SUM(MG.DELIVERY_MARGIN) AS DELIVERY_MARGIN, ";
                lcQry = lcQry + " SUM(MG.COLLATERAL) AS COLLATERAL, ";
                lcQry = lcQry + " SUM(MG.CASH_COLLATERAL) AS CASH_COLLATERAL, ";
                lcQry = lcQry + " SUM(MG.NONCASH_COLLATERAL) AS NONCASH_COLLATERAL, ";
                lcQry = lcQry + " SUM(MG.SHORTFALL) AS SHORTFALL, ";
                lcQry = lcQry + " SUM(MG.PENALTY) AS PENALTY, ";
                lcQry = lcQry + " SUM(MG.PEAK_MARGIN) AS PEAK_MARGIN, ";
                lcQry = lcQry + " SUM(MG.UPFRONT_MARGIN) AS UPFRONT_MARGIN, ";
                lcQry = lcQry + " SUM(MG.ADHOC_MARGIN) AS ADHOC_MARGIN, ";
                lcQry = lcQry + " SUM(MG.SPAN_MARGIN) AS SPAN_MARGIN, ";
                lcQry = lcQry + " SUM(MG.VAR_MARGIN) AS VAR_MARGIN, ";
                lcQry = lcQry + " SUM(MG.ELM_MARGIN) AS ELM_MARGIN, ";
                lcQry = lcQry + " SUM(MG.SPECIAL_MARGIN) AS SPECIAL_MARGIN, ";
                lcQry = lcQry + " SUM(MG.EXTREME_MARGIN) AS EXTREME_MARGIN, ";
                lcQry = lcQry + " SUM(MG.CONC_MARGIN) AS CONC_MARGIN, ";
                lcQry = lcQry + " SUM(MG.CALENDAR_MARGIN) AS CALENDAR_MARGIN, ";
                lcQry = lcQry + " SUM(MG.NET_BUY_PREMIUM) AS NET_BUY_PREMIUM, ";
                lcQry = lcQry + " SUM(MG.ASSIGNMENT_MARGIN) AS ASSIGNMENT_MARGIN, ";
                lcQry = lcQry + " SUM(MG.TENDER_MARGIN) AS TENDER_MARGIN, ";
                lcQry = lcQry + " SUM(MG.OTHER_MARGIN) AS OTHER_MARGIN, ";
                lcQry = lcQry + " SUM(MG.TOTAL_MARGIN) AS TOTAL_MARGIN, ";
                lcQry = lcQry + " SUM(MG.MARGIN_COLLECTED) AS MARGIN_COLLECTED ";
                lcQry = lcQry + " FROM MARGIN_STATEMENT MG ";
                lcQry = lcQry + " GROUP BY MG.CLIENT_CODE ";
                // BSLD reads posted, uncancelled client ledger entries: LEDGER_BAL is debit minus
                // credit, JV_BAL the same for voucher type J, RECEIPTS the credits of type R and
                // PAYMENTS the debits of type P.
                lcQry = lcQry + " ), BSLD AS ( ";
                lcQry = lcQry + " SELECT LD.CLIENT_CODE, ";
                lcQry = lcQry + " SUM(LD.DEBIT - LD.CREDIT) AS LEDGER_BAL, ";
                lcQry = lcQry + " SUM(CASE WHEN LD.VOUCHER_TYPE = 'J' THEN LD.DEBIT - LD.CREDIT ELSE 0 END) AS JV_BAL, ";
                lcQry = lcQry + " SUM(CASE WHEN LD.VOUCHER_TYPE = 'R' THEN LD.CREDIT ELSE 0 END) AS RECEIPTS, ";
                lcQry = lcQry + " SUM(CASE WHEN LD.VOUCHER_TYPE = 'P' THEN LD.DEBIT ELSE 0 END) AS PAYMENTS ";
                lcQry = lcQry + " FROM LEDGER LD ";
                lcQry = lcQry + " WHERE LD.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND LD.VOUCHER_DATE IS NOT NULL ";
                lcQry = lcQry + " AND LD.CANCELLED = '0' ";
                lcQry = lcQry + " AND LD.POSTED = '1' ";
                lcQry = lcQry + " AND LD.ACC_TYPE = 'C' ";
                lcQry = lcQry + " AND LD.VOUCHER_TYPE IS NOT NULL ";
                lcQry = lcQry + " AND LD.SEGMENT IS NOT NULL ";
                lcQry = lcQry + " AND LD.EXC_CODE IS NOT NULL ";
                lcQry = lcQry + " AND LD.BRANCH_CODE IS NOT NULL ";
                lcQry = lcQry + " AND LD.FIN_YEAR IS NOT NULL ";
                lcQry = lcQry + " AND LD.NARRATION IS NOT NULL ";
                lcQry = lcQry + " AND LD.VOUCHER_NO IS NOT NULL ";
                lcQry = lcQry + " AND LD.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " AND LD.FIN_START_DATE IS NOT NULL ";
                // The ledger is cut at tdMarketdate, not at the transaction date used by the bill
                // buckets.
                lcQry = lcQry + " AND LD.VOUCHER_DATE <= TO_DATE('" + tdMarketdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                lcQry = lcQry + " GROUP BY LD.CLIENT_CODE ";
                // BSCH gives the per-client total and latest date of cheques that are neither
                // cleared, bounced nor cancelled.
                lcQry = lcQry + " ), BSCH AS ( ";
                lcQry = lcQry + " SELECT CH.CLIENT_CODE, ";
                lcQry = lcQry + " SUM(CH.AMOUNT) AS CHEQUE_AMT, ";
                lcQry = lcQry + " MAX(CH.CHEQUE_DATE) AS CHEQUE_DATE ";
                lcQry = lcQry + " FROM CHEQUE_REGISTER CH ";
                lcQry = lcQry + " WHERE CH.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND CH.CLEARED = '0' ";
                lcQry = lcQry + " AND CH.BOUNCED = '0' ";
                lcQry = lcQry + " AND CH.CANCELLED = '0' ";
                lcQry = lcQry + " AND CH.AMOUNT <> 0 ";
                lcQry = lcQry + " AND CH.CHEQUE_DATE IS NOT NULL ";
                lcQry = lcQry + " AND CH.BANK_CODE IS NOT NULL ";
                lcQry = lcQry + " AND CH.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " GROUP BY CH.CLIENT_CODE ";
                // BSFN totals open, approved MTF_FUNDING amounts per client, counting only rows
                // with every listed detail present.
                lcQry = lcQry + " ), BSFN AS ( ";
                lcQry = lcQry + " SELECT FN.CLIENT_CODE, ";
                lcQry = lcQry + " SUM(FN.FUNDED_AMT) AS FUNDED_AMT ";
                lcQry = lcQry + " FROM MTF_FUNDING FN ";
                lcQry = lcQry + " WHERE FN.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND FN.CLOSED = '0' ";
                lcQry = lcQry + " AND FN.APPROVED = '1' ";
                lcQry = lcQry + " AND FN.FUNDED_AMT <> 0 ";
                lcQry = lcQry + " AND FN.FUND_DATE IS NOT NULL ";
                lcQry = lcQry + " AND FN.SCRIP_CODE IS NOT NULL ";
                lcQry = lcQry + " AND FN.ISIN IS NOT NULL ";
                lcQry = lcQry + " AND FN.QTY <> 0 ";
                lcQry = lcQry + " AND FN.RATE <> 0 ";
                lcQry = lcQry + " AND FN.MARGIN_PER IS NOT NULL ";
                lcQry = lcQry + " AND FN.INTEREST_PER IS NOT NULL ";
                lcQry = lcQry + " AND FN.INTEREST_AMT IS NOT NULL ";
                lcQry = lcQry + " AND FN.SEGMENT IS NOT NULL ";
                lcQry = lcQry + " AND FN.EXC_CODE IS NOT NULL ";
                lcQry = lcQry + " AND FN.BRANCH_CODE IS NOT NULL ";
                lcQry = lcQry + " AND FN.FIN_YEAR IS NOT NULL ";
                lcQry = lcQry + " AND FN.LIMIT_AMT IS NOT NULL ";
                lcQry = lcQry + " AND FN.UTILISED_AMT IS NOT NULL ";
                lcQry = lcQry + " AND FN.BALANCE_AMT IS NOT NULL ";
                lcQry = lcQry + " AND FN.EXPIRY_DATE IS NOT NULL ";
                lcQry = lcQry + " AND FN.RENEWAL_DATE IS NOT NULL ";
                lcQry = lcQry + " AND FN.SANCTION_DATE IS NOT NULL ";
                lcQry = lcQry + " AND FN.SANCTION_NO IS NOT NULL ";
                lcQry = lcQry + " AND FN.APPROVED_BY IS NOT NULL ";
                lcQry = lcQry + " AND FN.REMARKS IS NOT NULL ";
                lcQry = lcQry + " AND FN.STATUS IS NOT NULL ";
                lcQry = lcQry + " AND FN.CATEGORY IS NOT NULL ";
                lcQry = lcQry + " AND FN.TYPE IS NOT NULL ";
                lcQry = lcQry + " AND FN.MODE_CODE IS NOT NULL ";
                lcQry = lcQry + " AND FN.SOURCE IS NOT NULL ";
                lcQry = lcQry + " AND FN.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " GROUP BY FN.CLIENT_CODE ";
                // BSPO totals payout requests per client from the FO closed date when tlTplus2 is
                // set, otherwise from the cash closed date.
                lcQry = lcQry + " ), BSPO AS ( ";
                lcQry = lcQry + " SELECT PO.CLIENT_CODE, SUM(PO.AMOUNT) AS PAYOUT_AMT FROM PAYOUT_REQUEST PO ";
                if (tlTplus2)
                {
                    lcQry = lcQry + " WHERE PO.REQUEST_DATE >= TO_DATE('" + ld10thclosed.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                }
                else
                {
                    lcQry = lcQry + " WHERE PO.REQUEST_DATE >= TO_DATE('" + ldcashclosed.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                }
                lcQry = lcQry + " GROUP BY PO.CLIENT_CODE ";
                lcQry = lcQry + " ) ";
                // The final SELECT returns one row per BSBK group and per matching holding and
                // settlement row, with client details from CLIENT_MASTER and every optional
                // figure.
                lcQry = lcQry + " SELECT BSBK.DELV_OUT, ";
                lcQry = lcQry + " BSBK.EXCHANGE_ID, ";
                lcQry = lcQry + " BSBK.CLIENT_CODE, ";
                lcQry = lcQry + " CM.CLIENT_NAME, ";
                lcQry = lcQry + " BSBK.BILL_DATE, ";
                lcQry = lcQry + " BSBK.BILL_TAG, ";
                lcQry = lcQry + " BSBK.BILL_NO, ";
                lcQry = lcQry + " BSBK.TOTALAMOUNT, ";
                lcQry = lcQry + " BSBK.TOTALQTY, ";
                lcQry = lcQry + " BSBK.AMT_CURRENT, ";
                lcQry = lcQry + " BSBK.AMT_FO, ";
                lcQry = lcQry + " BSBK.AMT_CASH, ";
                lcQry = lcQry + " BSBK.QTY_FO, ";
                lcQry = lcQry + " BSBK.QTY_CASH, ";
                // COALESCE turns a missing left-join match into 0, so a client without ledger,
                // cheque, funding, payout, margin, holding or haircut rows still appears with zero
                // figures.
                lcQry = lcQry + " COALESCE(BSLD.LEDGER_BAL,0) AS LEDGER_BAL, ";
                lcQry = lcQry + " COALESCE(BSLD.JV_BAL,0) AS JV_BAL, ";
                lcQry = lcQry + " COALESCE(BSLD.RECEIPTS,0) AS RECEIPTS, ";
                lcQry = lcQry + " COALESCE(BSLD.PAYMENTS,0) AS PAYMENTS, ";
                lcQry = lcQry + " COALESCE(BSCH.CHEQUE_AMT,0) AS CHEQUE_AMT, ";
                lcQry = lcQry + " COALESCE(BSFN.FUNDED_AMT,0) AS FUNDED_AMT, ";
                lcQry = lcQry + " COALESCE(BSPO.PAYOUT_AMT,0) AS PAYOUT_AMT, ";
                lcQry = lcQry + " COALESCE(BSMG.TOTAL_MARGIN,0) AS TOTAL_MARGIN, ";
                lcQry = lcQry + " COALESCE(BSMG.MARGIN_COLLECTED,0) AS MARGIN_COLLECTED, ";
                lcQry = lcQry + " COALESCE(BSMG.SHORTFALL,0) AS SHORTFALL, ";
                lcQry = lcQry + " COALESCE(BSMG.PENALTY,0) AS PENALTY, ";
                lcQry = lcQry + " COALESCE(BSDP.HOLD_VALUE,0) AS HOLD_VALUE, ";
                lcQry = lcQry + " COALESCE(BSDP.HOLD_QTY,0) AS HOLD_QTY, ";
                lcQry = lcQry + " COALESCE(BSHC.HAIRCUT_PER,0) AS HAIRCUT_PER, ";
                lcQry = lcQry + " COALESCE(BSSE.SETTLE_QTY,0) AS SETTLE_QTY, ";
                lcQry = lcQry + " COALESCE(BSSE.SETTLE_VALUE,0) AS SETTLE_VALUE, ";
                lcQry = lcQry + " BSSE.PAYIN_DATE, ";
                lcQry = lcQry + " BSSE.PAYOUT_DATE, ";
                lcQry = lcQry + " BSSE.TRADE_DATE, ";
                lcQry = lcQry + " BSSE.SETTLEMENT_NO, ";
                lcQry = lcQry + " CM.BRANCH_CODE, ";
                lcQry = lcQry + " CM.FAMILYCODE, ";
                lcQry = lcQry + " CM.DEALERCODE, ";
                lcQry = lcQry + " CM.INTRODUCER, ";
                lcQry = lcQry + " CM.CLIENT_TYPE, ";
                lcQry = lcQry + " CM.OPENING_DATE, ";
                // REMARKS comes back empty, with room for the text the loop below writes into it.
                lcQry = lcQry + " CAST(NULL AS VARCHAR2(4000)) AS REMARKS ";
                lcQry = lcQry + " FROM BSBK ";
                lcQry = lcQry + " INNER JOIN CLIENT_MASTER CM ON CM.CLIENT_CODE = BSBK.CLIENT_CODE ";
                lcQry = lcQry + " LEFT JOIN BSLD ON BSLD.CLIENT_CODE = BSBK.CLIENT_CODE ";
                lcQry = lcQry + " LEFT JOIN BSCH ON BSCH.CLIENT_CODE = BSBK.CLIENT_CODE ";
                lcQry = lcQry + " LEFT JOIN BSFN ON BSFN.CLIENT_CODE = BSBK.CLIENT_CODE ";
                lcQry = lcQry + " LEFT JOIN BSPO ON BSPO.CLIENT_CODE = BSBK.CLIENT_CODE ";
                // This firm test sits in the ON clause of the payout join, so it only decides
                // whether payout figures attach; the WHERE clause filters clients by firm on its
                // own.
                lcQry = lcQry + " AND CM.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " LEFT JOIN BSMG ON BSMG.CLIENT_CODE = BSBK.CLIENT_CODE ";
                // BSDP has one row per client and ISIN, so a client holding k ISINs turns each
                // BSBK row into k rows, and BSSE can split them further per settlement number; a
                // client with no holdings keeps one row.
                lcQry = lcQry + " LEFT JOIN BSDP ON BSDP.CLIENT_CODE = BSBK.CLIENT_CODE ";
                // Haircuts attach through the holding's ISIN and only for ISINs active in
                // SCRIP_MASTER for the firm.
                lcQry = lcQry + " LEFT JOIN BSHC ON BSHC.ISIN = BSDP.ISIN ";
                lcQry = lcQry + " AND BSHC.ISIN IN (SELECT ISIN FROM SCRIP_MASTER WHERE FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " AND ACTIVE = '1') ";
                lcQry = lcQry + " LEFT JOIN BSSE ON BSSE.CLIENT_CODE = BSBK.CLIENT_CODE ";
                lcQry = lcQry + " AND BSSE.ISIN = BSDP.ISIN ";
                lcQry = lcQry + " AND BSSE.SETTLEMENT_NO IS NOT NULL ";
                lcQry = lcQry + " WHERE CM.CLOSED = '0' AND CM.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                // The branch or introducer scope and the family, dealer or client list built at
                // the top go in here; each begins with AND or is empty.
                lcQry = lcQry + " " + lcGsm + " " + lcsubs + " ";
                lcQry = lcQry + " AND CM.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.CLIENT_CODE IS NOT NULL ";
                // Only clients whose branch has a CUSTODIAN_BANK value are reported.
                lcQry = lcQry + " AND CM.BRANCH_CODE IN (SELECT BRANCH_CODE FROM BRANCHES WHERE FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " AND CUSTODIAN_BANK IS NOT NULL) ";
                lcQry = lcQry + " AND BSBK.TOTALAMOUNT <> 0 ";
                lcQry = lcQry + " AND BSBK.DELV_OUT IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.EXCHANGE_ID IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.BILL_DATE IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.BILL_NO IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.BILL_TAG IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.TOTALQTY IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.AMT_CURRENT IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.AMT_FO IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.AMT_CASH IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.QTY_FO IS NOT NULL ";
                lcQry = lcQry + " AND BSBK.QTY_CASH IS NOT NULL ";
                // The ordering keeps a client's bills of one delivery branch and exchange together
                // by date, which the remarks loop relies on to find where each client run ends.
                lcQry = lcQry + " ORDER BY BSBK.DELV_OUT, BSBK.EXCHANGE_ID, BSBK.CLIENT_CODE, BSBK.BILL_DATE ";
                OracleCommand loMaincommand = new OracleCommand(lcQry, loLdcommon.gcConn);
                // BindByName makes the Oracle provider match :pDpcode and :pDpid by name rather
                // than by position.
                loMaincommand.BindByName = true;
                loMaincommand.Parameters.Add("pDpcode", (object)tcBeneficiarydpcode ?? DBNull.Value);
                loMaincommand.Parameters.Add("pDpid", (object)tcBeneficiarydpid ?? DBNull.Value);
                loLdcommon.moDataadapter = new OracleDataAdapter(loMaincommand);
                loLdcommon.moDataadapter.Fill(ldtbl);
                // The command is disposed once Fill has copied the rows into ldtbl.
                loMaincommand.Dispose();

                // The settlement-pick table returned to the caller gets undelivered, uncancelled
                // SETTLEMENT_PICK rows whose pay-in date is not after the transaction date.
                tblSettlepick = new DataTable();
                lcQry = string.Empty;
                lcQry = lcQry + " SELECT SP.CLIENT_CODE, SP.ISIN, SP.SETTLEMENT_NO, ";
                lcQry = lcQry + " SP.QTY, SP.RATE, SP.PAYIN_DATE, ";
                lcQry = lcQry + " SP.EXCHANGE_ID, SP.DELV_OUT ";
                lcQry = lcQry + " FROM SETTLEMENT_PICK SP ";
                lcQry = lcQry + " WHERE SP.QTY <> 0 ";
                lcQry = lcQry + " AND SP.CLIENT_CODE IS NOT NULL ";
                lcQry = lcQry + " AND SP.ISIN IS NOT NULL ";
                lcQry = lcQry + " AND SP.SETTLEMENT_NO IS NOT NULL ";
                lcQry = lcQry + " AND SP.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' ";
                lcQry = lcQry + " AND SP.CANCELLED = '0' ";
                lcQry = lcQry + " AND SP.DELIVERED = '0' ";
                lcQry = lcQry + " AND SP.PAYIN_DATE IS NOT NULL ";
                lcQry = lcQry + " AND SP.PAYIN_DATE < TO_DATE('" + ldSebidate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQry, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblSettlepick);

                // lcPrevclient tracks the client of the current run and lcRemarks collects its
                // text; each run's text lands only in that run's last row.
                string lcPrevclient = string.Empty;
                string lcRemarks = string.Empty;
                int lnRow = 0;
                while (lnRow <= ldtbl.Rows.Count - 1)
                {
                    // Convert.ToString gives an empty string for DBNull, so rows without a bill
                    // date are skipped; the query already demands a bill date, so every returned
                    // row is processed.
                    if (!string.IsNullOrEmpty(Convert.ToString(ldtbl.Rows[lnRow]["BILL_DATE"])))
                    {
                        // A change of client code closes the previous run and writes its text into
                        // the row just before; the same client reappearing under another branch or
                        // exchange after a different client starts a new run.
                        if (lcPrevclient != Convert.ToString(ldtbl.Rows[lnRow]["CLIENT_CODE"]))
                        {
                            // The first row has no previous run, so nothing is written yet.
                            if (!string.IsNullOrEmpty(lcPrevclient))
                            {
                                ldtbl.Rows[lnRow - 1]["REMARKS"] = lcRemarks;
                            }
                            lcPrevclient = Convert.ToString(ldtbl.Rows[lnRow]["CLIENT_CODE"]);
                            // A new run starts with the client code and the HOLIDAY_S count text,
                            // then the pending-bills heading with the same text.
                            lcRemarks = "Client : " + Convert.ToString(ldtbl.Rows[lnRow]["CLIENT_CODE"]) + " " + strycount;
                            lcRemarks = lcRemarks + " Pending bills " + strycount;
                        }
                        // Each bill appends its tag and number followed directly by the count
                        // text: client A with strycount "30" and bills T/101 and T/102 gives
                        // Client : A 30 Pending bills 30 Bill T / 10130 Bill T / 10230.
                        lcRemarks = lcRemarks + " Bill " + Convert.ToString(ldtbl.Rows[lnRow]["BILL_TAG"]).Trim() + " / " + Convert.ToString(ldtbl.Rows[lnRow]["BILL_NO"]) + strycount;
                    }
                    lnRow++;
                }
                // The last run is written after the loop; lnRow equals the row count here, so
                // lnRow - 1 is the final row, and an empty result leaves lcPrevclient empty and
                // skips the write.
                if (!string.IsNullOrEmpty(lcPrevclient))
                {
                    ldtbl.Rows[lnRow - 1]["REMARKS"] = lcRemarks;
                }

                // Even a successful call leaves a message, carrying the number of rows found.
                loLdcommon.gcErrormessage = "Please wait retrieving balances " + ldtbl.Rows.Count.ToString();
                // Closed here and disposed in finally; the returned DataTable needs no open
                // connection.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcQry = null;
                ldtblfirm?.Dispose();
                ldtblfirm = null;
                ldtbl2?.Dispose();
                ldtbl2 = null;
                // The caller now owns ldtbl along with tblSettlepick.
                return ldtbl;
            }
            catch (Exception loEx)
            {
                string lnLinenumber = string.Empty;
                // The regex looks for a trailing :line N in the stack trace, present only when
                // line information exists for the last frame; Index + 6 skips the six characters
                // of ":line " and leaves just the number.
                if (System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, @":line [1-9]\d*$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line [1-9]\d*$").Index > 0)
                        lnLinenumber = (loEx.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line [1-9]\d*$").Index + 6));
                }
                // The message combines the exception text, the method name from reflection and the
                // line number, which stays empty when none was found.
                loLdcommon.gcErrormessage = "Debug information" + loEx.Message + System.Environment.NewLine + "while preparing Bal Sheet:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "\nLine Number :" + lnLinenumber;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log call receives lcQry, which holds whichever statement was last assigned
                // before the failure.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQry);
                // Any exception, including the conversion and substring failures noted above, ends
                // in a null result with the message already set.
                return null;
            }

            finally
            {
                // Runs on every exit, early returns included: the adapter and the shared
                // connection are disposed and set to null on loLdcommon, so the caller must supply
                // a new open connection before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion

    }
}
