// Stand-in for the InShop engine: its MicroCore (attributes, data rows, the layout readers).
// The engine's SQL Server tables are the tables of the in-memory DataSet held by DBEngine.
using System;
using System.Data;
using System.Linq;

namespace Quaretix.InShop.MicroCore
{
    public enum RESULT_STATE { OK = 0, OBJECT_NOT_FOUND = 1 }

    public enum EnumPropertyWriteLimitation { PropertyWriteLimitationNone, WriteWithinConstructor }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class WriteLimitationAttribute : Attribute
    {
        public WriteLimitationAttribute() { }
        public WriteLimitationAttribute(EnumPropertyWriteLimitation limitation) { Limitation = limitation; }
        public EnumPropertyWriteLimitation Limitation { get; set; }
    }

    /// <summary>Field bag of a business object: one public field a column.</summary>
    public abstract class BaseAttributes
    {
        public abstract int GetPrimaryKey();
        public abstract void SetPrimaryKey(int Value);
    }

    public class ISObjectBaseAttributes : BaseAttributes
    {
        public override int GetPrimaryKey() { return Int32.MinValue; }
        public override void SetPrimaryKey(int Value) { }
    }

    /// <summary>One row read for a business object.</summary>
    public class ObjectData
    {
        public DataRow Row;
        public object Tables { get; set; }
        public ObjectData Data { get { return this; } }
    }

    public class BaseData : ObjectData { }

    /// <summary>The layout readers of the MicroCore: one row by a name or by the default bit.</summary>
    public class LayoutModule
    {
        readonly Quaretix.InShop.DatabaseLayer.DBEngine _DB;

        public LayoutModule(object microCore) { _DB = microCore as Quaretix.InShop.DatabaseLayer.DBEngine; }

        RESULT_STATE Read<T>(string table, string column, object value, ref T data) where T : ObjectData
        {
            DataTable t = _DB.Database.Tables[table];
            DataRow row = t == null || !t.Columns.Contains(column) ? null
                : t.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && Quaretix.InShop.DatabaseLayer.DBEngine.ValueEquals(r[column], value));
            if (row == null) return RESULT_STATE.OBJECT_NOT_FOUND;
            data.Row = row;
            return RESULT_STATE.OK;
        }

        public RESULT_STATE ReadUserTextByIdent(string ident, ref BaseData data, string sqlName) { return Read("UserText", "UserTextIdentifier", ident, ref data); }
        public RESULT_STATE ReadTemplateUsageTypeByName(string name, ref BaseData data, string sqlName) { return Read("TemplateUsageType", "Name", name, ref data); }
        public RESULT_STATE ReadProfileByDefaultBit(bool bit, ref ObjectData data, string sqlName) { return Read("Profile", "IsDefault", bit, ref data); }
        public RESULT_STATE ReadImageIdentByName(string name, ref BaseData data, string sqlName) { return Read("ImageIdentifier", "Name", name, ref data); }
        public RESULT_STATE ReadPageIdentByName(string name, ref BaseData data, string sqlName) { return Read("PageIdentifier", "Name", name, ref data); }
        public RESULT_STATE ReadPageIdentByDefaultBit(bool bit, ref BaseData data, string sqlName) { return Read("PageIdentifier", "Default", bit, ref data); }
        public RESULT_STATE ReadTagByName(string name, ref BaseData data, string sqlName) { return Read("Tag", "Name", name, ref data); }
    }
}
