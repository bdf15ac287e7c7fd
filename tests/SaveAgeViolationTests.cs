/*
 * Runs SaveAgeViolation on an XML file with C1 at STATUS 1 and C2 at STATUS 0. Clients seeds two
 * active clients and block days for firms F1 and F2, the argument setting the day of F1's first
 * row; Save writes the XML, calls the method through a new context and checks that gcConn is null
 * afterwards. The tests read back the tag table and client statuses, and a dropped table shows
 * that a failure undoes the tag insert too.
 */
using System;
using Ldcommon;
using Xunit;

namespace Ageing.Tests
{
    public class SaveAgeViolationTests
    {
        /// <summary>
        /// The column names written to the XML for the method to read.
        /// </summary>
        private static readonly string[] gaColumns = { "STATUS", "CLIENTID", "REMARKS", "ORIGINAL_SECRETARY", "FIRM_AGEING_DAYS" };

        private static Database Clients(int tnFirstblockday)
        {
            Database loDb = new Database();
            loDb.Insert("CCRM_CUST_PERSONAL", "C1", "ACTIVE");
            loDb.Insert("CCRM_CUST_PERSONAL", "C2", "ACTIVE");
            // 0 makes this row today; -1 makes it yesterday, the earliest of F1's two days.
            loDb.Insert("SUBFIRM_AGEING_BLOCK", "F1", DateTime.Today.AddDays(tnFirstblockday));
            loDb.Insert("SUBFIRM_AGEING_BLOCK", "F1", DateTime.Today.AddDays(1));
            // F2's earlier day belongs to another firm than the context's F1.
            loDb.Insert("SUBFIRM_AGEING_BLOCK", "F2", DateTime.Today.AddDays(-5));
            return loDb;
        }

        private static string Save(Database toDb)
        {
            // C1 carries STATUS 1, C2 STATUS 0.
            string lcXml = toDb.Xml(gaColumns, new object[] { "1", "C1", "Over age", "S1", "30" }, new object[] { "0", "C2", "Reviewed", "S2", "10" });
            ldclasslibrary loLdcommon = toDb.Context();
            string lcResult = new Ageingdetails().SaveAgeViolation(loLdcommon, lcXml);
            Assert.Null(loLdcommon.gcConn);
            return lcResult;
        }

        [Fact]
        public void TagsTheSelectedClientAsDefaulterOnTheFirmsFirstBlockDay()
        {
            Database loDb = Clients(0);

            // Compared exactly, the text as the method returns it.
            Assert.Equal("Sucess.No of records - ", Save(loDb));

            // Only C1 is tagged, under F1, with remarks, secretary and ageing days from its XML
            // row and DEFAULTER Y since today is F1's earliest block day.
            Assert.Equal(new[] { "F1 C1 DMN Over age R A AG A S1 30 Y" },
                loDb.Values("SELECT FIRM_NUMBER || ' ' || CLIENT_ID || ' ' || TAG_NUMBER || ' ' || TAG_REMARKS || ' ' || TAG_ACTION || ' ' || VIOLATION_STATUS || ' ' || USER_NAME || ' ' || REQUEST_TYPE || ' ' || ORIGINAL_SECRETARY || ' ' || FIRM_AGEING_DAYS || ' ' || NVL(DEFAULTER,'-') FROM CCRM_CLIENT_TAG_CLEARANCE"));
            // The tag's USER_TIME is set and START_DATE falls on today.
            Assert.Equal(new[] { "1" }, loDb.Values("SELECT COUNT(*) FROM CCRM_CLIENT_TAG_CLEARANCE WHERE USER_TIME IS NOT NULL AND TRUNC(START_DATE) = TRUNC(SYSDATE)"));
            // Only the tagged client's CRM_STATUS changes.
            Assert.Equal(new[] { "C1 99AGEING", "C2 ACTIVE" }, loDb.Values("SELECT ACCT_NO || ' ' || CRM_STATUS FROM CCRM_CUST_PERSONAL ORDER BY ACCT_NO"));
        }

        [Fact]
        public void AnEarlierFirstBlockDayLeavesTheTagWithoutDefaulter()
        {
            Database loDb = Clients(-1);

            Save(loDb);

            // With F1's first day yesterday, DEFAULTER and USER_TIME stay null, while the status
            // still changes below.
            Assert.Equal(new[] { "C1 - -" }, loDb.Values("SELECT CLIENT_ID || ' ' || NVL(DEFAULTER,'-') || ' ' || NVL(USER_TIME,'-') FROM CCRM_CLIENT_TAG_CLEARANCE"));
            Assert.Equal(new[] { "C1 99AGEING", "C2 ACTIVE" }, loDb.Values("SELECT ACCT_NO || ' ' || CRM_STATUS FROM CCRM_CUST_PERSONAL ORDER BY ACCT_NO"));
        }

        [Fact]
        public void AFailingUpdateUndoesTheTagInsertedBeforeIt()
        {
            Database loDb = Clients(0);
            // Without this table the statement after the tag insert fails.
            loDb.Execute("DROP TABLE SUBFIRM_AGEING_BLOCK");

            Assert.Null(Save(loDb));

            // No tag row and both clients still ACTIVE: the insert and status change are undone
            // together.
            Assert.Equal(new[] { "0" }, loDb.Values("SELECT COUNT(*) FROM CCRM_CLIENT_TAG_CLEARANCE"));
            Assert.Equal(new[] { "C1 ACTIVE", "C2 ACTIVE" }, loDb.Values("SELECT ACCT_NO || ' ' || CRM_STATUS FROM CCRM_CUST_PERSONAL ORDER BY ACCT_NO"));
        }
    }
}
