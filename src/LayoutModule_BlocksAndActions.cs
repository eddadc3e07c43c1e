/*
 * Handles layout tags and actions. It merges parsed head content into the page cache, stores and
 * combines named HTML blocks, records the controls that insert them, and reads language or
 * currency properties. Most state lives in the BaseShopManager page cache under the keys
 * "htmlhead", "htmlhead-atstart", "BLOCK$$" plus a block name, and "PageBlocks". The three CSP
 * actions follow two steps: ProcessAction only queues them through InvokeAsyncAction, and
 * ProcessActionAsync later runs them. Those runs add nonce attributes to user texts, configuration
 * tag properties or custom pages, and they record the external resources those sources link to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Quaretix.InShop.BasicInterfaces;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.Misc.General;
using Quaretix.InShop.Misc.Logging;
using Quaretix.InShop.Modules;
using Quaretix.InShop.Utils;
using static Quaretix.InShop.Modules.HtmlParser.HtmlController;

namespace Quaretix.InShop.LayoutModule
{
    public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
    {
        /// <summary>
        /// Returns an empty string, so the tag renders nothing where it stands. Its only effect is
        /// the merged head table kept in the page cache under "htmlhead". When "Text" is missing,
        /// or parses to nothing, the cache is left untouched.
        /// </summary>
        private string GetHtmlHead(InShopModuleParametersTable parameters)
        {
            if (parameters.IsDefined("Text", string.Empty))
            {
                IInshopParser parser = infrastructure.BaseShopManager.GetParser(infrastructure);
                // The parse result is cast with "as", so a result that is not a Hashtable becomes
                // null and the merge is skipped.
                Hashtable innards = parser.Parse(((Hashtable)parameters)["Text"], ParseType.HeadInnerHTML) as Hashtable;
                if (innards != null && innards.Count > 0)
                {
                    // The atstart flag is written on every successful parse, so the last head tag
                    // processed on the page decides the stored value.
                    bool atstart = (bool)parameters.GetValue("atstart", typeof(bool), false);
                    infrastructure.BaseShopManager.SaveDataToPageCache("htmlhead-atstart", atstart);
                    if (infrastructure.BaseShopManager.PageCache["htmlhead"] == null)
                    {
                        // The first head tag on the page stores a copy made by
                        // StaticFunctions.CloneTable rather than the parsed table itself, and
                        // later tags merge into that copy.
                        infrastructure.BaseShopManager.PageCache.Add("htmlhead", StaticFunctions.CloneTable(innards));
                    }
                    else
                    {
                        Hashtable defaultHead = (Hashtable)infrastructure.BaseShopManager.PageCache["htmlhead"];
                        string key;
                        foreach (DictionaryEntry de in innards)
                        {
                            // Keys from the new table are compared in lower case, so "Title" and
                            // "title" from a later tag are both handled by the branches below.
                            key = de.Key.ToString().ToLower();
                            // A title from a later tag replaces the cached one. Remove comes
                            // before Add because Hashtable.Add throws on a key that already
                            // exists.
                            if (key == "title")
                            {
                                if (defaultHead.ContainsKey(key))
                                    defaultHead.Remove(key);
                                defaultHead.Add(key, de.Value);
                                continue;
                            }
                            if (key == "metas")
                            {
                                if (defaultHead.ContainsKey(key))
                                {
                                    List<HtmlMeta> dhmetas = (List<HtmlMeta>)defaultHead[key];
                                    // Cached metas that are null or have no name are dropped
                                    // first, so the IsKeywords and IsDescription lookups below
                                    // only see named entries.
                                    dhmetas.RemoveAll(IsNullOrEmpty);
                                    dhmetas.Sort(new MetaNameComparer());

                                    List<HtmlMeta> ihmetas = (List<HtmlMeta>)de.Value;
                                    ihmetas.Sort(new MetaNameComparer());
                                    foreach (HtmlMeta meta in ihmetas)
                                    {
                                        int dhmIndex = -1;
                                        // Meta content that contains HTML is reduced to plain text
                                        // before it is merged, so markup never reaches a meta
                                        // content value.
                                        if (SafeHtml.IsHtml(meta.Content))
                                            meta.Content = SafeHtml.HTMLToPlainText(meta.Content);

                                        // Only keywords and description are matched against a
                                        // cached meta. Example: the cache holds description "A"
                                        // and the tag brings description "B", so "B" replaces "A".
                                        // A new "robots" meta is appended even if one is already
                                        // cached.
                                        if (meta.Name.Equals("keywords", System.StringComparison.OrdinalIgnoreCase))
                                            dhmIndex = dhmetas.FindIndex(IsKeywords);
                                        else if (meta.Name.Equals("description", System.StringComparison.OrdinalIgnoreCase))
                                            dhmIndex = dhmetas.FindIndex(IsDescription);

                                        if (dhmIndex >= 0)
                                        {
                                            // An empty new value does not overwrite a cached
                                            // keywords or description entry. For example, a cached
                                            // description "A" stays when the tag gives description
                                            // "".
                                            if (!string.IsNullOrEmpty(meta.Content))
                                                dhmetas[dhmIndex] = meta;
                                        }
                                        else
                                            dhmetas.Add(meta);
                                    }
                                }
                                else
                                    defaultHead.Add(key, de.Value);
                                continue;
                            }
                            if (key == "links")
                            {
                                if (defaultHead.ContainsKey(key))
                                {
                                    List<HtmlLink> dhlinks = (List<HtmlLink>)defaultHead[key];
                                    // Links are appended without any duplicate check, so the same
                                    // link in two head tags appears twice.
                                    foreach (HtmlLink link in (List<HtmlLink>)de.Value)
                                        dhlinks.Add(link);
                                }
                                else
                                    defaultHead.Add(key, de.Value);
                                continue;
                            }
                            // For every other key the first tag to supply it wins, and later
                            // values are ignored.
                            if (defaultHead.ContainsKey(key))
                                continue;

                            defaultHead.Add(key, de.Value);
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Renders the "Block" template into a string and stores it under "BLOCK$$" plus the block
        /// name, replacing anything stored before, including text gathered by IncludeInBlock. Any
        /// exception is passed to infrastructure.SetLastError. The method returns an empty string,
        /// so nothing renders in place.
        /// </summary>
        private string DefineBlock(InShopModuleParametersTable parameters)
        {
            try
            {
                if (parameters.IsDefined("BlockName", string.Empty) && parameters.IsDefined("Block", null))
                {
                    string blockName = (string)parameters.GetValue("BlockName", typeof(string), string.Empty);
                    StringBuilder sb = new StringBuilder();
                    StringWriter tw = new StringWriter(sb);
                    HtmlTextWriter hw = new HtmlTextWriter(tw);

                    // The template has no page of its own, so it is instantiated into a throwaway
                    // Container and rendered through an HtmlTextWriter into sb.
                    Container c = new Container();
                    ITemplate controlTemplate = (ITemplate)((Hashtable)parameters)["Block"];
                    controlTemplate.InstantiateIn(c);
                    c.RenderControl(hw);
                    // This key prefix is shared with IncludeInBlock, and both methods address the
                    // same cached text for a given block name.
                    string blockKey = "BLOCK$$" + blockName;
                    infrastructure.BaseShopManager.SaveDataToPageCache(blockKey, sb.ToString());
                }
            }
            catch (System.Exception ex) { infrastructure.SetLastError(ex); }

            return string.Empty;
        }

        /// <summary>
        /// Renders the "Block" template and joins it to the text already cached for the block name.
        /// Exceptions go to SetLastError, and the method returns an empty string.
        /// </summary>
        private string IncludeInBlock(InShopModuleParametersTable parameters)
        {
            try
            {
                if (parameters.IsDefined("BlockName", string.Empty) && parameters.IsDefined("Block", null))
                {
                    bool atstart = (bool)parameters.GetValue("atstart", typeof(bool), false);
                    string blockName = (string)parameters.GetValue("BlockName", typeof(string), string.Empty);
                    StringBuilder sb = new StringBuilder();
                    StringWriter tw = new StringWriter(sb);
                    HtmlTextWriter hw = new HtmlTextWriter(tw);

                    Container c = new Container();
                    ITemplate controlTemplate = (ITemplate)((Hashtable)parameters)["Block"];
                    controlTemplate.InstantiateIn(c);
                    c.RenderControl(hw);
                    string blockKey = "BLOCK$$" + blockName;
                    string actualText = infrastructure.BaseShopManager.LoadDataFromPageCache(blockKey) as string;
                    // A block that has not been defined yet counts as empty, so an include can
                    // come before the definition. A later DefineBlock still overwrites the
                    // combined text.
                    if (actualText == null)
                        actualText = string.Empty;
                    string newText = sb.ToString();
                    // With atstart the new text goes in front. Example: cached "B" and new "A"
                    // give "AB" with atstart and "BA" without it.
                    if (atstart)
                        newText += actualText;
                    else
                        newText = actualText + newText;
                    infrastructure.BaseShopManager.SaveDataToPageCache(blockKey, newText);
                }
            }
            catch (System.Exception ex) { infrastructure.SetLastError(ex); }

            return string.Empty;
        }

        /// <summary>
        /// Records the current control under the block name in the "PageBlocks" dictionary held in
        /// the page cache. Its return value is null on every path, and any exception is ignored.
        /// </summary>
        private string InsertBlock(InShopModuleParametersTable parameters)
        {
            string res = null;
            try
            {
                if (parameters.IsDefined("BlockName", string.Empty))
                {
                    string blockName = ((Hashtable)parameters)["BlockName"].ToString();
                    string blokListKey = "PageBlocks";

                    Dictionary<string, Control> blockControls = infrastructure.BaseShopManager.LoadDataFromPageCache(blokListKey) as Dictionary<string, Control>;
                    if (blockControls == null)
                        blockControls = new Dictionary<string, Control>(System.StringComparer.CurrentCultureIgnoreCase);

                    // The first control registered for a name is kept, and later InsertBlock calls
                    // with the same name leave it unchanged.
                    if (!blockControls.ContainsKey(blockName))
                        blockControls.Add(blockName, infrastructure.BaseShopManager.CurrentControl);

                    // The dictionary is saved back on every call, so a dictionary created in this
                    // call reaches the page cache.
                    infrastructure.BaseShopManager.SaveDataToPageCache(blokListKey, blockControls);
                }
            }
            catch (System.Exception) { }

            return res;
        }

        /// <summary>
        /// With no parentIdentity it reads from the active language. Otherwise it reads from the
        /// current item of the ProfileLanguageCollection found by that key. The value comes from
        /// Language.GetValue for the "property" parameter, and the result is an empty string when
        /// no language is found.
        /// </summary>
        private object GetLanguage(string parentIdentity, InShopModuleParametersTable parameters)
        {
            object res = string.Empty;
            string property = (string)parameters.GetValue("property", typeof(string), string.Empty);
            Language lang = null;
            if (string.IsNullOrEmpty(parentIdentity))
            {
                lang = infrastructure.BusinessCore.ActiveLanguage;
            }
            else
            {
                ProfileLanguageCollection profLangs = infrastructure.BaseShopManager.GetCollectionByKey(parentIdentity) as ProfileLanguageCollection;
                lang = (profLangs.CurrentItem() as ProfileLanguage).Language;
            }
            if (lang != null)
            {
                res = lang.GetValue(property);
            }

            return res;
        }

        /// <summary>
        /// Resolves the currency the same way GetLanguage resolves a language. With no
        /// parentIdentity it uses the price module's active currency; otherwise it uses the current
        /// item of the CurrenciesForLanguageCollection registered under that key.
        /// </summary>
        private object GetCurrency(string parentIdentity, InShopModuleParametersTable parameters)
        {
            object res = string.Empty;
            string property = (string)parameters.GetValue("property", typeof(string), string.Empty);
            Currency cur = null;
            if (string.IsNullOrEmpty(parentIdentity))
            {
                cur = infrastructure.BusinessCore.PriceModule.ActiveCurrency;
            }
            else
            {
                CurrenciesForLanguageCollection langCurs = infrastructure.BaseShopManager.GetCollectionByKey(parentIdentity) as CurrenciesForLanguageCollection;
                cur = (langCurs.CurrentItem() as CurrenciesForLanguage).Currency;
            }
            if (cur != null)
            {
                // "isdualcurrency" is computed here and not read through GetValue. Example: an
                // IDDualCurrency of 3 gives true, and 0 gives false.
                if (property == "isdualcurrency")
                    res = cur.IDDualCurrency > 0;
                else
                {
                    res = cur.GetValue(property);
                }
            }

            return res;
        }

        /// <summary>
        /// Predicate for RemoveAll in GetHtmlHead. A meta counts as empty when it is null or has no
        /// name, whatever its content.
        /// </summary>
        private static bool IsNullOrEmpty(HtmlMeta meta)
        {
            if (meta == null || string.IsNullOrEmpty(meta.Name))
                return true;

            return false;
        }

        /// <summary>
        /// Predicate for FindIndex. It returns false for null or unnamed metas so the name
        /// comparison never runs on them.
        /// </summary>
        private static bool IsKeywords(HtmlMeta meta)
        {
            if (meta == null || string.IsNullOrEmpty(meta.Name))
                return false;

            return meta.Name.Equals("keywords", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same null-safe test as IsKeywords, but it matches the name "description" in any letter
        /// case.
        /// </summary>
        private static bool IsDescription(HtmlMeta meta)
        {
            if (meta == null || string.IsNullOrEmpty(meta.Name))
                return false;

            return meta.Name.Equals("description", System.StringComparison.OrdinalIgnoreCase);
        }

        #region IInShopModuleActionProcessor Members

        /// <summary>
        /// Registrace - volá se per request
        /// </summary>
        public bool RegisterActionProcessor()
        {
            // Returns true without any condition.
            return true;
        }

        /// <summary>
        /// ProcessAction
        /// </summary>
        public InShopModuleActionProcessorResult ProcessAction(string actionName, InShopModuleParametersTable parameters)
        {
            // The action name is lower-cased, so callers may use any letter case.
            switch (actionName.ToLower())
            {
                case "dochangelanguage":
                    return this.DoChangeLanguage(parameters);
                case "dochangecurrency":
                    return this.DoChangeCurrency(parameters);
                // "viewtemplate" and "showpage" are two names for the same action.
                case "viewtemplate":
                case "showpage":
                    return this.ViewTemplate(parameters);
                case "createpage503":
                    return this.CreatePage503(parameters);
                // These three CSP actions do no work here. They are queued with their parameters
                // and later handled by ProcessActionAsync. The result only says the action was
                // started, not that the check succeeded.
                case "checkcspinusertexts":
                    infrastructure.BaseShopManager.InvokeAsyncAction(actionName, 0, parameters, 1, "LayoutModule.ProcessAction");
                    InShopModuleActionProcessorResult res1 = new InShopModuleActionProcessorResult();
                    res1.Result = true;
                    res1.SystemMessage = "Async action starting";
                    return res1;
                case "createautocspheader":
                    infrastructure.BaseShopManager.InvokeAsyncAction(actionName, 0, parameters, 1, "LayoutModule.ProcessAction");
                    InShopModuleActionProcessorResult res2 = new InShopModuleActionProcessorResult();
                    res2.Result = true;
                    res2.SystemMessage = "Async action starting";
                    return res2;
                case "checkcspincustompage":
                    infrastructure.BaseShopManager.InvokeAsyncAction(actionName, 0, parameters, 1, "LayoutModule.ProcessAction");
                    InShopModuleActionProcessorResult res3 = new InShopModuleActionProcessorResult();
                    res3.Result = true;
                    res3.SystemMessage = "Async action starting";
                    return res3;
            }

            // A name that matches no case throws instead of returning a failed result.
            throw new EInShopModuleActionIsNotExists(actionName);
        }


        /// <summary>
        /// Asynchronní operace
        /// </summary>
        async Task<InShopModuleActionProcessorResult> IAsyncActionProcessor.ProcessActionAsync(string actionName, InShopModuleParametersTable parameters
            , ILogger logger, IAbortableAction abortableAction)
        {
            // Only the three queued CSP actions are accepted here, again matched by their
            // lower-cased name. Any other name throws.
            switch (actionName.ToLower())
            {
                case "checkcspinusertexts":
                    return await this.doCheckCSPNonceInUserTextsAsync(parameters, logger, abortableAction);
                case "createautocspheader":
                    return await this.CreateAutoCSPHeaderAsync(parameters, logger, abortableAction);
                case "checkcspincustompage":
                    {
                        return await this.doCheckCSPNonceInCustomPageAsync(parameters, logger, abortableAction);
                    }
            }

            throw new EInShopModuleActionIsNotExists(actionName);
        }

        public static bool IsUserTextsLocked()
        {
            // Reports whether the user-text CSP check currently holds its lock. The lock is taken
            // and released in doCheckCSPNonceInUserTextsAsync.
            return _UserTextsCSPCheckLock.IsLocked();
        }

        /// <summary>
        /// Reads the file at PhysicalPath and adds CSP nonce attributes to its HTML. It can also
        /// collect the resources the page links to and record them against VirtualPath. The
        /// processed text is written to the path given by GetProcessedPhysicalPath. A missing file
        /// or non-HTML content returns the result without setting Result.
        /// </summary>
        private async Task<InShopModuleActionProcessorResult> doCheckCSPNonceInCustomPageAsync(InShopModuleParametersTable parameters, ILogger logger, IAbortableAction abortableAction)
        {
            InShopModuleActionProcessorResult result = new InShopModuleActionProcessorResult();
            AnalyzeExternalResourcesOptions analyzeOptions = infrastructure.BaseShopManager.GetAnalyzeExternalResourcesOptions();
            CSPContentCheckOptions contentCheckOptions = infrastructure.BaseShopManager.GetCSPContentCheckOptions("custompage");
            var virtualPath = parameters.GetValue<string>("VirtualPath", string.Empty);
            var physPath = parameters.GetValue<string>("PhysicalPath", string.Empty);
            if (File.Exists(physPath))
            {
                string source = await LoadTextFileAsync(physPath);
                if (!SafeHtml.IsHtml(source))
                    return result;

                Modules.HtmlParser.Parser.HtmlParser parser = new Modules.HtmlParser.Parser.HtmlParser();
                parser.PreserveWhiteSpace = true;
                // Resource analysis needs both the global switch and the custom-page switch. When
                // it is off, linkedResources stays null and the usage update below is skipped.
                bool analyzeResourcesEnabled = (analyzeOptions.Enabled && analyzeOptions.InCustomPages);
                List<LinkedResource> linkedResources = null;
                if (analyzeResourcesEnabled)
                    linkedResources = new List<LinkedResource>(); //tady nelze UniqueList
                string updatedSource = EnsureCSPNonceAttributeInHtml(parser, source, false, linkedResources, ExternalResource.EnumUsageType.CustomPageHtml, analyzeResourcesEnabled, analyzeOptions, contentCheckOptions);
                if (linkedResources != null)
                {
                    // The collection is created on first use and then reused by later custom-page
                    // checks on this module instance.
                    if (_customPagesResources == null)
                    {
                        _customPagesResources = new ExternalResourceCollection(infrastructure.BusinessCore, "ExternalResources");
                    }

                    ExternalResourceUsagesUpdateResult updateResult = await infrastructure.BaseShopManager.UpdateExternalResourcesForTemplateAsync(virtualPath, linkedResources, _customPagesResources, null);

                    // invoke CreateAutoCSPHeader
                    if (!_CreateAutoCSPHeaderCalled && (updateResult.AddedCount > 0 || updateResult.RemovedCount > 0))
                    {
                        // The flag is set right after queuing, so later custom-page checks skip
                        // queuing while it stays set. The queue only happens when usages were
                        // actually added or removed.
                        infrastructure.BaseShopManager.InvokeAsyncAction("CreateAutoCSPHeader", 0, new InShopModuleParametersTable(), 15, "CheckCSPNonceInCustomPage");
                        _CreateAutoCSPHeaderCalled = true;
                    }
                    
                }
                // Output goes to the processed path, and the source file at physPath is only read,
                // never written.
                string targetFileName = infrastructure.BaseShopManager.GetProcessedPhysicalPath(physPath);
                // save to temp file
                if (source != updatedSource)
                {
                    // Only changed text is written. Both branches set Result to true.
                    await SaveTextFileAsync(targetFileName, updatedSource);
                    result.Result = true;
                    return result;
                }
                else
                {
                    // When nothing changed, null is passed instead of the unchanged source.
                    await SaveTextFileAsync(targetFileName, null);
                    result.Result = true;
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds CSP nonce attributes to the HTML of user texts changed since the last successful
        /// run, then does the same for configuration tags. It also records the external resources
        /// they link to, stores the start time as the new success mark, and queues
        /// CreateAutoCSPHeader. Only one run at a time passes the lock.
        /// </summary>
        private async Task<InShopModuleActionProcessorResult> doCheckCSPNonceInUserTextsAsync(InShopModuleParametersTable parameters, ILogger logger, IAbortableAction abortableAction)
        {
            InShopModuleActionProcessorResult result = new InShopModuleActionProcessorResult();
            // With CSP checking off, the method reports success without touching any text.
            if(!infrastructure.BaseShopManager.IsCSPCheckEnabled)
            {
                result.SystemMessage = "Nonce attribute is not required";
                result.Result = true;
                return result;
            }
            // If another run holds the lock, this call returns at once with Result false instead
            // of waiting.
            if(!_UserTextsCSPCheckLock.TryLock())
            {
                result.SystemMessage = "locked";
                result.Result = false;
                return result;
            }
            // The finally block releases the lock on every exit, including the rethrow in the
            // catch below.
            try
            {
                AnalyzeExternalResourcesOptions analyzeOptions = infrastructure.BaseShopManager.GetAnalyzeExternalResourcesOptions();
                CSPContentCheckOptions contentOptions = infrastructure.BaseShopManager.GetCSPContentCheckOptions("usertexts");
                logger?.Write("doCheckCSPNonceInUserTextsAsync start");
                if (!analyzeOptions.Enabled)
                {
                    logger?.Write("Analyze of external resources is disabled");
                }
                // The start time is taken before any text is read and is saved as LastSuccess only
                // at the end. Texts edited during a run therefore fall inside the next run's
                // filter. "Last" is written now, whether or not the run succeeds.
                DateTime startTime = DateTime.Now;
                await Core.writeSVRGarbageAsync("CheckCSPUserTexts.Last", DateTime.Now);

                // On the first run lastChecked is DateTime.MinValue, so no change filter is set
                // and all user texts are examined.
                DateTime lastChecked = await Core.readSVRGarbageDateAsync("CheckCSPUserTexts.LastSuccess", DateTime.MinValue);

                ExternalResourceCollection allResources = new ExternalResourceCollection(Core, "AllExternalResources");
                // The starting count is used to report new resources. Example: 40 before and 43
                // after adds "3 new external resources" to the message.
                int origResourcesCount = await allResources.GetCountAsync();


                // kolekce aktualizovaných textů
                UserTextCollection changedTexts = new UserTextCollection(infrastructure.BusinessCore, "UpdatedUserTexts");

                if (lastChecked > DateTime.MinValue)
                    changedTexts.setFilterCondition("ObjectChanged", lastChecked, BusinessLayer.DynSql.EnumCompareOperator.GreaterEq); // >= místo >, aby to nepřeskočilo případné texty změněné ve stejném okamžiku

                changedTexts.PageSize = 5000; // víc textů zpracovávat naráz nebudeme

                Modules.HtmlParser.Parser.HtmlParser parser = new Modules.HtmlParser.Parser.HtmlParser();
                parser.PreserveWhiteSpace = true;

                // Loads external resource usages for the texts on the current page in one
                // sub-query, joined on the IDUserText column. Each text then looks up its own
                // usages by CollectionIndex.
                SubQueryPageCollection usagesForTexts = new SubQueryPageCollection(changedTexts, typeof(ExternalResourceUsageCollectionForUserText), string.Empty);
                usagesForTexts.SqlColumn = "LAY_UserText_intIDUserText";
                usagesForTexts.InPropertyIndex = "IDUserText";

                int textsCount = await changedTexts.GetCountAsync();
                int updatedCount = 0;
                for (int i = 0; i < textsCount; i++)
                {
                    UserText userText = await changedTexts.GetObjectAsync(i) as UserText;
                    bool isChange = false;

                    ExternalResourceUsageCollectionForUserText usagesInUserText = await usagesForTexts.FindValuesByIDAsync(userText.CollectionIndex) as ExternalResourceUsageCollectionForUserText;

                    List<LinkedResource> linkedResources = null;
                    // UniqueList collapses duplicate resources found in several language texts.
                    // With analysis disabled the list stays null.
                    if (analyzeOptions.Enabled)
                        linkedResources = new UniqueList<LinkedResource>();
                    try
                    {
                        int langAttrsCount = await userText.AllUserLanguageTexts.GetCountAsync();
                        for (int j = 0; j < langAttrsCount; j++)
                        {
                            UserLanguageText langAttrs = await userText.AllUserLanguageTexts.GetObjectAsync(j) as UserLanguageText;

                            string text;
                            // Only the field the language entry actually uses is checked and
                            // updated: its custom Text or its DefaultText.
                            if (langAttrs.UseUserText)
                                text = langAttrs.Text;
                            else
                                text = langAttrs.DefaultText;
                            if (!string.IsNullOrEmpty(text))
                            {
                                // Resources are only analysed when both the global switch and the
                                // user-text switch are on. The list can exist and stay empty when
                                // only the global switch is on.
                                string updatedText = EnsureCSPNonceAttributeInHtml(parser, text, true, linkedResources, ExternalResource.EnumUsageType.UserTextHtml, (analyzeOptions.Enabled && analyzeOptions.InUserTexts), analyzeOptions, contentOptions);
                                if (langAttrs.UseUserText)
                                {
                                    if (langAttrs.Text != updatedText)
                                        langAttrs.Text = updatedText;
                                }
                                else
                                {
                                    if (langAttrs.DefaultText != updatedText)
                                        langAttrs.DefaultText = updatedText;
                                }
                                
                            }
                            // The property setters run only when a value differs, so Updated here
                            // means the nonce pass changed this language entry, and only such
                            // entries are saved.
                            if (langAttrs.GetDataSaveState() == EnumSaveState.Updated)
                            {
                                isChange = true;
                                await langAttrs.SaveAsync(true);
                            }
                        }

                        // A text with existing usages is passed even when nothing is found now, so
                        // its recorded usages can be compared with the current result.
                        if (usagesInUserText.Count > 0 || (linkedResources != null && linkedResources.Count > 0))
                            await this.UpdateExternalResourcesAsync(userText, linkedResources, allResources, usagesInUserText);

                        if (isChange)
                            updatedCount++;
                    }
                    catch (Exception ex)
                    {
                        // Any failure stops the whole run. LastSuccess is not written, so the next
                        // run re-checks everything from the previous success time.
                        string errorMsg = string.Format("Chyba při kontrole CSP nonce atributu v uživatelském textu. IDText={0}, UserText.UID={1}. Error: {2}", userText.UserTextIdentifier, userText.UniqueID, ex.Message);
                        logger?.Write("ERROR in doCheckCSPNonceInUserTextsAsync: " + errorMsg);
                        throw new Exception(errorMsg, ex);
                    }
                    linkedResources = null;
                }

                if (updatedCount > 0)
                {
                    // The text cache is cleared only when at least one text was saved.
                    ClearTextCache();
                }
                string msg = string.Format("Doplněn nonce atribut do {0} textů z {1} změněných", updatedCount, textsCount);
                // The count is compared before the configuration tags are processed, so resources
                // added for tags are not included in this message.
                if (allResources.Count != origResourcesCount)
                    msg += string.Format("; Bylo doplněno {0} nových externích zdrojů", allResources.Count - origResourcesCount);
                logger?.Write("..doCheckCSPNonceInUserTextsAsync: " + msg);

                // Configuration tags use the same lastChecked, parser and resource collection as
                // the user texts.
                await this.doCheckCSPNonceInConfigTagsAsync(lastChecked, parser, allResources, analyzeOptions, contentOptions, logger, abortableAction);

                // uložit stav kontroly do systémových proměnných
                await Core.writeSVRGarbageAsync("CheckCSPUserTexts.LastSuccess", startTime);

                // invoke CreateAutoCSPHeader
                infrastructure.BaseShopManager.InvokeAsyncAction("CreateAutoCSPHeader", 0, new InShopModuleParametersTable(), 0, "CheckCSPNonceInUserTexts", logger);

                result.SystemMessage = msg;
                result.Result = true;
                return result;
            }
            finally
            {
                _UserTextsCSPCheckLock.Unlock();
            }
        }


        /// <summary>
        /// Walks tag groups changed since lastChecked, then their tags, then their string
        /// properties. It adds nonce attributes to every non-empty value, once per language when
        /// the property depends on language. Each group is saved once, and only if one of its
        /// properties changed.
        /// </summary>
        private async Task doCheckCSPNonceInConfigTagsAsync(DateTime lastChecked, Modules.HtmlParser.Parser.HtmlParser parser, ExternalResourceCollection allResources, AnalyzeExternalResourcesOptions analyzeOptions, CSPContentCheckOptions contentOptions, ILogger logger, IAbortableAction abortableAction)
        {
            if (!infrastructure.BaseShopManager.IsCSPCheckEnabled)
            {
                return;
            }
            TagGroupsCollection updatedGroups = new TagGroupsCollection(infrastructure.BusinessCore, "UpdatedTagGroups");
            if (lastChecked > DateTime.MinValue)
                updatedGroups.setFilterCondition("ObjectChanged", lastChecked, BusinessLayer.DynSql.EnumCompareOperator.GreaterEq);

            // As with user texts, lastChecked equal to DateTime.MinValue means no filter, so all
            // groups are walked.
            int cnt = await updatedGroups.GetCountAsync();
            SubQueryPageCollection usagesForGroups = new SubQueryPageCollection(updatedGroups, typeof(ExternalResourceUsageCollectionForTagGroups), string.Empty);
            usagesForGroups.SqlColumn = "TagGroups_intIDTagGroups";
            usagesForGroups.InPropertyIndex = "IDTagGroups";

            for (int iGroup = 0; iGroup < cnt; iGroup++)
            {
                bool isGroupChange = false;
                TagGroups group = await updatedGroups.GetObjectAsync(iGroup) as TagGroups;
                int cntTags = await group.Tags.GetCountAsync();
                ExternalResourceUsageCollection usagesForGroup = await usagesForGroups.FindValuesByIDAsync(iGroup) as ExternalResourceUsageCollection;

                for (int iTag = 0; iTag < cntTags; iTag++)
                {
                    Tag tag = await group.Tags.GetObjectAsync(iTag) as Tag;
                    int cntProps = await tag.TagProperties.GetCountAsync();
                    for (int iProp = 0; iProp < cntProps; iProp++)
                    {
                        // An abort request ends only the property loop of the current tag. The tag
                        // and group loops continue, and a group that already changed is still
                        // saved.
                        if (abortableAction != null && abortableAction.IsAbortRequested())
                            break;

                        TagProperties prop = await tag.TagProperties.GetObjectAsync(iProp) as TagProperties;
                        // Only properties typed as string are examined, and all others are
                        // skipped.
                        if (prop.Type == typeof(string))
                        {
                            bool isChange = false;

                            List<LinkedResource> linkedResources = null;
                            if (analyzeOptions.Enabled)
                                linkedResources = new UniqueList<LinkedResource>();
                            // Usages are narrowed to this property by object type, group UniqueID,
                            // tag name and property name.
                            ExternalResourceUsageCollection usagesForProperty = await usagesForGroup.FindItemsAsync(ISObjectTypeEnum.OTTagPropertiesView, group.UniqueID, tag.Name, prop.Name);

                            if (prop.TagValue != null)
                            {
                                // A language-dependent property keeps one strValue per language,
                                // and each is checked separately. Otherwise the single value is
                                // read through GetTagPropertyValue and written back to
                                // TagValue.Value.
                                if (prop.LangDependant)
                                {
                                    int cntLangValues = await prop.TagPropertyLangValues.GetCountAsync();
                                    for (int iLang = 0; iLang < cntLangValues; iLang++)
                                    {
                                        TagPropertyLangValue langValue = await prop.TagPropertyLangValues.GetObjectAsync(iLang) as TagPropertyLangValue;
                                        string value = langValue.strValue;

                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            string newValue = EnsureCSPNonceAttributeInHtml(parser, value, true, linkedResources, ExternalResource.EnumUsageType.TagPropertyHtml, (analyzeOptions.Enabled && analyzeOptions.InConfigTags), analyzeOptions, contentOptions);
                                            if (value != newValue)
                                            {
                                                langValue.strValue = newValue;
                                                isChange = true;
                                                isGroupChange = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    string value = prop.GetTagPropertyValue() as string;
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        string newValue = EnsureCSPNonceAttributeInHtml(parser, value, true, linkedResources, ExternalResource.EnumUsageType.TagPropertyHtml, (analyzeOptions.Enabled && analyzeOptions.InConfigTags), analyzeOptions, contentOptions);
                                        if (value != newValue)
                                        {
                                            prop.TagValue.Value = newValue;
                                            isChange = true;
                                            isGroupChange = true;
                                        }
                                    }
                                }
                            }
                            // Unlike user texts, recorded usages are refreshed only when a value
                            // changed and analysis is on.
                            if (linkedResources != null && isChange)
                                await this.UpdateExternalResourcesAsync(prop, linkedResources, allResources, usagesForProperty);

                            linkedResources = null;
                        }
                    }
                }
                if (isGroupChange)
                {
                    // One save per group persists every property change made inside it.
                    await group.SaveAsync();
                }
            }
        }

        /// <summary>
        /// Adds the URLs referenced by a CSS source to linkedResources. Nothing happens when the
        /// list is null, meaning analysis is off, or when the CSS is blank.
        /// </summary>
        private void AddExternalResourcesInStyle(string cssSource, List<LinkedResource> linkedResources, ExternalResource.EnumUsageType usage)
        {
            if (linkedResources == null) return;
            if (cssSource == null || cssSource.Trim() == string.Empty)
                return;
            Utils.CSSParser.CSSParser css = new Utils.CSSParser.CSSParser();
            css.InnerText = cssSource;

            // Every @import rule yields a stylesheet resource for its URL.
            List<Utils.CSSParser.ImportRule> importRules = css.GetImportRules();
            foreach (Utils.CSSParser.ImportRule rule in importRules)
            {
                string url = rule.Url;
                AddExternalResource(linkedResources, url, ExternalResource.EnumResourceType.ercStylesheetFile, usage);
            }

            // Every @font-face source of the Url type yields a font resource, and other source
            // types are skipped. Example: "@font-face{src:url(f.woff)}" adds f.woff as a font
            // file.
            List<Utils.CSSParser.FontFaceRule> fontFaceRules = css.GetFontFaceRules();
            foreach (Utils.CSSParser.FontFaceRule rule in fontFaceRules)
            {
                foreach (Utils.CSSParser.FontSource src in rule.Sources)
                {
                    if (src.SrcType == Utils.CSSParser.EnumSrcType.Url)
                    {
                        string url = src.Url;
                        AddExternalResource(linkedResources, url, ExternalResource.EnumResourceType.ercFontFile, usage);
                    }
                }
            }
        }

        #endregion
    }


}
