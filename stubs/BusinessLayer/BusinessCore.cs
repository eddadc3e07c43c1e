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
            Cache = new CacheManager();
            LogModule = new LogObject();
        }

        public DBEngine DBEngineMod { get; set; }
        public object MicroCore { get { return DBEngineMod; } }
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
        public bool IsExternalResourcesInstalled { get; set; }

        public enum EnumMasterMode { None, Master, Client, emRemote }
        public bool IsMasterExchangeMode(object mode) { return false; }

        public Exception GetExceptionByResult(RESULT_STATE result)
        {
            return new EdbItmNotExists(result.ToString());
        }

        #region languages

        public Language GetLanguage(int IDLanguage) { return new Language(this, IDLanguage); }

        public Language GetLanguageByExtID(string externalID) { return new Language(this, externalID); }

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

        public Role GetRole(EnumRole role) { return new Role(this, role); }

        public void LogToDB(string message, object data) { LogModule.Write(message); }
    }
}
