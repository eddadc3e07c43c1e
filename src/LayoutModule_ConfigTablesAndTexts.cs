/*
 * Resolves layout configuration values and localized user texts for the current profile, language,
 * skin and template set, and renders the text and error-message tags built on them. Config lookups
 * check an in-memory field first, then a cached table, and finally the tag's own property
 * definition or its template-set default. Text lookups fall back from a memory cache to a
 * per-request page cache, and then to loading the texts into the cache or reading a single text
 * directly. The reload and clear methods must build their cache keys exactly as the getters do,
 * otherwise stale entries stay in place.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Web.Hosting;
using System.Reflection;
using System.Configuration;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Misc.Cache;
using Quaretix.InShop.Misc.General;
using Quaretix.InShop.Modules;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.Modules.HtmlParser.Parser;
using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// LayoutModule
    /// </summary>
    public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
    {
        #region Private methods

        /// <summary>
        /// Looks up a web-config setting scoped to the current domain, walking up the domain
        /// hierarchy until a match is found. For domain "a.b.c" it tries
        /// "ForDomain[a.b.c]:config.property", then for "b.c" and "c" in turn the bare, ".b.c" and
        /// "*.b.c" forms. The exact domain is only tried in its bare form.
        /// </summary>
        private object GetConfigValueForDomain(string config, string property, object defValue)
        {
            var domain = getCurrentDomain();
            // Without a default the value is requested as a string; otherwise it is requested as
            // the default's runtime type.
            var desiredType = typeof(string);
            if (defValue != null)
                desiredType = defValue.GetType();

            var res = getWebConfigValue("ForDomain[" + domain + "]:" + config + "." + property, desiredType);
            if (res == null)
            {
                var parentDomain = GetParentDomain(domain);

                // GetParentDomain returns an empty string once no dot is left, which ends the walk
                // after the top-level label.
                while (!string.IsNullOrEmpty(parentDomain))
                {
                    res = getWebConfigValue("ForDomain[" + parentDomain + "]:" + config + "." + property, desiredType);
                    if (res == null)
                        res = getWebConfigValue("ForDomain[." + parentDomain + "]:" + config + "." + property, desiredType);
                    if (res == null)
                        res = getWebConfigValue("ForDomain[*." + parentDomain + "]:" + config + "." + property, desiredType);

                    if (res != null)
                        break;

                    parentDomain = GetParentDomain(parentDomain);
                }
            }

            // Only when no default typed the request is the raw string coerced: "true" or "false"
            // in any case becomes a bool and an integer string such as "42" becomes an int.
            // Anything else is returned as the string.
            if (defValue == null && res != null)
            {
                var sVal = res.ToString();
                if (sVal.ToLower() == "true" || sVal.ToLower() == "false")
                    res = StaticFunctions.ConvertToBool(sVal, false);
                else
                {
                    var iret = 0;
                    if (int.TryParse(sVal, out iret))
                        return iret;
                }
            }

            return res;
        }

        /// <summary>
        /// Drops the leftmost label, so "a.b.c" gives "b.c" and "b.c" gives "c". A name with no dot
        /// gives an empty string, and null or empty input is returned unchanged.
        /// </summary>
        private string GetParentDomain(string domain)
        {
            if (string.IsNullOrEmpty(domain))
                return domain;

            if (domain.IndexOf('.') == -1)
                return string.Empty;

            var parts = domain.Split('.');
            var resParts = new string[parts.Length - 1];
            Array.Copy(parts, 1, resParts, 0, resParts.Length);
            return string.Join(".", resParts);
        }

        /// <summary>
        /// Reloads config tables.
        /// </summary>
        public void ReloadConfigTables()
        {
            // Uses the cache manager owned by the base shop manager.
            ReloadConfigTables(infrastructure.BaseShopManager.CacheManager);
        }

        /// <summary>
        /// Reloads config tables.
        /// </summary>
        /// <param name="cacheManager">cache manager instance</param>
        public void ReloadConfigTables(CacheManager cacheManager)
        {
            // Without a cache manager nothing is cleared, not even the in-memory fields.
            if (cacheManager == null)
                return;
            // Clearing all three memoized tables forces the getters below to go back to the cache
            // on their next call.
            _cfgTable = null;
            _configTable = null;
            _cfgLangTable = null;

            Type DataObjType = typeof(Hashtable);
            var cacheKey = getConfigTableCacheKey();

            // The key string is hashed exactly as getConfigTableCacheKey builds it, so the removal
            // only matches entries stored under that same hash.
            var hashCode = cacheKey.GetHashCode();
            RemoveFromCache(DataObjType, hashCode, cacheManager);

            var ProfileID = Core.ActiveProfile == null ? 1 : Core.ActiveProfile.PrimaryKey;
            var IDTemplateSet = getActiveTemplateSetID();

            // Storing null under the same profile and template-set key that getCfgTable reads
            // replaces the permanent-cache table, and getCfgTable treats a null read as a miss and
            // rebuilds. A missing active profile maps to profile 1, as in getCfgTable.
            var cacheType = "ConfigValues$P" + ProfileID;
            SaveTableToPermanentCache(cacheType, IDTemplateSet, null, cacheManager);

            // This key expression must stay identical to the one in getCfgLangTable, or the
            // language table would not be evicted.
            var HashCodeLang = ("ConfigValues" + Core.ActiveLanguage.IDLanguage + " LANG").GetHashCode();
            RemoveFromCache(DataObjType, HashCodeLang, cacheManager);
        }

        /// <summary>
        /// Builds the cache type name from the upper-cased full type name, for Hashtable
        /// "$$__SYSTEM.COLLECTIONS.HASHTABLE_&amp;_", and removes the entry whose key is the
        /// decimal form of the hash.
        /// </summary>
        private static void RemoveFromCache(Type DataType, int HashCode, CacheManager cacheManager)
        {
            var s = DataType.ToString().ToUpper();
            s = string.Format("$$__{0}_&_", s);
            cacheManager.Remove(s, HashCode.ToString(), 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Returns the profile and template-set config table, memoized per skin. A skin change
        /// invalidates the field even when the table object is still set.
        /// </summary>
        private Hashtable getCfgTable()
        {
            if (_cfgTable != null && _cfgTableForSkin == infrastructure.BaseShopManager.ActualSkinID)
                return _cfgTable;

            int ProfileID = infrastructure.BusinessCore.ActiveProfile == null ? 1 : infrastructure.BusinessCore.ActiveProfile.PrimaryKey;
            int IDTemplateSet = getActiveTemplateSetID();

            var cacheType = "ConfigValues$P" + ProfileID;
            // The permanent cache is keyed by "ConfigValues$P" plus the profile ID as type and the
            // template-set ID as key, for example "ConfigValues$P3" and "12".
            Hashtable cfgTable = GetTableFromPermanentCache(cacheType, IDTemplateSet);

            if (cfgTable == null)
            {
                // On a cache miss the table is rebuilt from GetConfigValues and written back, so
                // later requests for the same profile and template set skip the load.
                cfgTable = GetConfigValues(ProfileID, IDTemplateSet);
                SaveTableToPermanentCache(cacheType, IDTemplateSet, cfgTable);
            }

            // The skin ID is recorded together with the table, and getConfigTable compares against
            // it as well.
            _cfgTable = cfgTable;
            _cfgTableForSkin = infrastructure.BaseShopManager.ActualSkinID;
            return cfgTable;
        }

        /// <summary>
        /// Prefers the base shop manager's cache manager and falls back to the infrastructure's own
        /// one. It returns null when neither exists, which callers treat as a miss.
        /// </summary>
        private Hashtable GetTableFromPermanentCache(string cacheType, int idtemplateset)
        {
            if (infrastructure != null && infrastructure.BaseShopManager != null  && infrastructure.BaseShopManager.CacheManager != null)
            {
                return (Hashtable)infrastructure.BaseShopManager.CacheManager.Get(cacheType, idtemplateset.ToString(), 0, 0, 0, 0, 0, typeof(CacheManager.PermanentMemoryType));
            }
            else if (infrastructure != null && infrastructure.CacheManager != null)
            {
                return (Hashtable)infrastructure.CacheManager.Get(cacheType, idtemplateset.ToString(), 0, 0, 0, 0, 0, typeof(CacheManager.PermanentMemoryType));
            }

            return null;
        }

        /// <summary>
        /// Writes to the same cache manager that GetTableFromPermanentCache reads from, choosing it
        /// with the same order of checks. When neither exists it does nothing.
        /// </summary>
        private void SaveTableToPermanentCache(string cacheType, int idtemplateset, Hashtable cfgtable)
        {
            if (infrastructure != null && infrastructure.BaseShopManager != null && infrastructure.BaseShopManager.CacheManager != null)
                infrastructure.BaseShopManager.CacheManager.Add(
                    cacheType,
                    idtemplateset.ToString(),
                    cfgtable, 0, 0, 0, 0, 0, 1, 24, CacheType.Permanent);
            else if (infrastructure != null && infrastructure.CacheManager != null)
            {
                infrastructure.CacheManager.Add(
                    cacheType,
                    idtemplateset.ToString(),
                    cfgtable, 0, 0, 0, 0, 0, 1, 24, CacheType.Permanent);
            }
        }

        /// <summary>
        /// Static variant used by ReloadConfigTables, which supplies its own cache manager instead
        /// of resolving one from the infrastructure.
        /// </summary>
        private static void SaveTableToPermanentCache(string cacheType, int idtemplateset, Hashtable cfgtable, CacheManager cacheManager)
        {
            if (cacheManager != null)
                cacheManager.Add(
                    cacheType,
                    idtemplateset.ToString(),
                    cfgtable, 0, 0, 0, 0, 0, 1, 24, CacheType.Permanent);
        }

        /// <summary>
        /// Returns the language-specific config table, memoized per active language ID and cached
        /// for 24 hours under a hash of "ConfigValues{IDLanguage} LANG".
        /// </summary>
        private Hashtable getCfgLangTable()
        {
            if (_cfgLangTable != null && _IDLangForCfgLangTable == Core.ActiveLanguage.IDLanguage)
                return _cfgLangTable;

            int HashCodeLang = ("ConfigValues" + Core.ActiveLanguage.IDLanguage + " LANG").GetHashCode();
            Hashtable cfgLangTable = (Hashtable)infrastructure.BaseShopManager.LoadDataFromCache(typeof(Hashtable), HashCodeLang, 0, Core.ActiveLanguage.IDLanguage);

            if (cfgLangTable == null)
            {
                // Falls back to profile 1 when there is no active profile.
                int ProfileID = infrastructure.BusinessCore.ActiveProfile == null ? 1 : infrastructure.BusinessCore.ActiveProfile.PrimaryKey;
                cfgLangTable = GetConfigLangValues(ProfileID, Core.ActiveLanguage.IDLanguage);

                infrastructure.BaseShopManager.SaveDataToCache(HashCodeLang, cfgLangTable, 0, Core.ActiveLanguage.IDLanguage, new TimeSpan(24, 0, 0));
            }

            _cfgLangTable = cfgLangTable;
            _IDLangForCfgLangTable = Core.ActiveLanguage.IDLanguage;

            return cfgLangTable;
        }

        private string getConfigTableCacheKey()
        {
            // The key depends only on the active template set, for example
            // "ConfigValues_TemplateSet=12".
            return "ConfigValues_TemplateSet=" + getActiveTemplateSetID().ToString();
        }

        /// <summary>
        /// Same as the three-argument overload with template-set defaults enabled.
        /// </summary>
        public object GetConfigValue(Tag tag, String property)
        {
            return GetConfigValue(tag, property, true);
        }

        /// <summary>
        /// A value in the config table wins. Only when the table has no entry, or its entry is
        /// null, is the tag's property definition read. Any exception is recorded through
        /// SetLastError and null is returned.
        /// </summary>
        public object GetConfigValue(Tag tag, String property, bool defValueEnabled)
        {
            object result = null;

            try
            {
                //get config value from config_table first
                Hashtable configTable = getConfigTable();

                if (configTable != null)
                {
                    // Table keys are the tag name and property name joined and lower-cased, so tag
                    // "Header" with property "Width" looks up "headerwidth".
                    String key = tag.Name + property;
                    key = key.ToLower();
                    if (configTable.Contains(key))
                        result = configTable[key];
                }

                //otherwise get it from file
                if (result == null)
                {
                    result = ReadConfigValue(tag, property, defValueEnabled);
                }
            }
            catch (Exception exc)
            {
                infrastructure.BaseShopManager.SetLastError(exc);
            }

            return result;
        }

        /// <summary>
        /// Gets the config table.
        /// </summary>
        /// <returns>Configuration table</returns>
        private Hashtable getConfigTable()
        {
            // The table is refreshed when the field is empty, when it is no longer the same object
            // as the memoized _cfgTable, or when the skin has changed since _cfgTable was filled.
            if (_configTable == null || _configTable != _cfgTable || _cfgTableForSkin != infrastructure.BaseShopManager.ActualSkinID)
            {
                var cacheKey = getConfigTableCacheKey();
                _configTable = getCfgTable();
            }

            return _configTable;
        }

        /// <summary>
        /// Reads the config value.
        /// </summary>
        /// <param name="tag">Tag</param>
        /// <param name="property">Property</param>
        /// <param name="defValueEnabled">equals false when equals value is unwanted (<see cref="GetConfigValue(Tag,string)"/>)</param>
        /// <returns>configuration value</returns>
        private object ReadConfigValue(Tag tag, String property, bool defValueEnabled)
        {
            object result = null;

            // An unknown property yields a null result.
            TagProperties tp = tag.GetTagProperty(property);

            if (tp != null)
            {
                TagPropertiesValues tpv = tp.TagValue;
                // A stored value is converted to the property's declared type. Without one, the
                // default of the active skin's template set is used, or of its default template
                // set when the skin has none.
                if (tpv != null)
                    result = infrastructure.BaseShopManager.ConvertToSystemType(tpv.Value, tp.Type);
                else
                {
                    Skin activeSkin = (Skin)infrastructure.BusinessCore.ActiveSkin;
                    TemplateSet ts = activeSkin.TemplateSet;
                    if (ts == null)
                        ts = activeSkin.DefaultTemplateSet;

                    // With defaults disabled, a property that has no stored value stays null.
                    if (defValueEnabled)

                        result = infrastructure.BaseShopManager.ConvertToSystemType(tp.GetDefaultValue(ts), tp.Type);
                }
            }

            return result;
        }

        /// <summary>Gets the config value for width chain.</summary>
        /// <param name="configs">Configs</param>
        /// <param name="property">property</param>
        /// <returns>data</returns>
        /// <remarks><para>Method t first tries the child tag, if child's property is not defined, parent tag is tested.</para></remarks>
        public object GetConfigValue(List<object> configs, String property)
        {
            // Walks the tags from child to parent and stops at the first value that is non-null
            // and not just whitespace. When none qualifies, the last tag's result is returned,
            // which may be null or blank. Each element must be a Tag; a failed cast is logged
            // through SetLastError.
            object result = null;

            try
            {
                foreach (object config in configs)
                {
                    result = GetConfigValue((Tag)config, property);

                    if (result != null)
                        if (result.ToString().Trim() != String.Empty)
                            break;
                }
            }
            catch (Exception exc)
            {
                infrastructure.BaseShopManager.SetLastError(exc);
            }

            return result;
        }

        /// <summary>Gets the config value for width chain.</summary>
        /// <param name="configs">Configs</param>
        /// <param name="property">property</param>
        /// <param name="ignoreValue">ignore value</param>
        /// <returns>data</returns>
        /// <remarks><para>Method t first tries the child tag, if child's property is not defined, parent tag is tested.</para></remarks>
        public object GetConfigValue(List<object> configs, String property, String ignoreValue)
        {
            // Like the two-argument overload, but a value equal to ignoreValue, ignoring case, is
            // also skipped. With ignoreValue "auto", a child's "Auto" passes to a parent's "300".
            // If every tag yields the ignored value, that value is still returned.
            object result = null;

            try
            {
                foreach (object config in configs)
                {
                    result = GetConfigValue((Tag)config, property);

                    if (result != null)
                        if (result.ToString().Trim() != String.Empty && result.ToString().ToLower() != ignoreValue.ToLower())
                            break;
                }
            }
            catch (Exception exc)
            {
                infrastructure.BaseShopManager.SetLastError(exc);
            }

            return result;
        }

        #region ClearTextCache Methods & SaveTextsTableToCache

        /// <summary>
        /// Returns the text for an identifier in the active profile and language. It returns null
        /// when the text does not exist and an empty string when an exception occurs; GetText
        /// relies on the null to fall back to its default texts.
        /// </summary>
        public string GetTextValue(string txtIdentifier)
        {
            string result = null;

            try
            {
                if (!String.IsNullOrEmpty(txtIdentifier))
                {
                    bool srvmode = Core.ServerMode;
                    // In server mode, identifiers without the "srv_" prefix first try a "srv_"
                    // variant, but only when the skin's schema, or the schema it derives from, has
                    // the unique ID "INSHOP5BASIC". The recursive call cannot recurse again
                    // because its identifier already carries the prefix.
                    if (srvmode && !txtIdentifier.ToLower().StartsWith("srv_"))
                    {
                        Schema s = ((Skin)infrastructure.BusinessCore.ActiveSkin).Schema;
                        if (s.UniqueID != "INSHOP5BASIC" && (s.OriginalSchema == null || s.OriginalSchema.UniqueID != "INSHOP5BASIC"))
                            srvmode = false;
                        if (srvmode)
                        {
                            result = GetTextValue("srv_" + txtIdentifier);
                            if (!String.IsNullOrEmpty(result)) //pokud se najde srv_ text, vrati se
                                return result;
                        }
                    }

                    // The same profile and language key is used by ClearTextCache, and lower-cased
                    // it serves as the page-cache key for SaveTextsTableToPageCache.
                    string key = String.Format("ProfileID_{0}_&_LanguageID_{1}",
                       infrastructure.BusinessCore.ActiveProfile.PrimaryKey.ToString(),
                       infrastructure.BusinessCore.ActiveLanguage.IDLanguage.ToString());

                    result = LoadTextFromMemoryCache(key, txtIdentifier);

                    if (result == null)
                    {
                        result = LoadTextFromPageCache(key, txtIdentifier);

                        if (result == null)
                        {
                            // When the texts table is already loaded and still lacks the
                            // identifier, the result stays null and no direct load is attempted.
                            bool textTableLoaded = IsTextTableLoaded(key);

                            if (!textTableLoaded)
                            {
                                // Loads the whole text table into the cache, then reads this one
                                // text directly. If the text belongs to a group, the group's
                                // selected texts are copied into the page cache so that later
                                // lookups in the same request hit it.
                                SaveTextsToCache((Profile)infrastructure.BusinessCore.ActiveProfile, infrastructure.BusinessCore.ActiveLanguage, 0);

                                try
                                {
                                    UserText ut = new UserText(infrastructure.BusinessCore, txtIdentifier);
                                    result = ut.GetTextValue();

                                    if (ut.UserTextInTextGroups.Count > 0)
                                        SaveTextsTableToPageCache(key, ut.TextGroup.SelectedUserTexts);
                                }
                                catch (EdbItmNotExists)
                                {
                                    result = null;
                                }
                            }
                        }
                    }

                    // This identifier falls back to a second one when it has no text.
                    if (String.IsNullOrEmpty(result) && (txtIdentifier.ToUpper() == "SMSSENDCHANGESTATE_EXECUTING"))
                    {
                        result = GetTextValue("SMSChangeState_Executing");
                    }
                }
            }
            catch (Exception exc)
            {
                // The page-cache parameter "EmailGenerating" decides where the failure goes: the
                // log file while e-mails are generated, otherwise the last-tag error slot.
                result = string.Empty;
                bool bEmailGenerating = false;

                if (infrastructure != null && infrastructure.BaseShopManager != null)
                {
                    bEmailGenerating = asBool(
                        infrastructure.BaseShopManager.LoadParamFromPageCache("EmailGenerating"),
                        false);

                    if (bEmailGenerating)
                    {
                        infrastructure.BaseShopManager.LogToFile("Error reading tag shop:GetText(" + txtIdentifier +
                            "), IDProfile=" + infrastructure.BusinessCore.ActiveProfile.PrimaryKey.ToString() +
                            ", IDLanguage=" + infrastructure.BusinessCore.ActiveLanguage.IDLanguage.ToString() +
                            ": " + exc.Message);
                        infrastructure.BaseShopManager.LogToFile(exc);
                    }
                    else
                    {
                        infrastructure.BaseShopManager.SetLastTagError(exc);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts a bool as is, "true" or "1" as true, and "false" or "0" as false, with the words
        /// in any case. Any other value, or null, gives defValue.
        /// </summary>
        private bool asBool(object value, bool defValue)
        {
            if (value == null)
                return defValue;

            if (value is bool)
                return (bool)value;

            string s = value.ToString();
            if (s.ToLower() == "true" || s == "1")
                return true;
            if (s.ToLower() == "false" || s == "0")
                return false;

            return defValue;
        }

        /// <summary>
        /// Clears the text cache.
        /// </summary>
        public void ClearTextCache()
        {
            // Clears through the infrastructure's base shop manager.
            ClearTextCache(infrastructure.BaseShopManager);
        }

        /// <summary>
        /// Clears the text cache.
        /// </summary>
        /// <param name="baseShopManager">Base shop manager</param>
        public void ClearTextCache(IBaseShopManager baseShopManager)
        {
            // The key must match the format in GetTextValue so that both the memory-cache entry
            // and the page-cache entry are removed. The in-memory field is cleared even when no
            // manager is given.
            _textsTable = null;
            string key = String.Format("ProfileID_{0}_&_LanguageID_{1}",
                infrastructure.BusinessCore.ActiveProfile.PrimaryKey.ToString(),
                infrastructure.BusinessCore.ActiveLanguage.IDLanguage.ToString());

            if (baseShopManager != null)
            {
                // The memory cache is keyed by the hash of the key under the InShopTextsTable
                // type, while the page cache uses the lower-cased key itself.
                baseShopManager.RemoveFromCache(typeof(InShopTextsTable), key.GetHashCode());

                //hacni: osetri i stavajici cache z page cache
                baseShopManager.RemovePageCache(key.ToLower());
            }
        }

        #endregion

        #region UserText functions

        /// <summary>
        /// Returns null only when the text does not exist; any other exception from the constructor
        /// reaches the caller.
        /// </summary>
        public UserText GetUserText(string txtIdentifier)
        {
            UserText result = null;

            try
            {
                result = new UserText(infrastructure.BusinessCore, txtIdentifier);
            }
            catch (EdbItmNotExists)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Fills or updates the request's page-cache text table from a UserTextForGroupCollection.
        /// Any exception in the whole method is swallowed, which leaves the caller's already
        /// computed result untouched.
        /// </summary>
        private void SaveTextsTableToPageCache(string textsKey, object texts)
        {
            try
            {
                if (infrastructure.BaseShopManager != null)
                {
                    // The first call in a request builds a fresh table; a text that fails to
                    // resolve is skipped and the rest are still added.
                    if (!infrastructure.BaseShopManager.IsDataInPageCache(textsKey.ToLower()))
                    {
                        //promazou se texty i zmapuji se nove
                        InShopTextsTable newData = new InShopTextsTable();
                        for (int i = 0; i < ((UserTextForGroupCollection)texts).Count; i++)
                        {
                            try
                            {
                                UserText userText = (UserText)((UserTextForGroupCollection)texts)[i];
                                string textValue = userText.GetTextValue();
                                newData.Add(userText.UserTextIdentifier, textValue);
                            }
                            catch
                            {
                            }
                        }

                        infrastructure.BaseShopManager.SaveDataToPageCache(textsKey.ToLower(), newData);
                    }
                    else
                    {
                        //promazou se jen prvky v seznamu i se aktualizuji
                        for (int i = 0; i < ((UserTextForGroupCollection)texts).Count; i++)
                        {
                            // When the table already exists, each text of the group is added to
                            // it. Unlike the first branch, one failing text here stops the rest of
                            // the loop.
                            UserText userText = (UserText)((UserTextForGroupCollection)texts)[i];
                            string textValue = userText.GetTextValue();
                            ((InShopTextsTable)infrastructure.BaseShopManager.PageCache[textsKey.ToLower()]).Add(userText.UserTextIdentifier, textValue);
                        }

                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region dynamic methods

        /// <summary>
        /// Renders the GetText tag. It resolves the text ID, falls back to default texts by
        /// language, fills placeholders, and then filters the result or rewrites its HTML.
        /// </summary>
        private string GetText(InShopModuleParametersTable parameters)
        {
            bool noHtml = (bool)parameters.GetValue("HtmlDisabled", typeof(bool), false);
            string result = string.Empty;
            string textID = string.Empty;

            if (parameters.IsDefined("TextID", string.Empty))
            {
                textID = parameters["TextID"].ToString();
                // A text ID containing "{" is treated as a composite format filled from idparam0
                // to idparam2; for example "Label_{0}" with idparam0 "Cart" becomes "Label_Cart".
                if (!string.IsNullOrEmpty(textID) && textID.IndexOf('{') >= 0)
                {
                    string param0 = parameters.GetValue("idparam0", string.Empty);
                    string param1 = parameters.GetValue("idparam1", string.Empty);
                    string param2 = parameters.GetValue("idparam2", string.Empty);

                    List<object> compositeParams = new List<object> { param0, param1, param2 };

                    textID = string.Format(textID, compositeParams.ToArray());
                }

                result = GetTextValue(textID);
                // Null means the text does not exist, so the "text" parameter is used. It is
                // overridden by DefaultCS, DefaultEN, DefaultSK or DefaultDE when the active
                // language code matches; "CS" and "CZ" both use DefaultCS.
                if(result == null)
                {
                    string defText = (string)parameters.GetValue("text", typeof(string), string.Empty);

                    switch(infrastructure.BusinessCore.ActiveLanguage.Code.ToUpper())
                    {
                        case "CS":
                        case "CZ":
                            defText = (string)parameters.GetValue("DefaultCS", typeof(string), defText);
                            break;
                        case "EN":
                            defText = (string)parameters.GetValue("DefaultEN", typeof(string), defText);
                            break;
                        case "SK":
                            defText = (string)parameters.GetValue("DefaultSK", typeof(string), defText);
                            break;
                        case "DE":
                            defText = (string)parameters.GetValue("DefaultDE", typeof(string), defText);
                            break;
                    }

                    result = defText;
                }

                if (!string.IsNullOrEmpty(result) && result.IndexOf('{') >= 0)
                {
                    string param1 = parameters.GetValue("param1", string.Empty);
                    string param2 = parameters.GetValue("param2", string.Empty);
                    string param3 = parameters.GetValue("param3", string.Empty);

                    // Positional values are taken only as an unbroken run from param1. With param1
                    // "5", param2 empty and param3 "x", only "5" is passed.
                    if (!string.IsNullOrEmpty(param1))
                    {
                        var compositeParams = new List<object> { param1 };
                        if (!string.IsNullOrEmpty(param2))
                        {
                            compositeParams.Add(param2);
                            if (!string.IsNullOrEmpty(param3))
                                compositeParams.Add(param3);
                        }

                        result = string.Format(result, compositeParams.ToArray());
                    }

                    // Named values are matched ignoring case. "ShopUrl" is added first, so a
                    // "CurrentStatusData" entry with that name is skipped, and null entries become
                    // empty strings.
                    var formatDict = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

                    var formatData = infrastructure.BaseShopManager.LoadDataFromPageCache("CurrentStatusData") as Dictionary<string, object>;
                    var parms = new InShopModuleParametersTable();
                    if (infrastructure.BaseShopManager.AbsoluteUrlsRequired)
                        parms.Add("WithProtocol", true);
                    formatDict.Add("ShopUrl", infrastructure.BaseShopManager.ProcessTag("ShopUrl", parms) as string);
                    if (formatData != null)
                    {
                        foreach (var rec in formatData.Keys)
                        {
                            if (!formatDict.ContainsKey(rec))
                            {
                                var obj = formatData[rec];
                                if (obj != null)
                                    formatDict.Add(rec, obj.ToString());
                                else
                                    formatDict.Add(rec, string.Empty);
                            }
                        }
                    }

                    // GetTextTagValue is passed along with the dictionary to resolve names that
                    // are not in it.
                    result = StringUtils.Format(result, formatDict, GetTextTagValue);
                }

                // Plain text goes through SafeHtml.SimpleFilter; HTML is left as is except for
                // image sources. HtmlDisabled turns off both.
                if (!SafeHtml.IsHtml(result))
                {
                    if (!noHtml)
                        result = SafeHtml.SimpleFilter(result);
                }
                else
                {
                    if (!noHtml)
                    {
                        if (infrastructure.BaseShopManager.AbsoluteUrlsRequired)
                        {
                            // When absolute URLs are required, relative img src values are
                            // resolved from the application root. The document is re-serialized
                            // only if at least one source actually changed.
                            if ((result != null) && result.Contains("<img"))
                            {
                                HtmlParser parser = new HtmlParser();
                                var htmlDoc = parser.parse(result);
                                var imgTags = htmlDoc.SelectTags("img");

                                bool bChanged = false;

                                foreach (HtmlTag imgTag in imgTags)
                                {
                                    var src = imgTag.getAttribute("src");
                                    if (UrlPath.IsRelativeUrl(src))
                                    {
                                        var newSrc = UrlPath.ResolveAbsoluteUrl("~/" + src);
                                        if (newSrc != src)
                                        {
                                            imgTag.setAttribute("src", newSrc);
                                            bChanged = true;
                                        }
                                    }
                                }
                                if (bChanged)
                                {
                                    result = htmlDoc.getSource(true);
                                }
                            }
                        }
                    }
                }
            }

            // In designer mode the current control learns which text it shows, using the ID after
            // composite formatting.
            if (infrastructure.BaseShopManager.IsDesignerMode && !String.IsNullOrEmpty(textID) &&
              (infrastructure.BaseShopManager.CurrentControl is IUserTextContainer))
            {
                IUserTextContainer utc = infrastructure.BaseShopManager.CurrentControl as IUserTextContainer;
                utc.UserTextID = textID;
            }

            return result;
        }

        /// <summary>
        /// A name with the "shop:" prefix is parsed and rendered as a shop tag, giving an empty
        /// string if parsing yields null. Any other name is looked up as a text identifier.
        /// </summary>
        private string GetTextTagValue(string tagName)
        {
            if (tagName.ToLower().StartsWith("shop:"))
            {
                var parser = infrastructure.BaseShopManager.GetParser(infrastructure);
                var parsed = parser.Parse(tagName);
                if (parsed != null)
                    return parsed.ToString();
                return string.Empty;
            }
            else
                return GetTextValue(tagName);
        }

        /// <summary>
        /// Renders the error-message tag. The "Property" parameter, in lower case, selects which
        /// error to report and how, and the optional "Message" parameter appends details from that
        /// error.
        /// </summary>
        private string GetErrorMessage(InShopModuleParametersTable parameters)
        {
            string result = string.Empty;
            string msgType = string.Empty;

            if (parameters.IsDefined("Property", string.Empty))
            {
                msgType = parameters["Property"].ToString().ToLower();
                // "test" starts as "false", so it stays false when the error list is empty.
                if (msgType == "test")
                    result = "false";
            }

            if (infrastructure.BaseShopManager.ErrorList != null && infrastructure.BaseShopManager.ErrorList.Count > 0)
            {
                Error lastError = null;

                switch (msgType)
                {
                    case "usererror":
                        // On the local host all errors are shown formatted. Elsewhere the first
                        // exception's type name is used as a text identifier and localized.
                        if (infrastructure.BaseShopManager.IsLocalHost)
                            result = infrastructure.BaseShopManager.ErrorList.GetAllErrorsFormated();
                        else
                        {
                            lastError = infrastructure.BaseShopManager.ErrorList.GetFirstError();
                            result = lastError.LastException.GetType().Name;

                            result = GetTextValue(result);
                            // A localized text for an exception carrying format constants is
                            // filled with them.
                            if (!String.IsNullOrEmpty(result))
                                if (lastError.LastException is ExceptionWithFormatConsts)
                                {
                                    ExceptionWithFormatConsts ewf = lastError.LastException as ExceptionWithFormatConsts;
                                    result = String.Format(result, ewf.FormatConsts);
                                }

                            // An exception code is looked up as a text and appended after a space.
                            if (lastError.LastException is ExceptionWithCode)
                            {
                                ExceptionWithCode ewc = lastError.LastException as ExceptionWithCode;
                                if (!string.IsNullOrEmpty(ewc.Code))
                                {
                                    string msg = GetTextValue(ewc.Code);
                                    result = result + " " + msg;
                                }
                            }

                            // Only the plain Exception type, not its subclasses, is replaced by
                            // the error's user message.
                            if (lastError.LastException.GetType() == typeof(Exception))
                                if (!String.IsNullOrEmpty(lastError.UserMessage))
                                    result = lastError.UserMessage;

                            // A localized result equal to this name is replaced by the exception's
                            // own message.
                            if (result != null && result.Equals("EOrderMethodsNotSupported", StringComparison.OrdinalIgnoreCase))
                            {
                                result = lastError.LastException.Message;
                            }

                            // When no text was found, the raw type name is shown.
                            if (String.IsNullOrEmpty(result))
                                result = lastError.LastException.GetType().Name;
                        }
                        break;
                    case "firsterror":
                        lastError = infrastructure.BaseShopManager.ErrorList.GetFirstError();
                        result = lastError.LastException.GetType().Name;
                        break;
                    // Both spellings select the last error, formatted.
                    case "lastterror":
                    case "lasterror":
                        lastError = infrastructure.BaseShopManager.ErrorList.GetLastError();
                        result = lastError.Formated();
                        break;
                    case "allerrors":
                        result = infrastructure.BaseShopManager.ErrorList.GetAllErrorsFormated();
                        break;
                    case "test":
                        result = "true";
                        // The result is "true" unless an "Exception" parameter names a type other
                        // than the first error's, compared ignoring case.
                        if (parameters.IsDefined("Exception", string.Empty))
                        {
                            if (parameters["Exception"].ToString().ToLower() !=
                                infrastructure.BaseShopManager.ErrorList.GetFirstError().LastException.GetType().Name.ToLower())
                                result = "false";
                        }
                        break;
                    default:
                        // Any other value selects the first error with an empty result, so only
                        // the Message parameter adds text.
                        lastError = infrastructure.BaseShopManager.ErrorList.GetFirstError();
                        break;
                }

                // Runs only when a branch set lastError, so "allerrors", "test" and the local-host
                // "usererror" case ignore Message.
                if (lastError != null && parameters.IsDefined("Message", string.Empty))
                {
                    switch (parameters["Message"].ToString().ToLower())
                    {
                        case "message":
                            // "message" appends the user message on a new line, or uses it alone
                            // when the result is empty.
                            if (lastError.UserMessage != null && lastError.UserMessage != string.Empty)
                                result = (result == string.Empty) ? lastError.UserMessage : result + "\r\n" + lastError.UserMessage;
                            break;
                        case "array":
                            // "array" appends the user array joined with commas.
                            if (lastError.UserArray != null && lastError.UserArray.Count > 0)
                                result = (result == string.Empty) ? StaticFunctions.ArrayToString(lastError.UserArray, ",") : result + "\r\n" + StaticFunctions.ArrayToString(lastError.UserArray, ",");
                            else
                                result = (result == string.Empty) ? "" : result + "\r\n" + "";
                            break;
                        case "table":
                            if (lastError.UserTable != null && lastError.UserTable.Count > 0)
                            {
                                // "table" replaces the result with the entry named by the "Row"
                                // parameter, if the table contains that row.
                                if (parameters.IsDefined("Row", string.Empty))
                                {
                                    string row = parameters["Row"].ToString();
                                    if (lastError.UserTable.Contains(row))
                                        result = lastError.UserTable[row].ToString();
                                }
                            }
                            break;
                    }
                }
            }
            return result;
        }

        #endregion

        #endregion
    }
}
