/*
 * Plain collection of templates; the owner overload ties it to a TemplateSet, as
 * TemplateSet.Templates does.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateCollection : BasicCollection 
    {
        public TemplateCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName) { }

        public TemplateCollection(BusinessCore inpBussinessCore, string inpName, TemplateSet Owner)
            : base(inpBussinessCore, inpName, Owner) { }
    }
}
