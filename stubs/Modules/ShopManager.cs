// Stand-in for the InShop engine: its shop manager (IBaseShopManager) and the module infrastructure.
// It holds one request's state plainly: the request, page cache, cache, session values, the active profile,
// language, skin and currency, the collection being rendered, web.config values and the site folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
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
    public enum EnumVariableTypeForCachingContext { Text, Number }

    public enum ParseType { HeadInnerHTML, ShopTag }

    public interface IInshopParser
    {
        object Parse(object content, ParseType type = ParseType.ShopTag);
    }

    public interface IUserTextContainer
    {
        string UserTextID { get; set; }
    }

    /// <summary>The errors recorded during a request.</summary>
    public class ErrorList : List<Error>
    {
        public Error GetFirstError() { return Count > 0 ? this[0] : null; }
        public Error GetLastError() { return Count > 0 ? this[Count - 1] : null; }
        public string GetAllErrorsFormated() { return string.Join("<br/>", this.Select(e => e.Formated())); }
    }

    /// <summary>The shop's own settings by name (else the web.config setting of that name), with ${name} variables.</summary>
    public class Shop
    {
        public readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string GetStringProperty(string name, string defaultValue) { string v; return Properties.TryGetValue(name, out v) ? v : System.Web.Configuration.WebConfigurationManager.AppSettings[name] ?? defaultValue; }
        public bool GetBoolProperty(string name, bool defaultValue) { return (bool)DBEngine.ToType(GetStringProperty(name, defaultValue.ToString()), typeof(bool)); }
        public int GetIntProperty(string name, int defaultValue) { return (int)DBEngine.ToType(GetStringProperty(name, defaultValue.ToString()), typeof(int)); }
        public string ReplaceVariables(string text)
        {
            foreach (var p in Properties) text = text.Replace("${" + p.Key + "}", p.Value);
            return text;
        }
    }

    /// <summary>The context of a tag whose output the engine caches.</summary>
    public class TagCachingContext
    {
        public bool IsCachingPossible { get; set; }
        public bool PostProcessingRequired { get; set; }
        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        public void ReadVariable(string name, string value, EnumVariableTypeForCachingContext type) { Variables[name] = value; }
    }

    public interface IBaseShopManager
    {
        BusinessCore BusinessCore { get; }
        CacheManager CacheManager { get; }
        Page Page { get; }
        Control CurrentControl { get; }
        Shop Shop { get; }
        ErrorList ErrorList { get; }
        TagCachingContext TagCachingContext { get; }
        InShopTagPrecompilationResult TagPrecompilationResult { get; set; }
        Hashtable PageCache { get; }
        Hashtable SkinsTable { get; set; }

        int ActualProfileID { get; }
        int ActualLanguageID { get; }
        int ActualCurrencyID { get; set; }
        int ActualSkinID { get; set; }
        int ActualTemplateSetID { get; set; }
        string ActualTemplateSetDirectory { get; set; }
        string ActualTemplateSetVariant { get; set; }
        string ActualTemplateSetVersion { get; }
        string ActualPageIdentifier { get; }
        int ActualLevelID { get; }
        int ActualProductID { get; }
        int ActualManufacturerID { get; }
        string ActualProductListDisplayType { get; }
        SelectedProductPart ActualDetailedProduct { get; }
        Level SelectedLevel { get; }

        int ActualCollectionItemIndex { get; }
        int ActualCollectionItemIndexOnPage { get; }
        int ActualCollectionItemsCount { get; }
        int ActualCollectionPageIndex { get; }
        int ActualCollectionPageSize { get; }
        int ActualCollectionPageCount { get; }
        object ActualCollectionTime { get; }
        object ActualCollectionUsedQuery { get; }
        object GetCollectionByKey(string identity);

        bool IsDevelopMode { get; }
        bool IsDesignerMode { get; }
        bool IsTemplateSetTest { get; }
        bool IsLocalHost { get; }
        bool AbsoluteUrlsRequired { get; }
        bool Precompilling { get; }
        bool DebugLayoutByDomain { get; }
        bool IsCSPCheckEnabled { get; }
        string CSPNonce { get; }
        string CSPHeader { get; set; }
        string TestCSPHeader { get; set; }
        List<string> RegisteredActiveStyleAttrs { get; set; }
        List<string> RegisteredTestStyleAttrs { get; set; }

        object LoadDataFromPageCache(string key);
        object LoadParamFromPageCache(string key);
        void SaveDataToPageCache(string key, object data);
        void UpdatePageCache(string key, InShopModuleParametersTable data);
        bool IsDataInPageCache(string key);
        void RemovePageCache(string key);
        object LoadDataFromCache(Type type, int key);
        object LoadDataFromCache(Type type, int key, int context1, int context2);
        void SaveDataToCache(int key, object data);
        void SaveDataToCache(int key, object data, int context1, int context2);
        void SaveDataToCache(int key, object data, int context1, int context2, TimeSpan validity);
        void RemoveFromCache(Type type, int key);
        object LoadDataFromSession(string key);
        void ClearTemplatePathCache();

        object GetWebConfigValue(string name, string defaultValue);
        object GetConfigValue(string config, string property, Type type, object defaultValue);
        object GetConfigValue(List<object> sources, string property);
        object GetRestriction(string name);
        string GetTextValue(string textID);
        object ConvertToSystemType(object value, Type type);
        object ProcessTag(string tagName, InShopModuleParametersTable parameters);
        string GetMapPathString(string path);
        string GetPhysTemplatePath(string path, out bool isCustomTemplate, out DateTime timeStamp);
        string GetProcessedPhysicalPath(string physicalPath);
        string getCurrentDomain();
        IInshopParser GetParser(InShopModuleInfrastructure infrastructure);

        void SetActiveLanguageToBusinessCore(int languageID);
        void SetCartData(string name, string value, int validity);
        void SetLastError(object error);
        void SetLastTagError(Exception e);
        void LogToDB(object message);
        void LogToFile(Exception e);
        void LogToFile(string message);
        void LogError(Exception e, int level, string source, string message);
        void TimeLogStart(string name);
        void TimeLogStop(string name);

        void InvokeAsyncAction(string actionName, int delay, InShopModuleParametersTable parameters, int priority, string source);
        void InvokeAsyncAction(string actionName, int delay, InShopModuleParametersTable parameters, int priority, string source, ILogger logger);
        AnalyzeExternalResourcesOptions GetAnalyzeExternalResourcesOptions();
        CSPContentCheckOptions GetCSPContentCheckOptions(string name);
        Task<ExternalResourceUsagesUpdateResult> UpdateExternalResourcesForTemplateAsync(string virtualPath, List<LinkedResource> resources, ExternalResourceCollection collection, object owner);
    }

    /// <summary>What the engine hands to a module: the shop manager, the business core, the cache, the database.</summary>
    public class InShopModuleInfrastructure
    {
        public InShopModuleInfrastructure(DBEngine dbEngine, LogObject logObject, CacheManager cacheManager, BusinessCore businessCore, object configuration, IBaseShopManager shopManager)
        {
            DBEngine = dbEngine;
            LogObject = logObject;
            CacheManager = cacheManager;
            BusinessCore = businessCore;
            BaseShopManager = shopManager;
        }

        public DBEngine DBEngine { get; set; }
        public LogObject LogObject { get; set; }
        public CacheManager CacheManager { get; set; }
        public BusinessCore BusinessCore { get; set; }
        public IBaseShopManager BaseShopManager { get; set; }

        public void SetLastError(object error) { if (BaseShopManager != null) BaseShopManager.SetLastError(error); }

        public void SetLastError(Exception e, string message) { SetLastError(new Error(e, message, null)); }
    }
}
