/*
 * Builds a Content Security Policy section for the shop from recorded external resources, and also
 * handles the module's language and currency actions. CreateAutoCSPHeaderAsync reads the CSP level
 * from configuration and gets per-directive defaults from CreateAutoCSPHeaderOptions. It overlays
 * shop properties, configuration and action parameters, then soft-deletes stale auto-allowed
 * resources through RemoveOldExternalResourcesAsync. It then loads a level-specific template,
 * hands it with the options to CSPMetaInpaintResults and writes the result through
 * SaveTextFileAsync's temp-file swap. CreateCSPListAsync turns the stored resources of one type
 * into a source list, collapsing crowded domains. DoChangeLanguage and DoChangeCurrency change
 * session state and then let RedirectBackToCatalog choose a return URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Utils;
using Quaretix.InShop.Modules;
using Quaretix.InShop.BasicInterfaces;
using Quaretix.InShop.Misc.Logging;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Template modul pro rozšíření funkcionality obchodu. Tak můžete organizovat svoje
    /// dodatečně vytvořené funkce do oddělených modulů, které jsou plně podporované
    /// infrastrukturou obchodu.
    /// </summary>
    public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
    {
        #region CSP Builder helper classes
        /// <summary>
        /// Per-directive policy for external sources. In CreateCSPListAsync, ALLOW_ALL returns just
        /// "*" (an empty list for CLASS) and DISALLOW_ALL returns an empty list, both before any
        /// query. The AUTO variants decide each non-ALLOWED resource: ALLOW_AUTO admits it unless a
        /// parent is disabled, and DISALLOW_AUTO admits it only through an enabled parent.
        /// </summary>
        public enum CSPSourceListOption { ALLOW_ALL, DISALLOW_ALL, ALLOW_AUTO, DISALLOW_AUTO }
        /// <summary>
        /// Frame-ancestors settings carried inside AutoCSPHeaderOptions; by default they are off,
        /// with DISALLOW_AUTO and no excluded usages.
        /// </summary>
        public class AutoCSPFrameAncestorsOptions
        {
            public bool Enabled = false;
            public CSPSourceListOption ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
            public HashSet<ExternalResource.EnumUsageType> ExternalDisallowedUsages = new HashSet<ExternalResource.EnumUsageType>();
            public bool AllowDisabled= false;
        }
        /// <summary>
        /// Settings for one fetch directive; a fresh instance admits resources automatically
        /// (ALLOW_AUTO) and keeps strict-dynamic on.
        /// </summary>
        public class AutoCSPListOptions
        {
            public CSPSourceListOption ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
            /// <summary>
            /// CreateCSPListAsync adds one HasUsageType-not-equal filter per entry, and a non-empty
            /// set also stops IncludeUnusedDays from admitting unused resources.
            /// </summary>
            public HashSet<ExternalResource.EnumUsageType> ExternalDisallowedUsages = new HashSet<ExternalResource.EnumUsageType>();
            public bool SelfAllowed = true;
            public bool AllowInlineScript = false;
            public bool AllowInlineStyle = false;
            /// <summary>
            /// When true, CreateCSPListAsync keeps DISABLED (and SUSPICIOUS) resources in the query
            /// and skips the disabled-parent test for ALLOW_AUTO.
            /// </summary>
            public bool AllowDisabled = false;
            public bool StrictDynamicEnabled = true;
        }
        /// <summary>
        /// Full option set for one generated policy. CreateAutoCSPHeaderOptions fills the directive
        /// lists by level, and CreateAutoCSPHeaderAsync overrides the scalar fields from shop
        /// properties and configuration.
        /// </summary>
        public class AutoCSPHeaderOptions
        {
            public EnumCSPVersion VersionNumber = EnumCSPVersion.BY_BROWSER;
            public bool IncludeBaseUri = false;
            public ExternalResource.EnumUrlType UrlLevel = ExternalResource.EnumUrlType.ercURLTypeHost;
            /// <summary>
            /// When above zero, resources with no usages still enter a list if last used within
            /// this many days; this applies only to non-CLASS types whose list has no excluded
            /// usages.
            /// </summary>
            public int IncludeUnusedDays = 0;
            /// <summary>
            /// Limit of individual resources per domain; once a domain collects more than this, its
            /// URL replaces them all. CreateAutoCSPHeaderAsync resets values below 1 to 8.
            /// </summary>
            public int MaxCountForDomain = 8;
            public bool NoncesEnabled = true;
            public bool HashesEnabled = false;
            public bool ReportUri = false;
            public bool ReportTo = false;
            /// <summary>
            /// RemoveOldExternalResourcesAsync removes resources last used at least RemoveOlderDays
            /// + 1 days ago; 30 gives a cutoff 31 days before today.
            /// </summary>
            public int RemoveOlderDays = 30;
            public int CSPLevel = 2;
            public AutoCSPListOptions ImgSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions MediaSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions StyleSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions ScriptSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions FontSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions FrameSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions StyleAttrOptions = new AutoCSPListOptions();
            public AutoCSPListOptions WorkerSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions ConnectSrcOptions = new AutoCSPListOptions();
            public AutoCSPListOptions FormActionOptions = new AutoCSPListOptions();
            public AutoCSPFrameAncestorsOptions FrameAncestorsOptions = new AutoCSPFrameAncestorsOptions();
        }
        #endregion

        /// <summary>
        /// Starts from the defaults, where every list is ALLOW_AUTO with strict-dynamic on, and
        /// then changes only the lists named in the matching case. Unnamed lists, DISABLED and any
        /// unlisted level keep those defaults; IncludeBaseUri is turned on for every level.
        /// </summary>
        private AutoCSPHeaderOptions CreateAutoCSPHeaderOptions(EnumCSPLevel level)
        {
            AutoCSPHeaderOptions options = new AutoCSPHeaderOptions();
            options.IncludeBaseUri = true;
            switch(level)
            {
                case EnumCSPLevel.DISABLED:
                    {
                        break;
                    }
                // Images and media accept any source. Styles, scripts, fonts and frames stay
                // automatic but with AllowDisabled, so resources marked DISABLED still appear.
                case EnumCSPLevel.HTTPS:
                    {
                        options.ImgSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_ALL;
                        options.MediaSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_ALL;
                        options.StyleSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.StyleSrcOptions.AllowDisabled = true;
                        options.ScriptSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.ScriptSrcOptions.AllowDisabled = true;
                        options.FontSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.FontSrcOptions.AllowDisabled = true;
                        options.FrameSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.FrameSrcOptions.AllowDisabled = true;
                        break;
                    }
                // Everything is automatic, and only images and media keep disabled resources.
                case EnumCSPLevel.ALLOWED:
                    {
                        options.ImgSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.ImgSrcOptions.AllowDisabled = true;
                        options.MediaSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.MediaSrcOptions.AllowDisabled = true;
                        options.StyleSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.ScriptSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.FontSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.FrameSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        break;
                    }
                // Scripts and fonts enter only through an enabled parent, and scripts with an
                // advertising usage are filtered out of the query.
                case EnumCSPLevel.ADVISED:
                    {
                        options.ImgSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.MediaSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.StyleSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.ALLOW_AUTO;
                        options.ScriptSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.ScriptSrcOptions.ExternalDisallowedUsages.Add(ExternalResource.EnumUsageType.ADVERTISING);
                        options.FontSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        break;
                    }
                // Images, styles, scripts, fonts and media enter only through an enabled parent.
                // Advertising usages are excluded for scripts and media; frames keep the
                // ALLOW_AUTO default.
                case EnumCSPLevel.SECURE:
                    {
                        options.ImgSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.StyleSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.ScriptSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.ScriptSrcOptions.ExternalDisallowedUsages.Add(ExternalResource.EnumUsageType.ADVERTISING);
                        options.FontSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.MediaSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.MediaSrcOptions.ExternalDisallowedUsages.Add(ExternalResource.EnumUsageType.ADVERTISING);
                        break;
                    }
                // Images and media get no external sources at all, styles, scripts and fonts need
                // an enabled parent, and strict-dynamic is turned off for scripts.
                case EnumCSPLevel.STRICT:
                    {
                        options.ImgSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_ALL;
                        options.MediaSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_ALL;
                        options.StyleSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.ScriptSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        options.ScriptSrcOptions.StrictDynamicEnabled = false;
                        options.FontSrcOptions.ExternalSourcesAllowance = CSPSourceListOption.DISALLOW_AUTO;
                        break;
                    }
            }
            return options;
        }
        
        /// <summary>
        /// Action that regenerates dynamic_security_part.txt. Every exception is caught, stored
        /// with SetLastError and logged, and the method returns a successful result for page
        /// "dynamic_security_part" whether or not a file was written.
        /// </summary>
        private async Task<InShopModuleActionProcessorResult> CreateAutoCSPHeaderAsync(InShopModuleParametersTable parameters, ILogger logger,
                                                                                            IAbortableAction abortableAction)
        {
            try
            {
                // Missing configuration means DISABLED; the whole body is then skipped and any
                // previously written file is left in place.
                EnumCSPLevel cspLevel = (EnumCSPLevel)infrastructure.BusinessCore.Configuration.GetIntValue("Security:CSPLevel", (int)EnumCSPLevel.DISABLED);
                if (cspLevel != EnumCSPLevel.DISABLED)
                {
                    AutoCSPHeaderOptions options = CreateAutoCSPHeaderOptions(cspLevel);
                    int cspUsage = infrastructure.BusinessCore.Configuration.GetIntValue("Security:CSPUsage", (int)EnumCSPUsageType.DISABLED);
                    // Each shop property overrides the configuration value, which in turn falls
                    // back to a built-in default; nonces are on when the resolved nonce length is
                    // above zero.
                    options.NoncesEnabled = infrastructure.BaseShopManager.Shop.GetIntProperty("ContentSecurityPolicy:NonceLength", (int)infrastructure.BusinessCore.Configuration.Get("Security:CSPNonceLength", (int)AutoCSPNonceFactory.DEFAULT_NONCE_BITS)) > 0;
                    options.HashesEnabled = infrastructure.BaseShopManager.Shop.GetBoolProperty("ContentSecurityPolicy:HashesEnabled", infrastructure.BusinessCore.Configuration.GetBoolValue("Security:CSPHashesEnabled", false));
                    options.ReportUri = infrastructure.BaseShopManager.Shop.GetBoolProperty("ContentSecurityPolicy:ReportUri", infrastructure.BusinessCore.Configuration.GetBoolValue("Security:CSPReportUri", false));
                    options.ReportTo = infrastructure.BaseShopManager.Shop.GetBoolProperty("ContentSecurityPolicy:ReportTo", infrastructure.BusinessCore.Configuration.GetBoolValue("Security:CSPReportTo", false));
                    // An "admin" caller asks for CSP3_ONLY, but the usage switch below runs
                    // afterwards and overrides this for both CSP usage types.
                    if (parameters.ContainsKey("who"))
                    {
                        if (((string)parameters["who"]).ToLowerInvariant() == "admin")
                        {
                            options.VersionNumber = EnumCSPVersion.CSP3_ONLY;
                        }
                    }
                    // Other usage values leave VersionNumber as set so far; the CSP2-compatible
                    // mode also forces hashes off whatever the properties said.
                    switch(cspUsage)
                    {
                        case (int)EnumCSPUsageType.CONTENT_SECURITY_POLICY:
                            {
                                options.VersionNumber = EnumCSPVersion.CSP3;
                                break;
                            }
                        case (int)EnumCSPUsageType.CONTENT_SECURITY_POLICY_CSP2_COMPATIBLE:
                            {
                                options.VersionNumber = EnumCSPVersion.CSP3_WITH_CSP2_FALLBACK;
                                options.HashesEnabled = false;
                                break;
                            }
                    }
                    // A value of "true" turns strict-dynamic off for scripts, and "false" turns it
                    // on. A value bool.TryParse rejects leaves the level's setting alone.
                    if(parameters.ContainsKey("unsafeeval"))
                    {
                        bool enabled;
                        if(bool.TryParse(parameters["unsafeeval"].ToString(),out enabled))
                        {
                            options.ScriptSrcOptions.StrictDynamicEnabled = !enabled;
                        }
                    }
                    // Read before pruning because RemoveOldExternalResourcesAsync uses it; the
                    // options object's own default is discarded here.
                    options.RemoveOlderDays = infrastructure.BusinessCore.Configuration.GetIntValue("Security:CSPRemoveOlderDays", 30);
                    logger.Write("..Removing old external resources");
                    int deletedCount = await RemoveOldExternalResourcesAsync(options, logger);
                    logger.Write(string.Format("..Removed {0} old external resources", deletedCount));
                    // The list-building limits are read only after pruning, since the removal step
                    // does not use them.
                    options.IncludeUnusedDays = infrastructure.BaseShopManager.Shop.GetIntProperty("ContentSecurityPolicy:IncludeUnusedDays", (int)infrastructure.BusinessCore.Configuration.Get("Security:CSPIncludeUnusedDays", 0));
                    options.MaxCountForDomain = infrastructure.BaseShopManager.Shop.GetIntProperty("ContentSecurityPolicy:MaxCountForDomain", (int)infrastructure.BusinessCore.Configuration.Get("Security:CSPMaxCountForDomain", 8));
                    // Zero or negative values from configuration would make every domain count as
                    // overfull, so they fall back to 8.
                    if (options.MaxCountForDomain < 1) options.MaxCountForDomain = 8;
                    options.UrlLevel = (ExternalResource.EnumUrlType)infrastructure.BusinessCore.Configuration.GetIntValue("Security:CSPAutoComputedUrlType", (int)ExternalResource.EnumUrlType.ercURLTypeHost);
                    {
                        // Template lookup order: a per-level shop property overrides the generic
                        // one. That property name takes the level's enum name, for example
                        // Level{name}_FilePath, while the fallback file name below uses its
                        // numeric value.
                        string beyondfile = infrastructure.BaseShopManager.Shop.GetStringProperty("ContentSecurityPolicy:LevelFilePath", string.Empty);
                        beyondfile = infrastructure.BaseShopManager.Shop.GetStringProperty(string.Format("ContentSecurityPolicy:Level{0}_FilePath", cspLevel), beyondfile);
                        if (string.IsNullOrEmpty(beyondfile))
                        {
                            bool secureContentMustExist = infrastructure.BusinessCore.Configuration.GetBoolValue("Security:SecureContentMustExist", true);
                            // With an empty directory Path.Combine returns the bare file name,
                            // which File.Exists resolves relative to the process's current
                            // directory.
                            string beyonddir = secureContentMustExist ? Directory.GetCurrentDirectory() : string.Empty;
                            beyondfile = Path.Combine(beyonddir, string.Format("csp_lvl{0}.beyond", (int)cspLevel));
                            if (!File.Exists(beyondfile)) beyondfile = String.Empty;
                        }
                        else
                        {
                            // Only an explicitly configured path goes through the shop's variable
                            // replacement before the existence check.
                            beyondfile = infrastructure.BaseShopManager.Shop.ReplaceVariables(beyondfile);
                            if (!File.Exists(beyondfile)) beyondfile = String.Empty;
                        }
                        // No template means an EApplicationException, which the catch below only
                        // logs, so the existing output stays untouched.
                        if (string.IsNullOrEmpty(beyondfile))
                        {
                            throw new EApplicationException(string.Format("Cannot find the configuration file for Content Security Policy at level {0} - {1}", (int)cspLevel, cspLevel));
                        }
                        logger.Write(string.Format("..Loading dynamic CSP from file '{0}'", beyondfile));
                        string fileContent = await LoadTextFileAsync(beyondfile);
                        // The inpainting step receives the complete options, so every field set
                        // above must be final by this point; the abort handle is wrapped so the
                        // step can be cancelled.
                        CSPMetaInpaintResults inpaintResult = await CSPMetaInpaintResults.CreateAsync(fileContent,infrastructure.BusinessCore,options,new AwaitableAbortableAction(abortableAction));
                        fileContent = inpaintResult.InpaintedContent;
                        // The output goes to the application base directory, which is not the
                        // current directory used for the default template lookup.
                        string targetFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dynamic_security_part.txt");
                        logger.Write(string.Format("..Saving dynamic CSP as '{0}'", targetFile));
                        // With backupExisting set, the previous output survives as
                        // dynamic_security_part.txt.bak.
                        await SaveTextFileAsync(targetFile, fileContent, true);
                    }
                }
            }
            catch(Exception ex)
            {
                infrastructure.SetLastError(ex);
                logger.Write(string.Format("..Error {0}", ex.Message));
                // The messages of the inner exceptions are joined, each prefixed with "; ",
                // because the outer message alone may not name them.
                if (ex is AggregateException)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (Exception e in ((AggregateException)ex).InnerExceptions)
                    {
                        sb.Append("; ");
                        sb.Append(e.Message);                        
                    }
                    logger.Write(string.Format("..AggregateException {0}", sb.ToString()));
                }
                // Stack traces are logged for every failure except a deliberate abort.
                if (!(ex is ETaskAbortedException)) logger.Write(string.Format("..Error {0}", ex.StackTrace));
            }
            return new InShopModuleActionProcessorResult(true, "dynamic_security_part");
        }
        
        /// <summary>
        /// Marks stale resources as deleted and returns how many it marked. A candidate has AUTO
        /// allowance, no usages, no protection and no children, and was last used on or before the
        /// cutoff date.
        /// </summary>
        private async Task<int> RemoveOldExternalResourcesAsync(AutoCSPHeaderOptions options, ILogger logger)
        {
            ExternalResourceCollection oldResources = new ExternalResourceCollection(infrastructure.BusinessCore, "OldExternalResources");
            oldResources.setFilterCondition("ResourceAllowance", ExternalResource.EnumAllowance.AUTO);
            oldResources.setBoolFilterConditionNullable("HasUsages", false);
            oldResources.setBoolFilterConditionNullable("Protected", false);
            oldResources.setBoolFilterConditionNullable("HasChildren", false);
            int days = options.RemoveOlderDays + 1;
            // A negative RemoveOlderDays below -1 would give a cutoff today or later, so it is
            // replaced by 30.
            if (days < 1) days = 30;
            DateTime lastUsedBefore = DateTime.Today.AddDays(-days);
            oldResources.setFilterCondition("LastUsedOn", lastUsedBefore, EnumCompareOperator.LessOrEqual);
            int cnt = 0;
            int iteration = 0;
            int removedCount = 0;
            do
            {
                iteration++;
                cnt = await oldResources.GetCountAsync();
                if (cnt > 0) logger.Write(string.Format("..Removing {0} old external resources, {1}. iteration", cnt, iteration));
                // Walks the current result from the last index down to zero; the list is refreshed
                // only after the whole pass.
                for (int i = cnt - 1; i >= 0; i--)
                {
                    ExternalResource oldRes = await oldResources.GetObjectAsync(i) as ExternalResource;
                    // Before the child is deleted, its parent's LastUsedOn is raised to the
                    // child's date, so the parent keeps the child's most recent use. For example,
                    // a parent last used 40 days ago with a child used 35 days ago becomes 35
                    // days.
                    if (oldRes.ParentResource != null)
                    {
                        if (oldRes.ParentResource.LastUsedOn < oldRes.LastUsedOn.Date)
                        {
                            oldRes.ParentResource.LastUsedOn = oldRes.LastUsedOn.Date;
                            await oldRes.ParentResource.SaveAsync();
                        }
                    }
                    oldRes.SignedAsDeleted(true);
                    await oldRes.SaveAsync();
                    removedCount++;
                }
                // The query is re-run after each non-empty pass, and passes repeat until it
                // returns nothing, so resources that come to match the filters after earlier
                // deletions are removed too.
                if (cnt > 0) await oldResources.RefreshAsync();
            } while (cnt > 0);
            return removedCount;
        }
        
        /// <summary>
        /// Reads the whole file asynchronously while still letting other readers open it;
        /// StreamReader picks the encoding, UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        private async Task<string> LoadTextFileAsync(string path)
        {
            string source = string.Empty;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            using (var sr = new StreamReader(fs))
                source = await sr.ReadToEndAsync();
            return source;
        }
        
        /// <summary>
        /// Writes to path + ".tmp" first and only then replaces the target, so the target is never
        /// left half-written by a failed write. Non-null content is always written as UTF-8 with
        /// its preamble.
        /// </summary>
        private async Task SaveTextFileAsync(string path, string content, bool backupExisting = false, bool addBom = true)
        {
            string targetFile = path;
            string tmpFileName = targetFile + ".tmp";
            // Needed because the stream below uses FileMode.CreateNew, which throws if a leftover
            // temp file exists.
            if (File.Exists(tmpFileName)) File.Delete(tmpFileName);
            if (content == null)
            {
                // Null content produces an empty file without a preamble.
                using (var writer = File.Create(tmpFileName)) { }
            }
            else
            {
                using (var writer = new FileStream(tmpFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, true))
                {
                    byte[] bom = UTF8Encoding.UTF8.GetPreamble();
                    await writer.WriteAsync(bom, 0, bom.Length);
                    byte[] buffer = UTF8Encoding.UTF8.GetBytes(content);
                    await writer.WriteAsync(buffer, 0, buffer.Length);
                }
            }
            // The old target is moved to ".bak", replacing an older backup, or else simply
            // deleted; either way the final Move finds no file at the target.
            if (backupExisting)
            {
                string backup = targetFile + ".bak";
                if (File.Exists(targetFile))
                {
                    if (File.Exists(backup)) File.Delete(backup);
                    File.Move(targetFile, backup);
                }
            }
            else
            {
                if (File.Exists(targetFile)) File.Delete(targetFile);
            }
            File.Move(tmpFileName, targetFile);
        }
        
        /// <summary>
        /// Returns one directive's sources in this order: allowed star domains, allowed domains,
        /// domains that replace overfull groups, and finally individual resource URLs.
        /// uniqResourceTable holds the IDs already covered, so a resource is not listed when its
        /// domain or enabled parent already is.
        /// </summary>
        private async Task<List<string>> CreateCSPListAsync(ExternalResource.EnumResourceType resourceType, AutoCSPHeaderOptions options, AutoCSPListOptions listOptions, bool suspiciousAsDisabled)
        {
            HashSet<long> uniqResourceTable = new HashSet<long>();
            UniqueList resList = new UniqueList();
            if (listOptions.ExternalSourcesAllowance == CSPSourceListOption.ALLOW_ALL)
            {
                // A CLASS-type list gets no "*" and comes back empty.
                if (resourceType != ExternalResource.EnumResourceType.CLASS) resList.Add("*");
                return resList;
            }
            if (listOptions.ExternalSourcesAllowance == CSPSourceListOption.DISALLOW_ALL)
            {
                return resList;
            }
            ExternalResourceCollection allowedStarDomains = new ExternalResourceCollection(infrastructure.BusinessCore, "Domains");
            allowedStarDomains.CacheEnabled = false;
            allowedStarDomains.setFilterCondition("ResourceUrlType", ExternalResource.EnumUrlType.STAR_DOMAIN);
            allowedStarDomains.setFilterCondition("ResourceType", resourceType);
            allowedStarDomains.setFilterCondition("ResourceAllowance", ExternalResource.EnumAllowance.ALLOWED);
            // The count is awaited again on every loop test, so each iteration queries it anew.
            for (int i = 0; i < await allowedStarDomains.GetCountAsync(); i++)
            {
                ExternalResource starDomain = await allowedStarDomains.GetObjectAsync(i) as ExternalResource;
                resList.Add(starDomain.Url);
                uniqResourceTable.Add(starDomain.IDExternalResource);
            }
            ExternalResourceCollection allowedDomains = new ExternalResourceCollection(infrastructure.BusinessCore, "Domains");
            allowedDomains.CacheEnabled = false;
            allowedDomains.setFilterCondition("ResourceUrlType", ExternalResource.EnumUrlType.DOMAIN);
            allowedDomains.setFilterCondition("ResourceType", resourceType);
            allowedDomains.setFilterCondition("ResourceAllowance", ExternalResource.EnumAllowance.ALLOWED);
            for (int i = 0; i < await allowedDomains.GetCountAsync(); i++)
            {
                ExternalResource domain = await allowedDomains.GetObjectAsync(i) as ExternalResource;
                // A domain under an ALLOWED parent, such as a matching star domain, is not listed
                // again. Its ID is still recorded so its resources are skipped later.
                if (domain.ParentResource == null || domain.ParentResource.Allowance != ExternalResource.EnumAllowance.ALLOWED) resList.Add(domain.Url);
                uniqResourceTable.Add(domain.IDExternalResource);
            }
            ExternalResourceCollection externalResources = new ExternalResourceCollection(infrastructure.BusinessCore, "AllowedResources");
            externalResources.CacheEnabled = false;
            externalResources.setFilterCondition("ResourceType", resourceType);
            // Disabled resources, and suspicious ones when suspiciousAsDisabled is set, stay in
            // the query only when the list allows disabled entries.
            if (!listOptions.AllowDisabled)
            {
                externalResources.setFilterCondition("ResourceAllowance", ExternalResource.EnumAllowance.DISABLED, EnumCompareOperator.NotEqual);
                if(suspiciousAsDisabled)externalResources.setFilterCondition("ResourceAllowance", ExternalResource.EnumAllowance.SUSPICIOUS, EnumCompareOperator.NotEqual);
            }
            if (listOptions.ExternalDisallowedUsages.Count > 0)
            {
                foreach (var disallowedUsage in listOptions.ExternalDisallowedUsages)
                    externalResources.setFilterCondition("HasUsageType", disallowedUsage, EnumCompareOperator.NotEqual);
            }
            // Normally only resources with usages qualify. With IncludeUnusedDays set to 7, a
            // resource without usages still qualifies if it was last used within the past 7 days.
            if (resourceType != ExternalResource.EnumResourceType.CLASS && options.IncludeUnusedDays > 0 && listOptions.ExternalDisallowedUsages.Count == 0)
                externalResources.setOrFilterCondition("HasUsages", EnumCompareOperator.Equal, true, "LastUsedOn", EnumCompareOperator.GreaterEq, DateTime.Today.AddDays(-options.IncludeUnusedDays));
            else
                externalResources.setBoolFilterCondition("HasUsages", true);
            Dictionary<long, int> domainCounters = new Dictionary<long, int>();
            List<ExternalResource> resourceList = new List<ExternalResource>();
            int cnt = await externalResources.GetCountAsync();
            for (int i = 0; i < cnt; i++)
            {
                ExternalResource resource = await externalResources.GetObjectAsync(i) as ExternalResource;
                // At DOMAIN URL level each resource is replaced by its domain, which is then
                // skipped if disabled, or suspicious when suspiciousAsDisabled is set.
                if (options.UrlLevel == ExternalResource.EnumUrlType.DOMAIN)
                {
                    if (resource.Domain != null)
                    {
                        resource = resource.Domain;
                        if (resource.Allowance == ExternalResource.EnumAllowance.DISABLED) continue;
                        if (suspiciousAsDisabled && resource.Allowance == ExternalResource.EnumAllowance.SUSPICIOUS) continue;
                    }
                }
                // ALLOWED resources pass directly; the others are judged by the list's AUTO rule
                // below.
                bool isAllowed = resource.Allowance == ExternalResource.EnumAllowance.ALLOWED;
                if (!isAllowed)
                {
                    bool isAutoAllowed = listOptions.ExternalSourcesAllowance == CSPSourceListOption.ALLOW_AUTO;
                    bool isAutoDisallowed = listOptions.ExternalSourcesAllowance == CSPSourceListOption.DISALLOW_AUTO;
                    // ALLOW_AUTO admits the resource unless a parent is disabled (or suspicious),
                    // and AllowDisabled removes that condition. DISALLOW_AUTO admits it only if an
                    // enabled parent exists.
                    if (!suspiciousAsDisabled)
                        isAllowed = (isAutoAllowed && (listOptions.AllowDisabled || !resource.IsParentDisabled())) || (isAutoDisallowed && resource.EnabledParent != null);
                    else
                        isAllowed = (isAutoAllowed && (listOptions.AllowDisabled || !resource.IsParentDisabledOrSuspicious())) || (isAutoDisallowed && resource.GetEnabledParentWithoutSuspicious() != null);
                }
                if (isAllowed)
                {
                    // A resource whose domain is already listed, as an allowed domain or a
                    // replacement, adds nothing.
                    bool adding = resource.Domain == null || !uniqResourceTable.Contains(resource.Domain.IDExternalResource);
                    if (!adding) continue;
                    ExternalResource enabledParent;
                    if (suspiciousAsDisabled)
                        enabledParent = resource.GetEnabledParentWithoutSuspicious();
                    else
                        enabledParent = resource.EnabledParent;
                    // When an enabled parent exists, the parent is listed instead of the resource,
                    // and only once across the whole list.
                    if (enabledParent != null)
                    {
                        adding = false;
                        if (!uniqResourceTable.Contains(enabledParent.IDExternalResource))
                        {
                            resourceList.Add(enabledParent);
                            uniqResourceTable.Add(enabledParent.IDExternalResource);
                            adding = true;
                        }
                    }
                    else
                    {
                        // A resource without an enabled parent is listed under its own ID, but
                        // that ID is not added to the table.
                        if (!uniqResourceTable.Contains(resource.IDExternalResource))
                        {
                            resourceList.Add(resource);
                            adding = true;
                        }
                    }
                    // The domain counter grows only when this resource actually added an entry, so
                    // repeats through a shared parent are not counted.
                    if (adding && resource.Domain != null)
                    {
                        if (!domainCounters.ContainsKey(resource.Domain.IDExternalResource))
                        {
                            domainCounters.Add(resource.Domain.IDExternalResource, 1);
                        }
                        else
                            domainCounters[resource.Domain.IDExternalResource]++;
                    }
                }
            }
            UniqueList fullList = new UniqueList();
            for (int i = 0; i < resourceList.Count; i++)
            {
                ExternalResource resource = resourceList[i];
                bool canAdd = true;
                // The per-domain limit applies only to resources with a domain that is not
                // disabled, unless the list allows disabled entries.
                if (resource.Domain != null && (listOptions.AllowDisabled || resource.Domain.Allowance != ExternalResource.EnumAllowance.DISABLED))
                {
                    var countInDomain = domainCounters[resource.Domain.IDExternalResource];
                    // With MaxCountForDomain 8, nine collected resources on one domain are all
                    // dropped and the domain URL is added once. With eight, all eight URLs stay.
                    if (countInDomain > options.MaxCountForDomain)
                    {
                        canAdd = false;
                        if (!uniqResourceTable.Contains(resource.Domain.IDExternalResource))
                        {
                            resList.Add(resource.Domain.Url);
                            uniqResourceTable.Add(resource.Domain.IDExternalResource);
                        }
                    }
                }
                if (canAdd) fullList.Add(resource.Url);
            }
            // Individual URLs follow every domain entry in the returned list.
            resList.AddRange(fullList);
            return resList;
        }
        
        #region IInShopModule Members

        /// <summary>
        /// Vraci seznam akci, ktere umi modul provest. Z prostredi modulu budou volany pak jen v seznamu uvedene akce.
        /// </summary>
        /// <returns></returns>
        public List<InShopModuleActionInfo> GetSupportedActions()
        {
            // Declares eight actions. ViewTemplate declares three parameters, language and
            // currency one each, and ShowPage, CreatePage503 and the three CSP actions none.
            List<InShopModuleActionInfo> ret = new List<InShopModuleActionInfo>();
            InShopModuleActionInfo newItem = new InShopModuleActionInfo("DoChangeLanguage", "Zmeni jazyk");
            newItem.ActionParameters.Add(new InShopModuleActionInfoParam("LangID", "Identifikator jazyka", "0", true));
            ret.Add(newItem);
            newItem = new InShopModuleActionInfo("DoChangeCurrency", "Zmeni menu");
            newItem.ActionParameters.Add(new InShopModuleActionInfoParam("CurrID", "Identifikator meny", "0", true));
            ret.Add(newItem);
            newItem = new InShopModuleActionInfo("ViewTemplate",
                                                 "Zobrazi pozadovanou sablonu na pozadovanem miste");
            newItem.ActionParameters.Add(new InShopModuleActionInfoParam("TemplateID", "Identifikator sablony", "",
                                                                         false));
            newItem.ActionParameters.Add(new InShopModuleActionInfoParam("Path", "Cesta k sablone", "", false));
            newItem.ActionParameters.Add(new InShopModuleActionInfoParam("Position", "Umisteni sablony podle TemplateUsageType", "", false));
            ret.Add(newItem);
            newItem = new InShopModuleActionInfo("ShowPage",
                                                 "Zobrazi pozadovanou sablonu na pozadovanem miste");
            ret.Add(newItem);
            newItem = new InShopModuleActionInfo("CreatePage503",
                                                 "Vygeneruje statickou stranku pro chybu 503");
            ret.Add(newItem);
            newItem = new InShopModuleActionInfo("CheckCSPInUserTexts",
                                                 "Zkontroluje inline tagy script a style, zda obsahuji atribut nonce, a extrahuje odkazy na externi zdroje");
            ret.Add(newItem);
            newItem = new InShopModuleActionInfo("CreateAutoCSPHeader",
                                                 "Vygeneruje CSP hlavicku podle zjistenych externich zdroju skriptu, stylu, apod.");
            ret.Add(newItem);
            newItem = new InShopModuleActionInfo("CheckCSPInCustomPage",
                                                 "Zkontroluje inline tagy script a style ve vlastni HTML strance");
            ret.Add(newItem);
            return ret;
        }

        /// <summary>
        /// Vraci seznam identifikatoru stranek, ktere umi modul zpracovat
        /// </summary>
        /// <returns></returns>
        public List<InshopModulePageIdentifierInfo> GetSupportedPageIdentifiers()
        {
            // Declares a single page identifier, "staticpage".
            List<InshopModulePageIdentifierInfo> ret = new List<InshopModulePageIdentifierInfo>();
            InshopModulePageIdentifierInfo newItem = new InshopModulePageIdentifierInfo("staticpage",
                                                                                        "Zobrazeni šablony nebo souboru.", false,
                                                                                        "basic");
            ret.Add(newItem);
            return ret;
        }
        #endregion

        #region class specific methods
        /// <summary>
        /// Zmeni aktivni jazyk.
        /// </summary>
        private InShopModuleActionProcessorResult DoChangeLanguage(InShopModuleParametersTable parameters)
        {
            // Returns null, not an error result, when LangID is missing or not positive:
            // EIncorrectInputFormat is stored with SetLastError but its handler creates no result.
            // Any other failure returns a failed result for page "error".
            InShopModuleActionProcessorResult ret = null;
            try
            {
                // A missing LangID reads as 0 and so takes the invalid-input path.
                int langID = (int)parameters.GetValue("LangID", typeof(int), 0);
                if (langID > 0)
                {
                    infrastructure.BaseShopManager.SetActiveLanguageToBusinessCore(langID);
                    ret = new InShopModuleActionProcessorResult(true, infrastructure.BaseShopManager.ActualPageIdentifier);
                    // A brand-new session goes to "welcome" instead of the current page, and
                    // RedirectBackToCatalog may still replace that with a redirect.
                    if (infrastructure.BaseShopManager.Page.Session.IsNewSession)
                        ret.PageIdentifier = "welcome";
                    RedirectBackToCatalog(ret);
                }
                else throw new EIncorrectInputFormat();
            }
            catch (EIncorrectInputFormat ex)
            {
                infrastructure.SetLastError(ex);
            }
            catch (Exception ex)
            {
                infrastructure.SetLastError(ex);
                ret = new InShopModuleActionProcessorResult(false, "error");
            }
            return ret;
        }

        /// <summary>
        /// Zmeni aktivni menu.
        /// </summary>
        private InShopModuleActionProcessorResult DoChangeCurrency(InShopModuleParametersTable parameters)
        {
            // A missing CurrID returns null without recording any error. A non-integer value
            // records EIncorrectInputFormat and also returns null.
            InShopModuleActionProcessorResult ret = null;
            try
            {
                if (parameters.Contains("CurrID"))
                {
                    int currID;
                    if (!Int32.TryParse(parameters["CurrID"].ToString(), out currID))
                        throw new EIncorrectInputFormat();
                    // The currency is stored in three places that must stay in step: the shop
                    // manager, the price module's active currency, and the cart data.
                    infrastructure.BaseShopManager.ActualCurrencyID = currID;
                    infrastructure.BusinessCore.PriceModule.ActiveCurrency = new Currency(infrastructure.BusinessCore, infrastructure.BaseShopManager.ActualCurrencyID);
                    infrastructure.BaseShopManager.SetCartData("IDCurrency", currID.ToString(),
                                                               1);
                    ret = new InShopModuleActionProcessorResult(true, infrastructure.BaseShopManager.ActualPageIdentifier);
                    RedirectBackToCatalog(ret);
                }
            }
            catch (EIncorrectInputFormat ex)
            {
                infrastructure.SetLastError(ex);
            }
            catch (Exception ex)
            {
                infrastructure.SetLastError(ex);
                ret = new InShopModuleActionProcessorResult(false, "error");
            }
            return ret;
        }
        #endregion
        
        /// <summary>
        /// Chooses a redirect after a language or currency change. Product detail pages get the
        /// friendly URL of the detailed product, and price list or catalogue pages that of the
        /// current level, when one is set. A "list" or "catalogue" current page with a referrer
        /// then overrides either choice with the referrer URL.
        /// </summary>
        private void RedirectBackToCatalog(InShopModuleActionProcessorResult result)
        {
            IFriendlyURLManager fum;
            string outputUrl = null;
            int langID = this.infrastructure.BaseShopManager.ActualLanguageID;
            if (result.HasPageIdentifier("productdetailsimple")|| result.HasPageIdentifier("productdetailpageable"))
            {
                fum = FriendlyURLManagerAccessor.Current;
                if (fum != null)
                {
                    if (infrastructure.BaseShopManager.ActualDetailedProduct != null)
                    {
                        // The detailed product is cast to SelectedProductPart to reach its
                        // Product; if no friendly URL is created, no redirect is set.
                        if (fum.CreateFriendlyURLForObject(((SelectedProductPart)infrastructure.BaseShopManager.ActualDetailedProduct).Product, true, null, langID, this.infrastructure, false, true, ref outputUrl))
                        {
                            result.Redirected = true;
                            result.RedirectUrl = outputUrl;
                        }
                    }
                }
            }
            else if (result.HasPageIdentifier("productlist_pricelist") || result.HasPageIdentifier("productlist_catalogue"))
            {
                fum = FriendlyURLManagerAccessor.Current;
                if (fum != null)
                {
                    if (infrastructure.BaseShopManager.ActualLevelID > 0)
                    {
                        // Requires a positive level ID; a zero level leaves the result without a
                        // redirect from this branch.
                        if (fum.CreateFriendlyURLForObject(infrastructure.BusinessCore.GetLevel(infrastructure.BaseShopManager.ActualLevelID, false), true, null, langID, this.infrastructure, false, true, ref outputUrl))
                        {
                            result.Redirected = true;
                            result.RedirectUrl = outputUrl;
                        }
                    }
                }
            }
            // Checks the manager's current page, not the result's page identifier, so a
            // new-session "welcome" result can still be redirected here.
            if(infrastructure.BaseShopManager.ActualPageIdentifier=="list"||infrastructure.BaseShopManager.ActualPageIdentifier=="catalogue")
            {
                if (HttpContext.Current != null && HttpContext.Current.Request.UrlReferrer != null)
                {
                    result.Redirected = true;
                    result.RedirectUrl = HttpContext.Current.Request.UrlReferrer.ToString();
                    result.RedirectReason = "ReturnToCatalog";
                }
            }
        }
    }
}
