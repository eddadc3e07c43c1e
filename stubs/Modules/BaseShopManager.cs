// Stand-in for the InShop engine: the plain shop manager of one request (see IBaseShopManager).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Quaretix.InShop.BasicInterfaces;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Misc.Logging;

namespace Quaretix.InShop.Modules
{
    public class BaseShopManager : IBaseShopManager
    {
        readonly Dictionary<string, IInShopCollection> _Collections = new Dictionary<string, IInShopCollection>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Stopwatch> _Timers = new Dictionary<string, Stopwatch>();

        public BaseShopManager(BusinessCore core, HttpContext context, string siteFolder)
        {
            BusinessCore = core;
            Context = context;
            SiteFolder = siteFolder;
            CacheManager = core.Cache;
            Shop = new Shop();
            ErrorList = new ErrorList();
            PageCache = new Hashtable(StringComparer.OrdinalIgnoreCase);
            Session = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            WebConfig = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Modules = new List<object>();
            AsyncResults = new List<InShopModuleActionProcessorResult>();
            RegisteredActiveStyleAttrs = new List<string>();
            RegisteredTestStyleAttrs = new List<string>();
            CSPNonce = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
        }

        #region request state

        public HttpContext Context { get; private set; }
        public string SiteFolder { get; private set; }
        public BusinessCore BusinessCore { get; private set; }
        public CacheManager CacheManager { get; private set; }
        Page _Page;
        public Page Page { get { return _Page ?? (_Page = new Page()); } }
        public Control CurrentControl { get; set; }
        public Shop Shop { get; private set; }
        public ErrorList ErrorList { get; private set; }
        public TagCachingContext TagCachingContext { get; set; }
        public InShopTagPrecompilationResult TagPrecompilationResult { get; set; }
        public Hashtable PageCache { get; private set; }
        public Hashtable SkinsTable { get; set; }
        public Dictionary<string, object> Session { get; private set; }
        public Dictionary<string, string> WebConfig { get; private set; }

        /// <summary>The modules the engine loaded: tag, action and async action processors.</summary>
        public List<object> Modules { get; private set; }
        public List<InShopModuleActionProcessorResult> AsyncResults { get; private set; }

        public int ActualProfileID { get { return BusinessCore.ActiveProfile == null ? Int32.MinValue : BusinessCore.ActiveProfile.PrimaryKey; } }
        public int ActualLanguageID { get { return BusinessCore.ActiveLanguage == null ? Int32.MinValue : BusinessCore.ActiveLanguage.IDLanguage; } }
        public int ActualCurrencyID { get; set; }
        public int ActualSkinID { get; set; }
        public int ActualTemplateSetID { get; set; }
        public string ActualTemplateSetDirectory { get; set; }
        public string ActualTemplateSetVariant { get; set; }
        public string ActualTemplateSetVersion { get; set; }
        public string ActualPageIdentifier { get; set; }
        public int ActualLevelID { get; set; }
        public int ActualProductID { get; set; }
        public int ActualManufacturerID { get; set; }
        public string ActualProductListDisplayType { get; set; }
        public SelectedProductPart ActualDetailedProduct { get; set; }
        public Level SelectedLevel { get; set; }

        public bool IsDevelopMode { get; set; }
        public bool IsDesignerMode { get; set; }
        public bool IsTemplateSetTest { get; set; }
        public bool IsLocalHost { get { return Context != null && Context.Request.Url.IsLoopback; } }
        public bool AbsoluteUrlsRequired { get; set; }
        public bool Precompilling { get; set; }
        public bool DebugLayoutByDomain { get; set; }
        public bool IsCSPCheckEnabled { get { return (bool)DBEngine.ToType(GetWebConfigValue("Headers.CSP.CheckEnabled", "false"), typeof(bool)); } }
        public string CSPNonce { get; private set; }
        public string CSPHeader { get; set; }
        public string TestCSPHeader { get; set; }
        public List<string> RegisteredActiveStyleAttrs { get; set; }
        public List<string> RegisteredTestStyleAttrs { get; set; }

        public void SetActiveLanguageToBusinessCore(int languageID)
        {
            BusinessCore.ActiveLanguage = BusinessCore.GetLanguage(languageID);
        }

        public void SetCartData(string name, string value, int validity) { Session["Cart:" + name] = value; }

        /// <summary>The request's domain, with its port when not the default one.</summary>
        public string getCurrentDomain() { return Context.Request.Url.Authority; }

        #endregion

        #region rendered collection

        /// <summary>The engine renders a collection: it registers it under its identity and moves over its items.</summary>
        public void RegisterCollection(string identity, IInShopCollection collection)
        {
            _Collections[identity] = collection;
            ActualCollection = collection;
            ActualCollectionTime = DateTime.Now;
        }

        public void SetCollectionItem(string identity, int index)
        {
            ActualCollection = _Collections[identity];
            ActualCollection.CurrentIndex = index;
            ActualCollectionItemIndex = index + 1;
        }

