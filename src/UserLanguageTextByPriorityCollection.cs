using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Text Variants collection. Collection is exchanged
    /// </summary>
    public class UserLanguageTextByPriorityCollection : UserLanguageTextCollection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inpBussinessCore">Instance of BusinessCore</param>
        /// <param name="inpName">Collection name</param>
        public UserLanguageTextByPriorityCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {

        }
    }
}
