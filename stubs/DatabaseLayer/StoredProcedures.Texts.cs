// Stand-in for the InShop engine: the SQL of the text collections whose rows come through a link table
// (UserTextInTextGroup) or the language texts (UserLanguageText). A collection of that name asks its query
// for the keys of its items, with its owner's key and its filter values as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quaretix.InShop.DatabaseLayer
{
    public partial class DBEngine
    {
        /// <summary>Runs a stored procedure or named query with parameters by name.</summary>
        public DataTable Select(string query, Dictionary<string, object> parameters)
        {
            return (DataTable)Procedures[query].Invoke(this, new object[] { parameters });
        }

        static DataTable Keys(string column, IEnumerable<object> keys)
        {
            DataTable result = new DataTable();
            result.Columns.Add(column, typeof(object));
            foreach (object k in keys.Distinct()) result.Rows.Add(k);
            return result;
        }

        IEnumerable<object> TextsInGroup(object group)
        {
            return Rows("UserTextInTextGroup").Where(r => ValueEquals(r["IDTextGroup"], group)).Select(r => r["IDUserText"]);
        }

        bool HasLanguageText(object text, object profile, object language)
        {
            return Rows("UserLanguageText").Any(r => ValueEquals(r["IDUserText"], text) && ValueEquals(r["IDProfile"], profile) && ValueEquals(r["IDLanguage"], language));
        }

        /// <summary>The user texts of a text group.</summary>
        [Procedure("AllUserTextForGroupCollection")]
        DataTable AllUserTextsForGroup(Dictionary<string, object> p)
        {
            return Keys("IDUserText", TextsInGroup(p["IDTextGroup"]));
        }

        /// <summary>The user texts of a text group that have a text for the profile and the language.</summary>
        [Procedure("UserTextForGroupCollection")]
        DataTable UserTextsForGroup(Dictionary<string, object> p)
        {
            return Keys("IDUserText", TextsInGroup(p["IDTextGroup"]).Where(t => HasLanguageText(t, p["IDProfile"], p["IDLanguage"])));
        }

        /// <summary>The user texts that have a text for the profile in the active language, in a text group of at most the priority.</summary>
        [Procedure("UserLanguageTextByPriorityCollection")]
        DataTable UserTextsByPriority(Dictionary<string, object> p)
        {
            int priority = Int(p, "TextGroupPriority");
            var groups = Rows("TextGroup").Where(g => Convert.ToInt32(g["Priority"]) <= priority).Select(g => g["IDTextGroup"]).ToList();
            var texts = Rows("UserTextInTextGroup").Where(r => groups.Any(g => ValueEquals(r["IDTextGroup"], g))).Select(r => r["IDUserText"]);
            return Keys("IDUserText", texts.Where(t => HasLanguageText(t, p["IDProfile"], p["IDLanguage"])));
        }

        /// <summary>The text groups that have no parent group.</summary>
        [Procedure("UngroupedTextGroupCollection")]
        DataTable TopLevelTextGroups(Dictionary<string, object> p)
        {
            return Keys("IDTextGroup", Rows("TextGroup").Where(g => !g.Table.Columns.Contains("IDParentTextGroup") || g["IDParentTextGroup"] == DBNull.Value).Select(g => g["IDTextGroup"]));
        }
    }
}