        public IInShopCollection ActualCollection { get; private set; }
        /// <summary>The item's number in the collection, from 1 (the paging values below count from 1 as well).</summary>
        public int ActualCollectionItemIndex { get; private set; }
        public int ActualCollectionPageSize { get { return ActualCollection == null || ActualCollection.PageSize <= 0 ? ActualCollectionItemsCount : ActualCollection.PageSize; } }
        public int ActualCollectionItemsCount { get { return ActualCollection == null ? 0 : ActualCollection.Count; } }
        public int ActualCollectionPageIndex { get { return ActualCollectionPageSize == 0 || ActualCollectionItemIndex == 0 ? 0 : (ActualCollectionItemIndex - 1) / ActualCollectionPageSize + 1; } }
        public int ActualCollectionItemIndexOnPage { get { return ActualCollectionPageSize == 0 || ActualCollectionItemIndex == 0 ? 0 : (ActualCollectionItemIndex - 1) % ActualCollectionPageSize + 1; } }
        public int ActualCollectionPageCount { get { return ActualCollectionPageSize == 0 ? 0 : (ActualCollectionItemsCount + ActualCollectionPageSize - 1) / ActualCollectionPageSize; } }
        public object ActualCollectionTime { get; private set; }
        public object ActualCollectionUsedQuery { get { return ActualCollection == null ? null : ActualCollection.UsedQuery; } }

        public object GetCollectionByKey(string identity)
        {
            IInShopCollection c;
            return _Collections.TryGetValue(identity, out c) ? c : null;
        }

        #endregion

        #region caches

        public object LoadDataFromPageCache(string key) { return PageCache[key]; }
        public object LoadParamFromPageCache(string key) { return PageCache[key]; }
        public void SaveDataToPageCache(string key, object data) { PageCache[key] = data; }
        public void UpdatePageCache(string key, InShopModuleParametersTable data) { PageCache[key] = data; }
        public bool IsDataInPageCache(string key) { return PageCache.ContainsKey(key); }
        public void RemovePageCache(string key) { PageCache.Remove(key); }

        /// <summary>The application's data cache is the CacheManager's: an item of type "$$__TYPE_&amp;_" under its key, which the
        /// module's own removals name; the contexts (session, language) are taken and not used.</summary>
        static string CacheType(Type type) { return string.Format("$$__{0}_&_", type.ToString().ToUpper()); }

        public object LoadDataFromCache(Type type, int key) { return LoadDataFromCache(type, key, 0, 0); }
        public object LoadDataFromCache(Type type, int key, int context1, int context2) { return CacheManager.Get(CacheType(type), key.ToString(), 0, 0, 0, 0, 0); }
        public void SaveDataToCache(int key, object data) { SaveDataToCache(key, data, 0, 0); }
        public void SaveDataToCache(int key, object data, int context1, int context2) { CacheManager.Add(CacheType(data.GetType()), key.ToString(), data, 0, 0, 0, 0, 0); }
        public void SaveDataToCache(int key, object data, int context1, int context2, TimeSpan validity) { SaveDataToCache(key, data, context1, context2); }
        public void RemoveFromCache(Type type, int key) { CacheManager.Remove(CacheType(type), key.ToString(), 0, 0, 0, 0, 0); }

        public object LoadDataFromSession(string key) { object v; return Session.TryGetValue(key, out v) ? v : null; }

        public void ClearTemplatePathCache() { CacheManager.Remove("TemplatePathCache", string.Empty, 0, ActualLanguageID, 0, 0, 0); }

        #endregion

        #region configuration and other modules

        public object GetWebConfigValue(string name, string defaultValue) { string v; return WebConfig.TryGetValue(name, out v) ? v : System.Web.Configuration.WebConfigurationManager.AppSettings[name] ?? defaultValue; }

        /// <summary>A config value of the shop: asked of the module that answers the GetConfigValue tag.</summary>
        public object GetConfigValue(string config, string property, Type type, object defaultValue)
        {
            InShopModuleParametersTable p = new InShopModuleParametersTable();
            p["Config"] = config;
            p["Property"] = property;
            object v = ProcessTag("GetConfigValue", p);
            return v == null || (v is string && (string)v == string.Empty) ? defaultValue : DBEngine.ToType(v, type);
        }

        /// <summary>The first of the sources (config names "Tag.Property") that has a value.</summary>
        public object GetConfigValue(List<object> sources, string property)
        {
            foreach (object source in sources)
            {
                object v = GetConfigValue(source.ToString(), property, typeof(string), null);
                if (v != null) return v;
            }
            return null;
        }

        public object GetRestriction(string name) { return GetWebConfigValue("Restriction:" + name, null); }

        public object ConvertToSystemType(object value, Type type) { return Misc.General.StaticFunctions.ConvertToSystemType(value, type); }

        public string GetTextValue(string textID)
        {
            InShopModuleParametersTable p = new InShopModuleParametersTable();
            p["TextID"] = textID;
            return Convert.ToString(ProcessTag("GetText", p));
        }

