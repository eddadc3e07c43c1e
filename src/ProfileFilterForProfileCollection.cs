using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
	/// <summary>
	/// Owner is typed as Profile here. Otherwise the class adds nothing and passes everything to
	/// the base constructor.
	/// </summary>
	public class ProfileFilterForProfileCollection: ProfileFilterCollection
	{
		/// <summary>
    /// Vytvoøí novou instanci této kolekce.
		/// </summary>
		/// <param name="inpBussinessCore">Business Core</param>
		/// <param name="inpName">Jméno kolekce</param>
		/// <param name="Owner">Vlastník kolekce</param>
    public ProfileFilterForProfileCollection(BusinessCore inpBussinessCore, string inpName, Profile Owner)
      : base(inpBussinessCore, inpName, Owner)
		{}
	}
}
