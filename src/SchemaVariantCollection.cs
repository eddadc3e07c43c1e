/*
 * Collection of schema variants, optionally owned by a Schema. Its indexer casts the result of
 * GetObject to SchemaVariant, so callers get typed items without casting.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
    public class SchemaVariantCollection : BasicCollection
    {

		#region Constructors

		public SchemaVariantCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName){}

		public SchemaVariantCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner) : base(inpBussinessCore, inpName, Owner){}

		public SchemaVariantCollection(BasicCollection ParentCollection) : base(ParentCollection){}
		#endregion

		#region Properties
		public SchemaVariant this[int index] 
		{
			get 
			{
				return (SchemaVariant) GetObject(index);
			}
		
		}
		#endregion
	}
}
