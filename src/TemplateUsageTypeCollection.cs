/*
 * Collection of template usage types; the Template-owned constructor is protected, so only
 * subclasses such as TemplateUsageTypeForTemplateCollection tie one to a template.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateUsageTypeCollection : BasicCollection
    {
        public TemplateUsageTypeCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName) { }

        protected TemplateUsageTypeCollection(BusinessCore inpBussinessCore, string inpName, Template Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }
    }
}
