/*
 * Builds the ageing dataset of depository transactions for one firm and returns it as a DataTable,
 * with status and errors reported through loLdcommon.gcErrormessage instead of exceptions. The
 * steps run in order: check process bitness and that the caller's connection is open, build a
 * branch filter from the login state in loLdcommon, and derive twelve look-back start dates. When
 * SEBI ageing is on, those dates are replaced from the setpymt calendar. An ignore type then picks
 * the bounced-flag column, a two-part UNION ALL query fills the result, and a second query fills
 * tblSettlepick. A loop writes per-ISIN CASE text into an added column. The finally block disposes
 * and nulls the shared adapter and connection, so each call needs a freshly opened gcConn.
 */
using System;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;

namespace Ageing
{
    public partial class Ageingdetails:BLL.BllDisposable
    {
      /// <summary>
      /// Returns the transaction table, or null when a check fails or an exception is caught.
      /// tnTotaldays1 to tnTotaldays12 are day counts that set the twelve start dates, in that
      /// order, inside tcSebiageingdate. Of the out values, tcCashpayindate and tcFopayindate are
      /// set only on the SEBI path, and only when calendar rows are found.
      /// </summary>
      public DataTable Malphododefault(int tnEntirebranch,int tnEntireproduct,string tcBranchcode,string tcProductcode, DateTime tdTransactiondate,Ldcommon.ldclasslibrary loLdcommon, int tnIgnorebounced,int tnTotaldays1, int tnTotaldays2,int tnTotaldays3,int tnTotaldays4
                             ,int tnTotaldays5,int tnTotaldays6,int tnTotaldays7,int tnTotaldays8,int tnTotaldays9,int tnTotaldays10,int tnTotaldays11,int tnTotaldays12,int tnSebiAgeing,out string tcSebiageingdate,out string tcCashpayindate
                             ,out string tcFopayindate,  string tcBeneficiarydpid,string tcBeneficiarydpcode,DateTime tdMarketdate,out DataTable tblSettlepick)
      {
        // C# needs every out parameter assigned before any return, and the early returns below
        // come before real values exist, so all four start as null.
        tcSebiageingdate = null;
        tcCashpayindate = null;
        tcFopayindate = null;
        tblSettlepick=null;
        // This table becomes the return value on success; the failure paths dispose it or return
        // null in its place.
        DataTable ltb_Collection = new DataTable();
        // Declared outside the try so the catch block can log the last SQL text that was built or
        // run when the error happened.
        string lcSql=string.Empty;
        try
        {
            // A 32-bit process on a 64-bit OS is refused, because the Oracle client it loads must
            // match x64. On a 32-bit OS this check is skipped and execution continues.
            if(Environment.Is64BitOperatingSystem)
            {
              if(!Environment.Is64BitProcess)
              {
                loLdcommon.gcErrormessage ="Need to log-in with x64 mode to use the dll..Plz Call 555-0100";
                return null;
              }
            }

           
            // The method never opens the connection itself; the caller must pass an already open
            // gcConn in loLdcommon.
            if (loLdcommon.gcConn.State!=ConnectionState.Open)
            {
              loLdcommon.gcErrormessage ="Connection not Available -Plz Inform The Exchange";
              if(loLdcommon.gcConn.State==ConnectionState.Open)
              {
                loLdcommon.gcConn.Close();
              }
              return null;
            }
            // Default filter: in SQL, LIKE '%' matches every non-null branch code. The same text
            // feeds both the payout_default subquery and the main branch test, so the two always
            // filter on the same branches.
            string  lcInclause = "LIKE '%'";
            string  lcFilterclause =string.Empty;

            // Only branch ids starting with "2" get a narrower filter; other ids keep LIKE '%'. An
            // empty gcBranchid makes Substring throw, which lands in the catch block and returns
            // null.
            if(loLdcommon.gcBranchid.Substring(0,1)=="2")
            { 
              if(loLdcommon.gcBranchid!="22200")   //always full needed
              {
                // With gnSubho set, the filter covers the login's list of sub-branches; otherwise
                // it is a plain equality on gcBranchcode.
                if(loLdcommon.gnSubho==1)
                {
                  int lnPointer=0;
                  // Up to 75 entries, or any individual login, get a literal IN list. A longer
                  // list is replaced by a subquery on the user's branch rows, which keeps the SQL
                  // text short.
                  if (loLdcommon.gaSubbranchho.Length <= 75  || loLdcommon.gnIndividuallogin == 1)
                  {
                   lcInclause = "IN (";
                   lnPointer = 0;
                   // The list stops at the first blank entry. Example: {"101","102"," "} gives "IN
                   // ('101','102' )". Entry 0 is followed by a non-blank entry, so a comma is
                   // added; entry 1 is followed by a blank, so " )" is added and the loop breaks.
                   for (lnPointer=0;lnPointer<=loLdcommon.gaSubbranchho.Length-1;lnPointer++)
                   {
                     lcInclause = lcInclause +"'"+ loLdcommon.gaSubbranchho[lnPointer]+"'";
                     if(lnPointer+1 <=loLdcommon.gaSubbranchho.Length-1)
                     {
                       if(loLdcommon.gaSubbranchho[lnPointer+1].Trim()!=string.Empty)
                       {
                         lcInclause+=",";   
                       }
                       else
                       {
                         lcInclause+=" )";   
                         break;
                       }
                     }
                   }
                   // A list that no blank entry ended is closed here; an empty one matches no branch.
                   if (!lcInclause.EndsWith(")"))
                   {
                     // Example: {"101","102"} has no blank entry, so the loop leaves "IN
                     // ('101','102'" and this line adds " )". An empty array gives "IN (NULL )",
                     // and an IN test against NULL is never true.
                     lcInclause+= loLdcommon.gaSubbranchho.Length==0 ? "NULL )" : " )";
                   }
                  }
                  else
                  {
                    // The firm number and user id are placed straight into the text. The subquery
                    // returns only the user's branch rows whose CSRCTYPE starts with '0'.
                    lcInclause = "IN  (SELECT  CBRANCH_CODE FROM BELBETIA_BRANCH_USER ";
                    lcInclause = lcInclause + "WHERE CFIRM_NUMBER = "+loLdcommon.gcFirmnumber+" AND CUSER_ID = '"+loLdcommon.gcUserid+"' ";
                    lcInclause+="AND CSRCTYPE like '0%')";
                  }

                  // Whichever of these filter flags is set, each gaSubbranchcode entry is appended
                  // in quotes. A comma follows while the next entry is non-blank, and the first
                  // blank entry closes the list with " )".
                  if (loLdcommon.gnFamilyfilter==1 || loLdcommon.gnSubFamilyfilter==1 || loLdcommon.gnDealerfilter==1 || loLdcommon.gnTeamleaderfilter==1 || loLdcommon.gnIntroducerfilter==1 || loLdcommon.gnRelationshipfilter==1 || loLdcommon.gnCurDealerfilter == 1)
                  {
                    lnPointer=0;
                    lcFilterclause += "IN (";
                    lnPointer=0;
                    for (lnPointer = 0; lnPointer <= loLdcommon.gaSubbranchcode.Length - 1; lnPointer++)
                    {
                       if (loLdcommon.gnFamilyfilter==1)
                       {
                         lcFilterclause = lcFilterclause + "'" + loLdcommon.gaSubbranchcode[lnPointer] + "'";
                       }
                       else if (loLdcommon.gnSubFamilyfilter==1)
                       {
                         lcFilterclause = lcFilterclause + "'" + loLdcommon.gaSubbranchcode[lnPointer] + "'";     
                       }
                       else if (loLdcommon.gnDealerfilter==1)
                       {
                         lcFilterclause = lcFilterclause + "'" + loLdcommon.gaSubbranchcode[lnPointer] + "'";           
                       }
                       else if (loLdcommon.gnCurDealerfilter == 1)
                       {
                         lcFilterclause = lcFilterclause + "'" + loLdcommon.gaSubbranchcode[lnPointer] + "'";
                       }
                       else if (loLdcommon.gnTeamleaderfilter==1)
                       {
                         lcFilterclause = lcFilterclause + "'" + loLdcommon.gaSubbranchcode[lnPointer] + "'";           
                       }
                       else if (loLdcommon.gnIntroducerfilter==1)
                       {
                         lcFilterclause = lcFilterclause + "'" + loLdcommon.gaSubbranchcode[lnPointer] + "'";           
                       }
                       else
                       {
                         lcFilterclause = lcFilterclause + "'" + loLdcommon.gaSubbranchcode[lnPointer] + "'";           
                       }
                      if(lnPointer+1 <=loLdcommon.gaSubbranchcode.Length-1)
                      {
                        if(loLdcommon.gaSubbranchcode[lnPointer+1].Trim()!=string.Empty)
                        {
                          lcFilterclause+=",";   
                        }
                        else
                        {
                          lcFilterclause+=" )";   
                          break;
                        }
                      }
                   }
                  }
                }
                else
                {
                  // Without sub-branch login, only the login's own branch code is matched.
                  lcInclause = "= '"+loLdcommon.gcBranchcode+"'";
                }
              }
            }

            // Payout start is the day after the transaction date. It is the lower bound for payout
            // dates, the constant dpayout column, and the cut-off for ending balances below.
            DateTime ldPayoutstart = tdTransactiondate.AddDays(1);
            // Each start date is the transaction date minus that many calendar days. Example:
            // 10-Mar-2023 with tnTotaldays1 = 5 gives 05-Mar-2023; a negative count moves the date
            // forward.
            DateTime ldRbistart = tdTransactiondate.AddDays(tnTotaldays1*-1);

            DateTime ldSetstart = tdTransactiondate.AddDays(tnTotaldays2*-1);
            DateTime ldDematstart = tdTransactiondate.AddDays(tnTotaldays3*-1);
            DateTime ldDematverstart = tdTransactiondate.AddDays(tnTotaldays4*-1);

            DateTime ldSaumstart = tdTransactiondate.AddDays(tnTotaldays5*-1);
            DateTime ldSaumverstart = tdTransactiondate.AddDays(tnTotaldays6*-1);

            DateTime ldPerendstart = tdTransactiondate.AddDays(tnTotaldays7 * -1);
            DateTime lcBothStart = tdTransactiondate.AddDays(tnTotaldays8 * -1);
            DateTime lcPersistStart = tdTransactiondate.AddDays(tnTotaldays9 * -1);
            DateTime lcSetdetails = tdTransactiondate.AddDays(tnTotaldays10 * -1);
            DateTime lcRefperiod = tdTransactiondate.AddDays(tnTotaldays11 * -1);
            DateTime lcRefperiod1 = tdTransactiondate.AddDays(tnTotaldays12 * -1);

            DataTable ltb_Sebiholiday = new DataTable();
            // With SEBI ageing on, each start date is replaced by a date read from the setpymt
            // calendar. If no calendar rows qualify for a given count, that date keeps its
            // calendar-day value.
            if(tnSebiAgeing==1)
            {
              lcSql = string.Empty;
              // The holiday rows are read only to prove that the firm has SEBI data and to read
              // CSUBCLEARINGSTATUS from the first row; every other column is fetched but not used.
              lcSql = "select  to_char(dtransactionsettdate,'dd-Mon-yyyy') dtransactionsettdate,to_char(dpayoutdate,'dd-Mon-yyyy') dpayoutdate ";
              lcSql +="  ,to_char(dsebilimit,'dd-Mon-yyyy') dsebilimit,to_char(dpayoutstart,'dd-Mon-yyyy') dpayoutstart,to_char(dPayoutend,'dd-Mon-yyyy') dPayoutend,nshortsource,nshortdest,nlongsource,nlongdest,nseqno,csubclearingstatus";
              lcSql +="  from CDSLPROC_VIEWS.sebi_holidays where  cfirm_number ="+loLdcommon.gcFirmnumber+"";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(ltb_Sebiholiday);
              // No SEBI rows for the firm is a hard failure. The connection is closed here, and
              // the finally block then disposes it.
              if(ltb_Sebiholiday.Rows.Count==0)
              {
                loLdcommon.gcErrormessage ="Sebi Ageing not Available for this :"+loLdcommon.gcFirmnumber+" .Contact corpoffice";
                if(loLdcommon.gcConn.State==ConnectionState.Open)
                {
                  loLdcommon.gcConn.Close();
                }
                return null;
              }

              // Convert.ToInt16 throws on a DBNull or non-numeric value, which sends control to
              // the catch block and returns null.
              short lnswitch = Convert.ToInt16(ltb_Sebiholiday.Rows[0]["CSUBCLEARINGSTATUS"]);

              ltb_Sebiholiday?.Clear();

              // Each query below follows the same pattern. It takes setpymt periods that contain
              // the transaction date (dtrans on or before it, dok on or after it), newest first,
              // and keeps the first N+1 rows. The dstart of the last row kept becomes the start
              // date.
              DataTable tll_Collection = new DataTable();
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              // The dd-MMM-yyyy text uses the current .NET culture's month abbreviation. Oracle's
              // 'dd-Mon-yyyy' must accept that same abbreviation, so the process culture and the
              // session date language have to agree.
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              // Example: tnTotaldays1 = 3 fetches up to 4 rows and uses the 4th row's dstart. If
              // only 2 rows qualify, the 2nd row's dstart is used instead.
              lcSql += "  fetch first "+(tnTotaldays1+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                ldRbistart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
                // Only this query and the next one also fill an out parameter: the F&O pay-in date
                // here, the cash pay-in date below. Both stay null when their query returns
                // nothing.
                tcFopayindate = ldRbistart.ToString("dd-MMM-yyyy");
              }
              // Fill appends to any rows already present. Clearing first means an empty result
              // fails the Rows.Count test, so a stale dstart from the previous query is never
              // picked.
              tll_Collection?.Clear();
              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              // This query gives the settlement start for tnTotaldays2 and also the cash pay-in
              // date.
              lcSql += "  fetch first "+(tnTotaldays2+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                ldSetstart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
                tcCashpayindate = ldSetstart.ToString("dd-MMM-yyyy");
              }
              tll_Collection?.Clear();

              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              // The remaining queries repeat the pattern for tnTotaldays3 to tnTotaldays12. Each
              // one updates only its own start date.
              lcSql += "  fetch first "+(tnTotaldays3+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                ldDematstart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();

              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays4+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                ldDematverstart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();
              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays5+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                ldSaumstart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();

              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays6+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                ldSaumverstart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();

              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays7+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                ldPerendstart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();

              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays8+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                lcBothStart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();

              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays9+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                lcPersistStart =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();

              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays10+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                lcSetdetails =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();
              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays11+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                lcRefperiod =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }
              tll_Collection?.Clear();
              lcSql = string.Empty;
              lcSql = string.Empty;
              lcSql += "select dtrans,dstart,dok from cdslhodata.setpymt ";
              lcSql += "  where cfirm_number="+loLdcommon.gcFirmnumber;
              lcSql += "    and dtrans<=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "    and dok>=TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "', 'dd-Mon-yyyy')";
              lcSql += "  order by dtrans desc,dok desc";
              lcSql += "  fetch first "+(tnTotaldays12+1)+" rows only";
              loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
              // This is the twelfth query. The table is disposed after the string is built below
              // instead of being cleared.
              loLdcommon.moDataadapter.Fill(tll_Collection);
              if(tll_Collection.Rows.Count!=0)
              {
                lcRefperiod1 =Convert.ToDateTime(tll_Collection.Rows[tll_Collection.Rows.Count-1]["dstart"]);
              }

              lcSql = string.Empty;
              // The twelve dates are joined in tnTotaldays1 to tnTotaldays12 order, each followed
              // by "@@", trailing one included. Example: "05-Mar-2023@@03-Mar-2023@@...@@". A
              // reader splitting on "@@" gets an empty last item.
              tcSebiageingdate = ldRbistart.ToString("dd-MMM-yyyy") + "@@" + ldSetstart.ToString("dd-MMM-yyyy") + "@@" + ldDematstart.ToString("dd-MMM-yyyy") + "@@" + ldDematverstart.ToString("dd-MMM-yyyy") + "@@" + ldSaumstart.ToString("dd-MMM-yyyy") + "@@" + ldSaumverstart.ToString("dd-MMM-yyyy") + "@@" + ldPerendstart.ToString("dd-MMM-yyyy") + "@@" + lcBothStart.ToString("dd-MMM-yyyy") + "@@" + lcPersistStart.ToString("dd-MMM-yyyy") + "@@" + lcSetdetails.ToString("dd-MMM-yyyy") + "@@" + lcRefperiod.ToString("dd-MMM-yyyy") + "@@" + lcRefperiod1.ToString("dd-MMM-yyyy") + "@@";
              tll_Collection?.Dispose();
              tll_Collection=null;
            }
            else
            {
              // Same twelve-date string built from plain calendar arithmetic; on this path the two
              // pay-in out values stay null.
              tcSebiageingdate = ldRbistart.ToString("dd-MMM-yyyy") + "@@" + ldSetstart.ToString("dd-MMM-yyyy") + "@@" + ldDematstart.ToString("dd-MMM-yyyy") + "@@" + ldDematverstart.ToString("dd-MMM-yyyy") + "@@" + ldSaumstart.ToString("dd-MMM-yyyy") + "@@" + ldSaumverstart.ToString("dd-MMM-yyyy") + "@@" + ldPerendstart.ToString("dd-MMM-yyyy") + "@@" + lcBothStart.ToString("dd-MMM-yyyy") + "@@" + lcPersistStart.ToString("dd-MMM-yyyy") + "@@" + lcSetdetails.ToString("dd-MMM-yyyy") + "@@" + lcRefperiod.ToString("dd-MMM-yyyy") + "@@" + lcRefperiod1.ToString("dd-MMM-yyyy") + "@@";
            }
            // The ageing parameter row is looked up by firm and financial year. Only the first
            // row's NIGNORETYPE is used.
            DataTable ltb_collection1 = new DataTable();
            lcSql = "select nignoretype from cdslproc_views.vw_ageing_parameter ";
            lcSql += "  where  cfirm_number ="+loLdcommon.gcFirmnumber+" and cyear="+loLdcommon.gcFinancialyear+"";
            loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(ltb_collection1);

            // A missing parameter row ends the call with null. Any local tables are disposed
            // first.
            if (ltb_collection1.Rows.Count == 0)
            {
              loLdcommon.gcErrormessage = "Ageing Paramete not Available for this .Contact office";
              if (loLdcommon.gcConn.State == ConnectionState.Open)
              {
                loLdcommon.gcConn.Close();
              }

              ltb_collection1?.Dispose();
              ltb_collection1 = null;
              tblSettlepick?.Dispose();
              tblSettlepick=null;
              ltb_Sebiholiday?.Dispose();
              ltb_Sebiholiday = null;

                  ltb_Collection?.Dispose();
                  ltb_Collection=null;
              return null;
            }
            string lcDefaulterBounced = string.Empty;
            // Convert.ToUInt32 throws on DBNull or a negative value, which sends control to the
            // catch block. Types 5, 2, 6, 7, 10 and 11 give constant columns named
            // cignore_bounced. Every other value reads CREJECT_FLAG under the name
            // CBOUNCED_IGNORE, so the result's column name depends on the type.
            switch (Convert.ToUInt32(ltb_collection1.Rows[0]["NIGNORETYPE"]))
            {
                case 5:
                    lcDefaulterBounced = "'N' AS  cignore_bounced";
                    break;
                case 6:
                case 10:
                case 11:
                    // Oracle treats '' as NULL, so these types return a null cignore_bounced on
                    // every row.
                    lcDefaulterBounced = "'' AS  cignore_bounced";
                    break;
                case 2:
                    lcDefaulterBounced = "'' AS  cignore_bounced";
                    break;
                case 7:
                    lcDefaulterBounced = "'' AS  cignore_bounced";
                    break;
                default:
                    lcDefaulterBounced = "CREJECT_FLAG AS CBOUNCED_IGNORE";
                    break;
            }
            lcSql=string.Empty;
            // Both halves of the UNION ALL must list the same columns in the same order, because
            // UNION ALL matches columns by position. Rows found in both transaction sources appear
            // twice.
            lcSql += "SELECT a.tenant_id,"+loLdcommon.gcFirmnumber+" AS CFIRM_NUMBER,a.drtfdatecheck,to_date('"+ldPayoutstart.ToString("dd-MMM-yyyy")+"','dd-Mon-yyyy') dpayout,a.cistamp_duty,a.cuin_number,a.cbranch_code,a.csettlement_no, ";
            lcSql += "  c.cdefaulter_type,a.cproduct_code, pmap_custodian.cbank_name AS cbank_name, pmap_client.cbank_name as cb_bank_name,trim(a.caction_type) as caction_type,trim(a.cbook_branch) as cbook_branch,trim(a.crecord_type) as crecord_type,trim(a.cremarks) as cremarks,trim(a.cdelivery_mode) as cdelivery_mode,trim(a.ctrans_mode) as ctrans_mode,trim(a.ctype) as ctype,trim(a.cisin) as cisin,trim(a.cnfrom_beneficiary_name) as cnfrom_beneficiary_name,trim(a.cfrom_dp) as cfrom_dp,trim(a.cfrom_beneficiary) as cfrom_beneficiary,trim(a.cnto_beneficiary_name) as cnto_beneficiary_name,trim(a.cto_dp) as cto_dp,trim(a.cto_beneficiary) as cto_beneficiary, ";
            lcSql += "       to_char(a.nqty,'999,999,999.9999') as nqty,a.rate as nrate,to_char(a.ntot_amt,'999,999,999.99') as ntot_amt,a.nstamp_duty as nstamp_duty,trim(a.cstatus) as cstatus,trim(a.cregulr_ind) as cregulr_ind,to_char(a.dcontract_date,'dd-Mon-yyyy') as dcontract_date,to_char(a.dpayout_date,'dd-Mon-yyyy') as dpayout_date,to_char(a.ddelivery_date,'dd-Mon-yyyy') as ddelivery_date,a.cset_no,b.cname1,b.caddr1,b.caddr2,b.caddr3,trim(b.cacctype) as cacctype,trim(b.ccategory) as ccategory,trim(a.cbrcode) as cbrcode,trim(a.cdpid) as cdpid,trim(a.cclid) as cclid,trim(a.cseg) as cseg,trim(a.cse) as cse,trim(a.cbook) as cbook,trim(c.cbookuptype) as cbookuptype, ";
            // For nqty = 1, both CASE branches reduce to twice the rate; for example, a rate of
            // 10.125 gives 20.25. For any other quantity the value is nqty × rate truncated to two
            // decimals; for example, 3 × 10.127 gives 30.38.
            lcSql += "        CASE when a.nqty=1 and c.csettgroup<>'Z' then round(((a.nqty/floor(a.nqty))* (a.rate*floor(a.nqty)+a.rate)),2)  when a.nqty=1 and c.csettgroup='Z' then round(((a.nqty/CEIL(a.nqty))* (a.rate*CEIL(a.nqty)+a.rate)),2) ELSE  TRUNC(a.nqty * a.rate, 2) end AS ntradevalusinglot,"+lcDefaulterBounced+",trim(caccptype) as caccptype,nspeed_pay_trans_charge,trim(csetmethod) as cmemploanshortfallamt,'' as cdefaultersdfgfd,0 as  nmemresmaldefaultemkamt,a.nbackoffice_charge,a.nohter_levies-a.nbackoffice_charge as nohter_levies,trim(VSERIESTYPE) as VSERIESTYPE ";
            lcSql += "from belbetia_views.dp_transactions a, belbetia_views.dp_acmaster b ";
            // Left outer joins keep transactions that have no mapping row, leaving cbank_name or
            // cb_bank_name null. A custodian mapped by more than one of the three OR conditions
            // repeats the row once per matching mapping.
            lcSql += "left outer join cdslhorizon.pmap_custodian on ";
            // substr(...,0,5) takes the first five characters of cdpid, because Oracle treats a
            // start position of 0 as 1.
            lcSql += "(ltrim(rtrim(substr(b.cdpid,0,5))) = pmap_custodian.cbroker_id and b.cbranchcd = pmap_custodian.creg_branch) or ";
            lcSql += "     (ltrim(rtrim(substr(b.cdpid,0,5))) = pmap_custodian.cdp_id and b.cbranchcd = pmap_custodian.creg_branch) or ";
            lcSql += "     (ltrim(rtrim(substr(b.cdpid,0,5))) = pmap_custodian.ccmbpid and b.cbranchcd = pmap_custodian.creg_branch) ";
            lcSql += "left outer join cdslhorizon.pmap_client on ";
            lcSql += "(rtrim(b.cclid) = pmap_client.cclient_id and b.cbranchcd = pmap_client.creg_branch), ";
            lcSql += "       belbetia_views.client_holder c ";
            lcSql += "where a.cfirm_number = "+loLdcommon.gcFirmnumber+" and ";
            // Payout dates are compared as whole days, through to_char and to_date. Rows with
            // cbookuptype 'Z' skip this date test, the payout_default exclusion and the branch
            // filter.
            lcSql += "     ((to_date(to_char(a.dpayout_date,'dd-Mon-yyyy'),'dd-Mon-yyyy') >= to_date('"+ldPayoutstart.ToString("dd-MMM-yyyy")+"','dd-Mon-yyyy') and a.nsharein<>2) or  a.cbookuptype='Z' ) and ";

            lcSql += "     a.cpri_sett='N' and ";
            lcSql += "     a.dc_dp<='D' and ";
            // Payout dates listed as defaulted for the market date in the filtered branches are
            // left out. If that subquery returns any NULL dpayout, NOT IN is never true, and only
            // 'Z' rows pass this test.
            lcSql += "   (to_date(to_char(a.dpayout_date,'dd-Mon-yyyy'),'dd-Mon-yyyy') not in (select to_date(to_char(dpayout,'dd-Mon-yyyy'),'dd-Mon-yyyy') from cdslhodata.payout_default where to_char(cb_due_date,'dd-Mon-yyyy')='"+tdMarketdate.ToString("dd-MMM-yyyy")+"' and cbranch_code "+lcInclause+" and cfirm_number="+loLdcommon.gcFirmnumber+") or a.cbookuptype='Z') and ";
            // The transaction's dc_date, cut to a day, must fall on or before the transaction
            // date.
            lcSql += "     to_date(to_char(a.dc_date,'dd-Mon-yyyy'),'dd-Mon-yyyy') <='"+tdTransactiondate.ToString("dd-MMM-yyyy")+"' and ";
            lcSql += "     ((a.cbranch_code "+lcInclause+" ) or  a.cbookuptype='Z')  and ";
            // These equalities join each transaction to its account master row by commit date,
            // client code, settlement number and settlement type. A transaction without a matching
            // master row is dropped.
            lcSql += "     a.ccommit_date = b.ccommit_date and ";
            lcSql += "     a.cbo_id = b.cclient_code and ";
            lcSql += "     a.bo_sett_no = b.cbo_sett_no and ";
            lcSql += "     a.cbo_sett_type = b.cbo_sett_type and ";
            lcSql += "     b.cbo_id = c.cclient_code and ";
            lcSql += "     a.repository_id='RD' and a.cfirm_number=b.cfirm_number and a.cfirm_number=c.cfirm_number ";

            lcSql += "  union all ";
            // Second source of the union, with the same filters and joins as the first half. Its
            // columns are aliased to match the first half's names.
            lcSql += "SELECT p.tenant_id as tenant_id,"+loLdcommon.gcFirmnumber+" AS CFIRM_NUMBER,p.drtfdatecheck as drtfdatecheck,to_date('"+ldPayoutstart.ToString("dd-MMM-yyyy")+"','dd-Mon-yyyy') dpayout,p.cistamp_duty as cistamp_duty,p.cuin_number as cuin_number,p.cbranch_code as cbranch_code,p.csettlement_no as csettlement_no, ";
            lcSql += "       p.cdefaulter_type as cdefaulter_type,p.cproduct_code as cproduct_code,pmap_custodian.cbank_name AS cbank_name,pmap_client.cbank_name AS cb_bank_name,trim(p.caction_type) as caction_type,trim(p.cbook_branch) as cbook_branch,trim(p.crecord_type) as crecord_type,trim(p.cremarks) as cremarks,trim(p.cdelivery_mode) as cdelivery_mode,trim(p.ctrans_mode) as ctrans_mode,trim(p.ctype) as ctype,trim(p.cisin) as cisin,trim(p.cnfrom_beneficiary_name) as cnfrom_beneficiary_name,trim(p.cfrom_dp) as cfrom_dp,trim(p.cfrom_beneficiary) as cfrom_beneficiary,trim(p.cnto_beneficiary_name) as cnto_beneficiary_name, ";
            lcSql += "       trim(p.cto_dp) as cto_dp,trim(p.cto_beneficiary) as cto_beneficiary,to_char(p.nqty,'999,999,999.9999') as nqty,p.rate as nrate,to_char(p.ntot_amt,'999,999,999.99') as ntot_amt,p.nstamp_duty as nstamp_duty,trim(p.cstatus) as cstatus,trim(p.cregulr_ind) as cregulr_ind,to_char(p.dcontract_date,'dd-Mon-yyyy') as dcontract_date,to_char(p.dpayout_date,'dd-Mon-yyyy') as dpayout_date,to_char(p.ddelivery_date,'dd-Mon-yyyy') as ddelivery_date,p.cset_no as cset_no,b.cname1 as cname1,b.caddr1 as caddr1,b.caddr2 as caddr2,b.caddr3 as caddr3,trim(b.cacctype) as cacctype,trim(b.ccategory) as ccategory,trim(p.cbrcode) as cbrcode,trim(p.cdpid) as cdpid,trim(p.cclid) as cclid,trim(p.cseg) as cseg,trim(p.cse) as cse,trim(p.cbook) as cbook,trim(c.cbookuptype) as cbookuptype ";
            lcSql += "     ,CASE when p.nqty=1 and c.csettgroup<>'Z' then round(((p.nqty/floor(p.nqty))* (p.rate*floor(p.nqty)+p.rate)),2)  when p.nqty=1 and c.csettgroup='Z' then round(((p.nqty/CEIL(p.nqty))* (p.rate*CEIL(p.nqty)+p.rate)),2) ELSE  TRUNC(p.nqty * p.rate, 2) end AS ntradevalusinglot,"+lcDefaulterBounced+",trim(caccptype) as caccptype,nspeed_pay_trans_charge,trim(csetmethod) as cmemploanshortfallamt,'' as cdefaultersdfgfd,0 as  nmemresmaldefaultemkamt,p.nbackoffice_charge,p.nohter_levies-p.nbackoffice_charge as nohter_levies,trim(VSERIESTYPE) as VSERIESTYPE ";
            lcSql += "from cdslhodata.dp_transactions p, belbetia_views.dp_acmaster b ";
            lcSql += "left outer join cdslhorizon.pmap_custodian on ";
            lcSql += "(ltrim(rtrim(substr(b.cdpid,0,5))) = pmap_custodian.cbroker_id and b.cbranchcd = pmap_custodian.creg_branch) or ";
            lcSql += "     (ltrim(rtrim(substr(b.cdpid,0,5))) = pmap_custodian.cdp_id and b.cbranchcd = pmap_custodian.creg_branch) or ";
            lcSql += "     (ltrim(rtrim(substr(b.cdpid,0,5))) = pmap_custodian.ccmbpid and b.cbranchcd = pmap_custodian.creg_branch) ";
            lcSql += "left outer join cdslhorizon.pmap_client on ";
            lcSql += "(rtrim(b.cclid) = pmap_client.cclient_id and b.cbranchcd = pmap_client.creg_branch), ";
            lcSql += "       belbetia_views.client_holder c ";
            lcSql += "where p.cfirm_number = "+loLdcommon.gcFirmnumber+" and ";
            lcSql += "     ((to_date(to_char(p.dpayout_date,'dd-Mon-yyyy'),'dd-Mon-yyyy') >= to_date('"+ldPayoutstart.ToString("dd-MMM-yyyy")+"','dd-Mon-yyyy') and p.nsharein<>2) or  p.cbookuptype='Z' ) and ";

            lcSql += "     p.cpri_sett='N' and ";
            lcSql += "     p.dc_dp<='D' and ";
            lcSql += "   (to_date(to_char(p.dpayout_date,'dd-Mon-yyyy'),'dd-Mon-yyyy') not in (select to_date(to_char(dpayout,'dd-Mon-yyyy'),'dd-Mon-yyyy') from cdslhodata.payout_default where to_char(cb_due_date,'dd-Mon-yyyy')='"+tdMarketdate.ToString("dd-MMM-yyyy")+"' and cbranch_code "+lcInclause+" and cfirm_number="+loLdcommon.gcFirmnumber+") or p.cbookuptype='Z') and ";
            lcSql += "     to_date(to_char(p.dc_date,'dd-Mon-yyyy'),'dd-Mon-yyyy') <='"+tdTransactiondate.ToString("dd-MMM-yyyy")+"' and ";
            lcSql += "     ((p.cbranch_code "+lcInclause+" )  or  p.cbookuptype='Z')  and ";
            lcSql += "     p.ccommit_date = b.ccommit_date and ";
            lcSql += "     p.cbo_id = b.cclient_code and ";
            lcSql += "     p.bo_sett_no = b.cbo_sett_no and ";
            lcSql += "     p.bo_sett_type = b.cbo_sett_type and ";
            lcSql += "     b.cbo_id = c.cclient_code and ";
            lcSql += "     p.repository_id='RD' and p.cfirm_number=b.cfirm_number and p.cfirm_number = c.cfirm_number ";
            // The ORDER BY uses column positions: 14 is cbook_branch, 1 tenant_id, 16 cremarks, 41
            // cacctype, 3 drtfdatecheck, 2 CFIRM_NUMBER and 23 cfrom_beneficiary. Inserting a
            // column before position 41 changes the sort without any error.
            lcSql+="  ORDER BY  14,1,16,41,3,2,23";
            loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(ltb_Collection);
            // An untyped column is added after Fill; the loop below fills it only on the last row
            // of each ISIN run.
            ltb_Collection.Columns.Add("cSettlepick4");


            // Settlement pick rows come from debit ending balances whose drtfdatecheck is on or
            // before the payout start, excluding 'Z' book-up types. cshort_source '1' or '2' marks
            // which of the two sources a row came from.
            tblSettlepick=new DataTable();
            lcSql=string.Empty;
            lcSql +=" select a.tenant_id tenant_id,'1' as cshort_source,'1' cshort_dest,'0' as cshort_cash,'.' as cshort_isin,0 as nshort_qty,0 as nshort_amt,0 as ncums_amt, ";
            lcSql +="  null as drecfromdate,null as drectodate,null as drectfromia,null as drectoia,null as dnetposfromdate, ";
            lcSql +="  null as dnetpostodate,a.bo_sett_type,a.bo_sett_no,"+loLdcommon.gcFirmnumber+" as cfirm_number ";
            lcSql +="  from belbetia_views.ENDING_BALANCE a WHERE a.cfirm_number = "+loLdcommon.gcFirmnumber+" AND a.cbo_id is not null AND DC_DP='D' AND a.drtfdatecheck <='"+ldPayoutstart.ToString("dd-MMM-yyyy")+"' and  a.cbookuptype<>'Z' ";
            // UNION removes duplicate rows. Because the two halves differ in cshort_source,
            // duplicates are removed only within each source.
            lcSql+="  union ";
            lcSql +="  select a.tenant_id tenant_id,'2' as cshort_source,'1' cshort_dest,'0' as cshort_cash,'.' as cshort_isin,0 as nshort_qty,0 as nshort_amt,0 as ncums_amt, ";
            lcSql +="  null as drecfromdate,null as drectodate,null as drectfromia,null as drectoia,null as dnetposfromdate, ";
            lcSql +="  null as dnetpostodate,a.bo_sett_type,a.bo_sett_no,"+loLdcommon.gcFirmnumber+" as cfirm_number  ";
            lcSql +="  from cdslhodata.ENDING_BALANCE a WHERE a.cfirm_number = "+loLdcommon.gcFirmnumber+" AND a.cbo_id is not null AND DC_DP='D' AND a.drtfdatecheck <='"+ldPayoutstart.ToString("dd-MMM-yyyy")+"' and  a.cbookuptype<>'Z' ";
            loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(tblSettlepick);

              // The loop walks rows that have a cuin_number and groups runs of equal cisin. cisin
              // is not in the ORDER BY, so only adjacent rows form a run. Rows without a
              // cuin_number are skipped and do not end a run.
              string lcPrevisin=string.Empty;
              string lccSettlepick4 = string.Empty;
              int lnJ=0;
              for (lnJ = 0;lnJ<= ltb_Collection.Rows.Count-1;lnJ++)
              {
                if(!string.IsNullOrEmpty(Convert.ToString(ltb_Collection.Rows[lnJ]["cuin_number"])))
                {
                  if(lcPrevisin!=Convert.ToString(ltb_Collection.Rows[lnJ]["cisin"]))
                  {
                    if (!string.IsNullOrEmpty(lcPrevisin))
                    {
                      // When a new ISIN starts, the finished text for the previous ISIN goes on
                      // the row just before it. That row may lack a cuin_number.
                      ltb_Collection.Rows[lnJ-1]["cSettlepick4"] = lccSettlepick4;
                    }
                    lcPrevisin = Convert.ToString(ltb_Collection.Rows[lnJ]["cisin"]);
                    // Each run's text opens with a WHEN for its ISIN and a WHEN for cbook 'S',
                    // both yielding the bounced expression chosen above.
                    lccSettlepick4 = "CASE WHEN cisin = '" + Convert.ToString(ltb_Collection.Rows[lnJ]["cisin"]) + "' THEN " + lcDefaulterBounced;
                    lccSettlepick4 = lccSettlepick4 + " WHEN cbook = 'S' THEN " + lcDefaulterBounced;
                  }
                  // Each row of the run adds one WHEN on its trimmed cfrom_dp, returning that
                  // row's cfrom_beneficiary. Example: ISIN X with DPs 1 and 2 gives "... WHEN
                  // cFromDP='1' THEN 'b1' ... WHEN cFromDP='2' THEN 'b2' ...".
                  lccSettlepick4 = lccSettlepick4 + " WHEN cFromDP='" + Convert.ToString(ltb_Collection.Rows[lnJ]["cfrom_dp"]).Trim() + "' THEN '" + Convert.ToString(ltb_Collection.Rows[lnJ]["cfrom_beneficiary"]) + "' " + lcDefaulterBounced;
                }
              }

              if(!string.IsNullOrEmpty(lcPrevisin))
              {
              // After the loop lnJ equals Rows.Count, so lnJ-1 is the last row, which receives the
              // text of the final run.
              ltb_Collection.Rows[lnJ-1]["cSettlepick4"] = lccSettlepick4;
              }

              // The success message has no space before the count, e.g. "Ageing Generated42".
              loLdcommon.gcErrormessage = "Ageing Generated" + ltb_Collection.Rows.Count.ToString();

              // The connection is closed on success as well, and the finally block then disposes
              // it.
              if (loLdcommon.gcConn.State==ConnectionState.Open)
              {
                loLdcommon.gcConn.Close();
              }

              lcSql = null;
              ltb_Sebiholiday?.Dispose();
              ltb_Sebiholiday=null;

              ltb_collection1?.Dispose();
              ltb_collection1=null;

              // tblSettlepick goes back through its out parameter; the return value is the main
              // table with cSettlepick4 filled.
              return ltb_Collection;
        }
        catch (Exception ex)
        {
         string lcLinenumber=string.Empty;
          
            if(Regex.IsMatch(ex.StackTrace, @":line (\d+)$"))
            {
              if (Regex.Match(ex.StackTrace, @":line (\d+)$").Index > 0)
              {
                lcLinenumber=ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @":line (\d+)$").Index+6);
              } 
            }
            // The message includes the exception text and this method's name. It replaces any
            // earlier status in gcErrormessage.
            loLdcommon.gcErrormessage = "Error occurred ..." + ex.Message + Environment.NewLine + " in function " + System.Reflection.MethodBase.GetCurrentMethod().Name + " at  line number." + lcLinenumber;
          if(loLdcommon.gcConn.State==ConnectionState.Open)
          {
            loLdcommon.gcConn.Close();
          }
           // lcSql holds whatever statement was last built when the failure happened, so the log
           // shows the failing query text.
           loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
          // Out values assigned before the failure keep their values, so tcSebiageingdate or
          // tblSettlepick may be filled even though the result is null.
          return null;

        }
        finally
        {
              // This block runs after every return, including the early ones. It disposes the
              // caller's adapter and connection and sets both fields to null, so loLdcommon needs
              // a new open connection before another call.
              loLdcommon.moDataadapter?.Dispose();
              loLdcommon.moDataadapter=null;
              loLdcommon.gcConn.Dispose();  
              loLdcommon.gcConn=null;
        }

     }

    }   
}