        /// <summary>Runs a tag of the first loaded module that supports it.</summary>
        public object ProcessTag(string tagName, InShopModuleParametersTable parameters)
        {
            if (tagName.Equals("ShopUrl", StringComparison.OrdinalIgnoreCase)) // the engine's own tag: the shop's address
                return Context.Request.Url.GetLeftPart(UriPartial.Authority) + "/";
            foreach (IInShopModuleTagProcessor m in Modules.OfType<IInShopModuleTagProcessor>())
                if (m.GetSupportedTags().Any(t => string.Equals(t.Name, tagName, StringComparison.OrdinalIgnoreCase)))
                    return m.ProcessTag(tagName, parameters);
            return null;
        }

        /// <summary>Maps "~/..." to the site folder.</summary>
        public string GetMapPathString(string path)
        {
            string relative = path.TrimStart('~').TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(SiteFolder, relative);
        }

        /// <summary>The file of a template; a custom one is the shop's own (in ~/layout/pages or a template set's user folder).</summary>
        public string GetPhysTemplatePath(string path, out bool isCustomTemplate, out DateTime timeStamp)
        {
            string phys = GetMapPathString(path);
            isCustomTemplate = path.StartsWith("~/layout/pages/", StringComparison.OrdinalIgnoreCase) || path.IndexOf("/user/", StringComparison.OrdinalIgnoreCase) >= 0;
            timeStamp = File.Exists(phys) ? File.GetLastWriteTime(phys) : DateTime.MinValue;
            return phys;
        }

        /// <summary>Where the processed copy of a custom page goes: beside it, as name.processed.ext.</summary>
        public string GetProcessedPhysicalPath(string physicalPath) { return Path.ChangeExtension(physicalPath, ".processed" + Path.GetExtension(physicalPath)); }

        public IInshopParser GetParser(InShopModuleInfrastructure infrastructure) { return new ShopParser(this); }

        public AnalyzeExternalResourcesOptions AnalyzeExternalResources { get; set; }
        public AnalyzeExternalResourcesOptions GetAnalyzeExternalResourcesOptions() { return AnalyzeExternalResources ?? CspSettings.Options<AnalyzeExternalResourcesOptions>("Headers.CSP.AnalyzeExternalResources"); }

        public CSPContentCheckOptions GetCSPContentCheckOptions(string name) { return CspSettings.Options<CSPContentCheckOptions>("Headers.CSP.ContentCheck." + name, "Headers.CSP.ContentCheck"); }

        public Task<ExternalResourceUsagesUpdateResult> UpdateExternalResourcesForTemplateAsync(string virtualPath, List<LinkedResource> resources, ExternalResourceCollection collection, object owner)
        {
            return ExternalResourceUsagesUpdateResult.UpdateAsync(BusinessCore, virtualPath, resources);
        }

        #endregion

        #region errors, logs and async actions

        public void SetLastError(object error)
        {
            Error e = error as Error ?? new Error(error as Exception, error is Exception ? null : error, null);
            ErrorList.Add(e);
        }

        public void SetLastTagError(Exception e) { SetLastError(e); }
        public void LogToDB(object message) { BusinessCore.LogModule.Write(Convert.ToString(message)); }
        public void LogToFile(Exception e) { BusinessCore.LogModule.Write(e.ToString()); }
        public void LogToFile(string message) { BusinessCore.LogModule.Write(message); }
        public void LogError(Exception e, int level, string source, string message) { BusinessCore.LogModule.Write(source + ": " + message + ": " + e.Message); }

        public void TimeLogStart(string name) { _Timers[name] = Stopwatch.StartNew(); }
        public void TimeLogStop(string name)
        {
            Stopwatch w;
            if (_Timers.TryGetValue(name, out w)) BusinessCore.LogModule.Write(name + ": " + w.ElapsedMilliseconds + " ms");
        }

        public void InvokeAsyncAction(string actionName, int delay, InShopModuleParametersTable parameters, int priority, string source)
        {
            InvokeAsyncAction(actionName, delay, parameters, priority, source, BusinessCore.LogModule);
        }

        /// <summary>Runs the async action of the first loaded module that processes async actions, and keeps its result
        /// (a failed action as a result with its error, as the engine's queue records it).</summary>
        public void InvokeAsyncAction(string actionName, int delay, InShopModuleParametersTable parameters, int priority, string source, ILogger logger)
        {
            foreach (IAsyncActionProcessor m in Modules.OfType<IAsyncActionProcessor>())
            {
                InShopModuleActionProcessorResult r;
                try { r = Task.Run(() => m.ProcessActionAsync(actionName, parameters, logger, new AbortableAction())).GetAwaiter().GetResult(); }
                catch (Exception e) { r = new InShopModuleActionProcessorResult(false, null) { Error = e.Message }; }
                AsyncResults.Add(r);
                return;
            }
        }

        #endregion
    }

    /// <summary>An action that can be asked to stop.</summary>
    public class AbortableAction : IAbortableAction
    {
        public bool AbortRequested { get; set; }
        public bool IsAbortRequested() { return AbortRequested; }
    }
}
