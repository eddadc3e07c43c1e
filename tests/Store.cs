using System;
using System.Data;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;

namespace Quaretix.InShop.LayoutModule.Tests
{
    /// <summary>Small data made in a test: tables of the object store filled row by row.</summary>
    public class Store
    {
        public readonly DBEngine DB = new DBEngine();
        public readonly BusinessCore Core;

        public Store() { Core = new BusinessCore(DB); }

        /// <summary>Adds a row; values come as "Column", value pairs.</summary>
        public Store Row(string table, params object[] pairs)
        {
            DataTable t = DB.Database.Tables[table] ?? DB.Database.Tables.Add(table);
            DataRow r = t.NewRow();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                string column = (string)pairs[i];
                if (!t.Columns.Contains(column)) t.Columns.Add(column, pairs[i + 1].GetType());
                r[column] = pairs[i + 1];
            }
            t.Rows.Add(r);
            return this;
        }
    }
}
