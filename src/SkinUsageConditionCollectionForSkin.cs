/*
 * A skin usage condition collection with the same constructor shapes as
 * SkinUsageConditionCollection, except that its skin-owned constructor adds no ProfileID filter,
 * so entries with ProfileID 0 are not excluded here; it also has no SkinID value.
 */
namespace Quaretix.InShop.LayoutModule
{
	#region Using declarations

    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.BusinessLayer.BusinessConfig;
    using Quaretix.InShop.MicroCore;

    using Quaretix.InShop.BusinessLayer.DynSql;
	#endregion

    public class SkinUsageConditionCollectionForSkin : BasicCollection
    {
        #region Constructors

        public SkinUsageConditionCollectionForSkin(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }

        public SkinUsageConditionCollectionForSkin(BusinessCore inpBussinessCore, string inpName, Skin OwnerSkin)
            : base(inpBussinessCore, inpName, OwnerSkin)
        {
        }

        public SkinUsageConditionCollectionForSkin(BasicCollection ParentCollection)
            : base(ParentCollection)
        {
        }

        #endregion

    }
}
