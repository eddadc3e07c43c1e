using System.Web.UI;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Container into which a block template (DefineBlock, IncludeInBlock) is instantiated and rendered.
    /// </summary>
    internal class Container : Control, INamingContainer
    {
    }
}
