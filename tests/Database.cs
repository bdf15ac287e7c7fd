/*
 * Gives each test a fresh database: the constructor makes a temporary folder, points the
 * connection string at a file in it and runs every statement of db/schema.sql. Context hands out
 * an ldclasslibrary holding an open OracleConnection with firm F1, user, branch and empty
 * sub-branch values, and ClosedContext the same with its connection closed. Execute, Insert and
 * Values each open their own connection, so seeding and reading back never use the connection
 * passed to the code under test. Xml writes rows to a new file in the same folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace Ageing.Tests
{
    /// <summary>
    /// A new database file made from db/schema.sql, and the calling program's part: an
    /// ldclasslibrary with an open connection to it, and XML input files.
    /// </summary>
    internal sealed class Database
    {
        /// <summary>
        /// Firm number of every context; tests seed rows under "F1" so the code finds them.
        /// </summary>
        internal const string Firm = "F1";
        /// <summary>
        /// A new, uniquely named subfolder of the temp folder for each Database.
        /// </summary>
        internal readonly string gcFolder = Directory.CreateTempSubdirectory("ageing").FullName;
        private readonly string gcConnectionstring;

        internal Database()
        {
            // The data source is a file in this Database's folder, so each instance has its own
            // data.
            gcConnectionstring = "Data Source=" + Path.Combine(gcFolder, "ageing.db");
            // Statements are split on semicolons, and blank pieces such as the text after the last
            // semicolon are skipped.
            foreach (string lcStatement in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "schema.sql")).Split(';').Where(lcItem => lcItem.Trim().Length > 0))
            {
                Execute(lcStatement);
            }
        }

        internal ldclasslibrary Context()
        {
            OracleConnection loConn = new OracleConnection(gcConnectionstring);
            loConn.Open();
            // Sub-branch lists are empty arrays rather than null.
            return new ldclasslibrary { gcConn = loConn, gcFirmnumber = Firm, gcUserid = "U1", gcBranchid = "HO", gcBranchcode = "HO", gaSubbranchho = new string[0], gaSubbranchcode = new string[0] };
        }

        internal ldclasslibrary ClosedContext()
        {
            ldclasslibrary loLdcommon = Context();
            // gcConn keeps its closed connection, so the method sees a connection that exists but
            // is not open.
            loLdcommon.gcConn.Close();
            return loLdcommon;
        }

        internal void Execute(string tcSql, params object[] taValues)
        {
            using (OracleConnection loConn = new OracleConnection(gcConnectionstring))
            {
                loConn.Open();
                OracleCommand loCommand = new OracleCommand(tcSql, loConn);
                // Each value becomes an unnamed parameter, bound to the placeholders in order.
                loCommand.Parameters.AddRange(taValues.Select(toValue => new OracleParameter(null, toValue)).ToArray());
                loCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds one row to the table, its values bound by position.
        /// </summary>
        internal void Insert(string tcTable, params object[] taValues)
        {
            // Insert("T", "C1", 5) runs INSERT INTO T VALUES (:0,:1), so values must follow the
            // table's column order.
            Execute("INSERT INTO " + tcTable + " VALUES (" + string.Join(",", taValues.Select((toValue, lnIdx) => ":" + lnIdx)) + ")", taValues);
        }

        /// <summary>
        /// The first column of the query's rows, as text.
        /// </summary>
        internal string[] Values(string tcSql)
        {
            DataTable loTable = new DataTable();
            using (OracleConnection loConn = new OracleConnection(gcConnectionstring))
            {
                // The adapter opens and closes the connection itself.
                new OracleDataAdapter(tcSql, loConn).Fill(loTable);
            }
            // A null first column comes back as an empty string from Convert.ToString.
            return loTable.Rows.Cast<DataRow>().Select(loRow => Convert.ToString(loRow[0])).ToArray();
        }

        /// <summary>
        /// Writes the rows as the calling program does: DataTable.WriteXml with its schema.
        /// </summary>
        internal string Xml(string[] taColumns, params object[][] taRows)
        {
            DataTable loTable = new DataTable("Rows");
            foreach (string lcColumn in taColumns)
            {
                // Columns added by name alone hold strings, so every value is stored as text.
                loTable.Columns.Add(lcColumn);
            }
            foreach (object[] laRow in taRows)
            {
                loTable.Rows.Add(laRow);
            }
            // A new GUID name per call, so several files in one test never overwrite each other.
            string lcFile = Path.Combine(gcFolder, Guid.NewGuid() + ".xml");
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }
    }
}
