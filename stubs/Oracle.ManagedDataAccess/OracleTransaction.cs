// Part of the Oracle stand-in (see OracleConnection.cs): a local transaction on the connection,
// which every command on that connection joins until it is committed or rolled back.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection moConnection;
        private readonly SqliteTransaction moTransaction;

        internal OracleTransaction(OracleConnection toConnection, SqliteTransaction toTransaction)
        {
            moConnection = toConnection;
            moTransaction = toTransaction;
        }

        /// <summary>
        /// Reports SQLite's level, which is Serializable for a transaction begun without one, where
        /// ODP.NET reports ReadCommitted by default.
        /// </summary>
        public override IsolationLevel IsolationLevel => moTransaction.IsolationLevel;

        protected override DbConnection DbConnection => moConnection;

        public override void Commit()
        {
            moTransaction.Commit();
            End();
        }

        public override void Rollback()
        {
            moTransaction.Rollback();
            End();
        }

        protected override void Dispose(bool tlDisposing)
        {
            if (tlDisposing)
            {
                moTransaction.Dispose();
                End();
            }
            base.Dispose(tlDisposing);
        }

        private void End()
        {
            if (moConnection.moTransaction == moTransaction)
            {
                moConnection.moTransaction = null;
            }
        }
    }
}
