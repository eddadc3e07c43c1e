/*
 * Collection of profile-filter links. The public constructor builds an unowned named collection,
 * while the protected ones bind it to an owning filter or profile for subclasses.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
	public class ProfileFilterCollection: BasicCollection
	{
    public ProfileFilterCollection(BusinessCore inpBussinessCore, string inpName)
      : base(inpBussinessCore, inpName)
      {	}

    protected ProfileFilterCollection(BusinessCore inpBussinessCore, string inpName, Filter Owner)
      : base(inpBussinessCore, inpName, Owner)
      {	}

    protected ProfileFilterCollection(BusinessCore inpBussinessCore, string inpName, Profile Owner)
      : base(inpBussinessCore, inpName, Owner)
      { }
  }
}
