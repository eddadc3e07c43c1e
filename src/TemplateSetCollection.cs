/*
 * Collection of template sets, created standalone or owned by a Skin; the Schema-owned constructor
 * is protected, so only subclasses such as TemplateSetForSchemaCollection use it.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateSetCollection : BasicCollection 
    {
        public TemplateSetCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName) { }

        public TemplateSetCollection(BusinessCore inpBussinessCore, string inpName, Skin Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }

        protected TemplateSetCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner) : base(inpBussinessCore, inpName, Owner) { }
    }
}
