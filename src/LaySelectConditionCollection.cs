/*
 * Collections of LaySelectCondition objects. The base class can be built from a BusinessCore and a
 * name. Its owner-bound constructor is protected and is reached through
 * LaySelectConditionForParentCollection, which LaySelectConditionNode.SelectConditions creates
 * with itself as owner.
 */
namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;

    public class LaySelectConditionCollection : BasicCollection
    {
        public LaySelectConditionCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }

        protected LaySelectConditionCollection(BusinessCore inpBussinessCore, string inpName, LaySelectConditionNode Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }
    }

    public class LaySelectConditionForParentCollection : LaySelectConditionCollection
    {
        public LaySelectConditionForParentCollection(BusinessCore inpBussinessCore, string inpName, LaySelectConditionNode Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }
    }

}
