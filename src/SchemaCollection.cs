/*
 * Collections of schemas, which can be unbound, owned by a Skin or owned by a TemplateSet. The
 * TemplateSet constructor is protected, so a template set's schemas are listed through
 * SchemaForTemplateSetCollection. The Skin-owned form can be built directly.
 */
namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;

    public class SchemaCollection : BasicCollection
    {
        public SchemaCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }

        public SchemaCollection(BusinessCore inpBussinessCore, string inpName, Skin Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }

        protected SchemaCollection(BusinessCore inpBussinessCore, string inpName, TemplateSet Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }
    }

    public class SchemaForTemplateSetCollection : SchemaCollection
    {
        public SchemaForTemplateSetCollection(BusinessCore inpBussinessCore, string inpName, TemplateSet Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }
    }
}
