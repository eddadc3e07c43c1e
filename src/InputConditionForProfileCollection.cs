/*
 * Makes the protected owner constructor public so a collection can be tied to one profile.
 */
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	public class InputConditionForProfileCollection : InputConditionCollection
	{
		public InputConditionForProfileCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, string inpName, Profile Owner) : base(inpBussinessCore, inpName, Owner)
		{
		}
	}
}
