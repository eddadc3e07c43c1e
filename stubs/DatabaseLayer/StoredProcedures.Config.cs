// Stand-in for the InShop engine: the stored procedures of config values and the tag groups' change-log query,
// answered from the Tag, TagProperties, TagPropertiesValues, TagPropertiesDefValueForTemplate, TagPropertyLangValue
// and TagPropertiesChangeLog tables of the in-memory object store, with the columns the LayoutModule reads.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quaretix.InShop.DatabaseLayer
{
    public partial class DBEngine
    {
        static object Cell(DataRow row, string column)
        {
            return row != null && row.Table.Columns.Contains(column) ? row[column] : DBNull.Value;
        }

        DataRow First(string table, params object[] columnValues)
        {
            return Rows(table).FirstOrDefault(r => Enumerable.Range(0, columnValues.Length / 2)
                .All(i => r.Table.Columns.Contains((string)columnValues[2 * i]) && ValueEquals(r[(string)columnValues[2 * i]], columnValues[2 * i + 1])));
        }

        /// <summary>sp_read_ConfigValues: each tag property with its value for the profile and its default, support and
        /// possible values for the template set (columns 5, 6, 7 are read by position as well).</summary>
        [Procedure("sp_read_ConfigValues")]
        DataTable ReadConfigValues(Dictionary<string, object> p)
        {
            int profile = Int(p, "intIDProfile"), templateSet = Int(p, "intIDTemplateSet");
            DataTable result = new DataTable();
            foreach (string c in new[] { "Tag_Name", "TagProperty_Name", "TagProperty_Type", "TagProperty_DefaultValue", "TagProperty_ID",
                "TagProperty_Value", "DefValueForTemplate_strDefaultValue", "DefValueForTemplate_bitIsSupported", "DefValueForTemplate_strPossibleValues" })
                result.Columns.Add(c, typeof(object));
            foreach (DataRow tp in Rows("TagProperties"))
            {
                DataRow tag = First("Tag", "IDTag", tp["IDTag"]);
                if (tag == null) continue;
                DataRow value = First("TagPropertiesValues", "IDTagProperties", tp["IDTagProperties"], "IDProfile", profile);
                DataRow def = First("TagPropertiesDefValueForTemplate", "IDTagProperties", tp["IDTagProperties"], "IDTemplateSet", templateSet);
                result.Rows.Add(tag["Name"], tp["Name"], Cell(tp, "Type"), Cell(tp, "DefaultValue"), tp["IDTagProperties"],
                    Cell(value, "Value"), Cell(def, "DefaultValue"), Cell(def, "IsSupported"), Cell(def, "PossibleValues"));
            }
            return result;
        }

        /// <summary>sp_read_ConfigLangValues: the language values of tag properties for the profile and the language.</summary>
        [Procedure("sp_read_ConfigLangValues")]
        DataTable ReadConfigLangValues(Dictionary<string, object> p)
        {
            int profile = Int(p, "intIDProfile"), language = Int(p, "intIDLanguage");
            DataTable result = new DataTable();
            foreach (string c in new[] { "Tag_Name", "TagProperty_Name", "TagProperty_Type", "TagProperty_Value" })
                result.Columns.Add(c, typeof(object));
            foreach (DataRow lv in Rows("TagPropertyLangValue").Where(r => ValueEquals(r["IDProfile"], profile) && ValueEquals(r["IDLanguage"], language)))
            {
                DataRow tp = First("TagProperties", "IDTagProperties", lv["IDTagProperties"]);
                DataRow tag = tp == null ? null : First("Tag", "IDTag", tp["IDTag"]);
                if (tag != null) result.Rows.Add(tag["Name"], tp["Name"], Cell(tp, "Type"), Cell(lv, "Value"));
            }
            return result;
        }

        /// <summary>The change log of a tag group's properties, newest first (top 200), under the columns of the module's
        /// SQL text (the store's columns are the same names without the type prefix).</summary>
        [Procedure("ReadTagGroupsChangesLogAsync")]
        DataTable ReadTagGroupsChangesLog(Dictionary<string, object> p)
        {
            int idGroup = Int(p, "intIDTagGroups");
            DataTable result = new DataTable();
            string[] log = { "intIDRow", "datChangedOn", "intChangeType", "intIDAccount", "strPrevValue", "strNewValue", "intSourceType", "strPCName", "strPCUser", "bitInExchange" };
            result.Columns.Add("strName", typeof(object));
            result.Columns.Add("KeyName", typeof(object));
            foreach (string c in log) result.Columns.Add(c, typeof(object));
            var rows = from tag in Rows("Tag").Where(r => ValueEquals(r["IDTagGroups"], idGroup))
                       from tp in Rows("TagProperties").Where(r => ValueEquals(r["IDTag"], tag["IDTag"]))
                       from ch in Rows("TagPropertiesChangeLog").Where(r => ValueEquals(r["IDTagProperties"], tp["IDTagProperties"]))
                       orderby Convert.ToInt32(ch["IDRow"]) descending
                       select new object[] { tag["Name"], tp["Name"] }.Concat(log.Select(c => Cell(ch, c.Substring(3)))).ToArray();
            foreach (object[] r in rows.Take(200)) result.Rows.Add(r);
            return result;
        }
    }
}
