/*
 * Runs Malphodoexport on a three-row XML file and an export folder that does not exist yet, then
 * checks the message, that gcConn was set to null, the date row and paths it returns, and the text
 * of each written file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace Ageing.Tests
{
    public class MalphodoexportTests
    {
        [Fact]
        public void WritesBothPassesInsideTheFolderAfterTheDateRow()
        {
            Database loDb = new Database();
            // Rows with amount 10 and BRS code, amount 5 with an empty BRS, and amount 0.
            string lcXml = loDb.Xml(new[] { "render_amt", "BRS", "Description", "SEG_CODE", "GST_IN" },
                new object[] { "10", "B1", "Fees", "S1", "G1" }, new object[] { "5", "", "Margin", "S2", "G2" }, new object[] { "0", "B3", "Nil", "S3", "G3" });
            // A folder named without a trailing separator, which the method makes.
            string lcFolder = Path.Combine(loDb.gcFolder, "export");
            ldclasslibrary loLdcommon = loDb.Context();

            // The folder is passed without a trailing separator.
            DataTable loFiles = new Ageingdetails().Malphodoexport(loLdcommon, lcXml, lcFolder);

            Assert.Null(loLdcommon.gcConn);
            Assert.Equal("Number of records retrieved   5", loLdcommon.gcErrormessage);
            // val_data holds the date in its first row and a file path in each later row.
            string[] laRows = loFiles.Rows.Cast<DataRow>().Select(loRow => (string)loRow["val_data"]).ToArray();
            Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), laRows[0]);
            // Every file lands directly inside the given folder.
            Assert.All(laRows.Skip(1), lcFile => Assert.Equal(lcFolder, Path.GetDirectoryName(lcFile)));
            // BRS rows go to the Ag files and the others to the Ex files; a zero amount to neither.
            Assert.Equal(new[] { "BRS|10|10|B1|Fees|1", "BRS_CODE:1      ;SEG_CODE:S2,G2;PORT_CODE:5:DT:Margin;1", "BRS|10|10|B1|Fees|2", "BRS_CODE:1      ;SEG_CODE:S2,G2;PORT_CODE:5:DT:Margin;2" },
                laRows.Skip(1).Select(lcFile => File.ReadAllText(lcFile).TrimEnd()));
        }
    }
}
