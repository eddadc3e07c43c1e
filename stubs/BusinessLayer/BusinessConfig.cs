// Stand-in for the InShop engine: its business configuration (constraints and procedures by name).
// A constraint is resolved to a column of the object store: the column of that name (or of the name it stands for), or "ID"+X for "XID".
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quaretix.InShop.BusinessLayer.BusinessConfig
{
    public class ConstraintDef
    {
        public ConstraintDef(string name) { Name = name; }
        public string Name { get; private set; }

        /// <summary>The constraints whose column has another name.</summary>
        static readonly Dictionary<string, string> _Columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "cssselector", "Selector" }, { "Ordering", "Priority" } };

        public string ColumnIn(DataTable table)
        {
            string name = _Columns.ContainsKey(Name) ? _Columns[Name] : Name;
            string[] candidates = name.EndsWith("ID") && name.Length > 2
                ? new[] { name, "ID" + name.Substring(0, name.Length - 2) }
                : new[] { name, "ID" + name };
            foreach (string c in candidates)
                if (table.Columns.Contains(c)) return table.Columns[c].ColumnName;
            string prefix = candidates[1];
            DataColumn col = table.Columns.Cast<DataColumn>().FirstOrDefault(x => x.ColumnName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return col == null ? null : col.ColumnName;
        }
    }

    public class SimpleProcedure
    {
        public SimpleProcedure(string sqlName) { SqlName = sqlName; }
        public string SqlName { get; private set; }
        public object MappedTables { get; set; }
    }

    public class BusinessConfiguration
    {
        public ConstraintDef GetConstraint(string name) { return new ConstraintDef(name); }
    }
}

namespace Quaretix.InShop.BusinessLayer.DataExchangeConfig
{
    public class ExchConfigItem
    {
        public string Name { get; set; }
    }
}
