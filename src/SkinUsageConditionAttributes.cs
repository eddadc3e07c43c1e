/*
 * Raw field record for one skin usage condition. It holds skin and profile keys together with
 * level, product, language and manufacturer keys, an IsDefault flag and a Guid string. RowID is
 * the primary key, and unset keys hold Int32.MinValue.
 */
namespace Quaretix.InShop.LayoutModule
{
    using System;
    using Quaretix.InShop.MicroCore;

    public class SkinUsageConditionAttributes : BaseAttributes
    {
        public int RowID = Int32.MinValue;
        public int IDLevel = Int32.MinValue;
        public int IDProduct = Int32.MinValue;
        public int IDLanguage = Int32.MinValue;
        public int IDManufacturer = Int32.MinValue;
        public int IDSkin = Int32.MinValue;
        public int IDProfile = Int32.MinValue;
        public Boolean IsDefault = false;
        public String Guid = String.Empty;

        public override int GetPrimaryKey()
        {
            return RowID;
        }

        public override void SetPrimaryKey(int Value)
        {
            RowID = Value;
        }
    }
}
