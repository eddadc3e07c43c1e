// Stand-in for the InShop engine: its collections of business objects. A collection fills itself with the rows
// of its item type's table, narrowed by its owner's key, its DynamicSql and its view filter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.BusinessLayer
{
    public class BasicCollection : Modules.IInShopCollection
    {
        public delegate void AddCollectionCondition(DynSql.DynSql dynamicSql);

        protected BusinessCore _BusinessCore;
        protected DynamicSql _DynamicSql = new DynamicSql();
        readonly DynamicSql _ViewFilter = new DynamicSql();
        readonly BasicCollection _ParentCollection;
        readonly List<BaseBusinessObject> _Removed = new List<BaseBusinessObject>();
        readonly List<Func<BaseBusinessObject, bool>> _ItemFilters = new List<Func<BaseBusinessObject, bool>>();
        BaseBusinessObjectList _Items;
        bool _BasicConditionsAdded;

        public event AddCollectionCondition OnResetConditions;

        public BasicCollection() { }

        public BasicCollection(BusinessCore inBusinessCore, string inName)
        {
            _BusinessCore = inBusinessCore;
            Name = inName;
        }

        public BasicCollection(BusinessCore inBusinessCore, string inName, BaseBusinessObject inParent) : this(inBusinessCore, inName)
        {
            ParentObject = inParent;
        }

        /// <summary>A collection over the items of another one.</summary>
        public BasicCollection(BasicCollection ParentCollection) : this(ParentCollection._BusinessCore, ParentCollection.Name)
        {
            _ParentCollection = ParentCollection;
            ParentObject = ParentCollection.ParentObject;
        }

        public string Name { get; private set; }
        public object ParentObject { get; set; }
        public BusinessCore BusinessCore { get { return _BusinessCore; } }
        public DynamicSql DynamicSql { get { return _DynamicSql; } }
        public DynamicSql ViewFilter { get { return _ViewFilter; } }
        public bool ManuallyFilled { get; set; }
        public bool CacheEnabled { get; set; }
        public int PageSize { get; set; }
        public int CurrentIndex { get; set; }
        public object UsedQuery { get { return Name; } }

        #region filling

        static readonly Dictionary<Type, Type> _ItemTypes = new Dictionary<Type, Type>();

        /// <summary>The item type: the type of the typed indexer, or the business class named first (and longest) in the collection's name.</summary>
        public Type ItemType
        {
            get
            {
                Type ct = GetType();
                lock (_ItemTypes)
                {
                    Type it;
                    if (_ItemTypes.TryGetValue(ct, out it)) return it;
                    for (Type t = ct; t != typeof(BasicCollection) && it == null; t = t.BaseType)
                    {
                        PropertyInfo p = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(x => x.GetIndexParameters().Length == 1 && x.GetIndexParameters()[0].ParameterType == typeof(int) && typeof(BaseBusinessObject).IsAssignableFrom(x.PropertyType));
                        if (p != null) it = p.PropertyType;
                    }
                    if (it == null)
                        it = AppDomain.CurrentDomain.GetAssemblies()
                            .Where(a => a == typeof(BasicCollection).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(BasicCollection).Assembly.GetName().Name))
                            .SelectMany(a => a.GetTypes())
                            .Where(x => typeof(BaseBusinessObject).IsAssignableFrom(x) && !x.IsAbstract && ct.Name.Contains(x.Name))
                            .OrderBy(x => ct.Name.IndexOf(x.Name, StringComparison.Ordinal)).ThenByDescending(x => x.Name.Length).FirstOrDefault();
                    if (it == null) throw new InvalidOperationException("The stand-in store cannot tell the item type of " + ct.Name);
                    _ItemTypes[ct] = it;
                    return it;
                }
            }
        }

        protected virtual void AddBasicConditions() { }

        /// <summary>The column of the item's table that holds the owner's key.</summary>
        static string OwnerColumn(DataTable table, BaseBusinessObject owner, bool self)
        {
            string pk = owner.PkColumn;
            string[] candidates = { self ? null : pk, pk + "Parent", "IDParent" + owner.GetType().Name, "IDParent", "Parent" + pk, "IDOwner" };
            return candidates.FirstOrDefault(c => c != null && table.Columns.Contains(c));
        }

        protected BaseBusinessObjectList Items
        {
            get
            {
                if (_Items == null) Fill();
                return _Items;
            }
        }

        void Fill()
        {
            _Items = new BaseBusinessObjectList();
            if (ManuallyFilled) return;
            if (!_BasicConditionsAdded) { _BasicConditionsAdded = true; AddBasicConditions(); }
            if (OnResetConditions != null) OnResetConditions(_DynamicSql);
            IEnumerable<DataRow> rows;
            bool named = _ParentCollection == null && Name != null && DBEngine.Procedures.ContainsKey(Name);
            if (_ParentCollection != null)
                rows = _ParentCollection.Items.Select(i => i.Row).Where(r => r != null);
            else if (named)
                rows = NamedQueryRows(); // the engine's SQL of the collection's name, its filters as parameters
            else
            {
                DataTable t = BaseBusinessObject.TableOf(_BusinessCore.DBEngineMod, ItemType);
                if (t == null) return;
                rows = t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted);
                BaseBusinessObject owner = ParentObject as BaseBusinessObject;
                string column = owner == null ? null : OwnerColumn(t, owner, owner.GetType() == ItemType);
                if (column != null && !(owner.GetType() == ItemType && column == owner.PkColumn))
                {
                    int key = owner.PrimaryKey;
                    rows = rows.Where(r => DBEngine.ValueEquals(r[column], key));
                }
            }
            if (!named) rows = _ViewFilter.Apply(_DynamicSql.Apply(rows));
            foreach (DataRow row in rows)
            {
                BaseBusinessObject item = CreateItem(row);
                if (_ItemFilters.All(f => f(item))) { item.CollectionIndex = _Items.Count; _Items.Add(item); }
            }
        }

        /// <summary>The item rows whose keys the named query selects, given the owner's key, the active language
        /// (ForCurrentLang) and the filter values by constraint name.</summary>
        IEnumerable<DataRow> NamedQueryRows()
        {
            Dictionary<string, object> p = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            BaseBusinessObject owner = ParentObject as BaseBusinessObject;
            if (owner != null) p[owner.PkColumn] = owner.PrimaryKey;
            if (_DynamicSql.ForCurrentLang && _BusinessCore.ActiveLanguage != null) p["IDLanguage"] = _BusinessCore.ActiveLanguage.IDLanguage;
            foreach (WhereFilterValue v in _DynamicSql.FilterRoot.Values) p[v.Constraint.Name] = v.Value is BaseBusinessObject ? ((BaseBusinessObject)v.Value).PrimaryKey : v.Value;
            DataTable keys = _BusinessCore.DBEngineMod.Select(Name, p);
            DataTable t = BaseBusinessObject.TableOf(_BusinessCore.DBEngineMod, ItemType);
            string column = keys.Columns[0].ColumnName;
            return t == null ? Enumerable.Empty<DataRow>() : keys.Rows.Cast<DataRow>()
                .Select(k => t.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && DBEngine.ValueEquals(r[column], k[0]))).Where(r => r != null).ToList();
        }

        BaseBusinessObject CreateItem(DataRow row)
        {
            ConstructorInfo c = ItemType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(BusinessCore), typeof(ObjectData), typeof(string) }, null);
            try
            {
                if (c != null) return (BaseBusinessObject)c.Invoke(new object[] { _BusinessCore, new ObjectData { Row = row }, Name });
                BaseBusinessObject item = (BaseBusinessObject)Activator.CreateInstance(ItemType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { _BusinessCore }, null);
                item.FillFrom(row);
                return item;
            }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        #endregion

        #region items

        public int Count { get { return Items.Count; } }

        protected BaseBusinessObject GetObject(int index) { return Items[index]; }

        public BaseBusinessObject this[int index] { get { return GetObject(index); } }

        public object CurrentItem() { return Count > CurrentIndex ? GetObject(CurrentIndex) : null; }

        public BaseBusinessObjectList GetItems() { return Items; }

        public object GetView() { Fill(); return this; }

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }

        public void Add(BaseBusinessObject businessObject) { Add(businessObject, true); }

        public virtual void Add(BaseBusinessObject businessObject, bool checkValidity)
        {
            businessObject.CollectionIndex = Items.Count;
            Items.Add(businessObject);
        }

        public void Remove(int index) { RemoveAt(index); }

        public void RemoveAt(int index)
        {
            _Removed.Add(Items[index]);
            Items.RemoveAt(index);
        }

        public void Remove(BaseBusinessObject item)
        {
            if (Items.Remove(item)) _Removed.Add(item);
        }

        public void Remove(IEnumerable<BaseBusinessObject> items)
        {
            foreach (BaseBusinessObject item in items.ToList()) Remove(item);
        }

        public int IndexOf(int primaryKey) { return Items.FindIndex(i => i.PrimaryKey == primaryKey); }

        public void ClearItems()
        {
            _Removed.AddRange(Items);
            Items.Clear();
        }

        /// <summary>Reads the stored items again; items not yet saved (new or changed) stay in it.</summary>
        public void Refresh()
        {
            List<BaseBusinessObject> pending = _Items == null ? new List<BaseBusinessObject>() : _Items.Where(i => i.Row == null || i.IsChanged).ToList();
            _Items = null;
            foreach (BaseBusinessObject item in pending)
            {
                int index = Items.FindIndex(i => i.Row != null && i.Row == item.Row);
                if (index >= 0) Items[index] = item; else Items.Add(item);
                item.CollectionIndex = Items.IndexOf(item);
            }
        }

        public Task RefreshAsync() { Refresh(); return Task.FromResult(0); }

        public Task<int> GetCountAsync() { return Task.FromResult(Count); }

        public Task<object> GetObjectAsync(int index) { return Task.FromResult<object>(GetObject(index)); }

        internal bool HasChanges()
        {
            return _Removed.Count > 0 || (_Items != null && _Items.Any(i => i.IsChanged));
        }

        /// <summary>Deletes the removed items and saves the others, giving new ones the owner's key.</summary>
        public void SaveCollection(bool CheckVersion)
        {
            foreach (BaseBusinessObject item in _Removed) item.DeleteFromStore();
            _Removed.Clear();
            if (_Items == null) return;
            BaseBusinessObject owner = ParentObject as BaseBusinessObject;
            foreach (BaseBusinessObject item in _Items)
            {
                if (owner != null && owner.GetType() != item.GetType()) item.SetForeignKey(owner);
                if (item.IsChanged) item.Save(CheckVersion);
            }
        }

        public void DisableRemovingFromCache() { }

        public virtual bool CanBeCached() { return CacheEnabled; }

        protected virtual bool IsSpecialUniqueIDForExchange(string name, XmlNode node, ref object Value) { return false; }

        #endregion

        #region filter conditions

        /// <summary>A condition on the items that no column holds.</summary>
        protected void AddItemFilter(Func<BaseBusinessObject, bool> filter)
        {
            _ItemFilters.Add(filter);
            Refresh();
        }

        public void setFilterCondition(string constraint, object value) { setFilterCondition(constraint, value, EnumCompareOperator.Equal); }

        public void setFilterCondition(string constraint, object value, EnumCompareOperator compareOperator)
        {
            WhereFilterValue v = _DynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint(constraint));
            v.Value = value;
            v.CompareOperator = compareOperator;
            Refresh();
        }

        #endregion
    }
}
