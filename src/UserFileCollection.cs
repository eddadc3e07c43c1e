/*
 * Collection of user files; only a parameterless constructor, no behaviour beyond BasicCollection.
 */
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc;


namespace Quaretix.InShop.LayoutModule
{
    public class UserFileCollection:BasicCollection
    {
        public UserFileCollection() { }

    }
}
