/*
 * Calls Ageingdetails methods with inputs that make each one stop at a check before its main
 * query, and asserts the null result, the text left in gcErrormessage and, for some, that gcConn
 * was set to null. Two tests instead seed the tables that Malphododefault and CuspaAgeing read for
 * their dates, and compare the SEBI, cash and derivative window starts those methods return
 * through out parameters. Each test gets its own database through moDb, because xUnit builds a new
 * instance of the class for every Fact.
 */
using System;
using System.Data;
using System.Linq;
using Ldcommon;
using Xunit;

namespace Ageing.Tests
{
    /// <summary>
    /// The methods that cannot finish here (see the README): each one's check before its SQL,
    /// and the SEBI dates that two of them work out before their main query, through the method
    /// as the calling program calls it.
    /// </summary>
    public class ChecksBeforeSqlTests
    {
        /// <summary>
        /// A new Database per test instance, so tables created or seeded in one test never reach
        /// another.
        /// </summary>
        private readonly Database moDb = new Database();
        /// <summary>
        /// Run date and base for every seeded and expected date, so the expected strings come out
        /// the same on every run.
        /// </summary>
        private readonly DateTime gdDay = new DateTime(2026, 12, 10);

        [Fact]
        public void DebtcredanalysisNeedsAFirmFilterWhenFirmsAreIgnored()
        {
            // An open connection, so the call passes any connection check and reaches the firm
            // check.
            ldclasslibrary loLdcommon = moDb.Context();

            // With every string argument empty the method returns null without running its query.
            Assert.Null(new Ageingdetails().Debtcredanalysis(1, gdDay, "A", 30, 60, 90, "", 1, 0, "", 1, "", "", 120, 150, 180, "", loLdcommon, out string lcSebiageingdate));
            Assert.StartsWith("Mandatory to pass firmnumber filter", loLdcommon.gcErrormessage);
            // gcConn is null even after this early exit, so a caller must put in a new connection
            // before calling again.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void MalphodoNeedsAnOpenConnection()
        {
            // ClosedContext leaves gcConn set but not open, which is the state this check rejects.
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            Assert.Null(new Ageingdetails().Malphodo(1, 1, "", "", gdDay, loLdcommon, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 0,
                out string lcSebi, out string lcCash, out string lcFo, "", "", gdDay, out DataTable loSettle, true, 0));
            // Each method has its own wording for the same closed-connection case, so the message
            // is compared exactly.
            Assert.Equal("Database confuguration failed", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void MalphododefaultNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            Assert.Null(new Ageingdetails().Malphododefault(1, 1, "", "", gdDay, loLdcommon, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 0,
                out string lcSebi, out string lcCash, out string lcFo, "", "", gdDay, out DataTable loSettle));
            Assert.Equal("Connection not Available -Plz Inform The Exchange", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void MalphododefaultTakesEachSebiStartFromItsOwnSettlement()
        {
            // The two tables the method reads for its dates, created in the schemas it queries.
            moDb.Execute("CREATE TABLE CDSLPROC_VIEWS.SEBI_HOLIDAYS (DTRANSACTIONSETTDATE DATE, DPAYOUTDATE DATE, DSEBILIMIT DATE, DPAYOUTSTART DATE, DPAYOUTEND DATE, NSHORTSOURCE NUMBER, NSHORTDEST NUMBER, NLONGSOURCE NUMBER, NLONGDEST NUMBER, NSEQNO NUMBER, CSUBCLEARINGSTATUS NUMBER, CFIRM_NUMBER NUMBER)");
            moDb.Execute("CREATE TABLE CDSLHODATA.SETPYMT (DTRANS DATE, DSTART DATE, DOK DATE, CFIRM_NUMBER NUMBER)");
            // One holiday row with every date on gdDay and firm 1 in CFIRM_NUMBER.
            moDb.Insert("CDSLPROC_VIEWS.SEBI_HOLIDAYS", gdDay, gdDay, gdDay, gdDay, gdDay, 0, 0, 0, 0, 1, 1, 1);
            // The settlement traded n days back started two days before it.
            for (int lnDay = 0; lnDay <= 12; lnDay++)
            {
                // For lnDay = 3: traded 7 Dec, started 5 Dec, DOK 11 Dec, firm 1.
                moDb.Insert("CDSLHODATA.SETPYMT", gdDay.AddDays(-lnDay), gdDay.AddDays(-lnDay - 2), gdDay.AddDays(1), 1);
            }
            ldclasslibrary loLdcommon = moDb.Context();
            // Matches the CFIRM_NUMBER given to every seeded row.
            loLdcommon.gcFirmnumber = "1";

            new Ageingdetails().Malphododefault(1, 1, "", "", gdDay, loLdcommon, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 1,
                out string lcSebi, out string lcCash, out string lcFo, "", "", gdDay, out DataTable loSettle);

            // The window of n days starts with the settlement traded n days back.
            Assert.Equal(string.Concat(Enumerable.Range(1, 12).Select(lnDays => gdDay.AddDays(-lnDays - 2).ToString("dd-MMM-yyyy") + "@@")), lcSebi);
            // Each lcSebi entry above is dd-MMM-yyyy followed by @@, the last one included; lcFo
            // here is 7 Dec, the start of the settlement traded one day back (9 Dec minus 2), and
            // lcCash is 6 Dec, the start of the one traded two days back.
            Assert.Equal(gdDay.AddDays(-3).ToString("dd-MMM-yyyy"), lcFo);
            Assert.Equal(gdDay.AddDays(-4).ToString("dd-MMM-yyyy"), lcCash);
        }

        [Fact]
        public void CuspaAgeingKeepsTheSebiDatesThatNoPayinReplaces()
        {
            // The settlement-value and pay-in tables CuspaAgeing reads; LDEBSCHPICK stays empty,
            // so there is no pay-in date.
            moDb.Execute("CREATE TABLE LDCOMMON.LDSETTVALUE (STRFLDISTVALUE NUMBER, STRNFLDNAME VARCHAR2(20), STRDDATE DATE, STRNFLDWIDTH NUMBER, FIRMNUMBER VARCHAR2(10))");
            moDb.Execute("CREATE TABLE LDEBSCHPICK (STRDPAYINDATE DATE, PAYINCLASSIFICATION VARCHAR2(2), FIRMNUMBER VARCHAR2(10))");
            // One HOLIDAY row with a null date and width 2 for the context's firm.
            moDb.Insert("LDCOMMON.LDSETTVALUE", 0, "HOLIDAY", null, 2, Database.Firm);
            ldclasslibrary loLdcommon = moDb.Context();

            new Ageingdetails().CuspaAgeing(1, 1, "", "", gdDay, loLdcommon, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 1,
                out string lcSebi, out string lcCash, out string lcFo, gdDay, out DataTable loSettle);

            // With no pay-in day at all, each window keeps its start n days back.
            Assert.Equal(string.Concat(Enumerable.Range(1, 12).Select(lnDays => gdDay.AddDays(-lnDays).ToString("dd/MMM/yyyy") + ",")), lcSebi);
            // This method separates its SEBI dates with commas in dd/MMM/yyyy form, and without a
            // pay-in date it leaves lcFo null.
            Assert.Null(lcFo);
        }

        [Fact]
        public void CuspaAgeingNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            Assert.Null(new Ageingdetails().CuspaAgeing(1, 1, "", "", gdDay, loLdcommon, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 0,
                out string lcSebi, out string lcCash, out string lcFo, gdDay, out DataTable loSettle));
            // Unlike Debtcredanalysis and AgeViolation, this test does not check gcConn after the
            // stop.
            Assert.Equal("Oracle Connection Problem", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void AgeViolationNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            // Only the connection and an ageing-day count of 60 are passed; the closed connection
            // stops it first.
            Assert.Null(new Ageingdetails().AgeViolation(loLdcommon, 60));
            Assert.Equal("Error in connecting to database", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void MalphodoexportNeedsAnXmlFileName()
        {
            ldclasslibrary loLdcommon = moDb.Context();

            // An empty XML path with a folder that exists, so only the file name is missing.
            Assert.Null(new Ageingdetails().Malphodoexport(loLdcommon, "", moDb.gcFolder));
            Assert.StartsWith("Please provide a valid file name", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebiblocknewpurchaseOldAgeingNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            // A closed connection; here the stop shows in loFiles only, since gcErrormessage stays
            // empty.
            new Ageingdetails().Sebiblocknewpurchase_oldAgeing("C1", moDb.gcFolder, out DataTable loFiles, loLdcommon, "a.xml", "c.csv", "d.csv", 0, gdDay, "b.csv");
            Assert.Null(loFiles);
            Assert.Equal(string.Empty, loLdcommon.gcErrormessage);
        }
    }
}
