// Stand-in for the InShop engine: the base of its business objects (object store on an in-memory DataSet).
// A business object is a row of the table named after its class; a column per field of its Attributes class.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Quaretix.InShop.BusinessLayer.BusinessConfig;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc.Exceptions;

namespace Quaretix.InShop.BusinessLayer
{
    /// <summary>Two states only: nothing to save or something to save (a new object too).</summary>
    public enum EnumSaveState { NoChanges = 0, Updated = 1, New = 1 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ExchangeAttrsAttribute : Attribute
    {
        public ExchangeAttrsAttribute(bool exchange) { Exchange = exchange; }
        public ExchangeAttrsAttribute(bool exchange, string name) : this(exchange) { Name = name; }
        public ExchangeAttrsAttribute(bool exchange, string name, string owner) : this(exchange, name) { Owner = owner; }
        public bool Exchange { get; private set; }
        public string Name { get; private set; }
        public string Owner { get; private set; }
    }

    public class BaseBusinessObjectList : List<BaseBusinessObject>
    {
        public BaseBusinessObjectList() { }
        public BaseBusinessObjectList(IEnumerable<BaseBusinessObject> items) : base(items) { }
    }

    public abstract class BaseBusinessObject
    {
        protected BusinessCore _BusinessCore;
        protected string _Prefix;
        protected ObjectData _ObjectData;
        protected bool _removeFromCacheDisabled;
        bool _Dirty;

        protected BaseBusinessObject() { _SaveState = EnumSaveState.New; }

        protected BaseBusinessObject(BusinessCore inBusinessCore) : this() { _BusinessCore = inBusinessCore; }

        protected BaseBusinessObject(BusinessCore inBusinessCore, int PrimaryKey) : this(inBusinessCore) { LoadByPrimaryKey(PrimaryKey); }

        protected BaseBusinessObject(BusinessCore inBusinessCore, ObjectData Data, string Property) : this(inBusinessCore) { Fill(Data.Row); }

        protected BaseBusinessObject(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects) : this(inBusinessCore)
        {
            LoadByForeignKeys(propertyInfos.Select(p => p.Name).ToArray(), KeyObjects.Cast<object>().ToArray());
        }

        protected BaseBusinessObject(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, object[] KeyObjects) : this(inBusinessCore)
        {
            LoadByForeignKeys(propertyInfos.Select(p => p.Name).ToArray(), KeyObjects);
        }

        protected virtual BaseAttributes Attributes { get { return null; } }

        public BusinessCore BusinessCore { get { return _BusinessCore; } }
        public int PrimaryKey { get { return Attributes.GetPrimaryKey(); } }
        public EnumSaveState _SaveState { get; set; }
        public int CollectionIndex { get; set; }
        internal DataRow Row { get { return _ObjectData == null ? null : _ObjectData.Row; } }

        #region store

        static readonly Dictionary<Type, FieldInfo> _PkFields = new Dictionary<Type, FieldInfo>();

        /// <summary>The field of an Attributes class that holds the primary key.</summary>
        internal static FieldInfo PkField(BaseAttributes attributes)
        {
            Type t = attributes.GetType();
            lock (_PkFields)
            {
                FieldInfo f;
                if (!_PkFields.TryGetValue(t, out f))
                {
                    BaseAttributes probe = (BaseAttributes)Activator.CreateInstance(t, true);
                    probe.SetPrimaryKey(-987654321);
                    f = t.GetFields(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.FieldType == typeof(int) && (int)x.GetValue(probe) == -987654321);
                    _PkFields[t] = f;
                }
                return f;
            }
        }

        internal string PkColumn { get { FieldInfo f = PkField(Attributes); return f == null ? null : f.Name; } }

