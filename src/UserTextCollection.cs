/*
 * Collection of text items that can find an item by its identifier, ignoring case. When the
 * business core runs for exchange, it adds a condition so that only rows whose ExchangeDisabled
 * constraint equals 0 are loaded. The constructor that takes a TextGroup owner is protected and is
 * used by the group-specific subclass.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// UserText collection
    /// </summary>
    public class UserTextCollection : BasicCollection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inpBussinessCore">Instance of BusinessCore</param>
        /// <param name="inpName">Collection name</param>
        public UserTextCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {

        }

        protected UserTextCollection(BusinessCore inpBussinessCore, string inpName, TextGroup Owner)
            : base(inpBussinessCore, inpName, Owner)
        { 
        }

        /// <summary>
        /// Creates sub-collection
        /// </summary>
        /// <param name="ParentCollection"></param>
        public UserTextCollection(BasicCollection ParentCollection)
            : base(ParentCollection)
        {
        }

        public new UserText this[int index]
        {
            get { return (UserText)GetObject(index); }
        }


        public UserText GetUserText(string TextIdentifier)
        {
            for (int i = 0; i < Count; i++)
            {
                // The comparison ignores case, so "Header" matches "HEADER". The first match is
                // returned, and null is returned when no item matches.
                if (String.Compare(this[i].UserTextIdentifier, TextIdentifier, true) == 0)
                    return this[i];
            }
            return null;
        }


        protected override void AddBasicConditions()
        {
            base.AddBasicConditions();
            if (_BusinessCore.ForExchange)
            {
                // The equal-to-zero condition is added to the dynamic SQL filter root here and
                // then added again to the ViewFilter root below.
                WhereFilterValue filterVal = _DynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("ExchangeDisabled"));
                filterVal.CompareOperator = EnumCompareOperator.Equal;
                filterVal.Value = 0;
                filterVal = ViewFilter.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("ExchangeDisabled"));
                filterVal.CompareOperator = EnumCompareOperator.Equal;
                filterVal.Value = 0;
            }
        }
    }
}
