using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{}
