namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;

    /// <summary>
    /// Any caller can create an unowned collection from a core and name, but only derived classes
    /// can use the protected constructor that binds the collection to a FilterGroup owner.
    /// </summary>
    public class FilterCollection : BasicCollection
    {

        /// <summary>
        /// Creates a FilterCollection
        /// </summary>
        /// <param name="inpBussinessCore">BusinessCore</param>
        /// <param name="inpName">Name</param>
		public FilterCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
		{ 
		}


		/// <summary>
		/// Konstruktor kompozicni kolekce 
		/// </summary>
		/// <param name="inpBussinessCore">BusinessCore pro vazbu</param>
		/// <param name="inpName">Nazev dle SQL config file</param>
		/// <param name="Owner">Objekt nad kterym je kompozicni kolekce definovana</param>
		protected FilterCollection(BusinessCore inpBussinessCore, string inpName, FilterGroup Owner)
			: base(inpBussinessCore, inpName, Owner)
		{ 
		}
    }
}
