// Part of the Oracle stand-in (see OracleConnection.cs): fills a DataTable from a select command.
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(OracleCommand toSelectCommand)
        {
            SelectCommand = toSelectCommand;
        }

        public OracleDataAdapter(string tcSelectCommandText, OracleConnection toConnection) : this(new OracleCommand(tcSelectCommandText, toConnection))
        {
        }

        public new OracleCommand SelectCommand
        {
            get => (OracleCommand)base.SelectCommand;
            set => base.SelectCommand = value;
        }
    }
}
