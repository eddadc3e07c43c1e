using Quaretix.InShop.BusinessLayer;
using Quaretix.Utils.Enum;

namespace Quaretix.InShop.LayoutModule
{
    public class ConfigParamValueCollection : BasicCollection
    {
    }
}
