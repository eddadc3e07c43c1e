/*
 * Named collection of profiles; it adds nothing beyond what BasicCollection does with the core and
 * name.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
	/// <summary>
  /// Seznam profilù.
	/// </summary>
	public class ProfileCollection:BasicCollection
	{
    public ProfileCollection(BusinessCore inpBussinessCore, string inpName) :
        base(inpBussinessCore,inpName)
		{
		}
    
	}
}
