/*
 * Collection type for parameter values; it adds no members to BasicCollection.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class ConfigParamValueCollection : BasicCollection
    {
    }
}
