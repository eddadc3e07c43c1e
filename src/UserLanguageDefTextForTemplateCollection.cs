/*
 * Collection type whose three constructors forward to BasicCollection: a name alone, a name with a
 * UserLanguageText owner, or a parent collection. It adds no indexer or other members.
 */
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;


namespace Quaretix.InShop.LayoutModule
{
	#region UserLanguageDefTextForTemplateCollection
	public class UserLanguageDefTextForTemplateCollection : BasicCollection
	{

		public UserLanguageDefTextForTemplateCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName){}
			

		public UserLanguageDefTextForTemplateCollection(BusinessCore inpBussinessCore, string inpName, UserLanguageText Owner) : base(inpBussinessCore, inpName, Owner){}
			

		public UserLanguageDefTextForTemplateCollection(BasicCollection ParentCollection) : base(ParentCollection){}
	}
	#endregion

}
