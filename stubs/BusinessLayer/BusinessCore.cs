// Stand-in for the InShop engine: its BusinessCore, the request's state (active profile, language, skin),
// the object store (DBEngine), the configuration and the cache.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Quaretix.InShop.BusinessLayer.BusinessConfig;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Misc.Logging;

namespace Quaretix.InShop.BusinessLayer
{
    public class BusinessCore
    {
        public BusinessCore(DBEngine dbEngine)
        {
            DBEngineMod = dbEngine;
            Config = new BusinessConfiguration();
            Cache = _Caches.GetValue(dbEngine, d => new CacheManager());
            LogModule = new LogObject();
            Configuration = new ConfigurationValues();
            UserSession = new Session();
            PriceModule = new Prices(this);
        }

        /// <summary>The application's one cache: every request on the same object store shares it.</summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DBEngine, CacheManager> _Caches = new System.Runtime.CompilerServices.ConditionalWeakTable<DBEngine, CacheManager>();

        /// <summary>The shop's configuration values by name.</summary>
        public class ConfigurationValues
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            /// <summary>A value by name, else the web.config setting of that name (of the default's type), else the default.</summary>
            public object Get(string name, object defaultValue)
            {
                object v;
                if (Values.TryGetValue(name, out v)) return v;
                string setting = System.Web.Configuration.WebConfigurationManager.AppSettings[name];
                return setting == null ? defaultValue : defaultValue == null ? setting : DBEngine.ToType(setting, defaultValue.GetType());
            }
            public bool GetBoolValue(string name, bool defaultValue) { return (bool)DBEngine.ToType(Get(name, defaultValue), typeof(bool)); }
            public int GetIntValue(string name, int defaultValue) { return (int)DBEngine.ToType(Get(name, defaultValue), typeof(int)); }
        }

        public class Session
        {
            public class Nest { public int IDNest { get; set; } }
            public Session() { IDSession = 1; UserNest = new Nest(); }
            public int IDSession { get; set; }
            public Nest UserNest { get; set; }
        }

        public class Prices
        {
            readonly BusinessCore _Core;
            Currency _ActiveCurrency;
            public Prices(BusinessCore core) { _Core = core; }

            /// <summary>The currency chosen in the request, else the active language's currency, else its first enabled one.</summary>
            public Currency ActiveCurrency
            {
                get
                {
                    Language l = _Core.ActiveLanguage;
                    if (_ActiveCurrency != null || l == null) return _ActiveCurrency;
                    if (l.IDCurrency > 0) return new Currency(_Core, l.IDCurrency);
                    return l.EnabledCurrencies.Count > 0 ? l.EnabledCurrencies[0].Currency : null;
                }
                set { _ActiveCurrency = value; }
            }
        }

        public ConfigurationValues Configuration { get; private set; }
        public Session UserSession { get; private set; }
        public Prices PriceModule { get; private set; }

        public DBEngine DBEngineMod { get; set; }
        public DBEngine MicroCore { get { return DBEngineMod; } }
        public BusinessConfiguration Config { get; set; }
        public CacheManager Cache { get; set; }
        public LogObject LogModule { get; set; }

        public ISObjectBase ActiveProfile { get; set; }
        public Language ActiveLanguage { get; set; }
        public ISObjectBase ActiveSkin { get; set; }

        public bool ServerMode { get; set; }
        public bool ForExchange { get; set; }
        public bool IsImport { get; set; }
        public bool BuiltImportMode { get; set; }
        public bool XmlFeedMode { get; set; }
        /// <summary>The object store has the register of external resources.</summary>
        public bool IsExternalResourcesInstalled { get { return DBEngineMod.Table("ExternalResource") != null; } }

        public enum EnumMasterMode { None, Master, Client, emRemote }
        public bool IsMasterExchangeMode(object mode) { return false; }

        public Exception GetExceptionByResult(RESULT_STATE result)
        {
            return new EdbItmNotExists(result.ToString());
        }

        #region languages

        public Language GetLanguage(int IDLanguage) { return new Language(this, IDLanguage); }

        /// <summary>The language of the external id; null when there is none.</summary>
        public Language GetLanguageByExtID(string externalID)
        {
            return DBEngineMod.Rows("Language").Any(r => r.Table.Columns.Contains("ExternalID") && DBEngine.ValueEquals(r["ExternalID"], externalID)) ? new Language(this, externalID) : null;
        }

        public LanguageCollection GetLanguages() { return new LanguageCollection(this, "LanguageCollection"); }

        /// <summary>The language marked as default, else the first one.</summary>
        public Language GetDefaultLanguage()
        {
            LanguageCollection all = GetLanguages();
            Language result = all.Cast<Language>().FirstOrDefault(l => l.IsDefault) ?? all.Cast<Language>().FirstOrDefault();
            if (result == null) throw new EdbItmNotExists("Language");
            return result;
        }

        public int GetDefaultLanguageID() { return GetDefaultLanguage().IDLanguage; }

        #endregion

        /// <summary>The profile marked as default.</summary>
        public object GetDefaultProfile()
        {
            var row = DBEngineMod.Rows("Profile").FirstOrDefault(r => DBEngine.ValueEquals(r["IsDefault"], true));
            if (row == null) return null;
            Type profile = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Quaretix.InShop.LayoutModule.Profile")).FirstOrDefault(t => t != null);
            return BaseBusinessObject.Create(profile, this, Convert.ToInt32(row["IDProfile"]));
        }

        public Level GetLevel(int IDLevel, bool checkHidden) { return new Level(this, IDLevel); }

        /// <summary>The level without a parent.</summary>
        public Level GetLevelRoot()
        {
            var row = DBEngineMod.Rows("Level").FirstOrDefault(r => !r.Table.Columns.Contains("IDParentLevel") || r["IDParentLevel"] == DBNull.Value);
            if (row == null) throw new EdbItmNotExists("Level root");
            return new Level(this, new ObjectData { Row = row }, null);
        }

        #region server values

        /// <summary>Values the server keeps between runs (a ServerValue row a name).</summary>
        public Task writeSVRGarbageAsync(string name, DateTime value)
        {
            System.Data.DataTable t = DBEngineMod.Table("ServerValue") ?? DBEngineMod.Database.Tables.Add("ServerValue");
            if (!t.Columns.Contains("Name")) { t.Columns.Add("Name", typeof(string)); t.Columns.Add("Value", typeof(DateTime)); }
            var row = DBEngineMod.Rows("ServerValue").FirstOrDefault(r => DBEngine.ValueEquals(r["Name"], name));
            if (row == null) t.Rows.Add(name, value);
            else row["Value"] = value;
            return Task.FromResult(0);
        }

        public Task<DateTime> readSVRGarbageDateAsync(string name, DateTime defaultValue)
        {
            var row = DBEngineMod.Rows("ServerValue").FirstOrDefault(r => DBEngine.ValueEquals(r["Name"], name));
            return Task.FromResult(row == null ? defaultValue : (DateTime)DBEngine.ToType(row["Value"], typeof(DateTime)));
        }

        #endregion

        public Role GetRole(EnumRole role) { return new Role(this, role); }

        public void LogToDB(string message, object data) { LogModule.Write(message); }
    }
}
