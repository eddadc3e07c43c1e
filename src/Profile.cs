/*
 * Represents a shop profile as a business object whose scalar columns live in a ProfileAttributes
 * instance, while the base class handles loading and saving through the Attributes override.
 * Linked objects such as the level, price lists, payment and delivery are resolved on demand from
 * their ID columns. Child collections are created lazily, and only those that were created are
 * checked for changes and saved. Saving also persists the web role's rights holder. Language flag
 * pictures are found by a hash of language and profile codes, and the default page URL is derived
 * from the active language. The default profile's primary key is cached for 20 minutes.
 */
using System;
using System.Collections.Generic;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc.General;
using System.Data;
using static Quaretix.InShop.BusinessLayer.URLReference;
using System.IO;
using System.Xml.XPath;
using Quaretix.InShop.BusinessLayer.DynSql;
using System.Threading.Tasks;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Profilem se také řídí korespondující kolekce
    /// </summary>
    public class Profile : ISObjectBase, IProfile
    {
        #region Attributes
        /// <summary>
        /// The single attribute store for this profile. Every ID property reads and writes its
        /// fields, and the base class reaches it through the Attributes override, so it must never
        /// be replaced.
        /// </summary>
        private ProfileAttributes _Attributes = new ProfileAttributes();
        /// <summary>
        /// Cached resolved objects for IDDefaultPayment and IDDefaultDelivery. The getters hand
        /// them to GetPropertyValue and store whatever it returns back here.
        /// </summary>
        private PaymentMethod _DefaultPayment = null;
        private DeliveryMethod _DefaultDelivery = null;

        /// <summary>
        /// nazvy jednoduchych vlastnosti profilu
        /// </summary>
        internal static class SimpleAttributesProperties
        {
            /// <summary>
            /// Names passed to CheckAttributes, SetAttrribute, GetPropertyValue and SetProperty.
            /// The ID column names and the linked-object names are separate keys, for example
            /// DefaultLevelID and DefaultLevel.
            /// </summary>
            public const string DefaultLevelID = "DefaultLevelID";
            public const string DefaultPriceListID = "DefaultPriceListID";
            public const string DefBuyingPriceListID = "DefBuyingPriceListID";
            public const string DefRecPriceListID = "DefRecPriceListID";
            public const string IDDefaultPayment = "IDDefaultPayment";
            public const string IDDefaultDelivery = "IDDefaultDelivery";
            public const string IsDefault = "IsDefault";
            public const string DefaultLevel = "DefaultLevel";
            public const string DefaultPriceList = "DefaultPriceList";
            public const string DefBuyingPriceList = "DefBuyingPriceList";
            public const string DefRecPriceList = "DefRecPriceList";
            public const string DefaultPayment = "DefaultPayment";
            public const string DefaultDelivery = "DefaultDelivery";
        }
        #endregion

        /// <summary>
        /// konstruktor pro Ufo verzi
        /// </summary>            
        public Profile(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey) { }

        /// <summary>
        /// konstruktor pro Ufo verzi
        /// </summary>            
        public Profile(BusinessCore inBusinessCore, string inExternalID, Int32 NestID, Boolean InvokeErrorOnMissing)
            : base(5000, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing)
        {
        }

        /// <summary>
        /// konstruktor pro Switch verzi
        /// </summary>
        public Profile(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) { }

        /// <summary>
        /// konstruktor pro getProfile
        /// </summary>
        public Profile(BusinessCore inBusinessCore) : base(5000, inBusinessCore) { }

        /// <summary>
        /// konstruktor pro default Profile
        /// </summary>        
        public Profile(BusinessCore inBusinessCore, bool DefaultBit)
        {
            // No base constructor that takes the core is chained here, so the core is assigned by
            // hand. It must be set before LoadByDefaultBit, which uses it for the cache, the data
            // layer and exceptions.
            _BusinessCore = inBusinessCore;
            LoadByDefaultBit(DefaultBit);
        }

        /// <summary>
        /// Overridable method, vraci atributy pro partii
        /// </summary>
        protected override MicroCore.BaseAttributes Attributes
        {
            get
            {
                // Always returns the same instance, so values the base class loads into it are the
                // ones the properties read.
                return _Attributes;
            }
        }

        protected override void SaveAttrs(bool CheckVersion)
        {
            // When the web role's rights changed, the profile is marked updated before the base
            // save, so a rights-only edit still goes through the profile's save.
            if (DefaultRightsHolder.GetTotalSaveState() == EnumSaveState.Updated)
                this.MarkAsUpdated();            

            base.SaveAttrs(CheckVersion);

            // A null collection was never accessed, so it holds no changes and is skipped. The
            // collections are saved after the base attributes.
            if (_AllSkinUsageConditions != null)
                _AllSkinUsageConditions.SaveCollection(CheckVersion);

            if (_ProfileLanguages != null)
                _ProfileLanguages.SaveCollection(CheckVersion);

            // The rights holder is saved last, after the profile and its collections.
            if (DefaultRightsHolder.GetTotalSaveState() == EnumSaveState.Updated)                
                DefaultRightsHolder.Save();
        }




        protected override EnumSaveState GetPropertiesState()
        {
            EnumSaveState sstate = base.GetPropertiesState();

            // Each collection can only raise the state to Updated, never lower it. For example, a
            // base state of NoChanges with changed ProfileLanguages gives Updated; if both
            // collections report NoChanges, the base state is returned unchanged.
            sstate = WriteCollectionToSaveInfos(_AllSkinUsageConditions, "AllSkinUsageConditions") == EnumSaveState.NoChanges ? sstate : EnumSaveState.Updated;
            sstate = WriteCollectionToSaveInfos(_ProfileLanguages, "ProfileLanguages") == EnumSaveState.NoChanges ? sstate : EnumSaveState.Updated;

            return sstate;
        }

        public void AddLanguage(Language language)
        {
            // Reading ProfileLanguages creates the collection on first use. A language already
            // linked by IDLanguage leaves the collection unchanged, so duplicates are not added.
            for (int i=0;i<ProfileLanguages.Count;i++)
            {
                if (ProfileLanguages[i].IDLanguage == language.IDLanguage)
                    return;
            }
            // The new link starts with no flag image, so GetPictureInfos lists no flag for it
            // until one is set.
            ProfileLanguage pl = new ProfileLanguage(_BusinessCore);
            pl.Language = language;
            pl.Profile = this;
            pl.FlagImage = null;
            ProfileLanguages.Add(pl);
        }

        public void RemoveLanguage(Language language)
        {
            if (ProfileLanguages != null)
            {
                // A fresh link object keyed by this profile's ID and the language ID is passed to
                // Remove. Which existing entry it removes depends on how the collection matches
                // items.
                ProfileLanguage pl = new ProfileLanguage(_BusinessCore,IDProfile,language.IDLanguage);
                if (pl != null)
                {
                    pl.Language = language;
                    pl.Profile = this;
                    pl.FlagImage = null;
                    ProfileLanguages.Remove(pl);
                }
            }
        }


        protected void LoadByDefaultBit(Boolean DefaultBit)
        {
            MicroCore.RESULT_STATE result;
            // Int32.MinValue means the cache had no key, and the database is queried. Otherwise
            // the profile loads by the cached primary key.
            int key = LoadPrimaryKeyForDefaultBitFromCache(DefaultBit);
            if (key == Int32.MinValue)
            {
                // nahrajeme data            
                ObjectData Data = AssignDataToMicroCore();
                MicroCore.LayoutModule microCore = new MicroCore.LayoutModule(_BusinessCore.MicroCore);
                BusinessConfig.SimpleProcedure procedure = GetProcedure("DefaultBit");
                // Reads through the procedure configured under "DefaultBit". Any result other than
                // OK is turned into an exception by the business core, and nothing is cached.
                result = microCore.ReadProfileByDefaultBit(DefaultBit, ref Data, procedure.SqlName);
                if (result == MicroCore.RESULT_STATE.OK)
                {
                    // zapamatujeme si nazvy tabulek ze ktere jsou data natahnute
                    Data.Data.Tables = procedure.MappedTables;
                    // sestavime prefix
                    _Prefix = GetDataPrefix(Data);
                    // nahrajeme primarni iden
                    SetPrimaryKey(Data.Data);
                    // nahrajeme primarni klic do cache (aby se priste nemusel ptat na DB)
                    SavePrimaryKeyForDefaultBitToCache(DefaultBit);
                    // ulozime data do cache
                    SaveDataToCache(Data.Data);
                }
                else
                    throw _BusinessCore.GetExceptionByResult(result);
            }
            else
            {
                LoadByPrimaryKey(key);
            }

        }


        protected void SavePrimaryKeyForDefaultBitToCache(Boolean DefaultBit)
        {
            // The cache key uses the upper-cased runtime type name, so a subclass gets its own
            // entry. For this class the key becomes
            // "$$__QUARETIX.INSHOP.LAYOUTMODULE.PROFILE_ByDefaultBit_&_", with sub-key "True" or
            // "False".
            string PropertyName = GetType().ToString().ToUpper();
            PropertyName = String.Format("$$__{0}_ByDefaultBit_&_", PropertyName);

            // The entry expires 20 minutes after it is written, after which LoadByDefaultBit
            // queries the database again.
            _BusinessCore.Cache.Add(PropertyName, DefaultBit.ToString(), Attributes.GetPrimaryKey(), 0, 0, 0, 0, 0, 3, DateTime.Now.AddMinutes(20));
        }


        protected int LoadPrimaryKeyForDefaultBitFromCache(Boolean DefaultBit)
        {
            string PropertyName = GetType().ToString().ToUpper();

            // Must build exactly the same key as SavePrimaryKeyForDefaultBitToCache, or lookups
            // never hit.
            PropertyName = String.Format("$$__{0}_ByDefaultBit_&_", PropertyName);

            Object value = _BusinessCore.Cache.Get(PropertyName, DefaultBit.ToString(), 0, 0, 0, 0, 0);

            // A missing value, or one that is not an Int32, falls through to the Int32.MinValue
            // sentinel.
            if (value != null)
            {
                if (value is Int32)
                    return (Int32)value;
            }
            return Int32.MinValue;
        }

        #region Properties

        /// <summary>
        /// Primarni klic profilu
        /// </summary>
        public int IDProfile
        {
            get
            {
                CheckAttributes("IDProfile");
                return _Attributes.IDProfile;
            }
        }

        /// <summary>
        /// jmeno profilu
        /// </summary>
        public string Name
        {
            // The profile name has no column of its own; it is the TextID of the underlying
            // ISObject.
            get { return ISObject.TextID; }
            set { ISObject.TextID = value; }
        }
        /// <summary>
        /// id default Zakaznickeho urovne
        /// </summary>
        public int DefaultLevelID
        {
            get
            {
                CheckAttributes(SimpleAttributesProperties.DefaultLevelID);
                return _Attributes.DefaultLevelID;
            }
            set
            {
                // SetAttrribute receives the field by reference and its return value is assigned
                // back to the same field.
                _Attributes.DefaultLevelID = SetAttrribute(ref _Attributes.DefaultLevelID, value, SimpleAttributesProperties.DefaultLevelID);
            }
        }
        /// <summary>
        /// id defaultniho cenikus
        /// </summary>
        public int DefaultPriceListID
        {
            get
            {
                CheckAttributes(SimpleAttributesProperties.DefaultPriceListID);
                return _Attributes.DefaultPriceListID;
            }
            set
            {
                _Attributes.DefaultPriceListID = SetAttrribute(ref _Attributes.DefaultPriceListID, value, SimpleAttributesProperties.DefaultPriceListID);
            }
        }
        /// <summary>
        /// id defaultniho nakupniho ceniku
        /// </summary>
        public int DefBuyingPriceListID
        {
            get
            {
                CheckAttributes(SimpleAttributesProperties.DefBuyingPriceListID);
                return _Attributes.DefBuyingPriceListID;
            }
            set
            {
                _Attributes.DefBuyingPriceListID = SetAttrribute(ref _Attributes.DefBuyingPriceListID, value, SimpleAttributesProperties.DefBuyingPriceListID);
            }
        }
        public int DefRecPriceListID
        {
            get
            {
                CheckAttributes(SimpleAttributesProperties.DefRecPriceListID);
                return _Attributes.DefRecPriceListID;
            }
            set
            {
                _Attributes.DefRecPriceListID = SetAttrribute(ref _Attributes.DefRecPriceListID, value, SimpleAttributesProperties.DefRecPriceListID);
            }
        }
        public int IDDefaultPayment
        {
            get
            {
                CheckAttributes(SimpleAttributesProperties.IDDefaultPayment);
                return _Attributes.IDDefaultPayment;
            }
            set
            {
                _Attributes.IDDefaultPayment = SetAttrribute(ref _Attributes.IDDefaultPayment, value);
            }
        }
        public int IDDefaultDelivery
        {
            get
            {
                CheckAttributes(SimpleAttributesProperties.IDDefaultDelivery);
                return _Attributes.IDDefaultDelivery;
            }
            set
            {
                _Attributes.IDDefaultDelivery = SetAttrribute(ref _Attributes.IDDefaultDelivery, value);
            }
        }
        public bool IsDefault
        {
            get
            {
                CheckAttributes(SimpleAttributesProperties.IsDefault);
                return _Attributes.IsDefault;
            }
            set
            {
                _Attributes.IsDefault = SetAttrribute(ref _Attributes.IsDefault, value);
            }
        }

        private InputConditionForProfileCollection _InputConditions;
        /// <summary>
        /// Podminky vstupu
        /// </summary>
        [ExchangeAttrs(true, "Profile")]
        public InputConditionForProfileCollection InputConditions
        {
            get
            {
                // Created on first access and bound to this profile. Later reads return the same
                // instance.
                if (_InputConditions == null)
                    _InputConditions = new InputConditionForProfileCollection(_BusinessCore, "InputConditionCollection", this);
                return _InputConditions;
            }
        }

        private SkinUsageConditionCollection _AllSkinUsageConditions;
        [ExchangeAttrs(true, "Profile")]
        public SkinUsageConditionCollection AllSkinUsageConditions
        {
            get
            {
                // Holds the conditions for every skin. SaveAttrs and GetPropertiesState use this
                // field only when it has been created.
                if (_AllSkinUsageConditions == null)
                    _AllSkinUsageConditions = new SkinUsageConditionCollection(_BusinessCore, "SkinUsageConditions", this);
                return _AllSkinUsageConditions;
            }
        }


        private SkinUsageConditionCollection _SelectedSkinUsageConditions;
        /// <summary>
        /// Runs whenever the selected collection resets its conditions. It re-adds the filter
        /// SkinID equal to the active skin, so the skin restriction survives a reset.
        /// </summary>
        void _SelectedSkinUsageConditions_OnResetConditions(DynSql dynamicSql)
        {
            WhereFilterValue value = dynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("SkinID"));
            value.Value = ((Skin)_BusinessCore.ActiveSkin).IDSkin;
            value.CompareOperator = EnumCompareOperator.Equal;
        }

        public void DeleteSkinUsageCondition(SkinUsageCondition cond)
        {
            // Matching uses SkinUsageCondition.Compare, not reference equality. Matches are
            // removed from both the all-skins collection and the active-skin collection.
            for (int i = 0; i < AllSkinUsageConditions.Count; i++)
            {
                if ((AllSkinUsageConditions[i] as SkinUsageCondition).Compare(cond))
                    AllSkinUsageConditions.Remove(i);
            }
            for (int i = 0; i < SelectedSkinUsageConditions.Count; i++)
            {
                if ((SelectedSkinUsageConditions[i] as SkinUsageCondition).Compare(cond))
                {
                    SelectedSkinUsageConditions.Remove(i);
                }
            }
        }

        public void EditSkinUsageCondition(SkinUsageCondition cond)
        {
            // Copies IsDefault, Language, Level and Manufacturer from cond onto each entry in
            // AllSkinUsageConditions that Compare matches. SelectedSkinUsageConditions is not
            // iterated here.
            for (int i = 0; i < AllSkinUsageConditions.Count; i++)
            {
                if ((AllSkinUsageConditions[i] as SkinUsageCondition).Compare(cond))
                {
                    (AllSkinUsageConditions[i] as SkinUsageCondition).IsDefault = cond.IsDefault;
                    (AllSkinUsageConditions[i] as SkinUsageCondition).Language = cond.Language;
                    (AllSkinUsageConditions[i] as SkinUsageCondition).Level = cond.Level;
                    (AllSkinUsageConditions[i] as SkinUsageCondition).Manufacturer = cond.Manufacturer;
                }
            }
        }

        public void AddNewSkinUsageCondition(SkinUsageCondition cond)
        {
            // The same instance goes into both collections.
            AllSkinUsageConditions.Add(cond);
            SelectedSkinUsageConditions.Add(cond);
        }

        public SkinUsageConditionCollection SelectedSkinUsageConditions
        {
            get
            {
                // Rebuilt when the active skin differs from the one the collection was built for.
                // For example, switching the active skin from 3 to 7 discards the old selection
                // and builds one filtered on SkinID = 7. The stored SkinID is what this check
                // compares on the next read.
                if (_SelectedSkinUsageConditions == null ||
                    _SelectedSkinUsageConditions.SkinID != _BusinessCore.ActiveSkin.PrimaryKey)
                {
                    _SelectedSkinUsageConditions = new SkinUsageConditionCollection(_BusinessCore, "SkinUsageConditions", this);
                    WhereFilterValue value = _SelectedSkinUsageConditions.DynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("SkinID"));
                    value.Value = ((Skin)_BusinessCore.ActiveSkin).IDSkin;
                    value.CompareOperator = EnumCompareOperator.Equal;
                    // Hooks the reset handler so the SkinID filter is restored after the
                    // collection clears its conditions.
                    _SelectedSkinUsageConditions.OnResetConditions += new BasicCollection.AddCollectionCondition(_SelectedSkinUsageConditions_OnResetConditions);
                    _SelectedSkinUsageConditions.SkinID = ((Skin)_BusinessCore.ActiveSkin).IDSkin;
                }
                return _SelectedSkinUsageConditions;
            }
        }

        private UserLanguageTextCollection _UserLanguageTexts;
        public UserLanguageTextCollection UserLanguageTexts
        {
            get
            {
                return _UserLanguageTexts;
            }
        }

        [ExchangeAttrs(true, "ISObject", "ISObject")]
        public URLReferenceCollection ProfilePages
        {
            get
            {
                // Profile pages are the URL references of the base object, exposed under a name
                // used by the exchange attribute.
                return AllUrlReferences;
            }
        }



        private ProfileLanguageCollection _ProfileLanguages;
        /// <summary>
        /// kolekce jazyku pro dany profil
        /// </summary>
        [ExchangeAttrs(false, "Profile")]
        public ProfileLanguageCollection ProfileLanguages
        {
            get
            {
                if (_ProfileLanguages == null)
                    _ProfileLanguages = new ProfileLanguageCollection(_BusinessCore, "ProfileLanguageCollection", this);
                return _ProfileLanguages;
            }
        }

        /// <summary>
        /// je jazyk povolen?
        /// </summary>
        public bool IsLanguageEnabled(int IDLanguage)
        {
            // A language counts as enabled exactly when the collection finds a link for its ID.
            ProfileLanguage pl = ProfileLanguages.FindBylanguage(IDLanguage);
            return pl != null;
        }

        private ConfigParamValueCollection _ConfigParamValues;

        /// <summary>
        /// kolekce hodnot konfiguraci vazanych na aktivni skin, leve a prave menu a 
        /// aktualni url stranky - jsou zde prednastaveny pouze urcite hodnoty ostatni je nutno do kolekce nacist
        /// </summary>
        public ConfigParamValueCollection ConfigParamValues
        {
            get { return _ConfigParamValues; }
        }

        private ProfileFilterForProfileCollection _Filters;
        public ProfileFilterForProfileCollection Filters
        {
            get
            {
                if (_Filters == null)
                    _Filters = new ProfileFilterForProfileCollection(_BusinessCore, "ProfileFilterForProfileCollection", this);
                return _Filters;
            }
        }

        private Level _DefaultLevel;
        public Level DefaultLevel
        {
            get
            {
                // GetPropertyValue gets the cached object and the current DefaultLevelID, and its
                // result is stored back into the cache field. The price list, payment and delivery
                // getters below follow the same pattern.
                return _DefaultLevel = (Level)GetPropertyValue(SimpleAttributesProperties.DefaultLevel,
                     (BaseBusinessObject)_DefaultLevel, this.DefaultLevelID);
            }
            set
            {
                // SetProperty writes the level's ID into the attribute by reference. A null value
                // writes int.MinValue, which clears the link. The other linked-object setters do
                // the same with their own ID fields.
                _DefaultLevel = (Level)SetProperty((BaseBusinessObject)_DefaultLevel, value, ref _Attributes.DefaultLevelID,
                     value != null ? value.IDLevel : int.MinValue, SimpleAttributesProperties.DefaultLevel);
            }
        }

        private PriceList _PriceList;
        public PriceList DefaultPriceList
        {
            get
            {
                return _PriceList = (PriceList)GetPropertyValue(SimpleAttributesProperties.DefaultPriceList,
                    (BaseBusinessObject)_PriceList, this.DefaultPriceListID);
            }
            set
            {
                _PriceList = (PriceList)SetProperty((BaseBusinessObject)_PriceList, value, ref _Attributes.DefaultPriceListID,
                    value != null ? value.IDPriceList : int.MinValue, SimpleAttributesProperties.DefaultPriceList);
            }
        }

        private PriceList _DefBuyingPriceList;
        public PriceList DefBuyingPriceList
        {
            get
            {
                return _DefBuyingPriceList = (PriceList)GetPropertyValue(SimpleAttributesProperties.DefBuyingPriceList,
                    (BaseBusinessObject)_DefBuyingPriceList, this.DefBuyingPriceListID);
            }
            set
            {
                _DefBuyingPriceList = (PriceList)SetProperty((BaseBusinessObject)_DefBuyingPriceList, value, ref _Attributes.DefBuyingPriceListID,
                    value != null ? value.IDPriceList : int.MinValue, SimpleAttributesProperties.DefBuyingPriceList);
            }
        }

        private PriceList _DefRecPriceList;
        public PriceList DefRecPriceList
        {
            get
            {
                return _DefRecPriceList = (PriceList)GetPropertyValue(SimpleAttributesProperties.DefRecPriceList,
                    (BaseBusinessObject)_DefRecPriceList, this.DefRecPriceListID);
            }
            set
            {
                _DefRecPriceList = (PriceList)SetProperty((BaseBusinessObject)_DefRecPriceList, value, ref _Attributes.DefRecPriceListID,
                    value != null ? value.IDPriceList : int.MinValue, SimpleAttributesProperties.DefRecPriceList);
            }
        }

        /// <summary>
        /// vychozi zpusob platby
        /// </summary>
        public PaymentMethod DefaultPayment
        {
            get
            {
                return _DefaultPayment = (PaymentMethod)GetPropertyValue(SimpleAttributesProperties.DefaultPayment,
                    (BaseBusinessObject)_DefaultPayment, this.IDDefaultPayment);
            }
            set
            {
                _DefaultPayment = (PaymentMethod)SetProperty((BaseBusinessObject)_DefaultPayment, value, ref _Attributes.IDDefaultPayment,
                    value != null ? value.IDPaymentMethod : int.MinValue, SimpleAttributesProperties.DefaultPayment);
            }
        }

        /// <summary>
        /// vychozi zpusob dopravy
        /// </summary>
        public DeliveryMethod DefaultDelivery
        {
            get
            {
                return _DefaultDelivery = (DeliveryMethod)GetPropertyValue(SimpleAttributesProperties.DefaultDelivery,
                    (BaseBusinessObject)_DefaultDelivery, this.IDDefaultDelivery);
            }
            set
            {
                _DefaultDelivery = (DeliveryMethod)SetProperty((BaseBusinessObject)_DefaultDelivery, value, ref _Attributes.IDDefaultDelivery,
                    value != null ? value.IDDeliveryMethod : int.MinValue, SimpleAttributesProperties.DefaultDelivery);
            }
        }



        public RightsHolder DefaultRightsHolder
        {
            get
            {
                // Not stored per profile: each read fetches the rights holder of the core's Web
                // role.
                Role role = _BusinessCore.GetRole(EnumRole.Web);                
                return role.RightsHolder;
            }
        }

        [ExchangeAttrs(true, "RightsHolder", "DefaultRightsHolder")]
        public FilterForRightsHolderCollection DefaultProductFilters
        {
            get
            {
                // Product filters also come from the Web role, not from this profile.
                Role role = _BusinessCore.GetRole(EnumRole.Web);
                return role.ProductFilters;

            }
        }


        #endregion

        #region PictureInfos

        /// <summary>
        /// <img src="Quaretix.InShop.BasicInterfaces.IModuleObject.GetPictureInfos.jpg" />
        /// <p>
        /// pochopitelne je takto implementovan pouze slozitejsi objekt, ktery ma nactene pole <see cref="ProfileLanguages"/>.
        /// </p>
        /// </summary>
        public override PictureInfo[] GetPictureInfos(EnumPictureInfoSource? source)
        {
            // Flag pictures come first and the base pictures are appended after them. Only
            // languages with a non-empty FlagImage get an entry.
            PictureInfo[] base_pictures = base.GetPictureInfos(source);
            List<PictureInfo> pictures = new List<PictureInfo>();

            for (int i = 0; i < ProfileLanguages.Count; i++)
            {
                if (!string.IsNullOrEmpty(ProfileLanguages[i].FlagImage))
                {
                    PictureInfo info = new PictureInfo();
                    info.Path = ProfileLanguages[i].FlagImage;
                    info.PictureID = ReadGuidFromDB(ProfileLanguages[i].Language.ISObject.ExternalID).ToString();                    
                    // The property name is "Flag_" followed by the language's ExternalID. For an
                    // ExternalID of "EN" this gives "Flag_EN", and the flag handlers below drop
                    // its first five characters to get "EN" back.
                    info.Property = "Flag_" + ProfileLanguages[i].Language.ISObject.ExternalID;
                    info.ObjectDef = "Layout\\img\\Flags";
                    info.PropertyInPath = false;
                    info.ExternalID = ISObject.ExternalID;
                    info.IDISObjectType = ISObject.IDISObjectType;                    
                    pictures.Add(info);
                }
            }
            pictures.AddRange(base_pictures);
            return pictures.ToArray();
        }

        public int GetFlagCode(string lang)
        {
            // Both parts are upper-cased, so the code does not depend on case. For language "en"
            // and profile "Main", the hashed key is "LANGENPROFILEMAIN". The same language gets a
            // different code in each profile.
            string flag_key = "LANG" + lang.ToUpper() + "PROFILE" + ISObject.ExternalID.ToUpper();
            return StringUtils.GetHashCodeInvariant(flag_key);            
        }

        /// <summary>
        /// Return if Thumb is disabled.
        /// </summary>
        /// <param name="property"></param>
        public override bool ThumbIsDisabled(string property)
        {
            // Any property starting with "flag", in any case, always has thumbnails enabled. Other
            // properties defer to the base class.
            if (property.ToLower().StartsWith("flag"))
                return false;
            else
                return base.ThumbIsDisabled(property);
        }


        string ReadGuidFromDB(string lang)
        {                        
            // The flag code is the lookup value for intSubLevelID, matching what
            // GetPictureSubLevel returns for flag properties.
            int hash = GetFlagCode(lang);
            object res = _BusinessCore.DBEngineMod.ExecuteScalar(CommandType.Text,
                string.Format("SELECT guidID FROM DSG_SQLFS_File where intSubLevelID ={0} AND intLevelID = 9", hash));
            // A NULL column gives an empty string. When no row matches, Convert.ToString of a null
            // reference also returns an empty string.
            if (res == DBNull.Value)
                return string.Empty;

            return Convert.ToString(res);
        }

        async Task<string> ReadGuidFromDBAsync(string lang)
        {
            int hash = GetFlagCode(lang);
            // Async twin of ReadGuidFromDB, with the same query and the same empty-string results.
            object res = await _BusinessCore.DBEngineMod.ExecuteScalarAsync(CommandType.Text,
                string.Format("SELECT guidID FROM DSG_SQLFS_File where intSubLevelID ={0} AND intLevelID = 9", hash));
            if (res == DBNull.Value)
                return string.Empty;

            return Convert.ToString(res);
        }

        public override string GetPictureGuid(string Property)
        {
            if (IsFilesProp(Property))
            {
                // Ordinary file properties use the base storage. Only flag properties are resolved
                // here.
                return base.GetPictureGuid(Property);
            }
            else
            {
                //return language flag Guid image
                if (Property.ToLower().StartsWith("flag"))
                {
                    // Drops the five-character "Flag_" prefix that GetPictureInfos puts in front
                    // of the language code.
                    string lang = Property.Substring(5);
                    return ReadGuidFromDB(lang);
                }
                return string.Empty;
            }
        }

        public override async Task<string> GetPictureGuidAsync(string Property)
        {
            if (IsFilesProp(Property))
            {
                return await base.GetPictureGuidAsync(Property);
            }
            //return language flag Guid image
            if (Property.ToLower().StartsWith("flag"))
            {
                string lang = Property.Substring(5);
                return await ReadGuidFromDBAsync(lang);
            }
            // Properties that are neither file properties nor flags have no GUID.
            return string.Empty;
        }

        public override void SetPictureGuid(string Property, string guid)
        {
            // Only file properties are stored. Flag GUIDs are not written here; they are looked up
            // from the file table by flag code.
            if (IsFilesProp(Property))
            {
                base.SetPictureGuid(Property, guid);
            }
        }

        public override async Task SetPictureGuidAsync(string Property, string guid)
        {
            // Async twin of SetPictureGuid with the same rule.
            if (IsFilesProp(Property))
            {
                await base.SetPictureGuidAsync(Property, guid);
            }
        }

        public override int GetPictureType(string Property)
        {
            if (IsFilesProp(Property))
            {
                // For file properties the picture type is their sub-level. Flags get type 0 and
                // anything else gets -1.
                return GetPictureSubLevel(Property);
            }
            else
            {
                if (Property.ToLower().StartsWith("flag"))
                    return 0;
                else
                    return -1;
            }
        }


        public override int GetPictureSubLevel(string Property)
        {
            if (IsFilesProp(Property))
                return base.GetPictureSubLevel(Property);
            else if (Property.ToLower().StartsWith("flag"))
            {
                // Same five-character prefix removal as in GetPictureGuid, so the sub-level equals
                // GetFlagCode of the language code.
                string lang = Property.Substring(5);                

                return GetFlagCode(lang);
            }
            else
                return -1;
        }

        public override int GetPictureLevel(string Property)
        {
            if (IsFilesProp(Property))
                return base.GetPictureLevel(Property);
            else if (Property.ToLower().StartsWith("flag"))
            {                
                // Flags belong to the Layout group. Any property that is neither a file property
                // nor a flag falls back to the UrlAddrFile group.
                return (int)EnumGroup.Layout;
            }
            else
                return (int)EnumGroup.UrlAddrFile;
        }

        #endregion

        #region trida URLReferenceProfile

        /// <summary>
        /// test zda se jedna o nestandarni (editovatelnou) stranku
        /// </summary>
        private Boolean IsOwnPage(string url)
        {                        
            // Case-insensitive: every URL other than WELCOME and CATALOGUE counts as an editable
            // page of the profile.
            return url.ToUpper() != "WELCOME" &&
                url.ToUpper() != "CATALOGUE";
        }

        /// <summary>
        /// pozice defaultni stranky (primarni, aux1, aux2)
        /// </summary>
        public EnumUrlWindowPosition DefaultPagePosition
        {
            get
            {
                EnumUrlWindowPosition result = EnumUrlWindowPosition.Primary;
                // DefaultPage can return "WELCOME", which is not an own page, so that case keeps
                // Primary.
                if (IsOwnPage(DefaultPage))
                {
                    URLReference defPage = ISObject.GetDefaultPage();
                    // Only a positive WindowType is cast to the enum. Zero or negative values keep
                    // Primary.
                    if (defPage.WindowType > 0)
                    {
                        result = (EnumUrlWindowPosition)defPage.WindowType;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// url defaultni stranky
        /// </summary>
        public string DefaultPage
        {
            get
            {
                URLReference defPage = ISObject.GetDefaultPage();
                if (defPage != null)
                {
                    // For a language-independent page, an editable URL is placed under ReferID;
                    // for example, ReferID "shop" and "about.htm" give "shop/about.htm" with the
                    // platform's path separator. WELCOME and CATALOGUE are returned as stored.
                    if (defPage.LangInDependent)
                        if (IsOwnPage(defPage.URLAddress))
                            return Path.Combine(ReferID, defPage.URLAddress);
                        else
                            return defPage.URLAddress;
                    else
                    {
                        // For a language-dependent page, the folder is ReferID, an underscore and
                        // the active language's UniqueID. If no attributes exist for the active
                        // language, the result falls back to "WELCOME".
                        URLReferenceLangAttrs defPageLang = defPage.URLReferenceLangAttrs.FindAttrsByLang(_BusinessCore.ActiveLanguage);

                        if (defPageLang != null)
                        {
                            if (IsOwnPage(defPageLang.URLAddress))
                                return Path.Combine(ReferID + "_" + _BusinessCore.ActiveLanguage.UniqueID,
                                    defPageLang.URLAddress);
                            else
                                return defPageLang.URLAddress;
                        }
                        else
                            return "WELCOME";
                    }
                }
                else
                    return "WELCOME";
            }
        }
        #endregion
        /// <summary>
        /// defaultni jazyk profilu
        /// </summary>
        public Language DefaultLanguage
        {
            get
            {
                // Returns the language of the first link marked IsDefault. It returns null when no
                // link is marked or the profile has no languages.
                for (var i = 0; i < ProfileLanguages.Count; i++)
                {
                    ProfileLanguage pl = ProfileLanguages[i];
                    if (pl.IsDefault)
                        return pl.Language;
                }
                return null;
            }
        }

        public string MerchantRecipientEmail
        {
            get
            {
                // Reads the RecipientAddress value of the "MailBasic" tag on every call; nothing
                // is cached in the profile.
                Tag tag = new Tag(_BusinessCore, "MailBasic");
                if (tag != null)
                {
                    return tag.GetTagValue("RecipientAddress").ToString();
                }
                return string.Empty;
            }
            set
            {
                // The setter loads the tag group, changes the value and saves the tag at once. The
                // change does not wait for the profile's own save.
                TagGroups tg = new TagGroups(_BusinessCore, "E3B725FC-3476-4C6D-B6AB-17559C01321C", 1, true);
                Tag tag = tg.Tags.FindTag("MailBasic");
                tag.SetTagValue("RecipientAddress", value);
                tag.Save();
            }
        }

        public string MerchantSenderEmail
        {
            get
            {
                // Same as MerchantRecipientEmail, but reads the SenderAddress value.
                Tag tag = new Tag(_BusinessCore, "MailBasic");
                if (tag != null)
                {
                    return tag.GetTagValue("SenderAddress").ToString();
                }
                return string.Empty;
            }
            set
            {
                // Saves the SenderAddress value immediately, independently of the profile save.
                TagGroups tg = new TagGroups(_BusinessCore, "E3B725FC-3476-4C6D-B6AB-17559C01321C", 1, true);
                Tag tag = tg.Tags.FindTag("MailBasic");
                tag.SetTagValue("SenderAddress", value);
                tag.Save();
            }
        }

        #region isenabled

        public bool IsLanguageEnabled(Language language)
        {
            // Linear scan comparing IDLanguage of each linked language. A profile with no
            // languages returns false.
            for (int i = 0; i < ProfileLanguages.Count; i++)
            {
                ProfileLanguage pl = ProfileLanguages[i];
                if (pl.IDLanguage == language.IDLanguage)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Je měna pro některý z povolených jazyků profilu enabled
        /// </summary>
        /// <param name="currency"></param>
        public bool IsCurrencyEnabled(Currency currency)
        {
            // True as soon as any linked language lists a currency with the same IDCurrency among
            // its enabled currencies. With no languages or no matching currency it returns false.
            for (int i = 0; i < ProfileLanguages.Count; i++)
            {
                ProfileLanguage pl = ProfileLanguages[i];
                for (int j = 0; j < pl.Language.EnabledCurrencies.Count; j++)
                {
                    CurrenciesForLanguage cl = pl.Language.EnabledCurrencies[j];
                    if (cl.IDCurrency == currency.IDCurrency)
                        return true;
                }
            }
            return false;
        }

        #endregion

    }
}
