// Stand-in for the Oracle database and its ODP.NET client, which cannot run here. The connection
// string's Data Source is a SQLite database file; Microsoft.Data.Sqlite runs the SQL, and this
// class adds the Oracle functions that the library's SQL calls (TO_DATE, TO_CHAR, NVL, TRUNC)
// and the table DUAL.
// Dates are kept as text 'yyyy-MM-dd HH:mm:ss'; the session's date format is Oracle's default,
// 'DD-MON-RR'.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        internal const string DateText = "yyyy-MM-dd HH:mm:ss";
        private const string SessionDateFormat = "dd-MMM-yy";
        private SqliteConnection moConnection;
        internal SqliteTransaction moTransaction;

        public OracleConnection(string tcConnectionString)
        {
            ConnectionString = tcConnectionString;
        }

        public override string ConnectionString { get; set; }

        public override string DataSource => Convert.ToString(new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"]);

        public override string Database => string.Empty;

        public override string ServerVersion => moConnection.ServerVersion;

        public override ConnectionState State => moConnection?.State ?? ConnectionState.Closed;

        public override void Open()
        {
            moConnection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource }.ToString());
            moConnection.Open();
            moConnection.CreateFunction("TO_DATE", (object toValue, object toMask) => ToDate(toValue, toMask));
            moConnection.CreateFunction("TO_CHAR", (object toValue, object toMask) => ToChar(toValue, toMask));
            moConnection.CreateFunction("NVL", (object toValue, object toDefault) => IsNull(toValue) ? toDefault : toValue);
            moConnection.CreateFunction("TRUNC", (object toValue) => Trunc(toValue));
            // Oracle's one-row table.
            using (SqliteCommand loCommand = moConnection.CreateCommand())
            {
                loCommand.CommandText = "CREATE TEMP VIEW IF NOT EXISTS DUAL AS SELECT 'X' AS DUMMY";
                loCommand.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            moTransaction = null;
            moConnection?.Close();
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand(null, this);
        }

        public new OracleTransaction BeginTransaction()
        {
            return (OracleTransaction)base.BeginTransaction();
        }

        public override void ChangeDatabase(string tcDatabaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel tnIsolationLevel)
        {
            moTransaction = moConnection.BeginTransaction();
            return new OracleTransaction(this, moTransaction);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool tlDisposing)
        {
            if (tlDisposing)
            {
                moConnection?.Dispose();
            }
            base.Dispose(tlDisposing);
        }

        internal SqliteCommand CreateSqliteCommand()
        {
            SqliteCommand loCommand = moConnection.CreateCommand();
            loCommand.Transaction = moTransaction;
            return loCommand;
        }

        internal static string ToText(DateTime tdValue)
        {
            return tdValue.ToString(DateText, CultureInfo.InvariantCulture);
        }

        private static bool IsNull(object toValue)
        {
            return toValue == null || toValue is DBNull;
        }

        private static bool IsDate(object toValue, out DateTime tdValue)
        {
            tdValue = default;
            return toValue is string lcText && DateTime.TryParseExact(lcText, DateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out tdValue);
        }

        // Oracle's date mask elements used by the library's SQL, in .NET's custom format.
        private static string NetFormat(object toMask)
        {
            return Regex.Replace(Convert.ToString(toMask), "YYYY|HH24|MM|DD|MI|SS", loMatch => loMatch.Value.ToUpperInvariant() switch
            {
                "YYYY" => "yyyy",
                "HH24" => "HH",
                "MM" => "MM",
                "DD" => "dd",
                "MI" => "mm",
                _ => "ss"
            }, RegexOptions.IgnoreCase);
        }

        private static object ToDate(object toValue, object toMask)
        {
            if (IsNull(toValue))
            {
                return DBNull.Value;
            }
            // A date given to TO_DATE is first turned into text in the session's date format.
            string lcText = IsDate(toValue, out DateTime ldValue) ? ldValue.ToString(SessionDateFormat, CultureInfo.InvariantCulture).ToUpperInvariant() : Convert.ToString(toValue, CultureInfo.InvariantCulture);
            return ToText(ParseDate(lcText, Convert.ToString(toMask)));
        }

        // Reads the text by the mask as Oracle does: any punctuation stands for any other, MM also
        // takes a month's abbreviation, YYYY takes the digits given as the year itself (26 is the
        // year 26), and elements missing at the end are left at their start.
        private static DateTime ParseDate(string tcText, string tcMask)
        {
            MatchCollection laValues = Regex.Matches(tcText, "[0-9]+|[A-Za-z]+");
            MatchCollection laElements = Regex.Matches(tcMask.ToUpperInvariant(), "YYYY|HH24|MON|MM|DD|MI|SS");
            int[] laParts = { 1, 1, 1, 0, 0, 0 };
            for (int lnIdx = 0; lnIdx < laElements.Count && lnIdx < laValues.Count; lnIdx++)
            {
                string lcValue = laValues[lnIdx].Value;
                int lnValue = char.IsDigit(lcValue[0]) ? int.Parse(lcValue, CultureInfo.InvariantCulture) : DateTime.ParseExact(lcValue.Substring(0, 3), "MMM", CultureInfo.InvariantCulture).Month;
                laParts[laElements[lnIdx].Value switch { "YYYY" => 0, "MON" or "MM" => 1, "DD" => 2, "HH24" => 3, "MI" => 4, _ => 5 }] = lnValue;
            }
            return new DateTime(laParts[0], laParts[1], laParts[2], laParts[3], laParts[4], laParts[5]);
        }

        private static object ToChar(object toValue, object toMask)
        {
            if (IsNull(toValue))
            {
                return DBNull.Value;
            }
            if (!IsDate(toValue, out DateTime ldValue))
            {
                throw new FormatException("ORA-01722: invalid number");
            }
            return ldValue.ToString(NetFormat(toMask), CultureInfo.InvariantCulture);
        }

        private static object Trunc(object toValue)
        {
            if (IsNull(toValue))
            {
                return DBNull.Value;
            }
            return IsDate(toValue, out DateTime ldValue) ? ToText(ldValue.Date) : Math.Truncate(Convert.ToDouble(toValue, CultureInfo.InvariantCulture));
        }
    }
}
