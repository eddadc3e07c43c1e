// Stand-in for the InShop engine: its business configuration (constraints and procedures by name).
// A constraint is resolved to a column of the object store: the column of that name, or "ID"+X for "XID".
using System;
using System.Data;
using System.Linq;

namespace Quaretix.InShop.BusinessLayer.BusinessConfig
{
    public class ConstraintDef
    {
        public ConstraintDef(string name) { Name = name; }
        public string Name { get; private set; }

        public string ColumnIn(DataTable table)
        {
            string[] candidates = Name.EndsWith("ID") && Name.Length > 2
                ? new[] { Name, "ID" + Name.Substring(0, Name.Length - 2) }
                : new[] { Name, "ID" + Name };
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
