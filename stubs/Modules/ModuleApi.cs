// Stand-in for the InShop engine: its module API (Quaretix.InShop.Modules), the interfaces a module implements
// and the plain info, parameter and result types the engine exchanges with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quaretix.InShop.BasicInterfaces;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Misc.Logging;

namespace Quaretix.InShop.BasicInterfaces
{
    public interface IAbortableAction
    {
        bool IsAbortRequested();
    }
}

namespace Quaretix.InShop.Modules
{
    #region module interfaces

    public interface IInShopModule
    {
        string GetModuleName();
        string GetModuleDescription();
        string GetAuthor();
        string GetCompany();
        string GetCopyright();
        int GetMajorVersion();
        int GetMinorVersion();
        string GetActivationKey();
        bool Initialize(InShopModuleInfrastructure infrastructure);
    }

    public interface IInShopModuleTagProcessor
    {
        bool RegisterTagProcessor();
        List<InShopModuleTagInfo> GetSupportedTags();
        object ProcessTag(string tagName, InShopModuleParametersTable parameters);
        object ProcessTag(string parentIdentity, string tagName, InShopModuleParametersTable parameters);
        IInShopCollection GetCollection(string tagName, InShopModuleParametersTable parameters);
        IInShopCollection GetCollection(string tagName, string Identity, InShopModuleParametersTable parameters);
    }

    public interface IInShopModuleActionProcessor
    {
        bool RegisterActionProcessor();
        List<InShopModuleActionInfo> GetSupportedActions();
        List<InshopModulePageIdentifierInfo> GetSupportedPageIdentifiers();
        InShopModuleActionProcessorResult ProcessAction(string actionName, InShopModuleParametersTable parameters);
    }

    public interface IAsyncActionProcessor
    {
        Task<InShopModuleActionProcessorResult> ProcessActionAsync(string actionName, InShopModuleParametersTable parameters, ILogger logger, IAbortableAction abortableAction);
    }

    /// <summary>A collection the engine renders item by item (the current item and paging are the engine's).</summary>
    public interface IInShopCollection : IEnumerable
    {
        int Count { get; }
        int CurrentIndex { get; set; }
        int PageSize { get; set; }
        object CurrentItem();
        object UsedQuery { get; }
    }

    #endregion

    #region registration info

    public enum InShopModuleTagType { Brkitter, Collection }

    [Flags]
    public enum InShopModulePrecompilableType { Off = 0, On = 1, CanBePrecompiled = 2, StandardValidity = 4 }

    public class InShopModuleTagInfoParam
    {
        public InShopModuleTagInfoParam(string name, string description, object defaultValue, bool isOptional)
        {
            Name = name; Description = description; DefaultValue = defaultValue; IsOptional = isOptional;
        }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public object DefaultValue { get; private set; }
        public bool IsOptional { get; private set; }
    }

    public class InShopModuleTagInfo
    {
        public InShopModuleTagInfo(string name, string description, InShopModuleTagType type, InShopModulePrecompilableType precompilable)
        {
            Name = name; Description = description; Type = type; Precompilable = precompilable;
            TagParameters = new List<InShopModuleTagInfoParam>();
        }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public InShopModuleTagType Type { get; private set; }
        public InShopModulePrecompilableType Precompilable { get; private set; }
        public List<InShopModuleTagInfoParam> TagParameters { get; set; }
    }

    public class InShopModuleActionInfoParam
    {
        public InShopModuleActionInfoParam(string name, string description, string defaultValue, bool required)
        {
            Name = name; Description = description; DefaultValue = defaultValue; Required = required;
        }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string DefaultValue { get; private set; }
        public bool Required { get; private set; }
    }

    public class InShopModuleActionInfo
    {
        public InShopModuleActionInfo(string name, string description)
        {
            Name = name; Description = description;
            ActionParameters = new List<InShopModuleActionInfoParam>();
        }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public List<InShopModuleActionInfoParam> ActionParameters { get; set; }
    }

    public class InshopModulePageIdentifierInfo
    {
        public InshopModulePageIdentifierInfo(string name, string description, bool layoutIncluded, string defaultTemplate)
        {
            Name = name; Description = description; LayoutIncluded = layoutIncluded; DefaultTemplate = defaultTemplate;
        }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public bool LayoutIncluded { get; private set; }
        public string DefaultTemplate { get; private set; }
    }

