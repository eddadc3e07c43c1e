/*
 * An empty collection of layout languages built with the base default constructor.
 */
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	public class LayLanguageCollection : BasicCollection
	{
		public LayLanguageCollection() : base()
		{

		}
	}
}
