/*
 * Models one stored search condition: a constraint name, a string of possible values and a numeric
 * search operator, which can be attached to a condition node by foreign key.
 * LaySelectConditionAttributes holds the raw field values. LaySelectCondition exposes them as
 * properties whose getters call CheckAttributes first and whose setters go through SetAttrribute.
 * The node link is kept twice, as the IDSelectConditionNode key in the attributes and as a cached
 * LaySelectConditionNode object, and the SelectConditionNode setter updates both together.
 */
using System;
using System.Web;

using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using System.Data;

using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Plain field record behind LaySelectCondition. Int32.MinValue in an ID field marks that no
    /// key is set, and it is also the value the node setter writes when given null.
    /// </summary>
    public class LaySelectConditionAttributes : BaseAttributes
    {
        public int SelectConditionID = Int32.MinValue;
        public string PossibleValues = String.Empty;
        public int SearchOperator = 0;
        public string Constraint = String.Empty;
        public bool IsDynamicCondition = false;
        public int IDSelectConditionNode = Int32.MinValue;

        /// <summary>
        /// SelectConditionID is the primary key, so GetPrimaryKey and SetPrimaryKey read and write
        /// that field.
        /// </summary>
        public override int GetPrimaryKey()
        {
            return SelectConditionID;
        }

        public override void SetPrimaryKey(int Value)
        {
            SelectConditionID = Value;
        }
    }
    
    public class LaySelectCondition : BaseBusinessObject
    {
        LaySelectConditionNode _SelectConditionNode;
        LaySelectConditionAttributes _Attributes = new LaySelectConditionAttributes();

        public LaySelectCondition(BusinessCore inBusinessCore, int PrimaryKey)
            : base(inBusinessCore, PrimaryKey)
        {
        }

        /// <summary>
        /// Shorthand for the four-argument constructor with asParameter set to false.
        /// </summary>
        public LaySelectCondition(String strConstraint, String strPossibleValues, int intSearchOperator) : this(strConstraint, strPossibleValues, intSearchOperator, false)
        {}

        /// <summary>
        /// Builds a condition in memory without a BusinessCore. The values are assigned through the
        /// property setters, so each one passes through SetAttrribute.
        /// </summary>
        public LaySelectCondition(String strConstraint, String strPossibleValues, int intSearchOperator, bool asParameter)
        {
            Constraint = strConstraint;
            PossibleValues = strPossibleValues;
            SearchOperator = intSearchOperator;
            ValueAsParameter = asParameter;
        }

        public LaySelectCondition(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        {
        }

        public LaySelectCondition(BusinessCore inBusinessCore)
            : base(inBusinessCore)
        {
        }

        /// <summary>
        /// Returns the same instance the properties read and write, so the base class sees every
        /// change made through them.
        /// </summary>
        protected override BaseAttributes Attributes
        {
            get
            {
                return _Attributes;
            }
        }

        public int SelectConditionID
        {
            get
            {
                CheckAttributes("SelectConditionID");
                return _Attributes.SelectConditionID;
            }
        }

        public string PossibleValues
        {
            get
            {
                CheckAttributes("PossibleValues");
                return _Attributes.PossibleValues;
            }
            set
            {
                _Attributes.PossibleValues = SetAttrribute(ref _Attributes.PossibleValues, value);
            }
        }

        public int SearchOperator
        {
            get
            {
                CheckAttributes("SearchOperator");
                return _Attributes.SearchOperator;
            }
            set
            {
                _Attributes.SearchOperator = SetAttrribute(ref _Attributes.SearchOperator, value);
            }
        }

        public string Constraint
        {
            get
            {
                CheckAttributes("Constraint");
                return _Attributes.Constraint;
            }
            set
            {
                _Attributes.Constraint = SetAttrribute(ref _Attributes.Constraint, value);
            }
        }

        public bool IsDynamicCondition
        {
            get
            {
                CheckAttributes("IsDynamicCondition");
                return _Attributes.IsDynamicCondition;
            }
            set
            {
                _Attributes.IsDynamicCondition = SetAttrribute(ref _Attributes.IsDynamicCondition, value);
            }
        }

        public int IDSelectConditionNode
        {
            get
            {
                CheckAttributes("IDSelectConditonNode");
                return _Attributes.IDSelectConditionNode;
            }
            set
            {
                _Attributes.IDSelectConditionNode = SetAttrribute(ref _Attributes.IDSelectConditionNode, value);
            }
        }

        public LaySelectConditionNode SelectConditionNode
        {
            get
            {
                // Hands the cached node and the current IDSelectConditionNode to GetPropertyValue
                // and stores whatever it returns back into the cache field.
                return _SelectConditionNode = (LaySelectConditionNode)GetPropertyValue("SelectConditionNode", _SelectConditionNode, IDSelectConditionNode);
            }
            set
            {
                // SetProperty gets the attribute field by reference together with the new key, so
                // the key and the cached object change in one step. The key is the node's
                // IDSelectConditionNode, or Int32.MinValue for null.
                _SelectConditionNode = (LaySelectConditionNode)SetProperty(_SelectConditionNode, value, ref _Attributes.IDSelectConditionNode, value != null ? value.IDSelectConditionNode : Int32.MinValue);
            }
        }

        /// <summary>
        /// Auto-property held on the object itself, outside LaySelectConditionAttributes, so it
        /// bypasses CheckAttributes and SetAttrribute.
        /// </summary>
        public bool ValueAsParameter
        {
            get;
            set;
        }
    }
}