        internal static IEnumerable<FieldInfo> Fields(BaseAttributes attributes)
        {
            return attributes.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>The table of this class, or of the nearest base class that has one.</summary>
        internal static DataTable TableOf(DBEngine db, Type type)
        {
            for (Type t = type; t != null && t != typeof(BaseBusinessObject) && t != typeof(ISObjectBase); t = t.BaseType)
                if (db.Database.Tables.Contains(t.Name)) return db.Database.Tables[t.Name];
            return null;
        }

        DataTable Table(bool create)
        {
            DataTable t = TableOf(_BusinessCore.DBEngineMod, GetType());
            if (t == null && create) t = _BusinessCore.DBEngineMod.Database.Tables.Add(GetType().Name);
            return t;
        }

        protected virtual void Fill(DataRow row)
        {
            if (row == null) throw new EdbItmNotExists(GetType().Name);
            foreach (FieldInfo f in Fields(Attributes))
                if (row.Table.Columns.Contains(f.Name) && row[f.Name] != DBNull.Value)
                    f.SetValue(Attributes, DBEngine.ToType(row[f.Name], f.FieldType));
            _ObjectData = new ObjectData { Row = row };
            _SaveState = EnumSaveState.NoChanges;
            _Dirty = false;
        }

        protected virtual void WriteRow(DataRow row)
        {
            foreach (FieldInfo f in Fields(Attributes)) SetCell(row, f.Name, f.GetValue(Attributes), f.FieldType);
        }

        internal static void SetCell(DataRow row, string column, object value, Type type)
        {
            if (!row.Table.Columns.Contains(column))
                row.Table.Columns.Add(column, Nullable.GetUnderlyingType(type) ?? type);
            bool empty = value == null || (value is int && (int)value == Int32.MinValue);
            row[column] = empty ? DBNull.Value : DBEngine.ToType(value, row.Table.Columns[column].DataType);
        }

        IEnumerable<DataRow> Rows()
        {
            DataTable t = Table(false);
            return t == null ? Enumerable.Empty<DataRow>() : t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted);
        }

        protected DataRow FindRow(string column, object value)
        {
            return Rows().FirstOrDefault(r => r.Table.Columns.Contains(column) && DBEngine.ValueEquals(r[column], value));
        }

        protected void LoadByPrimaryKey(int PrimaryKey)
        {
            DataRow row = FindRow(PkColumn, PrimaryKey);
            if (row == null) throw new EdbItmNotExists(GetType().Name + " " + PrimaryKey);
            Fill(row);
        }

        /// <summary>Column names come as field names (IDSchema) or as SQL columns (intIDSchema).</summary>
        internal static string ColumnName(string name)
        {
            return Regex.Replace(name, "^(int|str|bit|dat|dbl|flt|guid|byte|sht|lng)(?=[A-Z])", "");
        }

        protected void LoadByForeignKeys(string[] PropertyNames, object[] KeyObjects)
        {
            string[] columns = PropertyNames.Select(ColumnName).ToArray();
            object[] values = KeyObjects.Select(k => k is BaseBusinessObject ? ((BaseBusinessObject)k).PrimaryKey : k).ToArray();
            for (int i = 0; i < columns.Length; i++)
                if (KeyObjects[i] is BaseBusinessObject && Attributes.GetType().GetField(columns[i]) == null)
                    columns[i] = ((BaseBusinessObject)KeyObjects[i]).PkColumn;
            DataRow row = Rows().FirstOrDefault(r => columns.Select((c, i) => r.Table.Columns.Contains(c) && DBEngine.ValueEquals(r[c], values[i])).All(x => x));
            if (row == null) throw new EdbItmNotExists(GetType().Name + " " + string.Join(",", values));
            Fill(row);
        }

        protected BaseData AssignDataToMicroCore() { return new BaseData(); }

        protected SimpleProcedure GetProcedure(string name) { return new SimpleProcedure(GetType().Name + "_" + name); }

        public static string GetDataPrefix(ObjectData data) { return data.Row == null ? string.Empty : data.Row.Table.TableName + "_"; }

