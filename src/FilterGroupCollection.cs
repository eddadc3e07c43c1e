namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;

    /// <summary>
    /// Unlike FilterCollection, this has no constructor that binds an owner, so every instance
    /// needs only a core and name.
    /// </summary>
    public class FilterGroupCollection : BasicCollection
    {

        /// <summary>
        /// Creates a FilterGroupCollection
        /// </summary>
        /// <param name="inpBussinessCore">BusinessCore</param>
        /// <param name="inpName">Name</param>
        public FilterGroupCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
		{ 
		}

    }

}
