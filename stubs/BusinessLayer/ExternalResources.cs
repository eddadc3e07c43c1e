// Stand-in for the InShop engine: its register of external resources (URLs a page loads) and their usages,
// kept as rows of the object store, for the CSP checks and headers of the LayoutModule.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.BusinessLayer
{
    public enum ISObjectTypeEnum { OTTagPropertiesView = 7001, OTUserText = 5010 }

    public class SelectedProductPart
    {
        public Product Product { get; set; }
    }

    public class ExternalResourceAttributes : BaseAttributes
    {
        public int IDExternalResource = Int32.MinValue;
        public int IDParentResource = Int32.MinValue;
        public string Url = string.Empty;
        public int ResourceType = 0;
        public int UrlType = 0;
        public int Allowance = (int)ExternalResource.EnumAllowance.AUTO;
        public bool Protected = false;
        public DateTime LastUsedOn = DateTime.Today;
        public override int GetPrimaryKey() { return IDExternalResource; }
        public override void SetPrimaryKey(int Value) { IDExternalResource = Value; }
    }

    public class ExternalResource : BaseBusinessObject
    {
        public enum EnumResourceType
        {
            ercJavascriptFile = 1, ercStylesheetFile = 2, ercImageFile = 3, ercFontFile = 4,
            ercIFrameSource = 5, ercVideoFile = 6, ercConnect = 7, ercWorker = 8, ercFormAction = 9,
            CLASS = 10, RESTYPE_STYLE_ATTR = 11
        }
        public enum EnumUrlType { ercURLTypeFullUrl = 0, ercURLTypeResource = 1, ercURLTypePath = 2, ercURLTypeHost = 3, DOMAIN = 4, STAR_DOMAIN = 5 }
        public enum EnumUsageType { UserTextHtml = 1, TagPropertyHtml = 2, CustomPageHtml = 3, ADVERTISING = 4 }
        public enum EnumAllowance { AUTO = 0, ALLOWED = 1, DISABLED = 2, SUSPICIOUS = 3 }

        readonly ExternalResourceAttributes _Attributes = new ExternalResourceAttributes();
        ExternalResource _ParentResource;

        public ExternalResource(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public ExternalResource(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }

        public ExternalResource(BusinessCore core, string url, EnumResourceType resourceType, EnumUrlType urlType, bool isNew) : base(core)
        {
            _Attributes.Url = url;
            _Attributes.ResourceType = (int)resourceType;
            _Attributes.UrlType = (int)urlType;
        }

        protected override BaseAttributes Attributes { get { return _Attributes; } }

        public long IDExternalResource { get { return _Attributes.IDExternalResource; } }
        public string Url { get { return _Attributes.Url; } }
        public EnumResourceType ResourceType { get { return (EnumResourceType)_Attributes.ResourceType; } }
        public EnumUrlType UrlType { get { return (EnumUrlType)_Attributes.UrlType; } }
        public EnumAllowance Allowance { get { return (EnumAllowance)_Attributes.Allowance; } set { _Attributes.Allowance = SetAttrribute(ref _Attributes.Allowance, (int)value); } }
        public bool Protected { get { return _Attributes.Protected; } }
        public DateTime LastUsedOn { get { return _Attributes.LastUsedOn; } set { _Attributes.LastUsedOn = SetAttrribute(ref _Attributes.LastUsedOn, value); } }

        /// <summary>The resource one level up: path, host, then *.domain.</summary>
        public ExternalResource ParentResource
        {
            get { return _ParentResource = (ExternalResource)GetPropertyValue("ParentResource", _ParentResource, _Attributes.IDParentResource); }
            set
            {
                if (value != null && value.IDExternalResource == Int32.MinValue) value.Save();
                _ParentResource = (ExternalResource)SetProperty(_ParentResource, value, ref _Attributes.IDParentResource, value == null ? Int32.MinValue : (int)value.IDExternalResource);
            }
        }

        /// <summary>The nearest ancestor of domain level (DOMAIN or STAR_DOMAIN).</summary>
        public ExternalResource Domain
        {
            get
            {
                for (ExternalResource p = ParentResource; p != null; p = p.ParentResource)
                    if (p.UrlType == EnumUrlType.DOMAIN || p.UrlType == EnumUrlType.STAR_DOMAIN) return p;
                return null;
            }
        }

        IEnumerable<ExternalResource> Ancestors()
        {
            for (ExternalResource p = ParentResource; p != null; p = p.ParentResource) yield return p;
        }

        public ExternalResource EnabledParent { get { return Ancestors().FirstOrDefault(p => p.Allowance == EnumAllowance.ALLOWED); } }
        public ExternalResource GetEnabledParentWithoutSuspicious() { return Ancestors().TakeWhile(p => p.Allowance != EnumAllowance.SUSPICIOUS).FirstOrDefault(p => p.Allowance == EnumAllowance.ALLOWED); }
        public bool IsParentDisabled() { return Ancestors().Any(p => p.Allowance == EnumAllowance.DISABLED); }
        public bool IsParentDisabledOrSuspicious() { return Ancestors().Any(p => p.Allowance == EnumAllowance.DISABLED || p.Allowance == EnumAllowance.SUSPICIOUS); }

        public Task SaveAsync() { Save(); return Task.FromResult(0); }

        internal IEnumerable<DataRow> UsageRows() { return _BusinessCore.DBEngineMod.Rows("ExternalResourceUsage").Where(r => DBEngine.ValueEquals(r["IDExternalResource"], _Attributes.IDExternalResource)); }
        internal bool HasChildren() { return _BusinessCore.DBEngineMod.Rows("ExternalResource").Any(r => r.Table.Columns.Contains("IDParentResource") && DBEngine.ValueEquals(r["IDParentResource"], _Attributes.IDExternalResource)); }
    }

    public class ExternalResourceCollection : BasicCollection
    {
        public ExternalResourceCollection(BusinessCore core, string name) : base(core, name) { }

        static readonly Dictionary<string, string> Columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        { { "ResourceAllowance", "Allowance" }, { "ResourceUrlType", "UrlType" }, { "ResourceType", "ResourceType" }, { "LastUsedOn", "LastUsedOn" }, { "Protected", "Protected" } };

        static bool Compare(object a, object b, EnumCompareOperator op)
        {
            int c = DBEngine.Compare(a, b is Enum ? (object)Convert.ToInt32(b) : b);
            switch (op)
            {
                case EnumCompareOperator.NotEqual: return c != 0;
                case EnumCompareOperator.GreaterEq: return c >= 0;
                case EnumCompareOperator.LessOrEqual: return c <= 0;
                default: return c == 0;
            }
        }

        /// <summary>A condition on a resource: a column, or a fact of its usages and children.</summary>
        Func<BaseBusinessObject, bool> Condition(string name, object value, EnumCompareOperator op)
        {
            string column;
            if (Columns.TryGetValue(name, out column))
                return o => Compare(((ExternalResource)o).Row == null ? null : ((ExternalResource)o).Row[column], value, op);
            switch (name)
            {
                case "HasUsages": return o => Compare(((ExternalResource)o).UsageRows().Any(), value, op);
                case "HasChildren": return o => Compare(((ExternalResource)o).HasChildren(), value, op);
                case "HasUsageType":
                    // DIFFERENT: no usage of that type
                    return o => ((ExternalResource)o).UsageRows().Any(r => DBEngine.ValueEquals(r["UsageType"], Convert.ToInt32(value))) == (op == EnumCompareOperator.Equal);
            }
            throw new NotSupportedException("The stand-in does not know the condition " + name);
        }

        public new void setFilterCondition(string name, object value) { setFilterCondition(name, value, EnumCompareOperator.Equal); }

        public new void setFilterCondition(string name, object value, EnumCompareOperator op) { AddItemFilter(Condition(name, value, op)); }

        public void setBoolFilterCondition(string name, bool value) { setFilterCondition(name, value); }

        public void setBoolFilterConditionNullable(string name, bool value) { setFilterCondition(name, value); }

        public void setOrFilterCondition(string name1, EnumCompareOperator op1, object value1, string name2, EnumCompareOperator op2, object value2)
        {
            Func<BaseBusinessObject, bool> a = Condition(name1, value1, op1), b = Condition(name2, value2, op2);
            AddItemFilter(o => a(o) || b(o));
        }

        public Task<ExternalResource> FindItemAsync(string url, ExternalResource.EnumResourceType resourceType, ExternalResource.EnumUrlType urlType)
        {
            return Task.FromResult(GetItems().Cast<ExternalResource>().FirstOrDefault(r => string.Equals(r.Url, url, StringComparison.OrdinalIgnoreCase) && r.ResourceType == resourceType));
        }
    }

    public class ExternalResourceUsageAttributes : BaseAttributes
    {
        public int IDExternalResourceUsage = Int32.MinValue;
        public int IDExternalResource = Int32.MinValue;
        public int UsageType = 0;
        public int IDISObjectType = 0;
        public string ObjectID = string.Empty;
        public string Path = string.Empty;
        public override int GetPrimaryKey() { return IDExternalResourceUsage; }
        public override void SetPrimaryKey(int Value) { IDExternalResourceUsage = Value; }
    }

    /// <summary>One use of an external resource by an object (a user text, a config property, a page).</summary>
    public class ExternalResourceUsage : BaseBusinessObject
    {
        readonly ExternalResourceUsageAttributes _Attributes = new ExternalResourceUsageAttributes();
        ExternalResource _ExternalResource;

        public ExternalResourceUsage(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public ExternalResourceUsage(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }

        public ExternalResourceUsage(BusinessCore core, ExternalResource resource, ExternalResource.EnumUsageType usage, ISObjectBase owner, string path, bool isNew) : base(core)
        {
            if (resource.IDExternalResource == Int32.MinValue) resource.Save();
            _ExternalResource = resource;
            _Attributes.IDExternalResource = (int)resource.IDExternalResource;
            _Attributes.UsageType = (int)usage;
            _Attributes.IDISObjectType = owner.ISObject.IDISObjectType;
            _Attributes.ObjectID = owner.UniqueID;
            _Attributes.Path = path;
        }

        protected override BaseAttributes Attributes { get { return _Attributes; } }
        public ExternalResource ExternalResource { get { return _ExternalResource = (ExternalResource)GetPropertyValue("ExternalResource", _ExternalResource, _Attributes.IDExternalResource); } }
        public ExternalResource.EnumUsageType UsageType { get { return (ExternalResource.EnumUsageType)_Attributes.UsageType; } }
        public string ObjectID { get { return _Attributes.ObjectID; } }
        public string Path { get { return _Attributes.Path; } }

        internal bool Is(string objectID, string path, string url, ExternalResource.EnumResourceType resourceType, object usage)
        {
            return ObjectID == objectID && (path == null || Path == path) && string.Equals(ExternalResource.Url, url, StringComparison.OrdinalIgnoreCase)
                && ExternalResource.ResourceType == resourceType && (int)UsageType == Convert.ToInt32(usage);
        }
    }

    public class ExternalResourceUsageCollection : BasicCollection
    {
        public ExternalResourceUsageCollection(BusinessCore core, string name) : base(core, name) { }

        /// <summary>The usages of one object (by its unique id).</summary>
        public ExternalResourceUsageCollection(BusinessCore core, string name, ISObjectBase owner) : base(core, name)
        {
            DynamicSql.FilterRoot.AddFilterValue(core.Config.GetConstraint("ObjectID")).Value = owner.UniqueID;
        }

        public Task<BaseBusinessObjectList> GetItemsAsync() { return Task.FromResult(new BaseBusinessObjectList(GetItems())); }

        public Task SaveCollectionAsync() { SaveCollection(false); return Task.FromResult(0); }

        public Task<ExternalResourceUsage> FindItemAsync(ISObjectBase owner, string url, ExternalResource.EnumResourceType resourceType, object usage, ExternalResource.EnumUrlType urlType)
        {
            return Task.FromResult(GetItems().Cast<ExternalResourceUsage>().FirstOrDefault(u => u.Is(owner.UniqueID, null, url, resourceType, usage)));
        }

        public Task<ExternalResourceUsage> FindItemAsync(ISObjectTypeEnum type, string tagName, string propertyName, string groupID, string url, ExternalResource.EnumResourceType resourceType, object usage, ExternalResource.EnumUrlType urlType)
        {
            return Task.FromResult(GetItems().Cast<ExternalResourceUsage>().FirstOrDefault(u => u.Is(groupID, tagName + ":" + propertyName, url, resourceType, usage)));
        }

        public Task<ExternalResourceUsageCollection> FindItemsAsync(ISObjectTypeEnum type, string groupID, string tagName, string propertyName)
        {
            ExternalResourceUsageCollection result = new ExternalResourceUsageCollection(_BusinessCore, Name) { ManuallyFilled = true };
            foreach (ExternalResourceUsage u in GetItems().Cast<ExternalResourceUsage>().Where(u => u.ObjectID == groupID && u.Path == tagName + ":" + propertyName))
                result.Add(u);
            return Task.FromResult(result);
        }
    }

    public class ExternalResourceUsageCollectionForUserText : ExternalResourceUsageCollection
    {
        public ExternalResourceUsageCollectionForUserText(BusinessCore core, string name, ISObjectBase owner) : base(core, name, owner) { }
    }

    public class ExternalResourceUsageCollectionForTagGroups : ExternalResourceUsageCollection
    {
        public ExternalResourceUsageCollectionForTagGroups(BusinessCore core, string name, ISObjectBase owner) : base(core, name, owner) { }
    }

    /// <summary>For each object of a collection, a collection of its related objects (e.g. the usages of each changed text).</summary>
    public class SubQueryPageCollection
    {
        readonly BasicCollection _Objects;
        readonly Type _CollectionType;

        public SubQueryPageCollection(BasicCollection objects, Type collectionType, string name)
        {
            _Objects = objects;
            _CollectionType = collectionType;
        }

        public string SqlColumn { get; set; }
        public string InPropertyIndex { get; set; }

        public Task<object> FindValuesByIDAsync(int index)
        {
            ISObjectBase owner = (ISObjectBase)_Objects[index];
            return Task.FromResult(Activator.CreateInstance(_CollectionType, _Objects.BusinessCore, _CollectionType.Name, owner));
        }
    }
}
