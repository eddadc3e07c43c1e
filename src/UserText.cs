using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.BusinessConfig;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Misc.Logging;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Attributes
    /// </summary>
    [Serializable()]
    public class UserTextAttributes : ISObjectBaseAttributes
    {

        /// <summary>
        /// Returns specified property
        /// </summary>
        public override int GetPrimaryKey()
        {
            return IDUserText;
        }

        /// <summary>
        /// Sets specified property
        /// </summary>
        public override void SetPrimaryKey(int Value)
        {
            IDUserText = Value;
        }


        /// <summary>
        /// Primary key
        /// </summary>
        public int IDUserText = Int32.MinValue;

        /// <summary>
        /// Designation
        /// </summary>
        public string UserTextIdentifier = String.Empty;

        /// <summary>
        /// Kategorie
        /// </summary>
        public int Category = Int32.MinValue;

        /// <summary>
        /// Priority. Sorting criteria
        /// </summary>
        public int OrderPriority = Int32.MinValue;


    }


    /// <summary>
    /// Text Variant
    /// </summary> 
    public class UserText : ISObjectBase, IUserText
    {
        # region Logovani
        Quaretix.InShop.Misc.Logging.LogObject logObject;
        Guid lastMessageID;      
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inBusinessCore">Instance of BusinessCore</param>
        /// <param name="PrimaryKey">Primary Key</param>
        public UserText(BusinessCore inBusinessCore, int PrimaryKey)
            : base(inBusinessCore, PrimaryKey)
        {
        }



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inBusinessCore">Instance of BusinessCore</param>
        /// <param name="inExternalID">External ID</param>
        /// <param name="NestID">Node ID</param>
        /// <param name="InvokeErrorOnMissing">If true, exception will be thrown in case that not exists or not specified exception should be thrown</param>
        public UserText(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
            : base((int)EBaseObjectType.botUserText, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing)
        {
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inBusinessCore">Instance of BusinessCore</param>
        /// <param name="Data">Data</param>
        /// <param name="Property">Property base name</param>
        public UserText(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        {
        }


        public UserText(BusinessCore inBusinessCore)
            : base((int)EBaseObjectType.botUserText, inBusinessCore)
        {
        }


        /// <summary>
        /// The base constructor gets no core, so _BusinessCore has to be set before
        /// LoadByUserTextIdent, which depends on it.
        /// </summary>
        public UserText(BusinessCore inBusinessCore, string UserTextIdent)
            : base()
        {
            // inicializace atributu
            _BusinessCore = inBusinessCore;
            LoadByUserTextIdent(UserTextIdent);
        }


        private UserTextAttributes _Attributes = new UserTextAttributes();

        protected override BaseAttributes Attributes
        {
            get
            {
                return _Attributes;
            }
        }


        /// <summary>
        /// Saves attributes
        /// </summary>
        /// <param name="CheckVersion">Check version</param>
        protected override void SaveAttrs(bool CheckVersion)
        {
            // attributy objektu
            base.SaveAttrs(CheckVersion);

            if (_AllUserLanguageTexts != null)
                _AllUserLanguageTexts.SaveCollection(CheckVersion);


            // Runs only on a server importing in remote master exchange mode. The base attributes
            // and the language texts are saved first; after that, the "srv_"-prefixed twin of this
            // identifier is deleted.
            if (_BusinessCore.ServerMode && !_BusinessCore.BuiltImportMode && _BusinessCore.IsImport && _BusinessCore.IsMasterExchangeMode(BusinessCore.EnumMasterMode.emRemote))
            {

                // The check lowercases the identifier, so any identifier containing "slide" in any
                // letter case keeps its "srv_" twin.
                if (!this.UserTextIdentifier.ToLower().Contains("slide"))
                {
                    try
                    {
                        UserText item = new UserText(this._BusinessCore, "srv_" + UserTextIdentifier);
                        if (item != null && item._SaveState != EnumSaveState.New)
                            item.Delete(true);
                    }
                    catch (EdbItmNotExists)
                    {
                    }

                }


            }
        }



        public override void Refresh()
        {
            // nejprve TextVariant ...
            base.Refresh();
            // ... a pak language texty
            AllUserLanguageTexts.Refresh();
        }


        public override async System.Threading.Tasks.Task RefreshAsync()
        {
            // nejprve TextVariant ...
            await base.RefreshAsync();
            // ... a pak language texty
            await AllUserLanguageTexts.RefreshAsync();
        }


        protected override void Delete(bool ForceDelete)
        {


            bool deleteOk = true;


            if (_BusinessCore.IsImport && _BusinessCore.ServerMode)
            {
                // During a server import, items whose identifier starts with "srv_slide" (any
                // case) are silently kept; the call returns without deleting them.
                if (UserTextIdentifier.ToLower().StartsWith("srv_slide"))
                    deleteOk = false;
            }

            if (deleteOk)
                base.Delete(ForceDelete);


        }


        /// <summary>
        /// Gets Properties state
        /// </summary>
        protected override EnumSaveState GetPropertiesState()
        {
            EnumSaveState saveState = base.GetPropertiesState();
            // Any change in the language-text collection marks the whole item Updated, so edits
            // made only to texts still get saved.
            saveState = WriteCollectionToSaveInfos(_AllUserLanguageTexts, "AllUserLanguageTexts") == EnumSaveState.NoChanges ? saveState : Quaretix.InShop.BusinessLayer.EnumSaveState.Updated;
            return saveState;
        }


        public UserLanguageText AddLanguageText(Language lang, Profile profile)
        {
            // refresh nejprve
            AllUserLanguageTexts.Refresh();
            // Refreshing first lets a row that already exists in storage be found, so no second
            // text is added for the same profile and language. A text that already exists is
            // returned unchanged.
            UserLanguageText result = AllUserLanguageTexts.GetByProfileAndLang(profile, lang);

            if (result == null)
            {
                result = new UserLanguageText(_BusinessCore);
                result.UserText = this;
                result.Profile = profile;
                result.Language = lang;
                result.UseUserText = false;

                AllUserLanguageTexts.Add(result);
            }

            return result;
        }


        /// <summary>
        /// Copy this object to target
        /// </summary>
        /// <param name="target">Target</param>
        public override void CopyTo(BaseBusinessObject target)
        {
            // A target that is not a UserText is ignored and nothing is copied.
            if (target is UserText)
            {
                base.CopyTo(target);

                UserText newUserText = target as UserText;

                if (_AllUserLanguageTexts != null)
                {
                    _AllUserLanguageTexts.CopyTo(newUserText);
                }

                if (_UserLanguageText != null)
                {
                    newUserText._UserLanguageText = new UserLanguageText(_BusinessCore);
                    _UserLanguageText.CopyTo(newUserText._UserLanguageText);
                    // Each copied text gets a new object and is pointed back at the new owner, not
                    // at this item.
                    newUserText._UserLanguageText.UserText = newUserText;
                }


                if (_DefaultLanguageTexts != null)
                {
                    newUserText._DefaultLanguageTexts = new UserLanguageText(_BusinessCore);
                    _DefaultLanguageTexts.CopyTo(newUserText._DefaultLanguageTexts);
                    newUserText._DefaultLanguageTexts.UserText = newUserText;
                }

                // ostatni member navazane na vazbu 1:n nenastavuji, vzniknou na tarcovem objektu lazy loadingem
            }
        }


        /// <summary>
        /// Creates language text for current language and current profile
        /// </summary>
        public void CreateUserLanguageText()
        {
            // Does nothing when the active profile and language already have a text. A new text is
            // added to the collection so it is saved with this item.
            if (UserLanguageText == null)
            {
                _UserLanguageText = new UserLanguageText(_BusinessCore);
                _UserLanguageText.UserText = this;
                _UserLanguageText.Profile = (Profile)_BusinessCore.ActiveProfile;
                _UserLanguageText.Language = _BusinessCore.ActiveLanguage;
                _UserLanguageText.UseUserText = false;
                AllUserLanguageTexts.Add(_UserLanguageText);
            }
        }


        /// <summary>
        /// Gets IDUserText value
        /// </summary>
        public int IDUserText
        {
            get
            {
                CheckAttributes("IDUserText");
                return _Attributes.IDUserText;
            }
        }

        /// <summary>
        /// UserText identifier. Unique identifier of the UserText individual items.
        /// </summary>
        public string UserTextIdentifier
        {
            get
            {
                CheckAttributes("UserTextIdentifier");
                return _Attributes.UserTextIdentifier;
            }
            set
            {
                _Attributes.UserTextIdentifier = SetAttrribute(ref _Attributes.UserTextIdentifier, value);
            }
        }


        /// <summary>
        /// Kategorie
        /// </summary>
        public int Category
        {
            get
            {
                CheckAttributes("Category");
                return _Attributes.Category;
            }
            set
            {
                _Attributes.Category = SetAttrribute(ref _Attributes.Category, value);
            }
        }


        /// <summary>
        /// Priority
        /// </summary>
        public int OrderPriority
        {
            get
            {
                CheckAttributes("OrderPriority");
                return _Attributes.OrderPriority;
            }
            set
            {
                _Attributes.OrderPriority = SetAttrribute(ref _Attributes.OrderPriority, value);
            }
        }


        private UserLanguageText _UserLanguageText = null;
        private int LastIDProfileForUserText = Int32.MinValue;
        private int LastIDLanguageForUserText = Int32.MinValue;
        /// <summary>
        /// Language Text Variant for preferred language selected in Business core
        /// </summary>
        public UserLanguageText UserLanguageText
        {
            get
            {
                // activni profil je zvolen pred volanim actuallanguagetext
                if (_BusinessCore.ActiveProfile == null)
                    _BusinessCore.ActiveProfile = new Profile(_BusinessCore, true);

                // Looked up again on every read. The _UserLanguageText field is not consulted
                // here.
                return AllUserLanguageTexts.GetByProfileAndLang((Profile)_BusinessCore.ActiveProfile, _BusinessCore.ActiveLanguage);
            }
        }


        private UserLanguageText _DefaultLanguageTexts = null;
        /// <summary>
        /// Language Text variant for default language selected in Business core.
        /// </summary>
        public UserLanguageText DefaultLanguageTexts
        {
            get
            {
                // Built once and then reused. Later changes to the default language are not picked
                // up through this getter.
                if (_DefaultLanguageTexts == null)
                    SetDefLangAttrs(_BusinessCore.GetDefaultLanguage());

                return _DefaultLanguageTexts;
            }
        }

        private void SetDefLangAttrs(Language language)
        {
            // test defaultni jazykove verze
            if (_BusinessCore.GetDefaultLanguage() != null)
            {

                // prvne se podivame, jestli nasty at atributu neni v _ObjectData
                // pokud je, vytvorime novy objekt a dame ho do _DefaultLanguageTexts
                // pokud neni, tak do _DefaultLanguageTexts dame prislusny objekt z kolekce AllUserLanguageTexts
                // podivame se, jestli objekt v _DefaultLanguageTexts je, pokud ne, tak ho z _ObjectData vytvorime, overime pro jaky language je objekt
                // pokud je jiny, tak ho nacteme ze kolekce AllUserLanguageTexts
                if (_DefaultLanguageTexts == null || _DefaultLanguageTexts.IDLanguage != language.IDLanguage)
                {
                    // test predpokladaneho jmena property v ObjectData
                    string PropertyName = GetThisPropertyName();
                    // The name is "DefaultLanguageTexts" at top level or
                    // "<parent>.DefaultLanguageTexts" when nested; for example,
                    // "Item.DefaultLanguageTexts".
                    PropertyName = PropertyName == String.Empty ? "DefaultLanguageTexts" : PropertyName + ".DefaultLanguageTexts";

                    // test existence
                    if (IsExistsPropertyObjectData(PropertyName))
                    {
                        // vytvoreni noveho objektu
                        try
                        {
                            _DefaultLanguageTexts = new UserLanguageText(_BusinessCore, _ObjectData, PropertyName);
                        }
                        catch (EPrimaryKeyIsNull)
                        {
                            // sem by se to nemelo nikdy dostat - kontrola je na zacatku funkce IsExistsPropertyObjectData
                            _DefaultLanguageTexts = null;
                        }
                    }
                    else
                    {
                        // dostani z kolekce UserLanguageText
                        try
                        {
                            // Uses the active profile together with the default language. A lookup
                            // failure leaves the field null, so callers must handle null.
                            _DefaultLanguageTexts = AllUserLanguageTexts.GetByProfileAndLang(
                                (Profile)_BusinessCore.ActiveProfile,
                                language);
                        }
                        catch (EObjectNotInserted)
                        {
                            _DefaultLanguageTexts = null;
                        }
                        catch (EdbItmNotExists)
                        {
                            _DefaultLanguageTexts = null;
                        }
                    }
                }
            }
            else
            {
                // Both DefaultLanguageTexts and SelectedLanguageTexts throw here when the
                // BusinessCore has no default language.
                throw new EActiveLanguageNotSet();
            }

        }


        private UserLanguageText _SelectedLanguageTexts = null;
        /// <summary>
        /// Language Text variant for language selected in Business core.
        /// </summary>
        public UserLanguageText SelectedLanguageTexts
        {
            get
            {
                // Rebuilt whenever the active language ID differs from the cached one, so a
                // language switch is reflected on the next read.
                if (_SelectedLanguageTexts == null || _SelectedLanguageTexts.IDLanguage != _BusinessCore.ActiveLanguage.IDLanguage)
                    SetSelLangAttrs(_BusinessCore.ActiveLanguage);

                return _SelectedLanguageTexts;
            }
        }


        private void SetSelLangAttrs(Language language)
        {
            // test defaultni jazykove verze
            if (_BusinessCore.GetDefaultLanguage() != null)
            {

                // prvne se podivame, jestli nasty at atributu neni v _ObjectData
                // pokud je, vytvorime novy objekt a dame ho do _SelectedLanguageTexts
                // pokud neni, tak do _SelectedLanguageTexts dame prislusny objekt z kolekce AllUserLanguageTexts
                // podivame se, jestli objekt v _SelectedLanguageTexts je, pokud ne, tak ho z _ObjectData vytvorime, overime pro jaky language je objekt
                // pokud je jiny, tak ho nacteme ze kolekce AllUserLanguageTexts
                if (_SelectedLanguageTexts == null || _SelectedLanguageTexts.IDLanguage != language.IDLanguage)
                {
                    // test predpokladaneho jmena property v ObjectData
                    string PropertyName = GetThisPropertyName();
                    PropertyName = PropertyName == String.Empty ? "SelectedLanguageTexts" : PropertyName + ".SelectedLanguageTexts";

                    // test existence
                    if (IsExistsPropertyObjectData(PropertyName))
                    {
                        // vytvoreni noveho objektu
                        try
                        {
                            _SelectedLanguageTexts = new UserLanguageText(_BusinessCore, _ObjectData, PropertyName);
                        }
                        catch (EPrimaryKeyIsNull)
                        {
                            // sem by se to nemelo nikdy dostat - kontrola je na zacatku funkce IsExistsPropertyObjectData
                            _SelectedLanguageTexts = null;
                        }
                    }
                    else
                    {
                        // dostani z kolekce UserLanguageTexts
                        try
                        {
                            // Falls back to the text for the active profile and language.
                            _SelectedLanguageTexts = this.UserLanguageText;
                        }
                        catch (EObjectNotInserted)
                        {
                            _SelectedLanguageTexts = null;
                        }
                        catch (EdbItmNotExists)
                        {
                            _SelectedLanguageTexts = null;
                        }
                    }
                }
            }
            else
            {
                throw new EActiveLanguageNotSet();
            }

        }


        private UserLanguageTextCollection _AllUserLanguageTexts;
        /// <summary>
        /// All Language Text variants.
        /// </summary>
        [ExchangeAttrs(true, "UserText")]
        public UserLanguageTextCollection AllUserLanguageTexts
        {
            get
            {
                if (_AllUserLanguageTexts == null)
                    _AllUserLanguageTexts = new UserLanguageTextCollection(_BusinessCore, "UserLanguageTextCollection", this);
                return _AllUserLanguageTexts;
            }

            // funkce je navrzena jako internal pro pouziti pri kopii, tj. po kopii je presunut pointer na vsechny UserTextVariant
            // nastavuje se pouze kolekce, nikoliv IBOs
            internal set
            {
                _AllUserLanguageTexts = value;
            }
        }



        /// <summary>
        /// Returns UserTextVariant for text language represent by IDLanguage, current preferred profie and AssociatedTextTypeByPriority
        /// </summary>
        /// <param name="IDLanguage"></param>
        /// <returns></returns>
        public UserLanguageText GetUserLanguageText(int IDLanguage)
        {
            // Uses the active profile; the result is null when no text exists for that profile and
            // language.
            return AllUserLanguageTexts.GetByProfileAndLang(
                   (Profile)_BusinessCore.ActiveProfile,
                   _BusinessCore.GetLanguage(IDLanguage));
        }


        /// <summary>
        /// TextID of Shown user text. This is TextID of text group. Used for construction of unique key for browsing shown user texts.
        /// </summary>
        public string TextID
        {
            get
            {
                return ISObject.TextID;
            }
            set
            {
                ISObject.TextID = value;
            }
        }


        private UserTextInTextGroupForUserTextCollection _UserTextInTextGroups;
        /// <summary>
        /// List of text groups to which a 
        /// text group belongs
        /// </summary>
        public UserTextInTextGroupForUserTextCollection UserTextInTextGroups
        {
            get
            {
                if (_UserTextInTextGroups == null)
                    _UserTextInTextGroups = new UserTextInTextGroupForUserTextCollection(_BusinessCore, "UserTextInTextGroupCollection", this);
                return _UserTextInTextGroups;
            }
        }


        /// <summary>
        /// Textgroup
        /// </summary>
        public TextGroup TextGroup
        {
            get
            {
                // Takes only the first group link. It depends on the item belonging to at least
                // one text group.
                return UserTextInTextGroups[0].TextGroup;
            }
        }

        # region Priorita archivace

        /// <summary>
        /// Loages text item by TextPathName
        /// </summary>
        /// <param name="UserTextIdent">Path + Name of text item</param>
        protected void LoadByUserTextIdent(string UserTextIdent)
        {
            LogStartAction(this.GetType().Name, UserTextIdent, String.Empty);

            // The cache holds three kinds of value: -1 marks an identifier already known to be
            // missing, Int32.MinValue means nothing is cached, and any other value is the primary
            // key.
            RESULT_STATE result;
            int primaryKey = LoadPrimaryKeyForUserTextIdentFromCache(UserTextIdent);
            if (primaryKey == -1)
                // vyvolani standardni vyjimky
                throw _BusinessCore.GetExceptionByResult(RESULT_STATE.OBJECT_NOT_FOUND);
            else if (primaryKey == Int32.MinValue)
            {
                BaseData data = AssignDataToMicroCore();
                Quaretix.InShop.MicroCore.LayoutModule ly = new Quaretix.InShop.MicroCore.LayoutModule(_BusinessCore.MicroCore);
                SimpleProcedure prcAttrs = GetProcedure("UserTextIdent");
                result = ly.ReadUserTextByIdent(UserTextIdent, ref data, prcAttrs.SqlName);

                if (result == RESULT_STATE.OK)
                {
                    // do ObjectData se zapisuje nazev tabulky podle SQL procedury
                    data.Data.Tables = prcAttrs.MappedTables;

                    _Prefix = GetDataPrefix(data);
                    // Must run before SavePrimaryKeyForUserTextIdentToCache, which reads the key
                    // from Attributes.
                    SetPrimaryKey(data.Data);
                    SavePrimaryKeyForUserTextIdentToCache(UserTextIdent);
                    SaveDataToCache(data.Data);
                }
                else
                {
                    if (result == RESULT_STATE.OBJECT_NOT_FOUND)
                    {
                        // Caches the miss as -1, so repeated lookups of an unknown identifier
                        // throw without another database read until the entry expires.
                        SavePrimaryKeyForUserTextIdentToCache(UserTextIdent, -1);
                    }
                    throw _BusinessCore.GetExceptionByResult(result);
                }
            }
            else
                LoadByPrimaryKey(primaryKey);

            LogFinishAction();
        }


        // ukladam primarni klic k UserTextIdentifier
        protected void SavePrimaryKeyForUserTextIdentToCache(string UserTextIdent)
        {
            SavePrimaryKeyForUserTextIdentToCache(UserTextIdent, Attributes.GetPrimaryKey());
        }


        /// <summary>
        /// Ulozi do cache primarni klic a user text identifier
        /// </summary>
        protected void SavePrimaryKeyForUserTextIdentToCache(string UserTextIdent, int id)
        {
            // The context comes from the runtime type. For UserText it becomes
            // "$$__QUARETIX.INSHOP.LAYOUTMODULE.USERTEXT_ByUserTextIdent_&_", so derived types
            // keep separate identifier maps.
            string sContext = this.GetType().ToString().ToUpper();
            sContext = String.Format("$$__{0}_ByUserTextIdent_&_", sContext);
            // Both hits and misses expire 20 minutes after being stored, measured by local time.
            _BusinessCore.Cache.Add(
                        sContext,
                        UserTextIdent,
                        id,
                        0, 0, 0, 0, 0,
                        Quaretix.Framework.CacheManager.EnumPriority.cpHigh,
                        DateTime.Now.AddMinutes(20)
                        );
        }

        /// <summary>
        /// Odstrani z cache primarni klic a user text identifier
        /// </summary> 
        protected void RemovePrimaryKeyForUserTextIdentFromCache(string UserTextIdent)
        {
            string sContext = this.GetType().ToString().ToUpper();
            sContext = String.Format("$$__{0}_ByUserTextIdent_&_", sContext);
            _BusinessCore.Cache.Remove(
                     sContext,
                     UserTextIdent,
                     0, 0, 0, 0, 0);

        }

        /// <summary>
        /// Ziska z cache primarni klic k user text identifier
        /// Neexistujici polozka vrati int.minvalue
        /// </summary>
        protected int LoadPrimaryKeyForUserTextIdentFromCache(string UserTextIdent)
        {
            string sContext = this.GetType().ToString().ToUpper();
            sContext = String.Format("$$__{0}_ByUserTextIdent_&_", sContext);
            object obj = _BusinessCore.Cache.Get(
                     sContext,
                     UserTextIdent,
                     0, 0, 0, 0, 0);

            // A missing entry or a non-int value both read as Int32.MinValue, meaning not cached.
            if (obj != null && obj is int)
                return (int)obj;
            else
                return Int32.MinValue;
        }

        // zrusim instanci v cache podle
        protected override void RemoveThisInstanceFromCache()
        {
            base.RemoveThisInstanceFromCache();
            // Drops the identifier-to-key mapping together with the instance, so a later lookup by
            // identifier reads again instead of reusing the old key.
            RemovePrimaryKeyForUserTextIdentFromCache(UserTextIdentifier);
        }

        protected override void RemoveThisObjectFromCache()
        {
            base.RemoveThisObjectFromCache();
            RemovePrimaryKeyForUserTextIdentFromCache(UserTextIdentifier);
        }
        # endregion Priorita archivace

        # region Logovani
        private void LogStartAction(string message, string parameters, string sqlquery)
        {
            logObject = _BusinessCore.LogModule;
            if (logObject != null)
                lastMessageID = logObject.StartAction(
                    new SQLActionLogRequest(
                           LogFileIdentifier.lfiPublicLayer,
                           LONGACTIONS.LYGET_USER_TEXT_BY_IDENT,
                           sqlquery,
                           String.Empty,
                           String.Empty,
                           message,
                           parameters
                           )
                    );
        }

        private void LogFinishAction()
        {
            if (logObject != null)
                logObject.FinishAction(lastMessageID);
        }
        # endregion Logovani



        /// <summary>
        /// Populates default (internal language / base language) text values from other object.
        /// </summary>
        /// <param name="target">Target object.</param>
        public void CopyDefaultTextsTo(UserText target)
        {
            for (int i = 0; i < AllUserLanguageTexts.Count; ++i)
            {
                // Copies only DefaultText. The target's Text and UseUserText stay as they are, and
                // a missing target entry is created per profile and language.
                UserLanguageText currVersion = target.AllUserLanguageTexts.GetByProfileAndLang(this.AllUserLanguageTexts[i].Profile, this.AllUserLanguageTexts[i].Language);
                if (currVersion == null)
                    currVersion = target.AddLanguageText(this.AllUserLanguageTexts[i].Language, this.AllUserLanguageTexts[i].Profile);
                // DefaultText property se tady nastavuje, aby bylo jasne ze se nastavuje default text. Nastavuje se zde, pac se ma nastavit na zalarajici machine text a ne na importovany text. Jednoduche je diky tomu, ze nastaveni defaultniho textu ma provest jak redakce, tak i import.
                currVersion.DefaultText = this.AllUserLanguageTexts[i].DefaultText;
            }
        }


        #region Services for Bindings


        private Profile DefaultProfile
        {
            get
            {
                // The DefaultTextXX properties use the default profile, not the active one.
                return _BusinessCore.GetDefaultProfile() as Profile;
            }
        }


        private string _DefaultTextCZ;
        private LanguageCollection langs = null;
        /// <summary>
        /// DefaultTextCZ. Used for binding in controls and for exposing values to backup services. Backup service do not have a support for data structures.
        /// </summary>
        public string DefaultTextCS
        {
            // Pri pouziti setru, getru :-( neni treba dodelavat exchange schemata, binding v ui a ... Jinak by bylo nutne pridat property DefaultText do kolekce AllUserLanguageTexts
            get
            {
                Language lang = GetLangByExtID("CS");
                if (lang != null)
                {
                    // Returns null when the language code is unknown or no default-profile text
                    // exists for it.
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);
                    if (langText != null)
                        return langText.DefaultText;
                    else
                        return null;
                }
                else
                    return null;
            }
            set
            {
                Language lang = GetLangByExtID("CS");
                // An unknown language code makes the setter a no-op.
                if (lang != null)
                {
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);

                    if (langText == null)
                    {
                        langText = new UserLanguageText(_BusinessCore);
                        langText.Language = lang;
                        langText.UserText = this;
                        langText.Profile = DefaultProfile;
                        langText.DefaultText = value;
                        // _AllUserLanguageTexts is non-null here because AllUserLanguageTexts was
                        // read two lines earlier. The same holds for the SK, EN and DE setters.
                        _AllUserLanguageTexts.Add(langText);
                    }
                    else
                    {
                        langText.DefaultText = value;
                    }
                }
            }

        }


        /// <summary>
        /// DefaultTextSK. Used for binding in controls and for exposing values to backup services. Backup service do not have a support for data structures.
        /// </summary>
        public string DefaultTextSK
        {
            // Pri pouziti setru, getru :-( neni treba dodelavat exchange schemata, binding v ui a ... Jinak by bylo nutne pridat property DefaultText do kolekce AllUserLanguageTexts
            get
            {
                Language lang = GetLangByExtID("SK");
                if (lang != null)
                {
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);
                    if (langText != null)
                        return langText.DefaultText;
                    else
                        return null;
                }
                else
                    return null;
            }
            set
            {
                Language lang = GetLangByExtID("SK");
                if (lang != null)
                {
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);

                    if (langText == null)
                    {
                        langText = new UserLanguageText(_BusinessCore);
                        langText.Language = lang;
                        langText.Profile = DefaultProfile;
                        langText.UserText = this;
                        langText.DefaultText = value;
                        _AllUserLanguageTexts.Add(langText);
                    }
                    else
                    {
                        langText.DefaultText = value;
                    }
                }
            }

        }


        /// <summary>
        /// DefaultTextEN. Used for binding in controls and for exposing values to backup services. Backup service do not have a support for data structures.
        /// </summary>
        public string DefaultTextEN
        {
            // Pri pouziti setru, getru :-( neni treba dodelavat exchange schemata, binding v ui a ... Jinak by bylo nutne pridat property DefaultText do kolekce AllUserLanguageTexts
            get
            {
                Language lang = GetLangByExtID("EN");
                if (lang != null)
                {
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);
                    if (langText != null)
                        return langText.DefaultText;
                    else
                        return null;
                }
                else
                    return null;
            }
            set
            {
                Language lang = GetLangByExtID("EN");
                if (lang != null)
                {
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);

                    if (langText == null)
                    {
                        langText = new UserLanguageText(_BusinessCore);
                        langText.Language = lang;
                        langText.Profile = DefaultProfile;
                        langText.UserText = this;
                        langText.DefaultText = value;
                        _AllUserLanguageTexts.Add(langText);
                    }
                    else
                    {
                        langText.DefaultText = value;
                    }
                }
            }

        }


        /// <summary>
        /// DefaultTextDE. Used for binding in controls and for exposing values to backup services. Backup service do not have a support for data structures.
        /// </summary>
        public string DefaultTextDE
        {
            // Pri pouziti setru, getru :-( neni treba dodelavat exchange schemata, binding v ui a ... Jinak by bylo nutne pridat property DefaultText do kolekce AllUserLanguageTexts
            get
            {
                Language lang = GetLangByExtID("DE");
                if (lang != null)
                {
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);
                    if (langText != null)
                        return langText.DefaultText;
                    else
                        return null;
                }
                else
                    return null;
            }
            set
            {
                Language lang = GetLangByExtID("DE");
                if (lang != null)
                {
                    UserLanguageText langText = AllUserLanguageTexts.GetByProfileAndLang(DefaultProfile, lang);

                    if (langText == null)
                    {
                        langText = new UserLanguageText(_BusinessCore);
                        langText.Language = lang;
                        langText.Profile = DefaultProfile;
                        langText.UserText = this;
                        langText.DefaultText = value;
                        _AllUserLanguageTexts.Add(langText);
                    }
                    else
                    {
                        langText.DefaultText = value;
                    }
                }
            }

        }

        private Language GetLangByExtID(string ID)
        {
            return _BusinessCore.GetLanguageByExtID(ID);

        }


        /// <summary>
        /// Returns current language text.
        /// </summary>
        public string TextValue
        {
            get
            {

                return GetTextValue();
            }
            set
            {
                if (UserLanguageText == null)
                {
                    // Writing stores the value as a user override for the active profile and
                    // language, creating the text if needed.
                    CreateUserLanguageText();
                }

                UserLanguageText.Text = value;
                UserLanguageText.UseUserText = true;
            }
        }
        /// <summary>
        /// Returns language text for specified language.
        /// </summary>
        /// <param name="IDLanguage">Language ID.</param>
        /// <returns>Returns text.</returns>
        public string GetTextValue(int IDLanguage)
        {
            // Returns the first text with this language from any profile, so the collection order
            // decides which one wins. The result is null when no text matches.
            for (int i = 0; i < AllUserLanguageTexts.Count; i++)
            {
                if (AllUserLanguageTexts[i].IDLanguage == IDLanguage)
                    return AllUserLanguageTexts[i].GetText();
            }
            return null;
        }

        /// <summary>
        /// Sets language text for specified language.
        /// </summary>
        /// <param name="value">Text value.</param>
        /// <param name="Language">Language.</param>
        public void SetTextValue(string value, Language Language)
        {
            SetTextValue(value, Language, false);
        }


        public void SetTextValue(string value, int IDLanguage, bool onlyWhenDiffersFromDefault)
        {
            SetTextValue(value, _BusinessCore.GetLanguage(IDLanguage), onlyWhenDiffersFromDefault);
        }

        public void ResetTextValue(Language Language)
        {
            UserLanguageText userLangText = AllUserLanguageTexts.GetByProfileAndLang(_BusinessCore.ActiveProfile as Profile, Language);
            if (userLangText != null)
            {
                // A text with no default is removed outright; otherwise only the user override is
                // cleared, and reads fall back to DefaultText.
                if (String.IsNullOrEmpty(userLangText.DefaultText))
                {
                    AllUserLanguageTexts.RemoveByProfileAndLang(userLangText.IDProfile, userLangText.IDLanguage);
                }
                else
                {
                    userLangText.Text = String.Empty;
                    userLangText.UseUserText = false;
                }
            }
        }

        /// <summary>
        /// Sets language text for specified language.
        /// </summary>
        /// <param name="value">Text value.</param>
        /// <param name="Language">Language.</param>
        public void SetTextValue(string value, Language Language, bool onlyWhenDiffersFromDefault)
        {
            UserLanguageText langText = AddLanguageText(Language, _BusinessCore.ActiveProfile as Profile);
            // The comparison is ordinal and case-sensitive. For example, with default "Cart", the
            // value "Cart" only clears UseUserText and leaves Text untouched, while "cart" is
            // stored as an override.
            if (!onlyWhenDiffersFromDefault || langText.DefaultText != value)
            {
                langText.UseUserText = true;
                langText.Text = value;
            }
            else
                langText.UseUserText = false;

        }

        /// <summary>
        /// Returns language text for current language.
        /// </summary>  
        /// <returns>Language text.</returns>
        public string GetTextValue()
        {
            string result = null;
            // jak bylo receno, jeden varianta textbox a druhy je opet textbox, ale pro cizi jazyk
            if (SelectedLanguageTexts != null)
            {
                if (SelectedLanguageTexts.UseUserText)
                    result = SelectedLanguageTexts.Text;
                else
                    result = SelectedLanguageTexts.DefaultText;
            }
            else if (DefaultLanguageTexts != null)
            {
                if (DefaultLanguageTexts.UseUserText)
                    result = DefaultLanguageTexts.Text;
                else
                    result = DefaultLanguageTexts.DefaultText;
            }
            return result;
        }
        #endregion
    }
}
