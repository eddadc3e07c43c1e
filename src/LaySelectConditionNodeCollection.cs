/*
 * Collections of LaySelectConditionNode objects. The constructor that binds a collection to an
 * owner node is protected, so owner-bound lists are created through
 * LaySelectConditionNodeForParentCollection. LaySelectConditionNode.SelectConditionNodes creates
 * one with itself as owner to hold its child nodes.
 */
namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;

    public class LaySelectConditionNodeCollection : BasicCollection
    {
        public LaySelectConditionNodeCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }

        protected LaySelectConditionNodeCollection(BusinessCore inpBussinessCore, string inpName, LaySelectConditionNode Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }
    }

    public class LaySelectConditionNodeForParentCollection : LaySelectConditionNodeCollection
    {
        public LaySelectConditionNodeForParentCollection(BusinessCore inpBussinessCore, string inpName, LaySelectConditionNode Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }
    }

}
