using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// UserText collection for help collection
    /// </summary>
    public class UserTextCollectionForProfile : BasicCollection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inpBussinessCore">Instance of BusinessCore</param>
        /// <param name="inpName">Collection name</param>
        public UserTextCollectionForProfile(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {

        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inpBussinessCore">Instance of BusinessCore</param>
        /// <param name="inpName">Collection name</param>
        public UserTextCollectionForProfile(BusinessCore inpBussinessCore, string inpName, Profile Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }



        /// <summary>
        /// Creates sub-collection
        /// </summary>
        /// <param name="ParentCollection"></param>
        public UserTextCollectionForProfile(BasicCollection ParentCollection)
            : base(ParentCollection)
        {
        }




    }
}
