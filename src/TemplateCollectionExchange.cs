/*
 * TemplateCollection subclass with no added members, offering only the constructor without an
 * owner.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateCollectionExchange : TemplateCollection
    {
        public TemplateCollectionExchange(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName) { }
    }
}
