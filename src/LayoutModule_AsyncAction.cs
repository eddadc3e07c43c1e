/*
 * Builds two CSP headers as an asynchronous action: an active header and a test header at a higher
 * level, each with its own list of style-attribute hashes. Both levels come from web config, and
 * options are derived for each level. The hashes are computed before each header because the
 * header builder takes them as input. Both pairs are stored on BaseShopManager and written to
 * App_Data/CSPHeader.txt, and only then are old external resources removed. Exceptions are caught
 * and reported through the returned result rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using Quaretix.InShop.MicroCore;
using Quaretix.InShop.BasicInterfaces;
using Quaretix.InShop.BusinessLayer;
using static Quaretix.InShop.BusinessLayer.ExternalResource;
using Quaretix.InShop.Modules;

using Quaretix.InShop.Misc.Logging;

namespace Quaretix.InShop.LayoutModule
{
    public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
    {
        private enum EnumPageType { TITLE, CATALOGUE, DETAIL, OTHER }

        public enum EnumImageInheritance { NONE, LANGUAGE, SCHEMA, LANGUAGESCHEMA }




        public async Task<InShopModuleActionProcessorResult> ProcessActionAsync(
                InShopModuleParametersTable parameters,
                Misc.Logging.ILogger logger = null,
                IAbortableAction abortableAction = null)
        {
            var res = new InShopModuleAsyncActionProcessorResult();
            try
            {
                logger?.Write("CreateAutoCSPHeaderAsync start");
                // Without external-resources support the action fails early with RepeatDisabled
                // set, and the headers BaseShopManager already holds stay unchanged.
                if (!this.infrastructure.BusinessCore.IsExternalResourcesInstalled)
                {
                    res.Result = false;
                    res.RepeatDisabled = true;
                    string sysmsg = "ExternalResources support is not installed in DB";
                    logger?.Write(sysmsg);
                    res.SystemMessage = sysmsg;
                    return res;
                }

                // DISABLED is the default handed to ConvertTo for this setting.
                EnumCSPLevel activeLevel = Misc.General.StaticFunctions.ConvertTo<EnumCSPLevel>(
                        this.infrastructure.BaseShopManager.GetWebConfigValue("Headers.CSP.Auto.ActiveLevel", String.Empty), EnumCSPLevel.DISABLED);
                // The default test level is one step above the active level, capped at MAXIMUM.
                EnumCSPLevel defaultTestLevel = activeLevel + 1;
                if (defaultTestLevel > EnumCSPLevel.MAXIMUM)
                    defaultTestLevel = EnumCSPLevel.MAXIMUM;
                EnumCSPLevel testLevel = Misc.General.StaticFunctions.ConvertTo<EnumCSPLevel>(
                        this.infrastructure.BaseShopManager.GetWebConfigValue("Headers.CSP.Auto.TestLevel", String.Empty), defaultTestLevel);
                // A configured test level at or below the active one is replaced by the default,
                // so the test level stays above the active one. The exception is an active level
                // already at MAXIMUM; then both end at MAXIMUM.
                if (testLevel <= activeLevel)
                    testLevel = defaultTestLevel;
                bool wantActive = activeLevel != EnumCSPLevel.DISABLED;
                bool wantTest = testLevel != EnumCSPLevel.DISABLED;

                var activeOptions = CreateAutoCSPHeaderOptions(activeLevel);
                var testOptions = CreateAutoCSPHeaderOptions(testLevel);

                // The action's ReportToEnabled parameter overrides ReportTo for both levels. When
                // it is absent, each level keeps the value its own options set.
                activeOptions.ReportTo = parameters.GetBool("ReportToEnabled", activeOptions.ReportTo);
                testOptions.ReportTo = parameters.GetBool("ReportToEnabled", testOptions.ReportTo);

                string activeCspHeader = string.Empty;
                List<string> activeStyleAttrHashes = new List<string>();
                if (wantActive)
                {
                    // The trailing flag is false here and true for the test level, both in the
                    // hash list and in the header build.
                    activeStyleAttrHashes = await CreateCSPListAsync(EnumResourceType.RESTYPE_STYLE_ATTR, activeOptions, activeOptions.StyleAttrOptions, false);
                    activeCspHeader = await CreateAutoCSPHeaderAsync(activeOptions, activeStyleAttrHashes, logger, abortableAction, false);
                }

                string testCspHeader = string.Empty;
                List<string> testStyleAttrHashes = new List<string>();
                if (wantTest)
                {
                    testStyleAttrHashes = await CreateCSPListAsync(EnumResourceType.RESTYPE_STYLE_ATTR, testOptions, testOptions.StyleAttrOptions, true);
                    testCspHeader = await CreateAutoCSPHeaderAsync(testOptions, testStyleAttrHashes, logger, abortableAction, true);
                }

                logger?.Write($"CreateAutoCSPHeaderAsync: new CSPHeader={activeCspHeader}");

                // Both pairs are overwritten on every successful run, with empty values for a
                // level that is not wanted.
                this.infrastructure.BaseShopManager.CSPHeader = activeCspHeader;
                this.infrastructure.BaseShopManager.RegisteredActiveStyleAttrs = activeStyleAttrHashes;

                this.infrastructure.BaseShopManager.TestCSPHeader = testCspHeader;
                this.infrastructure.BaseShopManager.RegisteredTestStyleAttrs = testStyleAttrHashes;

                string mapname = this.infrastructure.BaseShopManager.GetMapPathString("~/App_Data/CSPHeader.txt");

                StringBuilder sb = new StringBuilder();

                // The file gets only the sections of wanted levels, as Key=value lines with hashes
                // joined by semicolons. When neither level is wanted, no lines are written.
                if (wantActive)
                {
                    sb.AppendLine($"ActiveCSPHeader={activeCspHeader}");
                    sb.AppendLine($"ActiveStyleAttrHashes={string.Join(";", activeStyleAttrHashes)}");
                }

                if (wantTest)
                {
                    sb.AppendLine($"TestCSPHeader={testCspHeader}");
                    sb.AppendLine($"TestStyleAttrHashes={string.Join(";", testStyleAttrHashes)}");
                }

                string txtinfo = sb.ToString();
                await SaveTextFileAsync(mapname, txtinfo, addBom:true);

                res.Result = true;
                res.SystemMessage = "CSPHeader was created.";
                res.ResultData.Add("CSPHeader", activeCspHeader);
                logger?.Write($"..CreateAutoCSPHeaderAsync CSPHeader created: active={activeCspHeader}, test={testCspHeader}");

                // Cleanup runs only after the headers are saved and uses the active options. If it
                // throws, the catch below reports failure even though the new headers are already
                // stored.
                var removed = await RemoveOldExternalResourcesAsync(activeOptions, logger);
                if (removed > 0)
                    logger?.Write($"..CreateAutoCSPHeaderAsync: removed {removed} old unused external resources");

                logger?.Write($"CreateAutoCSPHeaderAsync finished, CSPHeader={activeCspHeader}");
            }
            catch (Exception e)
            {
                // Any exception yields a failed result with the message in Error, and it is logged
                // both to the optional logger and to the shop manager's error log.
                res.Result = false;
                logger?.LogException(e);
                res.Error = e.Message;
                this.infrastructure.BaseShopManager.LogError(e, 10, "LayoutModule", "CreateAutoCSPHeaderAsync");
            }

            return res;
        }
    }
}
