/*
 * Plain named collection of skins, built from a BusinessCore with no owner or filter.
 */
namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;
    public class SkinCollection : BasicCollection
    {
        public SkinCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }
    }
}
