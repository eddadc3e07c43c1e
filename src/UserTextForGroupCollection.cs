using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// UserText collection for text group
    /// </summary>
    public class UserTextForGroupCollection : UserTextCollection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inpBussinessCore">Instance of BusinessCore</param>
        /// <param name="inpName">Collection name</param>
        public UserTextForGroupCollection(BusinessCore inpBussinessCore, string inpName, TextGroup Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }

        /// <summary>
        /// Creates sub-collection
        /// </summary>
        /// <param name="ParentCollection"></param>
        public UserTextForGroupCollection(BasicCollection ParentCollection)
            : base(ParentCollection)
        {
        }
    }
}
