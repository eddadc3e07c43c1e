// Stand-in for the InShop engine: the stored procedures the LayoutModule calls, answered from the tables
// of the in-memory object store with the columns the module reads.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quaretix.InShop.DatabaseLayer
{
    public partial class DBEngine
    {
        protected static int Int(Dictionary<string, object> p, string name)
        {
            object v;
            return p.TryGetValue(name, out v) && v != null && v != DBNull.Value ? Convert.ToInt32(v) : Int32.MinValue;
        }

        /// <summary>spLoadTexts: (identifier, text) of each user text of the profile in the language, else in the default language.</summary>
        [Procedure("spLoadTexts")]
        DataTable LoadTexts(Dictionary<string, object> p)
        {
            int profile = Int(p, "intIDProfile"), language = Int(p, "intIDLanguage"), defLanguage = Int(p, "intIDDefLanguage");
            DataTable result = new DataTable();
            result.Columns.Add("UserTextIdentifier", typeof(string));
            result.Columns.Add("Text", typeof(string));
            List<DataRow> texts = Rows("UserLanguageText").ToList();
            foreach (DataRow ut in Rows("UserText"))
            {
                Func<int, DataRow> find = lang => texts.FirstOrDefault(t => ValueEquals(t["IDUserText"], ut["IDUserText"]) && ValueEquals(t["IDLanguage"], lang)
                    && ValueEquals(t["IDProfile"], profile));
                DataRow row = find(language) ?? find(defLanguage);
                if (row == null) continue;
                bool useUserText = row.Table.Columns.Contains("UseUserText") && row["UseUserText"] != DBNull.Value && (bool)ToType(row["UseUserText"], typeof(bool));
                object text = useUserText ? row["Text"] : (row.Table.Columns.Contains("DefaultText") ? row["DefaultText"] : DBNull.Value);
                result.Rows.Add(ut["UserTextIdentifier"], text);
            }
            return result;
        }
    }
}
