// Stand-in for the InShop engine: its dynamic SQL filters (DynSql). The engine turns them into SQL;
// the stand-in applies them to the rows of the in-memory object store.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Quaretix.InShop.BusinessLayer.BusinessConfig;
using Quaretix.InShop.DatabaseLayer;

namespace Quaretix.InShop.BusinessLayer.DynSql
{
    public enum EnumCompareOperator
    {
        Equal = 0, NotEqual = 1, GreaterEq = 2, LessOrEqual = 3, Greater = 4, Less = 5, Like = 6
    }

    public enum EnumBindOperator { AND, OR }

    public class WhereFilterValue
    {
        public WhereFilterValue(ConstraintDef constraint) { Constraint = constraint; }
        public ConstraintDef Constraint { get; private set; }
        public object Value { get; set; }
        public EnumCompareOperator CompareOperator { get; set; }

        public bool Matches(DataRow row)
        {
            string column = Constraint.ColumnIn(row.Table);
            if (column == null) throw new InvalidOperationException("The stand-in store cannot apply the constraint '" + Constraint.Name + "' to the table " + row.Table.TableName);
            object v = Value is BaseBusinessObject ? (object)((BaseBusinessObject)Value).PrimaryKey : Value;
            if (v is Enum) v = Convert.ToInt32(v);
            int c = DBEngine.Compare(row[column], v);
            switch (CompareOperator)
            {
                case EnumCompareOperator.NotEqual: return c != 0;
                case EnumCompareOperator.GreaterEq: return c >= 0;
                case EnumCompareOperator.LessOrEqual: return c <= 0;
                case EnumCompareOperator.Greater: return c > 0;
                case EnumCompareOperator.Less: return c < 0;
                case EnumCompareOperator.Like: return Convert.ToString(row[column]).IndexOf(Convert.ToString(v).Trim('%'), StringComparison.OrdinalIgnoreCase) >= 0;
                default: return c == 0;
            }
        }
    }

    public class FilterBindOperator
    {
        readonly List<WhereFilterValue> _Values = new List<WhereFilterValue>();

        public EnumBindOperator BindOperator { get; set; }
        public List<WhereFilterValue> Values { get { return _Values; } }

        public WhereFilterValue AddFilterValue(ConstraintDef constraint)
        {
            WhereFilterValue v = new WhereFilterValue(constraint);
            _Values.Add(v);
            return v;
        }

        public WhereFilterValue IsAppliedConstr(string constraintName, EnumCompareOperator compareOperator)
        {
            return _Values.FirstOrDefault(v => v.Constraint.Name.Equals(constraintName, StringComparison.OrdinalIgnoreCase) && v.CompareOperator == compareOperator);
        }

        public void RemoveFilterValue(WhereFilterValue value) { _Values.Remove(value); }

        public bool Matches(DataRow row)
        {
            if (_Values.Count == 0) return true;
            return BindOperator == EnumBindOperator.OR ? _Values.Any(v => v.Matches(row)) : _Values.All(v => v.Matches(row));
        }
    }

    public class Ordering
    {
        public Ordering(ConstraintDef constraint) { Constraint = constraint; }
        public ConstraintDef Constraint { get; private set; }
        public bool Descending { get; set; }
    }

    public class DynSql
    {
        readonly FilterBindOperator _FilterRoot = new FilterBindOperator();
        readonly List<Ordering> _Ordering = new List<Ordering>();

        public FilterBindOperator FilterRoot { get { return _FilterRoot; } }
        public List<Ordering> Ordering { get { return _Ordering; } }
        public bool ForCurrentLang { get; set; }

        public IEnumerable<DataRow> Apply(IEnumerable<DataRow> rows)
        {
            rows = rows.Where(_FilterRoot.Matches).ToList();
            foreach (Ordering o in _Ordering.AsEnumerable().Reverse())
            {
                Ordering order = o;
                rows = rows.OrderBy(r => r, Comparer<DataRow>.Create((a, b) =>
                {
                    string col = order.Constraint.ColumnIn(a.Table);
                    int c = col == null ? 0 : DBEngine.Compare(a[col], b[col] == DBNull.Value ? null : b[col]);
                    return order.Descending ? -c : c;
                })).ToList();
            }
            return rows;
        }
    }

    public class DynamicSql : DynSql { }
}
