/*
 * Declares a collection type that adds nothing to BasicCollection.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class ConfigParamCollection : BasicCollection
    {
    }
}
