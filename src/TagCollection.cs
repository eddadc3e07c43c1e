/*
 * Holds Tag objects loaded through the collection's query, and lets callers shape that query
 * before loading. OrderByPriority edits the ordering list of DynamicSql. Using and Priority each
 * keep one Equal filter value in both the DynamicSql and ViewFilter filter roots, adding, updating
 * or removing it as their value changes. Int32.MinValue is the "no filter" value for both and
 * their starting state. FindTag only searches the items already held and runs no query.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    public class TagCollection : BasicCollection
    {
        /// <summary>
        /// Mirrors whether the "Ordering" constraint was last switched on; the actual sorting lives
        /// in DynamicSql.Ordering.
        /// </summary>
        private bool _OrderByPriority = false;
        /// <summary>
        /// Int32.MinValue means no Using filter is applied; any other value is the value filtered
        /// on.
        /// </summary>
        private Int32 _Using = Int32.MinValue;
        private Int32 _Priority = Int32.MinValue;
        public TagCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName) { }

        public TagCollection(BusinessCore inpBussinessCore, string inpName, TagGroups Owner) : base(inpBussinessCore, inpName, Owner) { }

        public TagCollection(BasicCollection ParentCollection) : base(ParentCollection) { }

        public Tag this[int index]
        {
            get { return (Tag)GetObject(index); }
        }

        /// <summary>
        /// Linear, case-insensitive name match that returns the first hit, or null when none
        /// matches; a null TagID, or a tag whose Name is null, throws NullReferenceException from
        /// ToLower.
        /// </summary>
        public Tag FindTag(string TagID)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name.ToLower() == TagID.ToLower())
                    return this[i];
            }

            return null;
        }

        public Boolean OrderByPriority
        {
            get { return _OrderByPriority; }
            set
            {
                // Switching on clears every existing ordering first, so only the configured
                // "Ordering" constraint sorts the result.
                if (value)
                {
                    DynamicSql.Ordering.Clear();
                    DynamicSql.Ordering.Add(new Ordering(_BusinessCore.Config.GetConstraint("Ordering")));
                }
                else
                {
                    // Switching off removes only the first ordering whose constraint is named
                    // "ordering" in any letter case; orderings cleared when it was switched on are
                    // not put back.
                    int idx = -1;
                    for( int i = 0; i < DynamicSql.Ordering.Count; i++)
                    {
                        if (DynamicSql.Ordering[i].Constraint.Name.ToLower() == "ordering")
                        {
                            idx = i;
                            break;
                        }
                    }

                    if (idx > -1)
                        DynamicSql.Ordering.RemoveAt(idx); 
                }
                _OrderByPriority = value;
            }
        }
        public Int32 Using
        {
            get { return _Using; }
            set
            {
                // Assigning the current value does nothing, so repeated sets never add duplicate
                // filters.
                if (_Using != value)
                {
                    WhereFilterValue fv;
                    if (value != Int32.MinValue)
                    {
                        // An existing Equal filter on "Using" is reused rather than added again,
                        // so setting 3 and then 5 leaves one filter holding 5. The same step is
                        // repeated for ViewFilter so that both trees carry the same value.
                        if ((fv = ((FilterBindOperator)DynamicSql.FilterRoot).IsAppliedConstr("Using", EnumCompareOperator.Equal)) == null)
                            fv = ((FilterBindOperator)DynamicSql.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("Using"));
                        fv.CompareOperator = EnumCompareOperator.Equal;
                        fv.Value = value;

                        if ((fv = ((FilterBindOperator)ViewFilter.FilterRoot).IsAppliedConstr("Using", EnumCompareOperator.Equal)) == null)
                            fv = ((FilterBindOperator)ViewFilter.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("Using"));
                        fv.CompareOperator = EnumCompareOperator.Equal;
                        fv.Value = value;
                    }
                    else
                    {
                        // Int32.MinValue removes the filter from both trees where present,
                        // returning the collection to unfiltered.
                        if ((fv = ((FilterBindOperator)DynamicSql.FilterRoot).IsAppliedConstr("Using", EnumCompareOperator.Equal)) != null)
                            ((FilterBindOperator)DynamicSql.FilterRoot).RemoveFilterValue(fv);
                        if ((fv = ((FilterBindOperator)ViewFilter.FilterRoot).IsAppliedConstr("Using", EnumCompareOperator.Equal)) != null)
                            ((FilterBindOperator)ViewFilter.FilterRoot).RemoveFilterValue(fv);
                    }

                    _Using = value;
                }
            }
        }

        public Int32 Priority
        {
            get { return _Priority; }
            set
            {
                if (_Priority != value)
                {
                    WhereFilterValue fv;
                    if (value != Int32.MinValue)
                    {
                        // Works as Using does, but the filter it adds, updates or removes is the
                        // one built from the "Hidden" constraint.
                        if ((fv = ((FilterBindOperator)DynamicSql.FilterRoot).IsAppliedConstr("Hidden", EnumCompareOperator.Equal)) == null)
                            fv = ((FilterBindOperator)DynamicSql.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("Hidden"));
                        fv.CompareOperator = EnumCompareOperator.Equal;
                        fv.Value = value;

                        if ((fv = ((FilterBindOperator)ViewFilter.FilterRoot).IsAppliedConstr("Hidden", EnumCompareOperator.Equal)) == null)
                            fv = ((FilterBindOperator)ViewFilter.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("Hidden"));
                        fv.CompareOperator = EnumCompareOperator.Equal;
                        fv.Value = value;
                    }
                    else
                    {
                        if ((fv = ((FilterBindOperator)DynamicSql.FilterRoot).IsAppliedConstr("Hidden", EnumCompareOperator.Equal)) != null)
                            ((FilterBindOperator)DynamicSql.FilterRoot).RemoveFilterValue(fv);
                        if ((fv = ((FilterBindOperator)ViewFilter.FilterRoot).IsAppliedConstr("Hidden", EnumCompareOperator.Equal)) != null)
                            ((FilterBindOperator)ViewFilter.FilterRoot).RemoveFilterValue(fv);
                    }

                    _Priority = value;
                }
            }
        }
    }
}
