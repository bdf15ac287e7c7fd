/*
 * Reads client age-limit violations from an Oracle database into a table and writes chosen
 * violations back, both through the connection and adapter held on the ldclasslibrary object
 * passed in. AgeViolation builds one parameterised WITH query, narrowed by a secretary filter
 * chosen from the caller's branch fields, and returns the matching rows or null. SaveAgeViolation
 * reads rows from an XML file, keeps those with STATUS "1", and writes them with two array-bound
 * commands in one transaction. Both methods report status text through gcErrormessage and return
 * null on failure. In finally, both dispose and null the shared connection and adapter, so the
 * caller must supply a new open connection before each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace Ageing
{
   public partial class Ageingdetails:BLL.BllDisposable
    {
        /// <summary>
        /// Returns a copy of the fetched rows, or null when the connection isn't open, the process
        /// is 32-bit on a 64-bit OS, no rows match, or an exception occurs; gcErrormessage says
        /// which. tnAboveage is written into the SQL text as a number rather than bound, and it
        /// limits which ageing blocks feed the birth-date cutoff.
        /// </summary>
        public DataTable AgeViolation(ldclasslibrary loLdcommon, int tnAboveage) 
        {
            // Declared before the try so the catch block can pass the query text built so far to
            // the error log.
            string lcsql = string.Empty;
            try
            {
                // This early return sits inside the try, so the finally block still disposes and
                // nulls gcConn and moDataadapter.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                     loLdcommon.gcErrormessage = "Error in connecting to database";
                     return null;
                }

                #region Check process and Operating system
                // Only the mixed case, a 32-bit process on a 64-bit OS, is rejected; a 32-bit OS
                // passes this check.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = " Please configure the 64 bit iPos process";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                #endregion
                #region Form User filters

                DataTable loDataTable = new DataTable();
                string lcsuperho = "";
                // Every filter below appends its bind values here; FIRMNUMBER is added once and,
                // with name binding, fills every :FIRMNUMBER placeholder in the query.
                List<OracleParameter> loParameters = new List<OracleParameter>();
                loParameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));
                #region Super dist
                // The secretary filter applies only when gcBranchid starts with "4" and is not
                // "4AA"; otherwise lcsuperho stays empty and the query is not narrowed by
                // secretary. An empty gcBranchid throws in Substring and ends in the catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "4" && loLdcommon.gcBranchid!="4AA" )
                {
                    if (loLdcommon.gnSubho == 1 )  //superho
                    {
                        int i1 = 0;
                        // Lists of up to 75 codes, or any list for an individual login, become one
                        // bind parameter per code; longer lists switch to a subquery that finds
                        // the sub-branches through the user id instead.
                        if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                        {
                            lcsuperho = " AND A.SECRETARY_ID IN (";
                            // Builds :SUBBRANCHHO0, :SUBBRANCHHO1, ... and stops when the next
                            // entry is blank. For {"S1","S2","","S4"} the text is IN
                            // (:SUBBRANCHHO0,:SUBBRANCHHO1) and only two parameters are added; for
                            // {"S1","S2"} no blank is seen, so the check below adds the closing
                            // parenthesis.
                            for (i1 = 0; i1 <= loLdcommon.gaSubbranchho.Length - 1; i1++)
                            {
                                lcsuperho += ":SUBBRANCHHO" + i1.ToString();
                                loParameters.Add(new OracleParameter("SUBBRANCHHO" + i1.ToString(), loLdcommon.gaSubbranchho[i1]));
                                if (i1 + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i1 + 1].Trim() != String.Empty)
                                    {
                                        lcsuperho += ",";
                                    }
                                    else
                                    {
                                        lcsuperho += ")";
                                        break;
                                    }
                                }
                            }
                            // A list that no blank entry ended is closed here; an empty one
                            // matches no sub-branch.
                            if (!lcsuperho.EndsWith(")"))
                            {
                                lcsuperho += loLdcommon.gaSubbranchho.Length == 0 ? "NULL)" : ")";
                            }
                        }
                        else
                        {
                            // Correlated subquery: a row passes when its SECRETARY_ID is a
                            // sub-branch, under a branch of this firm, whose own SECRETARY_ID
                            // equals gcUserid; it reuses the FIRMNUMBER parameter.
                            lcsuperho = " AND A.SECRETARY_ID IN (SELECT C.SUBBRANCH_CODE FROM ADMN_SUBBRANCH C,ADMN_BRANCH D";
                            lcsuperho = lcsuperho + " WHERE C.BRANCH_CODE = D.BRANCH_CODE AND D.FIRM_NUMBER=:FIRMNUMBER";
                            lcsuperho = lcsuperho + " AND C.SECRETARY_ID=:USERID AND C.SUBBRANCH_CODE =  A.SECRETARY_ID)";
                            loParameters.Add(new OracleParameter("USERID", loLdcommon.gcUserid));
                            lcsuperho += @" ";
                        }
                        
                    }
                    else
                    {
                        // When gnSubho is not 1, the filter keeps secretaries whose sub-branch
                        // belongs to an institution of gcBranchcode.
                        lcsuperho = @" AND A.SECRETARY_ID IN (SELECT C.SUBBRANCH_CODE FROM ADMN_SUBBRANCH C,ADMN_INSTITUTION D WHERE C.INSTITUTION_CODE=D.INSTITUTION_CODE";
                        lcsuperho = lcsuperho + " AND D.BRANCH_CODE=:BRANCHCODE)";
                        loParameters.Add(new OracleParameter("BRANCHCODE", loLdcommon.gcBranchcode));
                    }
                }
                #endregion

                
                #endregion
                #region Query

                lcsql = " WITH ";
                // Fun_Dat holds, as YYYYMMDD strings, the FUN_DATE of each of this firm's ageing
                // blocks whose Age_Of_Firm_Days is at most tnAboveage; YYYYMMDD text sorts in the
                // same order as the dates, which the comparisons below rely on.
                lcsql = lcsql + " Fun_Dat as ( Select To_Char(Fun_Date,'YYYYMMDD') As Dt From Subfirm_Ageing_Block Where Firm_Number=:FIRMNUMBER ";
                lcsql = lcsql + " and Age_Of_Firm_Days <= " + tnAboveage.ToString() + " Order By Fun_Date ASC ) ,       " ;
                // Effective_Date pairs every block with every Fun_Dat date and keeps completion
                // dates on or after that date, so one completion date can appear once per
                // qualifying Fun_Dat row.
                lcsql = lcsql + " Effective_Date as ( Select Subfirm_Complete_Dt As Complete_Date From Fun_Dat,Subfirm_Ageing_Block where To_Char(Subfirm_Complete_Dt,'YYYYMMDD') >= Dt ),                                " ;
                // filter sums Age_Days and Stop_Days over block and effective-date pairs where the
                // block completes on or before the effective date; each pair counts, and Nvl turns
                // an empty sum into 0.
                lcsql = lcsql + " filter as ( select Nvl(Sum(Age_Days),0) As Age_Days,Nvl(Sum(Stop_Days), 0) As Stop_Days From subfirm_ageing_block,effective_date Where To_Char(complete_date,'YYYYMMDD') >= To_Char(subfirm_complete_dt,'YYYYMMDD') ), ";
                // Furthur_Filter is the base customer set. CLIENTNAME joins account number, name
                // and birth date, and Age_Of_Firm falls back to 60 when Retire_Age is null or 0.
                lcsql = lcsql + " Furthur_Filter as ( SELECT A.CLIENT_CODE as CLIENTID,B.LOAN_ACCT_NO || ' ' || B.CUST_NAME || ', DOB:' || To_Char(B.PERSONAL_BIRTHDAY, 'DD/MM/YYYY') AS CLIENTNAME , B.LOAN_ACCT_NO, B.CUST_NAME, To_Char(B.PERSONAL_BIRTHDAY, 'DD/MM/YYYY') AS PERSONAL_BIRTHDAY , ";
                lcsql = lcsql + " CASE WHEN Nvl(Retire_Age,0) = 0 THEN 60 ELSE Retire_Age END AS Age_Of_Firm,A.SECRETARY_ID AS ORIGINAL_SECRETARY, A.PRESENT_SECRETARY_ID ,B.GENDER,(SELECT BRANCH_NAME FROM admn_branch WHERE FIRM_NUMBER=:FIRMNUMBER AND BRANCH_CODE = NVL((SELECT BRANCH_CODE FROM admn_subbranch WHERE SUBBRANCH_CODE=A.SECRETARY_ID),A.SECRETARY_ID)) AS ORIGINAL_BRANCHNAME ";
                // Birth-date cutoff: 60*365 = 21900 days before today, moved later by the summed
                // age and stop days. With a sum of 100, a customer qualifies when born on or
                // before today minus 21800 days.
                lcsql = lcsql + " FROM ADMN_CUSTBRANCH A,CCRM_CUST_PERSONAL B WHERE A.FIRM_NUMBER=:FIRMNUMBER AND A.CLIENT_CODE = B.ACCT_NO AND to_date(TO_CHAR(B.PERSONAL_BIRTHDAY,'dd/MM/YYYY'),'dd/MM/YYYY') <= TRUNC(SYSDATE)-(60*365)+Nvl((select Age_Days+Stop_Days from filter),0) ";
                // Customers with no birth date are dropped, as are client codes that match user
                // ids with admin 'R' under firm '0401'; lcsuperho, possibly empty, is appended
                // last inside this step.
                lcsql = lcsql + " AND B.PERSONAL_BIRTHDAY IS NOT NULL AND A.CLIENT_CODE NOT IN (  select A.USER_ID from admn_user A, admn_branch B where A.BRANCH_CODE = B.BRANCH_CODE AND B.FIRM_NUMBER = '0401' and admin = 'R' ) " + lcsuperho + " ), ";
                // Regular_Custwithin_Ageing lists each client whose birth date is on or before at
                // least one block completion date; DISTINCT removes the repeats that the cross
                // join with the block table produces.
                lcsql = lcsql + " Regular_Custwithin_Ageing AS  ( SELECT DISTINCT CLIENTID  FROM Furthur_Filter,subfirm_ageing_block  WHERE TO_DATE(TO_CHAR(PERSONAL_BIRTHDAY,'DD/MM/YYYY'),'DD/MM/YYYY') <= TO_DATE(SUBFIRM_COMPLETE_DT,'DD-MM-YYYY hh24:mi:ss')), " ;
                // Untagged_Voilation keeps the base rows of clients absent from that list.
                lcsql = lcsql + " Untagged_Voilation as   ( Select * From Furthur_Filter  where CLIENTID Not In ( Select Distinct CLIENTID from Regular_Custwithin_Ageing ) ) ,  ";
                // Active_Tag_Ageing adds to each remaining row, once per ageing block meeting the
                // birth-date condition at its end, the block completion date, a count of existing
                // clearance rows, and staff and branch names.
                lcsql = lcsql + " Active_Tag_Ageing as						  "; 
                lcsql = lcsql + " ( select  "; 
                lcsql = lcsql + " subfirm_complete_dt, "; 
                // ruled_time counts the client's clearance rows with tag action R, tag DMN or NRQ
                // and status A, D or N. The final WHERE keeps only rows where this count is 0, so
                // a client recorded by SaveAgeViolation drops out of later results.
                lcsql = lcsql + " (select count(client_id) from ccrm_client_tag_clearance where (violation_status='A' Or violation_status='D' Or violation_status='N') and tag_action='R' and TAG_NUMBER in ('DMN','NRQ') and client_id=clientid) as ruled_time, "; 
                lcsql = lcsql + " CLIENTID, "; 
                lcsql = lcsql + " CLIENTNAME, "; 
                lcsql = lcsql + " PERSONAL_BIRTHDAY, "; 
                lcsql = lcsql + " LOAN_ACCT_NO, "; 
                lcsql = lcsql + " CUST_NAME, "; 
                lcsql = lcsql + " ORIGINAL_SECRETARY, "; 
                lcsql = lcsql + " PRESENT_SECRETARY_ID, "; 
                lcsql = lcsql + " Age_Of_Firm as AGEOFFIRM, "; 
                // Staff names come from CCRM_STAFF through the left joins below, falling back to
                // STAFF_NAME on the sub-branch row when no staff row matches.
                lcsql = lcsql + " nvl(E.STAFF_NAME,(select STAFF_NAME from admn_subbranch where SUBBRANCH_CODE=a.ORIGINAL_SECRETARY ))  as ORIGINAL_SECRETARYNAME , "; 
                lcsql = lcsql + " (select BRANCH_NAME from admn_subbranch b,admn_branch c where Firm_Number=:FIRMNUMBER  and b.branch_code=c.branch_code AND SUBBRANCH_CODE=a.ORIGINAL_SECRETARY ) as ORIGINAL_BRANCHNAME, "; 
                lcsql = lcsql + " nvl(D.STAFF_NAME,(select STAFF_NAME from admn_subbranch where SUBBRANCH_CODE=a.PRESENT_SECRETARY_ID ))  as PRESENT_SECRETARYNAME, "; 
                lcsql = lcsql + " (select BRANCH_NAME from admn_subbranch b,admn_branch c where Firm_Number=:FIRMNUMBER  and b.branch_code=c.branch_code AND SUBBRANCH_CODE=a.PRESENT_SECRETARY_ID ) as PRESENT_BRANCHNAME,GENDER, "; 
                // CURRENT_BRANCHNAME looks up the client as a staff code in ADMN_STAFFBRANCH and
                // maps that sub-branch to its branch name, using the code itself as the branch
                // code when it is not a sub-branch.
                lcsql = lcsql + "  (select (SELECT BRANCH_NAME FROM admn_branch WHERE FIRM_NUMBER='0401' AND BRANCH_CODE = NVL((SELECT BRANCH_CODE FROM admn_subbranch WHERE SUBBRANCH_CODE=C.SUBBRANCH_CODE),C.SUBBRANCH_CODE)) AS BRANCHNAME "; 
                lcsql = lcsql + "  from admn_staffbranch c where c.staff_code=A.CLIENTID) AS CURRENT_BRANCHNAME  "; 
                lcsql = lcsql + "  from Untagged_Voilation a left outer join  "; 
                // The left joins keep rows that have no matching staff. The comma after the second
                // join cross joins subfirm_ageing_block, limited by the WHERE below, so one client
                // can repeat once per qualifying block.
                lcsql = lcsql + "   ccrm_staff E on  E.firm_number = :FIRMNUMBER And a.original_secretary = E.staff_code left outer join  "; 
                lcsql = lcsql + "   ccrm_staff D on  D.firm_number = :FIRMNUMBER   And A.PRESENT_SECRETARY_ID = D.staff_code,subfirm_ageing_block "; 
                lcsql = lcsql + "   WHERE TO_DATE(TO_CHAR(PERSONAL_BIRTHDAY,'DD/MM/YYYY'),'DD/MM/YYYY') <= TO_DATE(SUBFIRM_COMPLETE_DT,'DD-MM-YYYY hh24:mi:ss') "; 
                lcsql = lcsql + "   Order by SUBFIRM_COMPLETE_DT desc) "; 
                lcsql = lcsql + "   Select subfirm_complete_dt, ruled_time,CLIENTID,CLIENTNAME,PERSONAL_BIRTHDAY,  LOAN_ACCT_NO, CUST_NAME,ORIGINAL_SECRETARY, ";
                // The outer select applies two conditions. RULED_TIME<=0 must hold, and a value
                // taken MOD 60 must be below CEIL(SUM(AGE_DAYS)/60) over this firm's blocks up to
                // a chosen FUN_DATE, with ROWNUM = 1 taking the single row that aggregate returns.
                lcsql = lcsql + " PRESENT_SECRETARY_ID,AGEOFFIRM, ORIGINAL_SECRETARYNAME, ORIGINAL_BRANCHNAME, PRESENT_SECRETARYNAME,PRESENT_BRANCHNAME,GENDER,CURRENT_BRANCHNAME From Active_Tag_Ageing WHERE MOD(trunc(to_number(edate(Personal_birthday))-to_number(edate(sysdate))) +(select  Sum(AGE_DAYS_SINCE) from Subfirm_ageing_block where   To_char(fun_date, 'YYYYMMDD')< trunc(to_number(edate(Personal_birthday))-to_number(edate(sysdate))) AND AGE_DAYS_SINCE is not null)+(select  Sum(STOP_DAYS_SINCE) from Subfirm_ageing_block where   To_char(fun_date, 'YYYYMMDD')< trunc(to_number(edate(Personal_birthday))-to_number(edate(sysdate))) ),60 )   < (SELECT SUBFIRM_AGEINGDAYS FROM (select SUM(AGE_DAYS) AGE_DAYS,SUM(Stop_Days) Stop_Days ,ROUND(SUM(AGE_DAYS)/60) ||' AGEING_DAYS '|| ROUND(SUM(Stop_Days)/30)||' STOP DAYS'  AGEING_DAYS_STOP,CEIL(SUM(AGE_DAYS)/60) AS SUBFIRM_AGEINGDAYS from SUBFIRM_AGEING_BLOCK Where Firm_Number = :FIRMNUMBER AND FUN_DATE <= (Select FUN_DATE from SUBFIRM_AGEING_BLOCK where SUBFIRM_COMPLETE_DT = (SELECT MIN(CASE WHEN SUBFIRM_COMPLETE_DT < SYSDATE THEN SYSDATE END) from SUBFIRM_AGEING_BLOCK)) ) WHERE ROWNUM =1 ) AND RULED_TIME<=0 "; 
                // Rows come back newest completion date first; the DefaultView copy at the end
                // keeps this order because no sort is set on it.
                lcsql = lcsql + "   order by subfirm_complete_dt desc";

                #endregion
                OracleCommand loSelectCommand = new OracleCommand(lcsql, loLdcommon.gcConn);
                // Name binding lets the single FIRMNUMBER parameter serve all its placeholders and
                // lets parameters be added in any order.
                loSelectCommand.BindByName = true;
                loSelectCommand.Parameters.AddRange(loParameters.ToArray());
                // The adapter is stored on the shared object, so the finally block disposes it
                // through loLdcommon.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loSelectCommand);
                loLdcommon.moDataadapter.Fill(loDataTable);
                // An empty result is reported as null with "No Data Found" rather than as an empty
                // table; only gcErrormessage tells it apart from a failure.
                if (loDataTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Data Found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDataTable?.Dispose();
                    loDataTable = null; 
                    return null;
                }
                loDataTable.TableName = "CLIENTDETAILS";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcsql = null;
                // Even on success gcErrormessage gets status text carrying the row count, e.g.
                // "Sucess.No of records - 12".
                loLdcommon.gcErrormessage = "Sucess.No of records - " + loDataTable.Rows.Count.ToString();
                return loDataTable.DefaultView.ToTable();
                }
                catch (Exception ex)
                {
                    // The location text is the stack trace after the first "Ageing", skipping its
                    // 6 letters. For a trace starting "   at
                    // Ageing.Ageingdetails.AgeViolation(...)", "Ageing" is at index 6 and the kept
                    // text is ".Ageingdetails.AgeViolation(...)"; when "Ageing" is absent or at
                    // index 0, the location is empty.
                    string lcStackTrace = string.Empty;
                    //Check for the full method name if that exists
                    if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "Ageing"))
                    {
                        if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "Ageing").Index > 0)
                        {
                            lcStackTrace = ex.StackTrace.Substring(ex.StackTrace.IndexOf("Ageing", 0) + 6);
                        }
                    }
                    //Show the error message to the user
                    loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Location: " + MethodBase.GetCurrentMethod().Name + "-" + lcStackTrace;
                    //To maintain log
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", lcsql);
                    //Connection should close in case of error also
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            finally
            {
                // Runs on every exit, including the early returns: the adapter and connection are
                // disposed and nulled on loLdcommon, so the next call needs a newly assigned, open
                // gcConn.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        /// <summary>
        /// Reads rows from the XML file at tcXmlfile and, for those with STATUS "1", inserts
        /// clearance rows and updates customers in one transaction. Returns a fixed success string,
        /// or null with gcErrormessage set when the connection isn't open, the process is 32-bit on
        /// a 64-bit OS, the file is missing or has no rows, or an exception occurs. A file whose
        /// rows all have another STATUS writes nothing and still returns the success string.
        /// </summary>
        public string SaveAgeViolation(ldclasslibrary loLdcommon, string tcXmlfile) 
        {
            string cSQLStatement = string.Empty;
            OracleTransaction loTrans = null;
            DataTable loDSInsertXML;
            try
            {
                #region Validations
                //check the d/b connection
                loDSInsertXML = new DataTable();
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Error in connecting to database";
                    return null;
                }
                //Check the process is 64 bit or not
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = " Please configure the 64 bit iPos process";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                if (!File.Exists(tcXmlfile))
                {
                    loLdcommon.gcErrormessage = "XML file(" + tcXmlfile + ") not exist";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // DTDs are refused and no external resources are resolved while the file is
                // parsed.
                XmlReaderSettings loReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader loReader = XmlReader.Create(tcXmlfile, loReaderSettings))
                {
                    // The table's columns come from the XML. The loop below reads STATUS,
                    // CLIENTID, REMARKS, ORIGINAL_SECRETARY and FIRM_AGEING_DAYS by name, and a
                    // missing column throws into the catch block.
                    loDSInsertXML.ReadXml(loReader);
                }
                // A file that parses to no rows returns null before any command is built.
                if (loDSInsertXML.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No data exists for saving expense";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDSInsertXML?.Dispose();
                    loDSInsertXML = null;
                    return null;
                }
                #endregion

                // Dynamic collections for query executions 
                List<string> clientidCollection = new List<string>();
                // The four lists are parallel, which array binding needs: index i in each belongs
                // to the same selected XML row.
                List<string> xSecretary = new List<string>();
                List<string> xtagremark = new List<string>();
                List<int> firm_ageing_days = new List<int>();

                //Preparing list of values to insert in form of arrays
                for (int i = 0; i <= loDSInsertXML.Rows.Count - 1; i++)
                {
                    // Only STATUS "1" rows are saved; the test compares the string form, so "01"
                    // or " 1" is skipped.
                    if (Convert.ToString(loDSInsertXML.Rows[i]["STATUS"]) == "1")
                    {

                        clientidCollection.Add(Convert.ToString(loDSInsertXML.Rows[i]["CLIENTID"]));
                        xtagremark.Add(Convert.ToString(loDSInsertXML.Rows[i]["REMARKS"]));
                        xSecretary.Add(Convert.ToString(loDSInsertXML.Rows[i]["ORIGINAL_SECRETARY"]));
                        // Convert.ToInt16 accepts -32768 to 32767. A larger or non-numeric
                        // FIRM_AGEING_DAYS throws, the catch returns null, and nothing is written,
                        // since no transaction has started yet.
                        firm_ageing_days.Add(Convert.ToInt16(loDSInsertXML.Rows[i]["FIRM_AGEING_DAYS"]));
                    }
                }
                // With no selected rows no transaction is begun, loTrans stays null, and the
                // Commit below is skipped.
                if (clientidCollection.Count > 0)
                {
                    // Define command and transaction to maintain the inserted details
                    OracleCommand cmd = loLdcommon.gcConn.CreateCommand();
                    // Both statements run in this one transaction, so the clearance inserts and
                    // the customer updates are committed together.
                    loTrans = loLdcommon.gcConn.BeginTransaction();
                    cmd.Transaction = loTrans;

                    // Define parameters to insert data
                    Oracle.ManagedDataAccess.Client.OracleParameter tParam1A = new Oracle.ManagedDataAccess.Client.OracleParameter("CLIENTID", OracleDbType.Char, 10, System.Data.ParameterDirection.Input);
                    Oracle.ManagedDataAccess.Client.OracleParameter tParam2A = new Oracle.ManagedDataAccess.Client.OracleParameter("ORGSECRETARY", OracleDbType.Char, System.Data.ParameterDirection.Input);
                    Oracle.ManagedDataAccess.Client.OracleParameter tParam4A = new Oracle.ManagedDataAccess.Client.OracleParameter("TAGREMARK", OracleDbType.Char, System.Data.ParameterDirection.Input);
                    Oracle.ManagedDataAccess.Client.OracleParameter tParam8A = new Oracle.ManagedDataAccess.Client.OracleParameter("FIRM_AGEING_DAYS", OracleDbType.NChar);
                    Oracle.ManagedDataAccess.Client.OracleParameter tParamFirmA = new Oracle.ManagedDataAccess.Client.OracleParameter("FIRMCODE", OracleDbType.Varchar2, System.Data.ParameterDirection.Input);

                    // Prepare Insert query
                    cSQLStatement = " INSERT INTO CCRM_CLIENT_TAG_CLEARANCE ( ";
                    cSQLStatement = cSQLStatement + " FIRM_NUMBER,CLIENT_ID,TAG_NUMBER,TAG_REMARKS,TAG_DESCRIPTION,TAG_ACTION,VIOLATION_STATUS ,USER_NAME,USER_DATE,USER_TIME ,REQUEST_TYPE,START_DATE,ORIGINAL_SECRETARY,FIRM_AGEING_DAYS ";
                    cSQLStatement = cSQLStatement + " ) VALUES ( ";
                    // Each inserted row gets the fixed tag DMN, action R, status A, user name AG,
                    // request type A, today's date as START_DATE, and USER_TIME NULL.
                    // AgeViolation's ruled_time counts such rows and then excludes the client.
                    cSQLStatement = cSQLStatement + " :FIRMCODE ,:CLIENTID,'DMN',:TAGREMARK,'Client age limit violation','R','A' ";
                    cSQLStatement = cSQLStatement + ",'AG', sysdate, NULL,'A', to_date(to_char(sysdate,'DD/MM/YYYY'),'DD/MM/YYYY'),:ORGSECRETARY,:FIRM_AGEING_DAYS)";

                    cmd.CommandText = cSQLStatement;
                    cmd.CommandType = CommandType.Text; cmd.BindByName = true;
                    // Array binding: each parameter holds an array of clientidCollection.Count
                    // values, and one ExecuteNonQuery runs the insert once per element. With 3
                    // selected clients, every array must have exactly 3 entries.
                    cmd.ArrayBindCount = clientidCollection.Count;
                    tParam1A.Value = clientidCollection.ToArray(); tParam2A.Value = xSecretary.ToArray();
                    tParam4A.Value = xtagremark.ToArray();
                    tParam8A.Value = firm_ageing_days.ToArray();
                    // The firm number is the same for every row, so it is repeated to the array
                    // length.
                    tParamFirmA.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, clientidCollection.Count).ToArray();
                    cmd.Parameters?.Clear();
                    cmd.Parameters.Add(tParam1A);
                    cmd.Parameters.Add(tParam2A);
                    cmd.Parameters.Add(tParam4A);
                    cmd.Parameters.Add(tParam8A);
                    cmd.Parameters.Add(tParamFirmA);
                    cmd.ExecuteNonQuery();

                    //Update the personals
                    cSQLStatement = @" BEGIN UPDATE CCRM_CUST_PERSONAL SET CRM_STATUS = '99AGEING' WHERE ACCT_NO = :CLIENTID AND ACCT_NO IN (SELECT CLIENT_ID FROM CCRM_CLIENT_TAG_CLEARANCE  WHERE FIRM_NUMBER= :FIRMCODE AND USER_NAME = 'AG' AND  TAG_DESCRIPTION = 'Client age limit violation' AND USER_TIME IS NULL); ";
                    cSQLStatement = cSQLStatement + " UPDATE CCRM_CLIENT_TAG_CLEARANCE SET DEFAULTER = 'Y',USER_NAME='AG', USER_DATE = SYSDATE ,USER_TIME=TO_CHAR(SYSDATE,'HH24:MI:SS') ";
                    cSQLStatement = cSQLStatement + " WHERE TAG_NUMBER='DMN' AND REQUEST_TYPE='A' AND CLIENT_ID = :CLIENTID";
                    // The second update touches only rows whose USER_DATE day equals the earliest
                    // FUN_DATE day on or before today for this firm.
                    cSQLStatement = cSQLStatement + " AND TRUNC(USER_DATE) IN (SELECT MIN(TRUNC(FUN_DATE)) FROM SUBFIRM_AGEING_BLOCK WHERE TRUNC(FUN_DATE)<= TRUNC(SYSDATE) AND FIRM_NUMBER = :FIRMCODE); END;";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = cSQLStatement;
                    cmd.BindByName = true;
                    // The same array length is set again for the PL/SQL block, so it also runs
                    // once per selected client.
                    cmd.ArrayBindCount = clientidCollection.Count();
                    tParam4A.Value = xtagremark.ToArray();
                    tParam2A.Value = xSecretary.ToArray();
                    tParam8A.Value = firm_ageing_days.ToArray();
                    tParam1A.Value = clientidCollection.ToArray();

                    cmd.Parameters?.Clear();
                    cmd.Parameters.Add(tParam2A);
                    cmd.Parameters.Add(tParam4A);
                    cmd.Parameters.Add(tParam8A);
                    cmd.Parameters.Add(tParam1A);
                    cmd.Parameters.Add(tParamFirmA);
                    cmd.ExecuteNonQuery();

                    cmd.Parameters?.Clear();

                    cmd?.Dispose();
                    tParam4A?.Dispose(); tParam2A?.Dispose(); tParam8A?.Dispose(); tParam1A?.Dispose(); tParamFirmA?.Dispose();
                    tParam4A = null; tParam2A = null; tParam8A = null; tParam1A = null; tParamFirmA = null;
                }
                // Reached only when both array-bound commands completed; an earlier exception
                // jumps to the catch and Commit is not called.
                if (loTrans != null)
                {
                    loTrans.Commit();
                }
                loTrans?.Dispose();
                loTrans = null;
                loDSInsertXML?.Dispose();
                loDSInsertXML = null;
                cSQLStatement = null;
                clientidCollection?.Clear();
                xSecretary?.Clear();
                xtagremark?.Clear();
                firm_ageing_days?.Clear();
                clientidCollection = null;
                xSecretary = null;
                xtagremark = null;
                firm_ageing_days = null;
                //Close connection
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    // After this the method returns the fixed text "Sucess.No of records - " with
                    // no count appended; gcErrormessage is left unchanged on success.
                    loLdcommon.gcConn.Close();
                }
                //return success status 
                return "Sucess.No of records - ";

            }
            catch (Exception ex)
            {
                // Location and logging work as in AgeViolation. cSQLStatement passed to the log
                // holds whichever statement was last built, the insert or the PL/SQL block.
                string lcStackTrace = string.Empty;
                //Check for the full method name if that exists
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "Ageing"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "Ageing").Index > 0)
                    {
                        lcStackTrace = ex.StackTrace.Substring(ex.StackTrace.IndexOf("Ageing", 0) + 6);
                    }
                }
                //Show the error message to the user
                loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Location: " + MethodBase.GetCurrentMethod().Name + "-" + lcStackTrace;
                //To maintain log
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "",cSQLStatement);
                //Connection should close in case of error also
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // As in AgeViolation, every exit disposes and nulls the shared adapter and
                // connection; this method does not assign moDataadapter itself.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
