/*
 * Holds the raw field values of three business objects. Integer fields start at int.MinValue,
 * strings start empty and flags start false. Each class overrides GetPrimaryKey and SetPrimaryKey
 * so that one integer field serves as the object's key. OrderCondition and PageIdentifier each
 * keep one of the first two classes as their private attribute store and read their properties
 * from it.
 */
using System;

using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    public class OrderConditionAttributes : BaseAttributes
    {
        /// <summary>
        /// Int32.MinValue marks an unset key or link. The OrderCondition.Filter setter writes it
        /// into FiltrID when the filter is cleared.
        /// </summary>
        public int OrderConditionID = int.MinValue;
        /// <summary>
        /// It is nullable, so the order type has an unset state besides true and false.
        /// </summary>
        public Nullable<bool> OrderType = null;
        public int Priority = int.MinValue;
        public int FiltrID = int.MinValue;
        public string Constraint = String.Empty;

        public override int GetPrimaryKey()
        {
            return OrderConditionID;
        }

        public override void SetPrimaryKey(int Value)
        {
            OrderConditionID = Value;
        }
    }       //OrderConditionAttributes



    public class PageIdentifierAttributes : BaseAttributes
    {
        public int IDPageIdentifier = int.MinValue;
        public String Name = String.Empty;
        public Int32 IDNativeModule = int.MinValue;
        public Boolean Default = false;
        public String Keyword = String.Empty;
        public String Description = String.Empty;


        public override int GetPrimaryKey()
        {
            return IDPageIdentifier;
        }

        public override void SetPrimaryKey(int Value)
        {
            IDPageIdentifier = Value;
        }
    }




    public class ProfileAttributes : ISObjectBaseAttributes
    {
        public Int32 IDProfile = Int32.MinValue;
        public Int32 DefaultLevelID = Int32.MinValue;
        public Int32 DefaultPriceListID = Int32.MinValue;
        public Boolean IsDefault = false;
        public Int32 IDDefaultDelivery = Int32.MinValue;
        public Int32 IDDefaultPayment = Int32.MinValue;
        public Int32 DefRecPriceListID = Int32.MinValue;
        public Int32 DefBuyingPriceListID = Int32.MinValue;


        public override int GetPrimaryKey()
        {
            return IDProfile;
        }

        public override void SetPrimaryKey(int Value)
        {
            IDProfile = Value;
        }
    }

}
