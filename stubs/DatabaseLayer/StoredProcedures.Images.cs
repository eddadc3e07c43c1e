// Stand-in for the InShop engine: the stored procedure of the images of schemata that the LayoutModule calls,
// answered from the ImageUsageCondition table of the in-memory object store.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quaretix.InShop.DatabaseLayer
{
    public partial class DBEngine
    {
        /// <summary>sp_read_IsImageUsedByOtherIdentifier: the count of the image's usages other than the one of the identifier
        /// in the schema and language.</summary>
        [Procedure("sp_read_IsImageUsedByOtherIdentifier")]
        DataTable IsImageUsedByOtherIdentifier(Dictionary<string, object> p)
        {
            int image = Int(p, "intIDImage"), identifier = Int(p, "intIDImageIdentifier"), schema = Int(p, "intIDSchema"), language = Int(p, "intIDLanguage");
            DataTable result = new DataTable();
            result.Columns.Add("Count", typeof(int));
            result.Rows.Add(Rows("ImageUsageCondition").Count(u => ValueEquals(u["IDImage"], image)
                && !(ValueEquals(u["IDImageIdentifier"], identifier) && ValueEquals(u["IDSchema"], schema) && ValueEquals(u["IDLanguage"], language))));
            return result;
        }
    }
}
