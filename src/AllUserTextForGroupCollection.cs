/*
 * Narrows a user-text collection for one text group by editing its inherited query objects.
 * OrderByPriority adds or removes a sort entry built from the configured "Ordering" constraint.
 * Priority keeps one equality filter on the configured "TextCategory" constraint in step across
 * DynamicSql and ViewFilter, and int.MinValue means no filter.
 */
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// kovoluce textu pro urcitou skupinu.
    /// </summary>
    public class AllUserTextForGroupCollection : UserTextCollection
    {
        /// <summary>
        /// Passes the owning text group to the base unchanged, so no ordering or category filter is
        /// set until the properties are assigned.
        /// </summary>
        public AllUserTextForGroupCollection(BusinessCore inpBussinessCore, string inpName, TextGroup Owner) : base(inpBussinessCore, inpName, Owner)
        {
        }

        public AllUserTextForGroupCollection(BasicCollection ParentCollection) : base(ParentCollection)
        {
        }

        /// <summary>
        /// seradit podle priority
        /// </summary>
        private bool _OrderByPriority = false;
        public bool OrderByPriority
        {
            get
            {
                return _OrderByPriority;
            }
            set
            {
                if (value)
                {
                    this.DynamicSql.Ordering.Clear();
                    // Clears every existing sort entry first, so after setting true the priority
                    // ordering is the only sort and any earlier sort is dropped.
                    this.DynamicSql.Ordering.Add(new Ordering(_BusinessCore.Config.GetConstraint("Ordering")));
                }
                else
                {
                    // Looks for the first entry whose constraint name equals "ordering" ignoring
                    // case. It stays -1 when none is found, so setting false then leaves the list
                    // untouched.
                    int orderingIndex = -1;
                    for (int i = 0; i < this.DynamicSql.Ordering.Count; i++)
                        if (this.DynamicSql.Ordering[i].Constraint.Name.ToLower() == "ordering")
                        {
                            orderingIndex = i;
                            break;
                        }
                    if (orderingIndex > -1) this.DynamicSql.Ordering.RemoveAt(orderingIndex);
                }
                _OrderByPriority = value;
            }
        }

        /// <summary>
        /// Podminky na prioritu
        /// </summary>
        int _Priority = int.MinValue;
        public int Priority
        {
            get
            {
                return _Priority;
            }
            set
            {
                // Assigning the current value again does nothing.
                if (_Priority != value)
                {
                    if (value != int.MinValue)
                    {
                        FilterBindOperator DSAnd = (FilterBindOperator)(DynamicSql.FilterRoot);
                        WhereFilterValue Where = DSAnd.IsAppliedConstr("TextCategory", EnumCompareOperator.Equal);
                        // An existing equality filter on TextCategory is reused when present and
                        // added only otherwise, so repeated assignments update one condition
                        // instead of stacking several.
                        if (Where == null) Where = DSAnd.AddFilterValue(_BusinessCore.Config.GetConstraint("TextCategory"));
                        Where.CompareOperator = EnumCompareOperator.Equal;
                        Where.Value = value;
                        // The same condition is written into ViewFilter too. Each FilterRoot is
                        // cast to FilterBindOperator, and the cast throws if the root is of
                        // another type.
                        DSAnd = (FilterBindOperator)(ViewFilter.FilterRoot);
                        Where = DSAnd.IsAppliedConstr("TextCategory", EnumCompareOperator.Equal);
                        if (Where == null) Where = DSAnd.AddFilterValue(_BusinessCore.Config.GetConstraint("TextCategory"));
                        Where.CompareOperator = EnumCompareOperator.Equal;
                        Where.Value = value;
                    }
                    else
                    {
                        // int.MinValue removes the equality condition from both filter trees
                        // wherever it is present, lifting the restriction.
                        FilterBindOperator DSAnd = (FilterBindOperator)(DynamicSql.FilterRoot);
                        WhereFilterValue Where = DSAnd.IsAppliedConstr("TextCategory", EnumCompareOperator.Equal);
                        if (Where != null) DSAnd.RemoveFilterValue(Where);
                        DSAnd = (FilterBindOperator)(ViewFilter.FilterRoot);
                        Where = DSAnd.IsAppliedConstr("TextCategory", EnumCompareOperator.Equal);
                        if (Where != null) DSAnd.RemoveFilterValue(Where);
                    }
                    _Priority = value;
                }
            }
        }
    }
}
