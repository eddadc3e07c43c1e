/*
 * Publishes the protected Schema-owned constructor of TemplateSetCollection, giving a template set
 * collection owned by a Schema.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateSetForSchemaCollection : TemplateSetCollection
    {
        public TemplateSetForSchemaCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner) : base(inpBussinessCore, inpName, Owner) { }
    }
}
