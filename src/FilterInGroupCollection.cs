namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;

    /// <summary>
    /// Adds only the owner-bound constructor. The filters it holds follow from the owner group and
    /// the named config entry.
    /// </summary>
    public class FilterInGroupCollection : FilterCollection
    {
		/// <summary>
		/// Konstruktor kompozicni kolekce 
		/// </summary>
		/// <param name="inpBussinessCore">BusinessCore pro vazbu</param>
		/// <param name="inpName">Nazev dle SQL config file</param>
		/// <param name="Owner">Objekt nad kterym je kompozicni kolekce definovana</param>
		public FilterInGroupCollection(BusinessCore inpBussinessCore, string inpName, FilterGroup Owner)
			: base(inpBussinessCore, inpName, Owner)
		{ 
		}
    }
}
