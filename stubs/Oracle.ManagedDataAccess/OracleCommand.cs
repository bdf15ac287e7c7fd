// Part of the Oracle stand-in (see OracleConnection.cs). It does the Oracle part of running a
// command before SQLite sees it: :name binds (by name when BindByName is set, else by position),
// one run for each element when ArrayBindCount is set, the statements of a PL/SQL block
// BEGIN ...; ...; END; in order, a bare SYSDATE as the current date and time, a table named
// with its schema (FINSYS.TABLE) as the table itself, and FETCH FIRST n ROWS ONLY as a row limit.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private static readonly string[] gaTablekeywords = { "FROM", "JOIN", "INTO", "UPDATE", "TABLE" };

        public OracleCommand()
        {
        }

        public OracleCommand(string tcCommandText, OracleConnection toConnection)
        {
            CommandText = tcCommandText;
            Connection = toConnection;
        }

        public override string CommandText { get; set; }

        /// <summary>
        /// CommandTimeout is stored but never passed to SQLite, so no command is ever stopped for
        /// running long, unlike ODP.NET, which cancels a command that passes its timeout.
        /// </summary>
        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public bool BindByName { get; set; }

        public int ArrayBindCount { get; set; }

        public new OracleConnection Connection { get; set; }

        public new OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public new OracleTransaction Transaction { get; set; }

        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (OracleConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => Parameters;

        protected override DbTransaction DbTransaction
        {
            get => Transaction;
            set => Transaction = (OracleTransaction)value;
        }

        public override int ExecuteNonQuery()
        {
            int lnAffected = 0;
            for (int lnRow = 0; lnRow < Math.Max(ArrayBindCount, 1); lnRow++)
            {
                int lnPosition = 0;
                foreach (string lcStatement in Statements(CommandText))
                {
                    using (SqliteCommand loCommand = Translate(lcStatement, lnRow, ref lnPosition))
                    {
                        lnAffected += Math.Max(loCommand.ExecuteNonQuery(), 0);
                    }
                }
            }
            return lnAffected;
        }

        public override object ExecuteScalar()
        {
            int lnPosition = 0;
            using (SqliteCommand loCommand = Translate(CommandText, 0, ref lnPosition))
            {
                return loCommand.ExecuteScalar();
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior tnBehavior)
        {
            int lnPosition = 0;
            return Translate(CommandText, 0, ref lnPosition).ExecuteReader(tnBehavior);
        }

        public override void Prepare()
        {
        }

        public override void Cancel()
        {
            // Always throws in this stub, unlike ODP.NET, whose Cancel tries to stop a running
            // command.
            throw new NotSupportedException();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter(null, (object)null);
        }

        // A PL/SQL block gives its statements; any other text is one statement.
        private static IEnumerable<string> Statements(string tcText)
        {
            Match loBlock = Regex.Match(tcText.Trim(), @"^BEGIN\s(.*)\bEND\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!loBlock.Success)
            {
                return new[] { tcText };
            }
            List<string> laStatements = new List<string>();
            StringBuilder loStatement = new StringBuilder();
            bool llQuoted = false;
            foreach (char lcChar in loBlock.Groups[1].Value)
            {
                llQuoted ^= lcChar == '\'';
                if (lcChar == ';' && !llQuoted)
                {
                    laStatements.Add(loStatement.ToString());
                    loStatement.Clear();
                }
                else
                {
                    loStatement.Append(lcChar);
                }
            }
            laStatements.Add(loStatement.ToString());
            return laStatements.Where(lcStatement => lcStatement.Trim().Length > 0);
        }

        private SqliteCommand Translate(string tcStatement, int tnRow, ref int tnPosition)
        {
            SqliteCommand loCommand = Connection.CreateSqliteCommand();
            StringBuilder loText = new StringBuilder();
            string lcSysdate = "'" + OracleConnection.ToText(DateTime.Now) + "'";
            string lcPrevious = null;
            int lnIdx = 0;
            while (lnIdx < tcStatement.Length)
            {
                char lcChar = tcStatement[lnIdx];
                int lnStart = lnIdx;
                if (lcChar == '\'' || lcChar == '"' || string.CompareOrdinal(tcStatement, lnIdx, "--", 0, 2) == 0)
                {
                    // A literal, a quoted name or a comment is copied as it stands.
                    lnIdx = tcStatement.IndexOf(lcChar == '-' ? '\n' : lcChar, lnIdx + 1);
                    lnIdx = lnIdx < 0 ? tcStatement.Length : lnIdx + 1;
                    loText.Append(tcStatement, lnStart, lnIdx - lnStart);
                    lcPrevious = null;
                }
                else if (lcChar == ':' && lnIdx + 1 < tcStatement.Length && IsWordChar(tcStatement[lnIdx + 1]))
                {
                    lnIdx = WordEnd(tcStatement, lnIdx + 1);
                    string lcName = "@p" + loCommand.Parameters.Count;
                    loCommand.Parameters.AddWithValue(lcName, BindValue(tcStatement.Substring(lnStart + 1, lnIdx - lnStart - 1), tnRow, tnPosition++));
                    loText.Append(lcName);
                    lcPrevious = null;
                }
                else if (IsWordChar(lcChar))
                {
                    lnIdx = WordEnd(tcStatement, lnIdx);
                    string lcWord = tcStatement.Substring(lnStart, lnIdx - lnStart);
                    int lnNext = lnIdx;
                    while (lnNext < tcStatement.Length && char.IsWhiteSpace(tcStatement[lnNext]))
                    {
                        lnNext++;
                    }
                    if (lnNext < tcStatement.Length && tcStatement[lnNext] == '.' && lcPrevious != null && gaTablekeywords.Contains(lcPrevious.ToUpperInvariant()))
                    {
                        // The schema is dropped: the stand-in has one schema for all tables.
                        lnIdx = lnNext + 1;
                    }
                    else
                    {
                        loText.Append(lcWord.Equals("SYSDATE", StringComparison.OrdinalIgnoreCase) ? lcSysdate : lcWord);
                    }
                    lcPrevious = lcWord;
                }
                else
                {
                    loText.Append(lcChar);
                    lnIdx++;
                    if (!char.IsWhiteSpace(lcChar))
                    {
                        lcPrevious = null;
                    }
                }
            }
            // Oracle's row limit FETCH FIRST n ROWS ONLY is SQLite's LIMIT n.
            loCommand.CommandText = Regex.Replace(loText.ToString(), @"\bFETCH\s+FIRST\s+(\d+)\s+ROWS?\s+ONLY\b", "LIMIT $1", RegexOptions.IgnoreCase);
            return loCommand;
        }

        // The value of one placeholder for run tnRow: the parameter of that name, or the one at
        // that position, and its tnRow-th element under array binding.
        private object BindValue(string tcName, int tnRow, int tnPosition)
        {
            OracleParameter loParameter = BindByName
                ? Parameters.Cast<OracleParameter>().FirstOrDefault(loItem => string.Equals(loItem.ParameterName?.TrimStart(':'), tcName, StringComparison.OrdinalIgnoreCase))
                : Parameters.Cast<OracleParameter>().ElementAtOrDefault(tnPosition);
            if (loParameter == null)
            {
                // A missing bind is thrown as InvalidOperationException carrying the Oracle text,
                // where ODP.NET throws OracleException with error number 1008.
                throw new InvalidOperationException("ORA-01008: not all variables bound");
            }
            // Every parameter is read as input: one whose Direction is Output or ReturnValue is
            // bound with its current Value and gets nothing written back after the run, unlike
            // ODP.NET, which fills such parameters in.
            object loValue = loParameter.Value;
            if (ArrayBindCount > 0 && loValue is Array laValues)
            {
                loValue = laValues.GetValue(tnRow);
            }
            return loValue is DateTime ldValue ? OracleConnection.ToText(ldValue) : loValue ?? DBNull.Value;
        }

        private static bool IsWordChar(char tcChar)
        {
            return char.IsLetterOrDigit(tcChar) || tcChar == '_' || tcChar == '$' || tcChar == '#';
        }

        private static int WordEnd(string tcText, int tnIdx)
        {
            while (tnIdx < tcText.Length && IsWordChar(tcText[tnIdx]))
            {
                tnIdx++;
            }
            return tnIdx;
        }
    }
}
