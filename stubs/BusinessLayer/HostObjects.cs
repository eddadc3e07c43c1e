// Stand-in for the InShop engine: the engine's own business objects that the LayoutModule reads
// (languages, currencies, levels, price lists, URL references, roles, ...), as rows of the object store.
using System;
using System.Linq;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.BusinessLayer
{
    public enum EnumISObjectType { SKIN = 5003, E_TAGGROUP = 5020 }
    public enum EnumRole { Web, Admin }
    public enum EnumGroup { Layout = 4, UrlAddrFile = 9 }
    public enum EnumLevelType { Department = 1, Category = 2 }
    public enum BusinessClasses { TEXT_GROUP = 5015 }
    public enum EBaseObjectType { botUserText = 5010 }
    public enum EnumCacheLifeType { FIXED, RATIO_DEPENDENT }
    public static class common { public enum InShopISObjectTypes { E_TAGGROUP = 5020 } }

    public interface IProfile { }
    public interface IUserText { }

    #region languages and currencies

    public class LanguageAttributes : ISObjectBaseAttributes
    {
        public int IDLanguage = Int32.MinValue;
        public string Code = string.Empty;
        public string Name = string.Empty;
        public int IDCurrency = Int32.MinValue;
        public bool IsDefault = false;
        public override int GetPrimaryKey() { return IDLanguage; }
        public override void SetPrimaryKey(int Value) { IDLanguage = Value; }
    }

    public class Language : ISObjectBase
    {
        readonly LanguageAttributes _Attributes = new LanguageAttributes();
        public Language(BusinessCore core) : base(5001, core) { }
        public Language(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public Language(BusinessCore core, string externalID) : base(5001, core, externalID, 0, true) { }
        public Language(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }
        protected override BaseAttributes Attributes { get { return _Attributes; } }
        public int IDLanguage { get { return _Attributes.IDLanguage; } }
        public string Code { get { return _Attributes.Code; } set { _Attributes.Code = SetAttrribute(ref _Attributes.Code, value); } }
        public string Name { get { return _Attributes.Name; } set { _Attributes.Name = SetAttrribute(ref _Attributes.Name, value); } }
        public int IDCurrency { get { return _Attributes.IDCurrency; } set { _Attributes.IDCurrency = SetAttrribute(ref _Attributes.IDCurrency, value); } }
        public bool IsDefault { get { return _Attributes.IsDefault; } set { _Attributes.IsDefault = SetAttrribute(ref _Attributes.IsDefault, value); } }
        public CurrenciesForLanguageCollection EnabledCurrencies { get { return new CurrenciesForLanguageCollection(_BusinessCore, "CurrenciesForLanguageCollection", this); } }
    }

    public class LanguageCollection : BasicCollection
    {
        public LanguageCollection(BusinessCore core, string name) : base(core, name) { }
        public new Language this[int index] { get { return (Language)GetObject(index); } }
    }

    public class CurrencyAttributes : ISObjectBaseAttributes
    {
        public int IDCurrency = Int32.MinValue;
        public string Code = string.Empty;
        public int IDDualCurrency = Int32.MinValue;
        public override int GetPrimaryKey() { return IDCurrency; }
        public override void SetPrimaryKey(int Value) { IDCurrency = Value; }
    }

    public class Currency : ISObjectBase
    {
        readonly CurrencyAttributes _Attributes = new CurrencyAttributes();
        public Currency(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public Currency(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }
        protected override BaseAttributes Attributes { get { return _Attributes; } }
        public int IDCurrency { get { return _Attributes.IDCurrency; } }
        public string Code { get { return _Attributes.Code; } }
        public int IDDualCurrency { get { return _Attributes.IDDualCurrency; } }
    }

    public class CurrenciesForLanguageAttributes : BaseAttributes
    {
        public int IDCurrenciesForLanguage = Int32.MinValue;
        public int IDLanguage = Int32.MinValue;
        public int IDCurrency = Int32.MinValue;
        public override int GetPrimaryKey() { return IDCurrenciesForLanguage; }
        public override void SetPrimaryKey(int Value) { IDCurrenciesForLanguage = Value; }
    }

    public class CurrenciesForLanguage : BaseBusinessObject
    {
        readonly CurrenciesForLanguageAttributes _Attributes = new CurrenciesForLanguageAttributes();
        Currency _Currency;
        public CurrenciesForLanguage(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public CurrenciesForLanguage(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }
        protected override BaseAttributes Attributes { get { return _Attributes; } }
        public int IDCurrency { get { return _Attributes.IDCurrency; } }
        public Currency Currency { get { return _Currency = (Currency)GetPropertyValue("Currency", _Currency, IDCurrency); } }
    }

    public class CurrenciesForLanguageCollection : BasicCollection
    {
        public CurrenciesForLanguageCollection(BusinessCore core, string name, Language owner) : base(core, name, owner) { }
        public new CurrenciesForLanguage this[int index] { get { return (CurrenciesForLanguage)GetObject(index); } }
    }

    #endregion

    #region shop objects referred to by the layout

    public class SimpleObjectAttributes : ISObjectBaseAttributes
    {
        public int ID = Int32.MinValue;
        public string Name = string.Empty;
        public override int GetPrimaryKey() { return ID; }
        public override void SetPrimaryKey(int Value) { ID = Value; }
    }

    /// <summary>An engine object the layout refers to only by its key and name.</summary>
    public abstract class SimpleObject : ISObjectBase
    {
        readonly SimpleObjectAttributes _Attributes = new SimpleObjectAttributes();
        protected SimpleObject(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        protected SimpleObject(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }
        protected override BaseAttributes Attributes { get { return _Attributes; } }
        protected int ID { get { return _Attributes.ID; } }
        public string Name { get { return _Attributes.Name; } }
    }

    public class PriceList : SimpleObject
    {
        public PriceList(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public int IDPriceList { get { return ID; } }
    }

    public class PaymentMethod : SimpleObject
    {
        public PaymentMethod(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public int IDPaymentMethod { get { return ID; } }
    }

    public class DeliveryMethod : SimpleObject
    {
        public DeliveryMethod(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public int IDDeliveryMethod { get { return ID; } }
    }

    public class Product : SimpleObject
    {
        public Product(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public int IDProduct { get { return ID; } }
    }

    public class Manufacturer : SimpleObject
    {
        public Manufacturer(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public int IDManufacturer { get { return ID; } }
    }

    public class RightsHolder : SimpleObject
    {
        public RightsHolder(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public int IDRightsHolder { get { return ID; } }
    }

    public class FilterForRightsHolderCollection : BasicCollection
    {
        public FilterForRightsHolderCollection(BusinessCore core, string name, RightsHolder owner) : base(core, name, owner) { }
    }

    /// <summary>A role of the shop (e.g. Web) and its rights holder.</summary>
    public class Role
    {
        readonly BusinessCore _BusinessCore;
        readonly EnumRole _Role;
        RightsHolder _RightsHolder;

        public Role(BusinessCore core, EnumRole role) { _BusinessCore = core; _Role = role; }

        public RightsHolder RightsHolder
        {
            get
            {
                if (_RightsHolder == null)
                {
                    var row = _BusinessCore.DBEngineMod.Rows("RightsHolder").FirstOrDefault(r => DBEngine.ValueEquals(r["Name"], _Role.ToString()));
                    _RightsHolder = row == null ? null : new RightsHolder(_BusinessCore, Convert.ToInt32(row["ID"]));
                }
                return _RightsHolder;
            }
        }

        public FilterForRightsHolderCollection ProductFilters
        {
            get { return new FilterForRightsHolderCollection(_BusinessCore, "FilterForRightsHolderCollection", RightsHolder); }
        }
    }

    #endregion

    #region URL references

    public class URLReferenceAttributes : ISObjectBaseAttributes
    {
        public int IDURLReference = Int32.MinValue;
        public string ReferID = string.Empty;
        public string URLAddress = string.Empty;
        public bool LangInDependent = true;
        public int WindowType = 0;
        public bool IsDefault = false;
        public string Guid = string.Empty;
        public override int GetPrimaryKey() { return IDURLReference; }
        public override void SetPrimaryKey(int Value) { IDURLReference = Value; }
    }

    public class URLReference : ISObjectBase
    {
        public enum EnumUrlWindowPosition { Primary = 0, WINDOW_NEW = 1, WINDOW_POPUP = 2 }

        readonly URLReferenceAttributes _Attributes = new URLReferenceAttributes();
        URLReferenceLangAttrsCollection _LangAttrs;

        public URLReference(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public URLReference(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }

        /// <summary>The URL reference of an owner by its guid.</summary>
        public URLReference(BusinessCore core, ISObjectBase owner, string guid) : base(5030, core)
        {
            DataRowOf(guid);
            _Attributes.ReferID = owner.ReferIDValue;
            _Attributes.Guid = guid;
        }

        void DataRowOf(string guid)
        {
            System.Data.DataRow row = FindRow("Guid", guid);
            if (row != null) Fill(row);
        }

        protected override BaseAttributes Attributes { get { return _Attributes; } }
        public int IDURLReference { get { return _Attributes.IDURLReference; } }
        public string URLAddress { get { return _Attributes.URLAddress; } set { _Attributes.URLAddress = SetAttrribute(ref _Attributes.URLAddress, value); } }
        public bool LangInDependent { get { return _Attributes.LangInDependent; } set { _Attributes.LangInDependent = SetAttrribute(ref _Attributes.LangInDependent, value); } }
        public int WindowType { get { return _Attributes.WindowType; } set { _Attributes.WindowType = SetAttrribute(ref _Attributes.WindowType, value); } }
        public string Guid { get { return _Attributes.Guid; } }
        public URLReferenceLangAttrsCollection URLReferenceLangAttrs
        {
            get { return _LangAttrs ?? (_LangAttrs = new URLReferenceLangAttrsCollection(_BusinessCore, "URLReferenceLangAttrsCollection", this)); }
        }
    }

    public class URLReferenceCollection : BasicCollection
    {
        public URLReferenceCollection(BusinessCore core, string name) : base(core, name) { }
        public new URLReference this[int index] { get { return (URLReference)GetObject(index); } }
    }

    public class URLReferenceLangAttrsAttributes : BaseAttributes
    {
        public int IDURLReferenceLangAttrs = Int32.MinValue;
        public int IDURLReference = Int32.MinValue;
        public int IDLanguage = Int32.MinValue;
        public string URLAddress = string.Empty;
        public override int GetPrimaryKey() { return IDURLReferenceLangAttrs; }
        public override void SetPrimaryKey(int Value) { IDURLReferenceLangAttrs = Value; }
    }

    public class URLReferenceLangAttrs : BaseBusinessObject
    {
        readonly URLReferenceLangAttrsAttributes _Attributes = new URLReferenceLangAttrsAttributes();
        Language _Language;
        public URLReferenceLangAttrs(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public URLReferenceLangAttrs(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }
        protected override BaseAttributes Attributes { get { return _Attributes; } }
        public int IDLanguage { get { return _Attributes.IDLanguage; } }
        public string URLAddress { get { return _Attributes.URLAddress; } set { _Attributes.URLAddress = SetAttrribute(ref _Attributes.URLAddress, value); } }
        public Language Language { get { return _Language = (Language)GetPropertyValue("Language", _Language, IDLanguage); } }
    }

    public class URLReferenceLangAttrsCollection : BasicCollection
    {
        public URLReferenceLangAttrsCollection(BusinessCore core, string name, URLReference owner) : base(core, name, owner) { }
        public new URLReferenceLangAttrs this[int index] { get { return (URLReferenceLangAttrs)GetObject(index); } }
        public URLReferenceLangAttrs FindAttrsByLang(Language language)
        {
            return GetItems().Cast<URLReferenceLangAttrs>().FirstOrDefault(a => a.IDLanguage == language.IDLanguage);
        }
    }

    #endregion
}

namespace Quaretix.InShop.BusinessLayer
{
    using System.Collections.Generic;

    #region levels

    public class LevelAttributes : ISObjectBaseAttributes
    {
        public int IDLevel = Int32.MinValue;
        public int IDParentLevel = Int32.MinValue;
        public byte Type = 0;
        public bool Hidden = false;
        public string Name = string.Empty;
        public override int GetPrimaryKey() { return IDLevel; }
        public override void SetPrimaryKey(int Value) { IDLevel = Value; }
    }

    /// <summary>A level (department, category) of the shop's catalogue tree.</summary>
    public class Level : ISObjectBase
    {
        readonly LevelAttributes _Attributes = new LevelAttributes();
        Level _ParentLevel;
        public Level(BusinessCore core, int PrimaryKey) : base(core, PrimaryKey) { }
        public Level(BusinessCore core, ObjectData data, string property) : base(core, data, property) { }
        protected override BaseAttributes Attributes { get { return _Attributes; } }
        public int IDLevel { get { return _Attributes.IDLevel; } }
        public int IDParentLevel { get { return _Attributes.IDParentLevel; } }
        public byte Type { get { return _Attributes.Type; } }
        public bool Hidden { get { return _Attributes.Hidden; } }
        public string Name { get { return _Attributes.Name; } }
        public Level ParentLevel { get { return _ParentLevel = (Level)GetPropertyValue("ParentLevel", _ParentLevel, IDParentLevel); } }
        public LevelCollection ChildLevels { get { return new LevelCollection(_BusinessCore, "LevelCollection", this); } }

        /// <summary>The levels above this one, from the root down.</summary>
        public LevelCollection ParentLevels
        {
            get
            {
                LevelCollection result = new LevelCollection(_BusinessCore, "ParentLevels") { ManuallyFilled = true };
                List<Level> chain = new List<Level>();
                for (Level p = ParentLevel; p != null; p = p.ParentLevel) chain.Insert(0, p);
                foreach (Level l in chain) result.Add(l);
                return result;
            }
        }

        /// <summary>True when this level is a department or lies under one.</summary>
        public bool CheckLevelParent()
        {
            for (Level l = this; l != null; l = l.ParentLevel)
                if (l.Type == (byte)EnumLevelType.Department) return true;
            return false;
        }

        /// <summary>The level's texts in the active language (a LevelLangAttrs row), if it has them.</summary>
        public object SelectedLevelLangAttrs
        {
            get
            {
                return _BusinessCore.DBEngineMod.Rows("LevelLangAttrs").FirstOrDefault(r => DBEngine.ValueEquals(r["IDLevel"], IDLevel)
                    && _BusinessCore.ActiveLanguage != null && DBEngine.ValueEquals(r["IDLanguage"], _BusinessCore.ActiveLanguage.IDLanguage));
            }
        }
    }

    public class LevelCollection : BasicCollection
    {
        public LevelCollection(BusinessCore core, string name) : base(core, name) { }
        public LevelCollection(BusinessCore core, string name, Level parent) : base(core, name, parent) { }
        public new Level this[int index] { get { return (Level)GetObject(index); } }
    }

    #endregion
}
