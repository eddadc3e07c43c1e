// Stand-in for the InShop engine: its DBEngine. In place of the engine's SQL Server database it holds
// one in-memory System.Data.DataSet, read from an XML data file; a table a business class, a column a field.
// Stored procedures and SQL texts that the LayoutModule names are answered from those tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Quaretix.InShop.DatabaseLayer
{
    public partial class DBEngine
    {
        public DataSet Database { get; private set; }

        /// <summary>Marks a method (Dictionary of parameters in, rows out) as the answer of a stored procedure or named SQL text.</summary>
        [AttributeUsage(AttributeTargets.Method)]
        protected class ProcedureAttribute : Attribute
        {
            public ProcedureAttribute(string name) { Name = name; }
            public string Name { get; private set; }
        }

        /// <summary>Answers of the stored procedures and named SQL texts: parameters in, rows out.</summary>
        public static readonly Dictionary<string, System.Reflection.MethodInfo> Procedures = typeof(DBEngine)
            .GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
            .Where(m => m.GetCustomAttributes(typeof(ProcedureAttribute), false).Length > 0)
            .ToDictionary(m => ((ProcedureAttribute)m.GetCustomAttributes(typeof(ProcedureAttribute), false)[0]).Name, StringComparer.OrdinalIgnoreCase);

        public DBEngine() : this(new DataSet("InShop")) { }

        public DBEngine(DataSet database) { Database = database; }

        public static DBEngine FromXml(string xmlFile)
        {
            DataSet ds = new DataSet("InShop");
            ds.ReadXml(xmlFile);
            return new DBEngine(ds);
        }

        public DataTable Table(string name)
        {
            return Database.Tables[name];
        }

        public IEnumerable<DataRow> Rows(string table)
        {
            DataTable t = Database.Tables[table];
            return t == null ? Enumerable.Empty<DataRow>() : t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted);
        }

        /// <summary>Errors the engine writes to its database log.</summary>
        public readonly List<string> ErrorLog = new List<string>();

        public void WriteError(Exception e, int code, string source, string message)
        {
            lock (ErrorLog) ErrorLog.Add(string.Format("{0} {1} {2}: {3}", code, source, message, e == null ? null : e.Message));
        }

        #region values

        public static object ToType(object value, Type type)
        {
            if (value == null || value == DBNull.Value) return null;
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(object) || t.IsInstanceOfType(value)) return value;
            string s = value as string;
            if (t == typeof(bool) && s != null) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum) return s != null ? Enum.Parse(t, s, true) : Enum.ToObject(t, value);
            if (t == typeof(Guid)) return new Guid(value.ToString());
            if (t == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        public static bool ValueEquals(object cell, object value)
        {
            return Compare(cell, value) == 0;
        }

        /// <summary>Compares a cell with a value in the value's type; null and DBNull come first.</summary>
        public static int Compare(object cell, object value)
        {
            bool cellNull = cell == null || cell == DBNull.Value, valueNull = value == null || value == DBNull.Value;
            if (cellNull || valueNull) return cellNull == valueNull ? 0 : (cellNull ? -1 : 1);
            object c;
            try { c = ToType(cell, value.GetType()); }
            catch (FormatException) { return string.Compare(cell.ToString(), value.ToString(), StringComparison.OrdinalIgnoreCase); }
            if (c is string) return string.Compare((string)c, (string)value, StringComparison.OrdinalIgnoreCase);
            return c is IComparable ? ((IComparable)c).CompareTo(value) : (c.Equals(value) ? 0 : 1);
        }

        public int NextKey(DataTable table, string column)
        {
            int max = 0;
            foreach (DataRow r in table.Rows)
                if (r.RowState != DataRowState.Deleted && r[column] != DBNull.Value) max = Math.Max(max, Convert.ToInt32(r[column], CultureInfo.InvariantCulture));
            return max + 1;
        }

        #endregion

        #region commands

        static Dictionary<string, object> Parameters(IEnumerable<DbParameter> pars)
        {
            Dictionary<string, object> d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (pars != null) foreach (DbParameter p in pars) d[p.ParameterName.TrimStart('@')] = p.Value;
            return d;
        }

        DataTable Run(string command, IEnumerable<DbParameter> pars)
        {
            System.Reflection.MethodInfo proc;
            if (Procedures.TryGetValue(command.Trim(), out proc)) return (DataTable)proc.Invoke(this, new object[] { Parameters(pars) });
            Match m = Regex.Match(command, @"^\s*SELECT\s+(\w+)\s+FROM\s+(\w+)\s+where\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) throw new NotSupportedException("The stand-in DBEngine does not know the command: " + command);
            // a plain "SELECT column FROM table where a = 1 AND b = 2"
            DataTable result = new DataTable();
            result.Columns.Add(m.Groups[1].Value, typeof(object));
            var conditions = Regex.Matches(m.Groups[3].Value, @"(\w+)\s*=\s*'?([^'\s]+)'?").Cast<Match>().ToList();
            foreach (DataRow r in Rows(m.Groups[2].Value))
                if (conditions.All(c => r.Table.Columns.Contains(c.Groups[1].Value) && ValueEquals(r[c.Groups[1].Value], c.Groups[2].Value)))
                    result.Rows.Add(r[m.Groups[1].Value]);
            return result;
        }

        public DbDataReader ExecuteReader(CommandType type, string command, params DbParameter[] pars)
        {
            return Run(command, pars).CreateDataReader();
        }

        public Task<DbDataReader> ExecuteReaderAsync(string name, CommandType type, string command, params DbParameter[] pars)
        {
            return Task.FromResult<DbDataReader>(Run(name, pars).CreateDataReader());
        }

        public object ExecuteScalar(CommandType type, string command, params DbParameter[] pars)
        {
            DataTable t = Run(command, pars);
            return t.Rows.Count == 0 ? null : t.Rows[0][0];
        }

        public Task<object> ExecuteScalarAsync(CommandType type, string command, params DbParameter[] pars)
        {
            return Task.FromResult(ExecuteScalar(type, command, pars));
        }

        #endregion
    }
}