    public class InShopTagPrecompilationResult
    {
        public bool IsPrecompilable { get; set; }
    }

    public class EInShopModuleActionIsNotExists : Exception
    {
        public EInShopModuleActionIsNotExists(string actionName) : base("The action does not exist: " + actionName) { }
    }

    #endregion

    #region parameters and results

    /// <summary>The parameters of a tag or an action, by name in any case.</summary>
    public class InShopModuleParametersTable : Hashtable
    {
        public InShopModuleParametersTable() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>True when the parameter is there and is not the empty value given.</summary>
        public bool IsDefined(string name, string emptyValue)
        {
            object v = this[name];
            return v != null && !(emptyValue != null && emptyValue.Equals(v.ToString()));
        }

        public object GetValue(string name, Type type, object defaultValue)
        {
            object v = this[name];
            if (v == null) return defaultValue;
            try { return DBEngine.ToType(v, type); }
            catch (FormatException) { return defaultValue; }
        }

        public object GetValue(string name, string otherName, Type type, object defaultValue)
        {
            return this[name] != null ? GetValue(name, type, defaultValue) : GetValue(otherName, type, defaultValue);
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            return (T)GetValue(name, typeof(T), defaultValue);
        }

        public bool GetBool(string name, bool defaultValue)
        {
            return (bool)GetValue(name, typeof(bool), defaultValue);
        }
    }

    /// <summary>An error of a tag or an action, shown by the ErrorMessages tag.</summary>
    public class Error
    {
        public Error() { UserArray = new ArrayList(); UserTable = new Hashtable(); }
        public Error(Exception exception, object userMessage, object data) : this()
        {
            LastException = exception;
            UserMessage = userMessage == null ? null : userMessage.ToString();
        }
        public Exception LastException { get; set; }
        public string UserMessage { get; set; }
        public ArrayList UserArray { get; set; }
        public Hashtable UserTable { get; set; }
        public string Formated()
        {
            return UserMessage ?? (LastException == null ? string.Empty : LastException.Message);
        }
    }

    public class InShopModuleActionProcessorResult
    {
        public InShopModuleActionProcessorResult() { TemplatesPath = new Hashtable(); LayoutIncluded = true; }
        public InShopModuleActionProcessorResult(bool result, string pageIdentifier) : this()
        {
            Result = result;
            PageIdentifier = pageIdentifier;
        }
        public InShopModuleActionProcessorResult(bool result, string pageIdentifier, Hashtable templatesPath) : this(result, pageIdentifier)
        {
            TemplatesPath = templatesPath;
        }
        public bool Result { get; set; }
        public string PageIdentifier { get; set; }
        public string PageIdentifierSubType { get; set; }
        public Hashtable TemplatesPath { get; set; }
        public string SystemMessage { get; set; }
        public bool LayoutIncluded { get; set; }
        public bool Redirected { get; set; }
        public string RedirectUrl { get; set; }
        public string RedirectReason { get; set; }
        public Error ActionError { get; set; }
        public string Error { get; set; }
        public object ReturnJSON { get; set; }
        public bool HasPageIdentifier(string pageIdentifier)
        {
            return string.Equals(PageIdentifier, pageIdentifier, StringComparison.OrdinalIgnoreCase);
        }
        public bool canCache() { return Result && !Redirected && ActionError == null; }
    }

    public class InShopModuleAsyncActionProcessorResult : InShopModuleActionProcessorResult
    {
        public InShopModuleAsyncActionProcessorResult() { ResultData = new Hashtable(); }
        public Hashtable ResultData { get; set; }
        public bool RepeatDisabled { get; set; }
    }

    #endregion
}

namespace Quaretix.InShop.BusinessLayer
{
    /// <summary>The part of an action's result that the layout keeps with a cached layout.</summary>
    [Serializable]
    public class BriefActionResult
    {
        public BriefActionResult(Quaretix.InShop.Modules.InShopModuleActionProcessorResult result)
        {
            Result = result.Result;
            PageIdentifier = result.PageIdentifier;
            RedirectUrl = result.RedirectUrl;
        }
        public bool Result { get; private set; }
        public string PageIdentifier { get; private set; }
        public string RedirectUrl { get; private set; }
    }
}
