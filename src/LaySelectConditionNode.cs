/*
 * Models a node in a tree of select conditions. Each node stores an operator as Int16, its own key
 * and the key of its parent node. The parent link is kept both as IDSelectConditionNodeParent and
 * as a cached object, and SetProperty updates the two together. Child nodes and the conditions of
 * the node come from owner-bound collections that are created on first access with the node as
 * owner. The scalar getters call CheckAttributes before reading, and the setters pass through
 * SetAttrribute.
 */
using System;
using System.Web;

using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

using Quaretix.InShop.MicroCore;
using Quaretix.InShop.LayoutModule;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Raw field record for a node. Int32.MinValue in either ID field means no key, which is what
    /// the parent setter writes for a null parent.
    /// </summary>
    public class LaySelectConditionNodeAttributes : BaseAttributes
    {
        public int IDSelectConditionNode = Int32.MinValue;
        public Int16 Operator = 0;
        public int IDSelectConditionNodeParent = Int32.MinValue;

        public override int GetPrimaryKey()
        {
            return IDSelectConditionNode;
        }

        public override void SetPrimaryKey(int Value)
        {
            IDSelectConditionNode = Value;
        }
    }

    public class LaySelectConditionNode : BaseBusinessObject
    {
        LaySelectConditionNode _SelectConditionNodeParent;
        LaySelectConditionNodeCollection _SelectConditionNodes;
        Filter _Filter;
        LaySelectConditionCollection _SelectConditions;

        LaySelectConditionNodeAttributes _Attributes = new LaySelectConditionNodeAttributes();

        public LaySelectConditionNode(BusinessCore inBusinessCore, int PrimaryKey)
            : base(inBusinessCore, PrimaryKey)
        {
        }

        /// <summary>
        /// Creates a node without a BusinessCore. The bind operator enum is narrowed to Int16 to
        /// fit the stored Operator field.
        /// </summary>
        public LaySelectConditionNode(EnumBindOperator BindOperator)
        {
            _Attributes = new LaySelectConditionNodeAttributes();
            Operator = (Int16)BindOperator;
        }

        public LaySelectConditionNode(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        {
        }

        public LaySelectConditionNode(BusinessCore inBusinessCore)
            : base(inBusinessCore)
        {
        }

        protected override BaseAttributes Attributes
        {
            get
            {
                return _Attributes;
            }
        }
        

        public int IDSelectConditionNode
        {
            get
            {
                CheckAttributes("IDSelectConditionNode");
                return _Attributes.IDSelectConditionNode;
            }
            set
            {
                _Attributes.IDSelectConditionNode = SetAttrribute(ref _Attributes.IDSelectConditionNode, value);
            }
        }

        public Int16 Operator
        {
            get
            {
                CheckAttributes("Operator");
                return _Attributes.Operator;
            }
            set
            {
                _Attributes.Operator = SetAttrribute(ref _Attributes.Operator, value);
            }
        }

        public int IDSelectConditionNodeParent
        {
            get
            {
                CheckAttributes("IDSelectConditionNodeParent");
                return _Attributes.IDSelectConditionNodeParent;
            }
            set
            {
                _Attributes.IDSelectConditionNodeParent = SetAttrribute(ref _Attributes.IDSelectConditionNodeParent, value);
            }
        }

        public LaySelectConditionNode SelectConditionNodeParent
        {
            get
            {
                // Resolves the parent from IDSelectConditionNodeParent through GetPropertyValue
                // and keeps the result in the cache field.
                return _SelectConditionNodeParent = (LaySelectConditionNode)GetPropertyValue("SelectConditionNodeParent", _SelectConditionNodeParent, IDSelectConditionNodeParent);
            }
            set
            {
                // Takes the new parent key from the parent's IDSelectConditionNode, or
                // Int32.MinValue when the parent is cleared.
                _SelectConditionNodeParent = (LaySelectConditionNode)SetProperty(_SelectConditionNodeParent, value, ref _Attributes.IDSelectConditionNodeParent, value != null ? value.IDSelectConditionNode : Int32.MinValue);
            }
        }

        public LaySelectConditionNodeCollection SelectConditionNodes
        {
            get
            {
                // Child nodes come from a collection owned by this node. It is created once, on
                // first read, and then reused.
                if (_SelectConditionNodes == null) _SelectConditionNodes = new LaySelectConditionNodeForParentCollection(_BusinessCore, "LaySelectConditionNodeForParentCollection", this);
                return _SelectConditionNodes;
            }
        }

        public LaySelectConditionCollection SelectConditions
        {
            get
            {
                // Same lazy pattern as SelectConditionNodes, giving the conditions owned by this
                // node.
                if (_SelectConditions == null) _SelectConditions = new LaySelectConditionForParentCollection(_BusinessCore, "LaySelectConditionForParentCollection", this);
                return _SelectConditions;
            }
        }


    }
}
