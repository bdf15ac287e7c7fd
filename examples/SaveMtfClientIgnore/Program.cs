// Does the calling program's part for SaveMtfClientIgnore: opens an ldclasslibrary over the
// Oracle stand-in, calls the method and prints its result and gcErrormessage.
// Usage: SaveMtfClientIgnore <database file> <XML file> <dd/MM/yyyy> <firm number>
// A database file that does not exist is made from db/schema.sql.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Ageing;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

bool llNewdatabase = !File.Exists(args[0]);
OracleConnection loConn = new OracleConnection("Data Source=" + args[0]);
loConn.Open();
if (llNewdatabase)
{
    foreach (string lcStatement in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "schema.sql")).Split(';').Where(lcItem => lcItem.Trim().Length > 0))
    {
        new OracleCommand(lcStatement, loConn).ExecuteNonQuery();
    }
}
ldclasslibrary loLdcommon = new ldclasslibrary { gcConn = loConn, gcFirmnumber = args[3] };
string lcResult = new Ageingdetails().SaveMtfClientIgnore(loLdcommon, args[1], DateTime.ParseExact(args[2], "dd/MM/yyyy", CultureInfo.InvariantCulture));
Console.WriteLine("Result: " + (lcResult ?? "(null)"));
Console.WriteLine("gcErrormessage: " + loLdcommon.gcErrormessage);
