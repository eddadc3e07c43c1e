/*
 * A collection of skin usage conditions that can be owned by a profile, a skin or a parent
 * collection. Only the skin-owned form narrows what it loads, keeping entries whose ProfileID
 * constraint is not 0. It also carries a SkinID value that callers set and read.
 */
namespace Quaretix.InShop.LayoutModule
{
	#region Using declarations

    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.BusinessLayer.BusinessConfig;
    using Quaretix.InShop.MicroCore;

    using Quaretix.InShop.BusinessLayer.DynSql;
	#endregion

    public class SkinUsageConditionCollection : BasicCollection
    {
        /// <summary>
        /// Starts at 0; within this class it is touched only by the SkinID property.
        /// </summary>
        private int _SkinID = 0;
        #region Constructors

        public SkinUsageConditionCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }

        public SkinUsageConditionCollection(BusinessCore inpBussinessCore, string inpName, Profile Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }

        public SkinUsageConditionCollection(BusinessCore inpBussinessCore, string inpName, Skin OwnerSkin)
            : base(inpBussinessCore, inpName, OwnerSkin)
        {
            // The same ProfileID != 0 condition goes into both the DynamicSql filter and the
            // ViewFilter, so both exclude a ProfileID of 0.
            WhereFilterValue wfValue;
            wfValue = ((FilterBindOperator)DynamicSql.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("ProfileID"));
            wfValue.Value = 0;
            wfValue.CompareOperator = EnumCompareOperator.NotEqual;

            wfValue = ((FilterBindOperator)ViewFilter.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("ProfileID"));
            wfValue.Value = 0;
            wfValue.CompareOperator = EnumCompareOperator.NotEqual;
        }

        public SkinUsageConditionCollection(BasicCollection ParentCollection)
            : base(ParentCollection)
        {
        }

        #endregion
        public int SkinID
        {
            get
            {
                return _SkinID;
            }
            set
            {
                _SkinID = value;
            }
        }
    }
}
