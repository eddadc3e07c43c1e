/*
 * Lets shop templates reach layout, language, currency, configuration and paging data through
 * named tags. The host gets the list of supported tags from GetSupportedTags and then calls
 * GetCollection for the collection tags or one of the two ProcessTag overloads for the rest. Each
 * call lowercases the tag name and maps it to a handler. Handlers that return a value read shared
 * state through the infrastructure field: the business core, the shop manager and its per-page
 * cache. That field must be set by a constructor or by Initialize before any tag is processed. A
 * tag name that no switch matches yields null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Modules;
using Quaretix.InShop.Misc.Logging;
using Quaretix.InShop.Misc.Cache;

namespace Quaretix.InShop.LayoutModule
{
	public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
	{
		/// <summary>
		/// Gives handlers the business core, the shop manager and the page cache. It stays null
		/// after the parameterless constructor until Initialize assigns it, and any tag processed
		/// before then throws a NullReferenceException when the handler dereferences it.
		/// </summary>
		private InShopModuleInfrastructure infrastructure;

        /// <summary>
        /// Static, so a single value is shared by every instance in the process. Being nullable, it
        /// has an unset state, and it starts there.
        /// </summary>
        private static bool? _AppendTimestampToStaticFilesEnabled = null;
        /// <summary>
        /// Per instance and nullable, starting unset, unlike the static flags that are shared
        /// across instances.
        /// </summary>
        private int? _ActiveTemplateSetID = null;


		/// <summary>
		/// zapne konfiguraci dle domény
		/// na základě nastavení svého tagu v XML konfiguraci
		/// </summary>
		private static bool? _IsConfigByDomainEnabled;

		private Hashtable _configTable;
		private ExternalResourceCollection _customPagesResources;
		/// <summary>
		/// Written as an HTML comment, so wherever this marker is left in the output, browsers
		/// render nothing for it.
		/// </summary>
		internal const string CSPMarker = "<!-- CSPNONCE -->";
		/// <summary>
		/// ConcurrentDictionary allows reads and writes from several threads without extra locking.
		/// </summary>
		private ConcurrentDictionary<string, string> _templatePathCache;
		private ConcurrentDictionary<string, bool> _templateDirExistsCache;
		/// <summary>
		/// Static, so every instance shares these entries for the life of the process.
		/// </summary>
		private static ConcurrentDictionary<string, bool> _standardTemplates;
		private InShopTextsTable _textsTable;
		private HashSet<string> _registeredInlineStyles;
		private static bool? _DebugLayoutByDomain;
		/// <summary>
		/// Starts null, with the skin number in _cfgTableForSkin starting at -1.
		/// </summary>
		private Hashtable _cfgTable = null;
		private int _cfgTableForSkin = -1;
		/// <summary>
		/// Starts null, with its language number in _IDLangForCfgLangTable starting at 0.
		/// </summary>
		private Hashtable _cfgLangTable = null;
		private int _IDLangForCfgLangTable = 0;
		private bool _CreateAutoCSPHeaderCalled = false;
		private int _TextsForLang = 0;
		private int _TextsForProfile = 0;
		private int _DefaultTemplateSetID = 0;

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public LayoutModule()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public LayoutModule(InShopModuleInfrastructure infrastructure, HttpRequest request)
		{
			// Only the infrastructure is kept; the request argument is not stored in any field.
			this.infrastructure = infrastructure;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public LayoutModule(DBEngine dbEngine, LogObject logObject, CacheManager cacheManager, BusinessCore businessCore)
		{
			// Builds a new infrastructure from separately supplied services and passes null in the
			// two final positions. The constructor below fills the last of those positions with
			// the shop manager.
			infrastructure = new InShopModuleInfrastructure(dbEngine, logObject, cacheManager,
						businessCore, null, null);
		}

		public LayoutModule(LogObject logObject, IBaseShopManager shopManager)
		{
			// Every service is taken from the one shop manager: the database engine and business
			// core come from its BusinessCore, and the cache manager comes from the manager
			// itself. The manager is also passed in the last position, where the other constructor
			// passes null.
			infrastructure = new InShopModuleInfrastructure(shopManager.BusinessCore.DBEngineMod, logObject, shopManager.CacheManager,
						shopManager.BusinessCore, null, shopManager);
		}

		#endregion  

		#region IInShopModule Members
		/// <summary>
		/// Returns name of the module.
		/// </summary>
		/// <returns></returns>
		public string GetModuleName()
		{
			// The name is a fixed literal and does not depend on configuration or on the instance.
			return "LayoutModule";
		}

		/// <summary>
		/// Returns description of the module.
		/// </summary>
		/// <returns></returns>
		public string GetModuleDescription()
		{
			return "Operace se vzhledem prodejny";
		}

		/// <summary>
		/// Returns author of the module.
		/// </summary>
		/// <returns></returns>
		public string GetAuthor()
		{
			return "Alex Author & Sam Writer";
		}

		/// <summary>
		/// Returns company of the module writer.
		/// </summary>
		/// <returns></returns>
		public string GetCompany()
		{
			return "Quaretix software a. s.";
		}

		/// <summary>
		/// Returns copyright string.
		/// </summary>
		/// <returns></returns>
		public string GetCopyright()
		{
			return "Copyright ©2005 Quaretix software a. s.";
		}

		/// <summary>
		/// Returns major version number.
		/// </summary>
		/// <returns></returns>
		public int GetMajorVersion()
		{
			// Together with GetMinorVersion this reports version 0.1 (major 0, minor 1).
			return 0;
		}

		/// <summary>
		/// Returns minor version number.
		/// </summary>
		/// <returns></returns>
		public int GetMinorVersion()
		{
			return 1;
		}

		/// <summary>
		/// Returns activation key.
		/// </summary>
		/// <returns></returns>
		public string GetActivationKey()
		{
			return "1234567890";
		}

		#endregion  

		/// <summary>
		/// The tag name is lowercased before matching, so "CurrencyList" and "currencylist" both
		/// select the currency list. Any other name returns null, and a null tagName throws at
		/// ToLower.
		/// </summary>
		public IInShopCollection GetCollection(string tagName, InShopModuleParametersTable parameters)
		{
			switch (tagName.ToLower())
			{
				case "currencylist":
					return GetCurrencyList(parameters);
				case "languagelist":
					return GetLanguageList(parameters);
			}
			return null;
		}

		/// <summary>
		/// Always returns true, whatever the instance state.
		/// </summary>
		public bool RegisterTagProcessor()
		{
			return true;
		}

		private IInShopCollection GetLanguageList(InShopModuleParametersTable parameters)
		{
			// The "as Profile" cast gives null when the active profile is not a Profile. Reading
			// ProfileLanguages then throws a NullReferenceException, so this path needs an active
			// profile of that type.
			return (infrastructure.BusinessCore.ActiveProfile as Profile).ProfileLanguages;
		}

		private IInShopCollection GetCurrencyList(InShopModuleParametersTable parameters)
		{
			// The list comes from the active language, so switching the language can change which
			// currencies are offered.
			return infrastructure.BusinessCore.ActiveLanguage.EnabledCurrencies;
		}

        #region IInShopModuleActionProcessor Members

        /// <summary>
        /// Replaces whatever infrastructure a constructor set. This is the path that makes an
        /// instance built with the parameterless constructor usable, and it always reports success.
        /// </summary>
        public bool Initialize(InShopModuleInfrastructure infrastructure)
        {
            this.infrastructure = infrastructure;
            return true;
        }

		/// <summary>
		/// Builds a new list on every call, in the order of the Add calls below. Each entry has a
		/// tag name, a Czech description, a tag kind and a precompile mode. Each parameter entry
		/// has a name, a description, a default value and an optional flag. The single tag variable
		/// is reused, but each step assigns a new object, so entries already added are not changed.
		/// </summary>
		public List<InShopModuleTagInfo> GetSupportedTags()
		{
			List<InShopModuleTagInfo> supportedTags = new List<InShopModuleTagInfo>();
			InShopModuleTagInfo tag;
			
			// Only IncludeImage and IncludeCss use StandardValidity. GetConfigValue, Config,
			// GetText, PageLayout, GetTemplateSetVariant and GetTemplateSetVersion use
			// CanBePrecompiled, and every other tag uses On.
			tag = new InShopModuleTagInfo("IncludeImage", "Začlení do šablony obrázek na základě identifikátoru, skinu a jazyka.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.StandardValidity);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("ImageIdentifier", "Identifikátor obrázku.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Alt", "Alternativni popis.", "", /* isOptional = */ false));
			// Height and Width default to the integer 0, while the text parameters default to an
			// empty string.
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Height", "Výška obrázku.", 0, /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Width", "Šířka obrázku.", 0, /* isOptional = */ false));
			supportedTags.Add(tag);

			// GetImageUrl is declared once but dispatched by both ProcessTag overloads.
			tag = new InShopModuleTagInfo("GetImageUrl", "Vrátí URL obrázku na základě identifikátoru, skinu a jazyka.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("ImageIdentifier", "Identifikátor obrázku.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			// IncludeButton and IncludeLinkedImage declare their own parameter sets. The global
			// ProcessTag still sends both, together with IncludeImage, to the same IncludeImage
			// handler.
			tag = new InShopModuleTagInfo("IncludeButton", "Začlení do šablony tlačítko (obrázek) na základě identifikátoru, skinu a jazyka.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("ImageIdentifier", "Identifikátor tlačítka (obrázku).", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Alt", "Alternativni popis.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Action", "Identifikátor požadované akce.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Src", "Explicitne zadana cesta k obrazku.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("IncludeLinkedImage", "Začlení do šablony obrázek, ktery slouzi jako odkaz.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("ImageIdentifier", "Identifikátor obrázku.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("AltImageIdentifier", "Identifikátor alternativního obrázku.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Alt", "Alternativni popis.", "", /* isOptional = */ false));
		    tag.TagParameters.Add(new InShopModuleTagInfoParam("Height", "Výška obrázku.", 0, /* isOptional = */ false));
		    tag.TagParameters.Add(new InShopModuleTagInfoParam("Width", "Šířka obrázku.", 0, /* isOptional = */ false));
            supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("LanguageSelect", "Zobrazi prepinac jazyku.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			// ShowMode and ItemMode, defaulting to "link" and "code", are the only parameters in
			// this list marked optional. All others pass false for isOptional.
			tag.TagParameters.Add(new InShopModuleTagInfoParam("ShowMode", "Zpusob zobrazeni seznamu (Odkazy, rozbalovací seznam, radiová tlačítka).", "link", /* isOptional = */ true));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("ItemMode", "Zpusob zobrazeni prvků (Kód jazyka;Název jazyka;Obrázek (vlajka);Obrázek a kód jazyka;Obrázek a název jazyka).", "code", /* isOptional = */ true));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("CurrencySelect", "Zobrazi prepinac meny.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetCurrency", "Zobrazi aktualni menu.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetLanguage", "Zobrazi aktualni jazyk.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetItemsCount", "Zobrazi celkovy pocet prvku aktualni kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetUsedQuery", "Zobrazi dotaz pouzity  pro vyber kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetCollectionTime", "Zobrazi cas otevirani kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetItemIndex", "Zobrazi index aktualne zobrazeneho prvku kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("IsFirstItemIndex", "Vraci true/false, zda se jedna o 1. index aktualne zobrazeneho prvku kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("IsLastItemIndex", "Vraci true/false, zda se jedna o posledni index aktualne zobrazeneho prvku kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetItemIndexOnPage", "Zobrazi index aktualne zobrazeneho prvku kolekce na strance.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("IsFirstItemIndexOnPage", "Vraci true/false, zda se jedna o 1. index aktualni stranky aktualne zobrazeneho prvku kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("IsLastItemIndexOnPage", "Vraci true/false, zda se jedna o posledni index aktualni stranky aktualne zobrazeneho prvku kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetPageIndex", "Zobrazi index aktualni stranky zobrazene kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetPageSize", "Zobrazi strankovani kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetPageCount", "Zobrazi pocet stranek pro zobrazenou kolekce.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			// Both ProcessTag overloads answer this tag with an empty string, so it renders
			// nothing where it appears.
			tag = new InShopModuleTagInfo("SetTemplateSetVersion", "Nevraci nic, v Pages/Layout.ascx zajistuje, ze se pouziji sablony z nastavene verze.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetSchema", "Vrátí schéma.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetConfigValue", "Vrati hodnotu konfiguracniho parametru.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.CanBePrecompiled);
            tag.TagParameters.Add(new InShopModuleTagInfoParam("Config", "Jmeno konfiguracniho parametru.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Property", "Jmeno vlastnosti parametru.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			// Config takes a single parameter holding the configuration name and property joined
			// by a dot. It is dispatched to GetConfig, not to GetConfigValue.
			tag = new InShopModuleTagInfo("Config", "Vrati hodnotu konfiguracniho parametru (zkratka pro GetConfigValue).", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.CanBePrecompiled);
	        tag.TagParameters.Add(new InShopModuleTagInfoParam("config", "Jmeno konfiguracniho parametru a jeho vlastnosti oddelene teckou.", "", /* isOptional = */ false));
		    supportedTags.Add(tag);

	        tag = new InShopModuleTagInfo("GetWebConfig", "Vrati hodnotu konfiguracniho parametru.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Config", "Jmeno konfiguracniho parametru.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Property", "Jmeno vlastnosti parametru.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			// GetText and GetDynText both reach the GetText handler. They differ only in their
			// declared precompile mode and in GetDynText listing three extra idparam parameters.
			tag = new InShopModuleTagInfo("GetText", "Vrati jazykovou mutaci textu. Předkompilovává se.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.CanBePrecompiled);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("TextID", "Identifikator textu.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetDynText", "Vrati jazykovou mutaci textu, nepředkompilovává se.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("TextID", "Šablona identifikatoru textu.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("idparam0", "Hodnota parametru 0.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("idparam1", "Hodnota parametru 1.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("idparam2", "Hodnota parametru 2.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetTemplateParameter", "Vrati hodnotu parametru pouziteho v tagu CallTemplate.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Parameter", "Nazev parametru.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("ErrorMessages", "Zobrazi jazykove zavisly textovy popis posledni chyby.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Property", "Typ chyby.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Message", "Pridavny zobrazovany text.", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Exception", "Explicitne zadana kontrolovana vyjimka.", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("Head", "Upravi atributy (title, meta, link, style) v tagu <HEAD> v hlavnim layoutu.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("DefineBlock", "Definuje  blok HTML kodu, ktery je pak v sablone zobrazen InsertBlock", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("BlockName", "Jmeno bloku kodu", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("InsertBlock", "Vlozi  blok HTML kodu, ktery je predtim v sablone definovan DefineBlock", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("BlockName", "Jmeno bloku kodu", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("IncludeInBlock", "Doplni blok o HTML kod. Blok muze byt tagem InsertBlock vlozen pred nebo i po tagu IncludeInBlock", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("BlockName", "Jmeno bloku kodu", "", /* isOptional = */ false));
			tag.TagParameters.Add(new InShopModuleTagInfoParam("AtStart", "Vlozit na zacatek", "", /* isOptional = */ false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("PageLayout", "Zobrazi aktualne zvolene rozlozeni stranky.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.CanBePrecompiled);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetDomainConditions", "Vrací informace o restrikcích vázaných s názvem domény", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			// CurrencyList and LanguageList are of the Collection kind. Neither ProcessTag
			// overload handles them; they are served through GetCollection.
			tag = new InShopModuleTagInfo("CurrencyList", "Seznam dostupných měn pro jazyk", InShopModuleTagType.Collection, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("LanguageList", "Seznam dostupných jazyků", InShopModuleTagType.Collection, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			// Declares no parameters, although the global ProcessTag still passes the parameter
			// table to ColumnEnabled.
			tag = new InShopModuleTagInfo("ColumnEnabled", "Vrací zdali je sloupec povolen", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("IncludeCss", "Začlení do šablony CSS, bud jako odkaz nebo primo vlozi do HTML.", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.StandardValidity);
			tag.TagParameters.Add(new InShopModuleTagInfoParam("Href", "Url", string.Empty, false));
			// ForSchema defaults to the boolean false rather than to a string.
			tag.TagParameters.Add(new InShopModuleTagInfoParam("ForSchema", "Priznak, zda se jedna o CSS schematu", false, false));
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetTemplateSetVariant", "Vrací název vybrané varianty šablon", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.CanBePrecompiled);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("GetTemplateSetVersion", "Vrací aktuálně použitou verzi sady šablon", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.CanBePrecompiled);
			supportedTags.Add(tag);

			tag = new InShopModuleTagInfo("InlineStyle", "Hodnotu parametru style vloží jednou v inline tagu style", InShopModuleTagType.Brkitter, InShopModulePrecompilableType.On);
			supportedTags.Add(tag);

			return supportedTags;
		}

		/// <summary>
		/// Overload used with a parent identity. It covers only a subset of tags. Tags handled only
		/// by the global overload, such as GetText or Head, return null here. Of the matched tags,
		/// only GetCurrency and GetLanguage receive the parent identity.
		/// </summary>
		public object ProcessTag(string parentIdentity, string tagName, InShopModuleParametersTable parameters)
		{
			switch (tagName.ToLower())
			{
				case "errormessages":
					return GetErrorMessage(parameters);
				case "getcurrency":
					return GetCurrency(parentIdentity, parameters);
				case "getlanguage":
					return GetLanguage(parentIdentity, parameters);
				case "getimageurl":
					return GetImageUrl(parameters);
				case "getitemindex":
					return GetItemIndex();
				case "isfirstitemindex":
					return GetIsFirstItemIndex();
				case "islastitemindex":
					return GetIsLastItemIndex();
				case "isfirstitemindexonpage":
					return GetIsFirstItemIndexOnPage();
				case "islastitemindexonpage":
					return GetIsLastItemIndexOnPage();
				case "getitemindexonpage":
					return GetItemIndexOnPage();
				case "getpageindex":
					return GetPageIndex();
				case "getpagesize":
					return GetPageSize();
				case "getpagecount":
					return GetPageCount();
				case "settemplatesetversion":
					// Returns an empty string rather than null, so the tag is told apart from an
					// unknown tag, which falls through to the null below.
					return string.Empty;
				case "inlinestyle":
					return GetInlineStyle(parameters);
			}
			return null;
		}

		/// <summary>
		/// Global overload without a parent identity. Most tags in GetSupportedTags are dispatched
		/// here, but the Collection-kind CurrencyList and LanguageList are not.
		/// </summary>
		public object ProcessTag(string tagName, InShopModuleParametersTable parameters)
		{
			switch (tagName.ToLower())
			{	// global
				case "includeimage":
				case "includebutton":
				case "includelinkedimage":
					// Three tag names fall through to one handler, which receives the parameter
					// table as given.
					return IncludeImage(parameters);
				case "languageselect":
					return GetLanguageSelect(parameters);
				case "getimageurl":
 					return GetImageUrl(parameters);
				case "currencyselect":
					return GetCurrencySelect();
				// collections
				case "getitemscount":
					return GetItemsCount();
				case "getusedquery":
					return GetUsedQuery();
				case "getcollectiontime":
					return GetCollectionTime();
				case "getitemindex":
					return GetItemIndex();
				case "isfirstitemindex":
					return GetIsFirstItemIndex();
				case "islastitemindex":
					return GetIsLastItemIndex();
				case "isfirstitemindexonpage":
					return GetIsFirstItemIndexOnPage();
				case "islastitemindexonpage":
					return GetIsLastItemIndexOnPage();
				case "getitemindexonpage":
					return GetItemIndexOnPage();
				case "getpageindex":
					return GetPageIndex();
				case "getpagesize":
					return GetPageSize();
				case "getpagecount":
					return GetPageCount();
				case "settemplatesetversion":
					return string.Empty;
				// config
				case "getconfigvalue":
					return GetConfigValue(parameters);
				case "config":	// zkracena notace
					// Short notation: the single parameter carries both the configuration name and
					// the property.
					return GetConfig(parameters);
				case "getwebconfig":
					return GetWebConfig(parameters);
				case "gettext":
					return GetText(parameters);
				case "getdyntext":
					// Handled exactly like gettext; the only difference is in how each tag is
					// declared in GetSupportedTags.
					return GetText(parameters);
				case "errormessages":
					return GetErrorMessage(parameters);
				case "head":
					return GetHtmlHead(parameters);
				case "defineblock":
					return DefineBlock(parameters);
				case "insertblock":
					return InsertBlock(parameters);
				case "includeinblock":
					return IncludeInBlock(parameters);
				case "getcurrency":
					// With no parent in this overload, an empty string stands in as the parent
					// identity.
					return GetCurrency(string.Empty, parameters);
				case "getlanguage":
					return GetLanguage(string.Empty, parameters);
				case "pagelayout":
					return GetPageLayout(parameters);
				case "getdomainconditions":
					return GetDomainConditions(parameters);
				case "getschema":
					return GetSchema(parameters);
				case "gettemplateparameter":
					return GetTemplateParameter(parameters);
				case "columnenabled":
					return ColumnEnabled(parameters);
				case "gettemplatesetvariant":
					// Read directly from the shop manager without a null check, so these two tags
					// need an infrastructure that carries a BaseShopManager.
					return infrastructure.BaseShopManager.ActualTemplateSetVariant;
				case "gettemplatesetversion":
					return infrastructure.BaseShopManager.ActualTemplateSetVersion;
				case "inlinestyle":
					return GetInlineStyle(parameters);
				case "includecss":
					return IncludeCss(parameters);
			}
			return null;
		}

		/// <summary>
		/// Property defaults to "Name" when the template omits it. The value is read from the
		/// active skin's Schema through BaseBusinessObject.GetValue. The "as Skin" cast gives null
		/// for an active skin of another type, and the next line then throws.
		/// </summary>
		public object GetSchema(InShopModuleParametersTable parameters)
		{
			string propertyName = (string)parameters.GetValue("Property", typeof(string), "Name");

			Skin skin = infrastructure.BaseShopManager.BusinessCore.ActiveSkin as Skin;
			object value = ((BaseBusinessObject)skin.Schema).GetValue(propertyName);
			if (value is string)
			{
				// spatne se to v tagu 'head' parsovalo, tak se to takto ponekud ruzne, ale nehalo nejak otevrene tagy jako <head .... /\>
				return value.ToString().Trim();
			}
			// Values that are not strings, including null, are returned unchanged; only strings
			// are trimmed. For example, a Name of "  Dark " becomes "Dark".
			return value;
		}

		/// <summary>
		/// Parameter defaults to "0" when absent. The values come from an AttributeCollection
		/// stored in the page cache under "CallTemplateParameters". When nothing is stored there,
		/// or the stored object is not an AttributeCollection, the method returns null.
		/// </summary>
		public object GetTemplateParameter(InShopModuleParametersTable parameters)
		{
			string parameter = (string)parameters.GetValue("Parameter", typeof(string), "0");
			AttributeCollection templateParameters = infrastructure.BaseShopManager.LoadDataFromPageCache("CallTemplateParameters") as AttributeCollection;
			if (templateParameters != null && parameter != null)
			{
				// The lookup key is lowercased, so a template asking for "Title" reads the entry
				// stored under "title".
				string value = templateParameters[parameter.ToLower()];
				// The variable is registered under the parameter name as the template wrote it,
				// not under the lowercased key used for the lookup.
				if (infrastructure.BaseShopManager.TagCachingContext != null)
					// rovnou do contextu, at si to pak udela sam 
					infrastructure.BaseShopManager.TagCachingContext.ReadVariable(parameter, value, EnumVariableTypeForCachingContext.Text);
				return value;
			}
			return null;
		}

        /// <summary>
        /// Reads an InShopModuleParametersTable that the page cache holds under "startconditions".
        /// The method returns null when no such table is cached.
        /// </summary>
        public object GetDomainConditions(InShopModuleParametersTable parameters)
        {
            object retVal = null;
            
            InShopModuleParametersTable start_conditions = infrastructure.BaseShopManager.LoadDataFromPageCache("startconditions") as InShopModuleParametersTable;

            if (start_conditions != null)
            {
                // A missing Property defaults to an empty string, which matches neither integer
                // case and so goes to the string branch.
                string property = (string)parameters.GetValue("Property", typeof(string), string.Empty);
                switch (property.ToLower())
                {
                    case "level":
                    case "langid":
                        {
                            // For "level" and "langid", int.MinValue marks a missing value and is
                            // turned into null. For example, a stored level of 2 returns a boxed
                            // 2, and an absent level returns null. A value actually stored as
                            // int.MinValue also comes back as null.
                            int value = (int)start_conditions.GetValue(property, typeof(int), int.MinValue);
                            retVal = (value == int.MinValue) ? null : (object)value;
                            break;
                        }
                    default:
                        // Any other property is read as a string, with an empty string as the
                        // fallback rather than null.
                        retVal = start_conditions.GetValue(property, typeof(string), string.Empty);
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// The identity argument is not passed on, so this overload behaves exactly like the
        /// two-argument GetCollection.
        /// </summary>
        public IInShopCollection GetCollection(string tagName, string Identity, InShopModuleParametersTable parameters)
		{
			return GetCollection(tagName, parameters);
		}
		#endregion  
    }
}
