// Stand-in for the InShop engine: the base of its identified objects (ISObject): external id, text id,
// built-in flag, exchange flag and object type are further columns of the object's row.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc.Exceptions;

namespace Quaretix.InShop.BusinessLayer
{
    public enum EnumPictureInfoSource { All, Database, Files }

    public class PictureInfo
    {
        public string Path { get; set; }
        public string PictureID { get; set; }
        public string Property { get; set; }
        public string ObjectDef { get; set; }
        public bool PropertyInPath { get; set; }
        public string ExternalID { get; set; }
        public int IDISObjectType { get; set; }
    }

    public interface IChangeLogItem { }

    /// <summary>One change of a value of the global sections (tags), as read from the change log.</summary>
    public class GlobalSectionChangeLogItem : IChangeLogItem
    {
        public GlobalSectionChangeLogItem(BusinessCore core, System.Data.Common.DbDataReader reader)
        {
            Values = new System.Collections.Generic.Dictionary<string, object>();
            for (int i = 0; i < reader.FieldCount; i++) Values[reader.GetName(i)] = reader.GetValue(i);
        }
        public System.Collections.Generic.Dictionary<string, object> Values { get; private set; }
    }

    public class ISObject
    {
        readonly ISObjectBase _Owner;

        internal ISObject(ISObjectBase owner) { _Owner = owner; }

        public string TextID { get; set; }
        public string ExternalID { get; set; }
        public int IDISObjectType { get; set; }
        public bool BuiltIn { get; set; }
        public bool ExchangeDisabled { get; set; }

        /// <summary>The URL reference of the object marked as its default page.</summary>
        public URLReference GetDefaultPage()
        {
            DataRow row = _Owner.BusinessCore.DBEngineMod.Rows("URLReference")
                .FirstOrDefault(r => DBEngine.ValueEquals(r["ReferID"], _Owner.ReferIDValue) && DBEngine.ValueEquals(r["IsDefault"], true));
            return row == null ? null : new URLReference(_Owner.BusinessCore, new ObjectData { Row = row }, null);
        }

        public void AssignAsBultInAndSave()
        {
            BuiltIn = true;
            _Owner.Save();
        }
    }

    public class ISObjectBase : BaseBusinessObject
    {
        static readonly string[] ISObjectColumns = { "ExternalID", "TextID", "IDISObjectType", "BuiltIn", "ExchangeDisabled", "ObjectChanged" };
        ISObject _ISObject;

        protected ISObjectBase() { }

        protected ISObjectBase(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey) { }

        protected ISObjectBase(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) { }

        protected ISObjectBase(int ISObjectType, BusinessCore inBusinessCore) : base(inBusinessCore)
        {
            ISObject.IDISObjectType = ISObjectType;
            ISObject.ExternalID = Guid.NewGuid().ToString();
        }

        protected ISObjectBase(EnumISObjectType ISObjectType, BusinessCore inBusinessCore) : this((int)ISObjectType, inBusinessCore) { }

        /// <summary>Loads the object by its external id.</summary>
        protected ISObjectBase(int ISObjectType, BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing) : base(inBusinessCore)
        {
            DataRow row = FindRow("ExternalID", inExternalID);
            if (row != null) Fill(row);
            else if (InvokeErrorOnMissing) throw new EdbItmNotExists(GetType().Name + " " + inExternalID);
            else { ISObject.IDISObjectType = ISObjectType; ISObject.ExternalID = inExternalID; }
        }

        protected ISObjectBase(EnumISObjectType ISObjectType, BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
            : this((int)ISObjectType, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing) { }

        public ISObject ISObject { get { return _ISObject ?? (_ISObject = new ISObject(this)); } }

        public string UniqueID { get { return ISObject.ExternalID; } }

        internal string ReferIDValue { get { return GetType().Name.ToLowerInvariant() + "_" + PrimaryKey; } }

        protected string ReferID { get { return ReferIDValue; } }

        protected override void Fill(DataRow row)
        {
            base.Fill(row);
            ISObject.ExternalID = Cell<string>(row, "ExternalID");
            ISObject.TextID = Cell<string>(row, "TextID");
            ISObject.IDISObjectType = Cell<int>(row, "IDISObjectType");
            ISObject.BuiltIn = Cell<bool>(row, "BuiltIn");
            ISObject.ExchangeDisabled = Cell<bool>(row, "ExchangeDisabled");
        }

        static T Cell<T>(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? (T)DBEngine.ToType(row[column], typeof(T)) : default(T);
        }

        protected override void WriteRow(DataRow row)
        {
            base.WriteRow(row);
            object[] values = { ISObject.ExternalID, ISObject.TextID, ISObject.IDISObjectType, ISObject.BuiltIn, ISObject.ExchangeDisabled, DateTime.Now };
            for (int i = 0; i < values.Length; i++) SetCell(row, ISObjectColumns[i], values[i], values[i] == null ? typeof(string) : values[i].GetType());
        }

        protected URLReferenceCollection AllUrlReferences
        {
            get
            {
                URLReferenceCollection c = new URLReferenceCollection(_BusinessCore, "URLReferenceCollection");
                c.DynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("ReferID")).Value = ReferIDValue;
                return c;
            }
        }

        protected bool IsFilesProp(string property) { return property != null && property.StartsWith("File", StringComparison.OrdinalIgnoreCase); }

        protected virtual bool UrlReferencesEnabled(int isobjecttype) { return false; }

        protected virtual void RemoveThisInstanceFromCache() { }

        protected virtual void RemoveThisObjectFromCache() { }

        public void PrepareForUpdate() { }

        public void MarkAsUpdated() { _SaveState = EnumSaveState.Updated; }


        /// <summary>Copies the attributes of this object into a new object of the same kind.</summary>
        public void CloneItem(ISObjectBase target)
        {
            CopyTo(target);
            target.ISObject.TextID = ISObject.TextID;
        }

        #region pictures

        public virtual PictureInfo[] GetPictureInfos(EnumPictureInfoSource? source) { return new PictureInfo[0]; }
        public virtual string GetPictureGuid(string Property) { return null; }
        public virtual Task<string> GetPictureGuidAsync(string Property) { return Task.FromResult(GetPictureGuid(Property)); }
        public virtual void SetPictureGuid(string Property, string guid) { }
        public virtual Task SetPictureGuidAsync(string Property, string guid) { SetPictureGuid(Property, guid); return Task.FromResult(0); }
        public virtual int GetPictureLevel(string Property) { return 0; }
        public virtual int GetPictureSubLevel(string Property) { return 0; }
        public virtual int GetPictureType(string Property) { return 0; }
        public virtual bool ThumbIsDisabled(string property) { return false; }

        #endregion

        public virtual Task<List<IChangeLogItem>> ReadChangesLogAsync() { return Task.FromResult(new List<IChangeLogItem>()); }
    }
}
