/*
 * Holds a profile-filter link: its own key IDProfileFilter, used as the primary key, plus filter
 * and profile IDs, each unset at Int32.MinValue.
 */
using System;
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class ProfileFilterAttributes : Quaretix.InShop.MicroCore.BaseAttributes
    {
        public override int GetPrimaryKey()
        {
            return IDProfileFilter;
        }

        public override void SetPrimaryKey(Int32 Value)
        {
            this.IDProfileFilter = Value;
        }

        public int IDProfileFilter = Int32.MinValue;
        public int FiltrID = Int32.MinValue;
        public int IDProfile = Int32.MinValue;
    }

}
