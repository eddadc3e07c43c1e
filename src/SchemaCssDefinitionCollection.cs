/*
 * Narrows a schema attribute collection to CSS definitions, and optionally to one CSS selector.
 * AddBasicConditions adds a Usage equals CSSDEFINITION condition to both the DynamicSql filter and
 * the ViewFilter. The Selector setter keeps a cssselector equality condition in both filters
 * matched to its value. IsSpecialUniqueIDForExchange supplies the fixed usage value when a usage
 * field is met during exchange.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    public class SchemaCssDefinitionCollection : SchemaAttributeCollection
    {
        /// <summary>
        /// Current selector. It starts empty, so no selector condition exists until a non-empty
        /// value is set.
        /// </summary>
        private string _selector = String.Empty;


        public SchemaCssDefinitionCollection(BusinessCore inpBussinessCore, string inpName)
        : base(inpBussinessCore, inpName)
        {
        }

        public SchemaCssDefinitionCollection(BusinessCore inpBussinessCore, string inpName, SchemaVariant Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
            
        }

        public SchemaCssDefinitionCollection(BasicCollection ParentCollection)
            : base(ParentCollection)
        {
        }

        protected override void AddBasicConditions()
        {
            // The base runs first so its conditions stay in place. The same usage condition is
            // then added to DynamicSql and to ViewFilter, so both filters select the same rows.
            base.AddBasicConditions();

            WhereFilterValue tmpWhereFilterValue = DynamicSql.FilterRoot.AddFilterValue(BusinessCore.Config.GetConstraint("Usage"));
            tmpWhereFilterValue.CompareOperator = EnumCompareOperator.Equal;
            tmpWhereFilterValue.Value = (short)SchemaAttributeUsage.CSSDEFINITION;

            tmpWhereFilterValue = ViewFilter.FilterRoot.AddFilterValue(BusinessCore.Config.GetConstraint("Usage"));
            tmpWhereFilterValue.CompareOperator = EnumCompareOperator.Equal;
            tmpWhereFilterValue.Value = (short)SchemaAttributeUsage.CSSDEFINITION;

        }

        public string Selector
        {
            get
            {
                return _selector;
            }
            set
            {
                // Assigning the current value does nothing, so repeated sets add no duplicate
                // conditions.
                if (value != _selector)
                {
                    _selector = value;
                    BusinessConfig.ConstraintDef tmpDef = BusinessCore.Config.GetConstraint("cssselector");
                    // Any existing selector condition is removed before a new one is added, so
                    // each filter holds at most one. Setting null or empty only removes it:
                    // setting "h1" and then "" leaves no selector condition.
                    WhereFilterValue tmpWhereFilterValue = DynamicSql.FilterRoot.IsAppliedConstr("cssselector", EnumCompareOperator.Equal);
                    if (tmpWhereFilterValue != null)
                    {
                        DynamicSql.FilterRoot.RemoveFilterValue(tmpWhereFilterValue);
                    }
                    if (!string.IsNullOrEmpty(_selector))
                    {
                        tmpWhereFilterValue = DynamicSql.FilterRoot.AddFilterValue(tmpDef);
                        tmpWhereFilterValue.Value = _selector;
                        tmpWhereFilterValue.CompareOperator = EnumCompareOperator.Equal;
                    }
                    // The view filter gets the same remove-then-add treatment, so it never
                    // disagrees with the SQL filter.
                    tmpWhereFilterValue = ViewFilter.FilterRoot.IsAppliedConstr("cssselector", EnumCompareOperator.Equal);
                    if (tmpWhereFilterValue != null)
                    {
                        ViewFilter.FilterRoot.RemoveFilterValue(tmpWhereFilterValue);
                    }
                    if (!string.IsNullOrEmpty(_selector))
                    {
                        tmpWhereFilterValue = ViewFilter.FilterRoot.AddFilterValue(tmpDef);
                        tmpWhereFilterValue.Value = _selector;
                        tmpWhereFilterValue.CompareOperator = EnumCompareOperator.Equal;
                    }
                }
            }
        }

        protected override bool IsSpecialUniqueIDForExchange(string name, System.Xml.XmlNode node, ref object Value)
        {
            // The name is compared in lower case, so "Usage" or "USAGE" also match. Any other name
            // falls through to the base.
            if (name.ToLower() == "usage")
            {
                Value = SchemaAttributeUsage.CSSDEFINITION;
                return true;
            }

            return base.IsSpecialUniqueIDForExchange(name, node, ref Value);
        }
    }
}
