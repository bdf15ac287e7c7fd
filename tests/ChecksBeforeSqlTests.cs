using System;
using System.Data;
using Ldcommon;
using Xunit;

namespace Ageing.Tests
{
    /// <summary>
    /// The methods whose given SQL cannot run here (see the README): each one's check before its
    /// SQL, through the method as the calling program calls it.
    /// </summary>
    public class ChecksBeforeSqlTests
    {
        private readonly Database moDb = new Database();
        private readonly DateTime gdDay = new DateTime(2026, 12, 10);

        [Fact]
        public void DebtcredanalysisNeedsAFirmFilterWhenFirmsAreIgnored()
        {
            ldclasslibrary loLdcommon = moDb.Context();

            Assert.Null(new Ageingdetails().Debtcredanalysis(1, gdDay, "A", 30, 60, 90, "", 1, 0, "", 1, "", "", 120, 150, 180, "", loLdcommon, out string lcSebiageingdate));
            Assert.StartsWith("Mandatory to pass firmnumber filter", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void MalphodoNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            Assert.Null(new Ageingdetails().Malphodo(1, 1, "", "", gdDay, loLdcommon, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 0,
                out string lcSebi, out string lcCash, out string lcFo, "", "", gdDay, out DataTable loSettle, true, 0));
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
        public void CuspaAgeingNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            Assert.Null(new Ageingdetails().CuspaAgeing(1, 1, "", "", gdDay, loLdcommon, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 0,
                out string lcSebi, out string lcCash, out string lcFo, gdDay, out DataTable loSettle));
            Assert.Equal("Oracle Connection Problem", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void AgeViolationNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            Assert.Null(new Ageingdetails().AgeViolation(loLdcommon, 60));
            Assert.Equal("Error in connecting to database", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void MalphodoexportNeedsAnXmlFileName()
        {
            ldclasslibrary loLdcommon = moDb.Context();

            Assert.Null(new Ageingdetails().Malphodoexport(loLdcommon, "", moDb.gcFolder));
            Assert.StartsWith("Please provide a valid file name", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebiblocknewpurchaseOldAgeingNeedsAnOpenConnection()
        {
            ldclasslibrary loLdcommon = moDb.ClosedContext();

            new Ageingdetails().Sebiblocknewpurchase_oldAgeing("C1", moDb.gcFolder, out DataTable loFiles, loLdcommon, "a.xml", "c.csv", "d.csv", 0, gdDay, "b.csv");
            Assert.Null(loFiles);
            Assert.Equal(string.Empty, loLdcommon.gcErrormessage);
        }
    }
}
