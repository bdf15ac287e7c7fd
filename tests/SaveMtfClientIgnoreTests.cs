/*
 * Checks how SaveMtfClientIgnore sets IGNORE_IN_AGING in PARAMETER from an XML file of client
 * codes and outstanding dues. CONTACT_MASTER rows tie clients to firms F1 and F2, and PARAMETER
 * rows vary group, TYPE, day and existing flag, so each test shows which rows the method flags and
 * which it clears for the given day. The last test covers a missing file and the message built
 * around its path.
 */
using System;
using System.IO;
using Ldcommon;
using Xunit;

namespace Ageing.Tests
{
    public class SaveMtfClientIgnoreTests
    {
        /// <summary>
        /// The column names written to the XML, spaces included.
        /// </summary>
        private static readonly string[] gaColumns = { "Client Code", "OS DUES" };

        [Fact]
        public void FlagsTheFirmsClientsWithDuesOnThatDayOnly()
        {
            Database loDb = new Database();
            DateTime ldDay = new DateTime(2026, 12, 10);
            loDb.Insert("CONTACT_MASTER", "F1", "C1");
            loDb.Insert("CONTACT_MASTER", "F1", "C2");
            loDb.Insert("CONTACT_MASTER", "F2", "C3");
            // PARAMETER columns in order: party code, group, TYPE, position date, flag.
            loDb.Insert("PARAMETER", "C1", "NSE", 0, ldDay, null);
            loDb.Insert("PARAMETER", "C2", "BSE", 0, ldDay, "Y");
            loDb.Insert("PARAMETER", "C3", "NSE", 0, ldDay, "Y");
            loDb.Insert("PARAMETER", "C1", "MCX", 0, ldDay.AddDays(-1), "Y");
            loDb.Insert("PARAMETER", "C1", "NSE", 1, ldDay, null);
            loDb.Insert("PARAMETER", "C1", "XYZ", 0, ldDay, null);
            // C1 owes 500.50, C2 nothing, C3 100 but belongs to F2.
            string lcXml = loDb.Xml(gaColumns, new object[] { "C1", "500.50" }, new object[] { "C2", "0" }, new object[] { "C3", "100" });
            ldclasslibrary loLdcommon = loDb.Context();

            // The day is passed with a 15:30 time, yet rows dated midnight that day still match.
            string lcResult = new Ageingdetails().SaveMtfClientIgnore(loLdcommon, lcXml, ldDay.AddHours(15.5));

            Assert.Equal(Validationconstants.COMMONMSG_256, lcResult);
            Assert.Null(loLdcommon.gcConn);
            // C1's NSE row that day is flagged; C2's earlier flag is cleared; the other firm's
            // client, the other day, TYPE 1 and the group outside the five keep their flags.
            Assert.Equal(new[] { "C1 NSE 0 10 Y", "C2 BSE 0 10 -", "C3 NSE 0 10 Y", "C1 MCX 0 09 Y", "C1 NSE 1 10 -", "C1 XYZ 0 10 -" }, loDb.Values("SELECT PARTY_CODE || ' ' || FIRM_GROUP || ' ' || TYPE || ' ' || TO_CHAR(POS_DATE,'DD') || ' ' || NVL(IGNORE_IN_AGING,'-') AS ROWTEXT FROM PARAMETER ORDER BY ROWID"));
        }

        [Fact]
        public void WithoutDuesOnlyTheClearingIsCommitted()
        {
            Database loDb = new Database();
            DateTime ldDay = new DateTime(2026, 12, 10);
            loDb.Insert("CONTACT_MASTER", "F1", "C1");
            loDb.Insert("PARAMETER", "C1", "NSE", 0, ldDay, "Y");
            // Negative dues, so nothing is flagged.
            string lcXml = loDb.Xml(gaColumns, new object[] { "C1", "-20" });
            ldclasslibrary loLdcommon = loDb.Context();

            Assert.Equal(Validationconstants.COMMONMSG_256, new Ageingdetails().SaveMtfClientIgnore(loLdcommon, lcXml, ldDay));
            // C1's earlier flag is cleared.
            Assert.Equal(new[] { "-" }, loDb.Values("SELECT NVL(IGNORE_IN_AGING,'-') FROM PARAMETER"));
            // The calling program keeps its ldclasslibrary and sets a new open connection before calling again.
            loLdcommon.gcConn = loDb.Context().gcConn;
            // The same input on the new connection gives the same result.
            Assert.Equal(Validationconstants.COMMONMSG_256, new Ageingdetails().SaveMtfClientIgnore(loLdcommon, lcXml, ldDay));
        }

        [Fact]
        public void MissingXmlFileGivesNullAndSaysSo()
        {
            Database loDb = new Database();
            ldclasslibrary loLdcommon = loDb.Context();
            // A path in the folder where no file was written.
            string lcXml = Path.Combine(loDb.gcFolder, "none.xml");

            Assert.Null(new Ageingdetails().SaveMtfClientIgnore(loLdcommon, lcXml, new DateTime(2026, 12, 10)));
            // The message is the path between the two constants.
            Assert.Equal(Functionconstants.COMMONMSG_000 + "File -" + lcXml + Functionconstants.COMMONMSG_501, loLdcommon.gcErrormessage);
        }
    }
}
