/*
 * Tests Sebiblocknewpurchase, which reads client_code, buy_client_code and net_client from XML,
 * looks clients up in FIN_CLI_MSTR and FINSYS.CLIENT_BROK_DETAILS, writes CSV files under the
 * output folder and logs each in USER_IMPORT_FILESSTAT. Run builds the same three-client XML each
 * time, passes "der.csv" as the second file name and checks that gcConn is null afterwards; Output
 * makes the output folder without its subfolders. The tests check the returned rows, each file's
 * text, the log rows, and the messages for an empty cash file name and for a filter no seeded
 * client matches.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace Ageing.Tests
{
    public class SebiblocknewpurchaseTests
    {
        private static readonly string[] gaColumns = { "client_code", "buy_client_code", "net_client" };

        /// <summary>
        /// The firm filter goes in as written: a quoted list in one test, a bare code in another.
        /// </summary>
        private static DataTable Run(Database toDb, string tcFirmfilter, string tcOutput, string tcBlockcashfile, ldclasslibrary toLdcommon)
        {
            // C1: 100 bought, 50 net; C2: 200, 0; C3: 300, 300.
            string lcXml = toDb.Xml(gaColumns, new object[] { "C1", "100", "50" }, new object[] { "C2", "200", "0" }, new object[] { "C3", "300", "300" });
            new Ageingdetails().Sebiblocknewpurchase(tcFirmfilter, tcOutput, out DataTable loFiles, toLdcommon, lcXml, tcBlockcashfile, "der.csv", 0, new DateTime(2026, 12, 10));
            Assert.Null(toLdcommon.gcConn);
            return loFiles;
        }

        /// <summary>
        /// An existing output folder without the subfolders that the passes write to.
        /// </summary>
        private static string Output(Database toDb)
        {
            return Directory.CreateDirectory(Path.Combine(toDb.gcFolder, "out")).FullName;
        }

        [Fact]
        public void WritesStatusFiveToCashAndDerivAndSevenToRisk()
        {
            Database loDb = new Database();
            // Client statuses: C1 and C3 at 5, C2 at 7.
            loDb.Insert("FIN_CLI_MSTR", "C1", 5);
            loDb.Insert("FIN_CLI_MSTR", "C2", 7);
            loDb.Insert("FIN_CLI_MSTR", "C3", 5);
            // C1 Y/1, C2 N/1, C4 Y/0 and C5 Y/null, from which the first two returned rows come.
            loDb.Insert("FINSYS.CLIENT_BROK_DETAILS", "C1", "Y", 1);
            loDb.Insert("FINSYS.CLIENT_BROK_DETAILS", "C2", "N", 1);
            loDb.Insert("FINSYS.CLIENT_BROK_DETAILS", "C4", "Y", 0);
            loDb.Insert("FINSYS.CLIENT_BROK_DETAILS", "C5", "Y", null);
            string lcOutput = Output(loDb);
            ldclasslibrary loLdcommon = loDb.Context();

            DataTable loFiles = Run(loDb, "'C1', 'C2'", lcOutput, "cash.csv", loLdcommon);

            Assert.Equal("Files generated successfully.", loLdcommon.gcErrormessage);
            // Main pair, Backup pair, then Cash, Deriv and both RISK files, in returned order.
            string[] laFiles = { "/cash.csv", "/der.csv", "/Backup/cash.csv", "/Backup/der.csv", "/Cash/cash.csv", "/Deriv/der.csv", "/RISK/cash.csv", "/RISK/der.csv" };
            // The given query's active, unblocked clients come first, then the eight files.
            Assert.Equal(new[] { "C1", "C5" }.Concat(Enumerable.Repeat("", 8)), loFiles.Rows.Cast<DataRow>().Select(loRow => Convert.ToString(loRow["client_code"])));
            // Each file row carries its full path under the output folder and flstatus 0.
            Assert.Equal(laFiles.Select(lcFile => lcOutput + lcFile), loFiles.Rows.Cast<DataRow>().Skip(2).Select(loRow => (string)loRow["flname"]));
            Assert.All(loFiles.Rows.Cast<DataRow>().Skip(2), loRow => Assert.Equal(0, loRow["flstatus"]));
            // C3 is outside the filter; C2's net is 0, so no derivative line.
            Assert.Equal(new[] { "", "", "", "", "GHO_R_CLIENT,100,0\nGHO_R_CLIENT,100,0\n", "GHO_R_CLIENT,100,0\n", "GHO_R_CLIENT,200,0\nGHO_R_CLIENT,200,0\n", "" },
                laFiles.Select(lcFile => File.ReadAllText(lcOutput + lcFile).Replace(Environment.NewLine, "\n")));
            // Every log row has 3 total records, the XML's row count, and 1 file record for the
            // Cash, Deriv and RISK/cash files even where two lines were written.
            Assert.Equal(laFiles.Select(lcFile => lcOutput + lcFile + " 3 " + (lcFile.EndsWith("/Cash/cash.csv") || lcFile.EndsWith("/Deriv/der.csv") || lcFile.EndsWith("/RISK/cash.csv") ? 1 : 0)),
                loDb.Values("SELECT FILE_NAME || ' ' || TOTAL_RECORDS || ' ' || FILE_RECORDS FROM USER_IMPORT_FILESSTAT ORDER BY IMPORT_ID"));
        }

        [Fact]
        public void WritesStatusTwoToMainAndBackupWithBuyClientCodeAsId()
        {
            Database loDb = new Database();
            // Status 2 sends the client to the main and Backup files only.
            loDb.Insert("FIN_CLI_MSTR", "K4", 2);
            string lcOutput = Output(loDb);
            string lcXml = loDb.Xml(gaColumns, new object[] { "K4", "400", "400" });
            ldclasslibrary loLdcommon = loDb.Context();

            new Ageingdetails().Sebiblocknewpurchase("K4", lcOutput, out _, loLdcommon, lcXml, "cash.csv", "der.csv", 0, new DateTime(2026, 12, 10));

            Assert.Equal("Files generated successfully.", loLdcommon.gcErrormessage);
            // Each of the four files holds one line starting with buy_client_code in quotes.
            Assert.All(new[] { "/cash.csv", "/der.csv", "/Backup/cash.csv", "/Backup/der.csv" },
                lcFile => Assert.Equal("\"400\",400,0" + Environment.NewLine, File.ReadAllText(lcOutput + lcFile)));
        }

        [Fact]
        public void StopsWithoutFilesWhenNothingCanBeWritten()
        {
            Database loDb = new Database();
            loDb.Insert("FIN_CLI_MSTR", "C9", 5);
            // The folder is never created, so no pass can write.
            string lcOutput = Path.Combine(loDb.gcFolder, "out");

            ldclasslibrary loLdcommon = loDb.Context();
            // An empty cash file name stops the call with no files.
            Assert.Null(Run(loDb, "C1", lcOutput, "", loLdcommon));
            Assert.Equal("Invalid Parameter", loLdcommon.gcErrormessage);

            // The first call set gcConn to null, so the second needs a new context.
            loLdcommon = loDb.Context();
            // Only C9 is in FIN_CLI_MSTR, so filter C1 finds no client.
            Assert.Null(Run(loDb, "C1", lcOutput, "cash.csv", loLdcommon));
            Assert.Equal("No clients found for the given firms.", loLdcommon.gcErrormessage);
            // Stopping here leaves the output folder uncreated.
            Assert.False(Directory.Exists(lcOutput));
        }
    }
}
