/*
 * Collects input conditions; the constructor that takes a Profile owner is protected, so only
 * derived collections can bind the list to a profile.
 */
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	public class InputConditionCollection : BasicCollection
	{
		public InputConditionCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName)
		{
		}
		
		protected InputConditionCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, string inpName, Profile Owner) : base(inpBussinessCore, inpName ,Owner)
		{
		}

		public InputConditionCollection(Quaretix.InShop.BusinessLayer.BasicCollection ParentCollection) : base(ParentCollection)
		{
		}
	}
}
