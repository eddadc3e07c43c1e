using System;
using System.Collections;
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Layout of one page: the templates by their usage type (position) and the schema paths.
    /// </summary>
    [Serializable]
    public class LayoutInfo
    {
        public Hashtable TemplatesPath = new Hashtable(StringComparer.OrdinalIgnoreCase);
        public string SchemaPath;
        public string OriginalSchemaPath;
        public bool LayoutIncluded = true;
        public BriefActionResult ActionResult;

        /// <summary>
        /// Sets the template for the usage type (position).
        /// </summary>
        public void UpdateTemplateByUsageType(string usageType, string path)
        {
            TemplatesPath[usageType] = path;
        }

        public void UpdateTemplateByUsageType(GlobalConstants.TemplatePosition position, string path)
        {
            UpdateTemplateByUsageType(position.ToString(), path);
        }
    }
}
