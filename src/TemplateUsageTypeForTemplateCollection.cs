/*
 * Makes the protected Template-owned constructor public, giving a collection of usage types owned
 * by one Template.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateUsageTypeForTemplateCollection : TemplateUsageTypeCollection
    {
        public TemplateUsageTypeForTemplateCollection(BusinessCore inpBussinessCore, string inpName, Template Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }
    }
}