        protected void SetPrimaryKey(ObjectData data) { Fill(data.Row); }

        protected void SaveDataToCache(ObjectData data) { _ObjectData = data; }

        protected bool IsExistsPropertyObjectData(string property) { return Row != null && Row.Table.Columns.Contains(property); }

        protected string GetThisPropertyName() { return GetType().Name; }

        public static bool BusinessObjectIsNotNull(ObjectData data, Type type, BusinessCore core, string property)
        {
            return data != null && data.Row != null;
        }

        #endregion

        #region attributes and properties

        protected void CheckAttributes() { }

        protected void CheckAttributes(string propertyName) { }

        protected T SetAttrribute<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value)) _Dirty = true;
            return value;
        }

        protected T SetAttrribute<T>(ref T field, T value, string propertyName) { return SetAttrribute(ref field, value); }

        PropertyInfo Property(string name)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            throw new MissingMemberException(GetType().Name, name);
        }

        internal static BaseBusinessObject Create(Type type, BusinessCore core, int key)
        {
            return (BaseBusinessObject)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { core, key }, null);
        }

        /// <summary>Loads the related object of a property by its key.</summary>
        protected object GetPropertyValue(string propertyName, BaseBusinessObject current, int foreignKey)
        {
            if (current != null && (current.PrimaryKey == foreignKey || foreignKey == Int32.MinValue)) return current; // assigned before it had a key
            if (foreignKey == Int32.MinValue) return null;
            try { return Create(Property(propertyName).PropertyType, _BusinessCore, foreignKey); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        protected object SetProperty(BaseBusinessObject current, BaseBusinessObject value, ref int foreignKey, int newKey)
        {
            if (foreignKey != newKey) _Dirty = true;
            foreignKey = newKey;
            FieldInfo f = value == null ? null : Attributes.GetType().GetField(value.PkColumn ?? "");
            if (f != null && newKey == Int32.MinValue) _Unsaved[f] = value; // its key is taken when this object is saved
            return value;
        }

        /// <summary>Related objects set before they had a key, by the field of their key.</summary>
        readonly Dictionary<FieldInfo, BaseBusinessObject> _Unsaved = new Dictionary<FieldInfo, BaseBusinessObject>();

        void TakeKeysOfSavedRelated()
        {
            foreach (var u in _Unsaved.Where(u => (int)u.Key.GetValue(Attributes) == Int32.MinValue && u.Value.PrimaryKey != Int32.MinValue).ToList())
            {
                u.Key.SetValue(Attributes, u.Value.PrimaryKey);
                _Dirty = true;
            }
        }

        protected object SetProperty(BaseBusinessObject current, BaseBusinessObject value, ref int foreignKey, int newKey, string propertyName)
        {
            return SetProperty(current, value, ref foreignKey, newKey);
        }

        public object GetValue(string propertyName) { return Property(propertyName).GetValue(this, null); }

        public virtual void CopyTo(BaseBusinessObject target)
        {
            FieldInfo pk = PkField(Attributes);
            foreach (FieldInfo f in Fields(Attributes))
                if (f != pk && target.Attributes.GetType().GetField(f.Name) != null)
                    target.Attributes.GetType().GetField(f.Name).SetValue(target.Attributes, f.GetValue(Attributes));
            target._Dirty = true;
        }

        public bool Compare(object obj)
        {
            BaseBusinessObject other = obj as BaseBusinessObject;
            if (other == null || other.GetType() != GetType()) return false;
            return PrimaryKey == Int32.MinValue ? ReferenceEquals(this, other) : PrimaryKey == other.PrimaryKey;
        }

        #endregion

        #region saving

        protected virtual EnumSaveState GetPropertiesState()
        {
            return _Dirty || Row == null ? EnumSaveState.Updated : EnumSaveState.NoChanges;
        }

        public EnumSaveState GetTotalSaveState() { return GetPropertiesState(); }

        public EnumSaveState GetDataSaveState() { return GetPropertiesState(); }

        protected EnumSaveState WriteCollectionToSaveInfos(BasicCollection collection, string propertyName)
        {
            return collection != null && collection.HasChanges() ? EnumSaveState.Updated : EnumSaveState.NoChanges;
        }

        protected EnumSaveState WriteSinglePropertyToSaveInfos(BaseBusinessObject obj, string propertyName)
        {
            return obj == null ? EnumSaveState.NoChanges : obj.GetTotalSaveState();
        }

        internal bool IsChanged { get { return GetPropertiesState() != EnumSaveState.NoChanges; } }

        public void Save() { Save(false); }

        public void Save(bool CheckVersion)
        {
            if (_SignedAsDeleted) DeleteFromStore();
            else SaveAttrs(CheckVersion);
        }

        public Task SaveAsync(bool CheckVersion = false)
        {
            Save(CheckVersion);
            return Task.FromResult(0);
        }

        /// <summary>Writes the attributes to the row; a new object gets the next key.</summary>
        protected virtual void SaveAttrs(bool CheckVersion)
        {
            TakeKeysOfSavedRelated();
            DataTable t = Table(true);
            DataRow row = Row != null && Row.RowState != DataRowState.Deleted && Row.RowState != DataRowState.Detached ? Row : null;
            if (row == null)
            {
                string pk = PkColumn;
                if (!t.Columns.Contains(pk)) t.Columns.Add(pk, typeof(int));
                if (PrimaryKey == Int32.MinValue || PrimaryKey == 0) Attributes.SetPrimaryKey(_BusinessCore.DBEngineMod.NextKey(t, pk));
                row = t.NewRow();
                WriteRow(row);
                t.Rows.Add(row);
            }
            else WriteRow(row);
            _ObjectData = new ObjectData { Row = row };
            _SaveState = EnumSaveState.NoChanges;
            _Dirty = false;
        }

        protected virtual void Delete(bool ForceDelete)
        {
            if (Row != null && Row.RowState != DataRowState.Deleted) Row.Delete();
        }

        internal void DeleteFromStore() { Delete(true); }

        bool _SignedAsDeleted;

        /// <summary>Marks the object to be deleted by its next Save.</summary>
        public void SignedAsDeleted(bool ForceDelete) { _SignedAsDeleted = true; }

        internal void FillFrom(DataRow row) { Fill(row); }

        /// <summary>Gives an item of an owner's collection the owner's key, where its field is still empty.</summary>
        internal void SetForeignKey(BaseBusinessObject owner)
        {
            TakeKeysOfSavedRelated();
            FieldInfo f = Attributes.GetType().GetField(owner.PkColumn ?? "");
            if (f != null && f != PkField(Attributes) && f.FieldType == typeof(int) && ((int)f.GetValue(Attributes) == Int32.MinValue || (int)f.GetValue(Attributes) == 0))
            {
                f.SetValue(Attributes, owner.PrimaryKey);
                _Dirty = true;
            }
        }

        public virtual void DisableRemovingFromCache(bool onlyInternals) { _removeFromCacheDisabled = true; }

        public virtual void Refresh() { if (PrimaryKey != Int32.MinValue) LoadByPrimaryKey(PrimaryKey); }

        public virtual Task RefreshAsync() { Refresh(); return Task.FromResult(0); }

        /// <summary>Data exchange: the element's attributes named after fields set those fields.</summary>
        public virtual void LoadFromXml(XmlElement element, bool IsBind, DataExchangeConfig.ExchConfigItem exchConfigItem)
        {
            FieldInfo pk = PkField(Attributes);
            foreach (XmlAttribute a in element.Attributes)
            {
                FieldInfo f = Attributes.GetType().GetField(a.Name);
                if (f != null && f != pk) { f.SetValue(Attributes, DBEngine.ToType(a.Value, f.FieldType)); _Dirty = true; }
            }
        }

        #endregion
    }
}
