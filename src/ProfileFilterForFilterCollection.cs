using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
	/// <summary>
	/// Owner is typed as Filter here. Otherwise the class adds nothing and passes everything to the
	/// base constructor.
	/// </summary>
	public class ProfileFilterForFilterCollection: ProfileFilterCollection
	{
		/// <summary>
    /// Vytvoøí novou instanci této kolekce.
		/// </summary>
		/// <param name="inpBussinessCore">Business Core</param>
		/// <param name="inpName">Jméno kolekce</param>
		/// <param name="Owner">Vlastník kolekce</param>
    public ProfileFilterForFilterCollection(BusinessCore inpBussinessCore, string inpName, Filter Owner)
      : base(inpBussinessCore, inpName, Owner)
		{}
	}
}
