// Part of the Oracle stand-in (see OracleConnection.cs): a bind value, its Oracle type and the
// collection of a command's parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Holds only four of ODP.NET's type names, so a type that this enum lacks cannot be named.
    /// </summary>
    public enum OracleDbType
    {
        Char,
        NChar,
        Varchar2,
        Double
    }

    public sealed class OracleParameter : DbParameter, IDisposable
    {
        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        public OracleParameter(string tcName, OracleDbType tnType) : this(tcName, tnType, ParameterDirection.Input)
        {
        }

        public OracleParameter(string tcName, OracleDbType tnType, ParameterDirection tnDirection)
        {
            ParameterName = tcName;
            OracleDbType = tnType;
            Direction = tnDirection;
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize, ParameterDirection tnDirection) : this(tcName, tnType, tnDirection)
        {
            Size = tnSize;
        }

        /// <summary>
        /// Set only by the constructors that take a type, and otherwise left at Char. It is never
        /// inferred from Value, never tied to DbType and never read when a command binds, unlike
        /// ODP.NET, which infers it from the value and keeps it in step with DbType.
        /// </summary>
        public OracleDbType OracleDbType { get; set; }

        public override DbType DbType { get; set; }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }

        public void Dispose()
        {
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> moItems = new List<OracleParameter>();

        public override int Count => moItems.Count;

        public override object SyncRoot => ((ICollection)moItems).SyncRoot;

        public OracleParameter Add(OracleParameter toParameter)
        {
            moItems.Add(toParameter);
            return toParameter;
        }

        public OracleParameter Add(string tcName, object toValue)
        {
            return Add(new OracleParameter(tcName, toValue));
        }

        public override int Add(object toValue)
        {
            Add((OracleParameter)toValue);
            return moItems.Count - 1;
        }

        public override void AddRange(Array taValues)
        {
            foreach (OracleParameter loParameter in taValues)
            {
                Add(loParameter);
            }
        }

        public override void Clear()
        {
            moItems.Clear();
        }

        public override bool Contains(object toValue)
        {
            return moItems.Contains(toValue as OracleParameter);
        }

        public override bool Contains(string tcName)
        {
            return IndexOf(tcName) >= 0;
        }

        public override void CopyTo(Array taTarget, int tnIndex)
        {
            ((ICollection)moItems).CopyTo(taTarget, tnIndex);
        }

        public override IEnumerator GetEnumerator()
        {
            return moItems.GetEnumerator();
        }

        public override int IndexOf(object toValue)
        {
            return moItems.IndexOf(toValue as OracleParameter);
        }

        public override int IndexOf(string tcName)
        {
            return moItems.FindIndex(loItem => string.Equals(loItem.ParameterName, tcName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int tnIndex, object toValue)
        {
            moItems.Insert(tnIndex, (OracleParameter)toValue);
        }

        public override void Remove(object toValue)
        {
            moItems.Remove(toValue as OracleParameter);
        }

        public override void RemoveAt(int tnIndex)
        {
            moItems.RemoveAt(tnIndex);
        }

        public override void RemoveAt(string tcName)
        {
            RemoveAt(IndexOf(tcName));
        }

        protected override DbParameter GetParameter(int tnIndex)
        {
            return moItems[tnIndex];
        }

        protected override DbParameter GetParameter(string tcName)
        {
            return moItems[IndexOf(tcName)];
        }

        protected override void SetParameter(int tnIndex, DbParameter toValue)
        {
            moItems[tnIndex] = (OracleParameter)toValue;
        }

        protected override void SetParameter(string tcName, DbParameter toValue)
        {
            SetParameter(IndexOf(tcName), toValue);
        }
    }
}
