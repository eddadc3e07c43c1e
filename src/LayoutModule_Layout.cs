/*
 * Works out which skin, stylesheet files and template controls a shop page renders with, and turns
 * template names into virtual paths. GetTemplates is the entry point. It builds a cache key, fills
 * in the BaseShopManager's current template set, skin and directory when these are unset, sets the
 * stylesheet paths, and then fills a LayoutInfo. It does this through GetLayoutInfoResult, the
 * page-identifier and start-page helpers, and GetLayoutInfo. Each template name goes through the
 * public GetTemplatePath, which tries variant, versioned and plain directories; the private
 * overload probes candidate files in a fixed priority and memoizes answers in _templatePathCache.
 * Static file system watchers raise a shared flag that asks for that cache to be refreshed when
 * template files change.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Concurrent;
using System.Web;
using System.Web.Hosting;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.Misc;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Misc.Cache;
using Quaretix.InShop.Modules;

namespace Quaretix.InShop.LayoutModule
{
	public partial class LayoutModule : Quaretix.InShop.Modules.IInShopModule, Quaretix.InShop.Modules.IInShopModuleTagProcessor, Quaretix.InShop.Modules.IInShopModuleActionProcessor, Quaretix.InShop.Modules.IAsyncActionProcessor {

        #region "Methods"
        /// <summary>
        /// Gets the default skin ID.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>System.Int32.</returns>
        private int GetDefaultSkinID(Profile profile)
        {
            // Stays 0 when GetDefaultSkin finds nothing, which happens only when no usage
            // condition is marked default and GetAllSkins is empty.
            int returnValue = 0;
            Skin defaultSkin = GetDefaultSkin(profile);
            if (defaultSkin != null) returnValue = defaultSkin.IDSkin;
            return returnValue;
        }

        /// <summary>
        /// Gets the default skin.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>Skin.</returns>
        public Skin GetDefaultSkin(Profile profile)
        {
            Skin returnValue = null;

            // The loop has no break, so if several usage conditions are marked default, the last
            // one in the collection wins.
            for (int i=0; i < profile.AllSkinUsageConditions.Count; i++)
            {
                if ((profile.AllSkinUsageConditions[i] as SkinUsageCondition).IsDefault) returnValue=(profile.AllSkinUsageConditions[i] as SkinUsageCondition).Skin;
            }
            // Fallback when no condition is marked default: the first skin from GetAllSkins, or
            // null when there are no skins.
            if (returnValue == null)
            {
                SkinCollection sc = GetAllSkins();
                if (sc.Count > 0) returnValue = sc[0] as Skin;
            }
            return returnValue;
        }
        
        /// <summary>
        /// Gets the skin.
        /// </summary>
        /// <param name="IDSkin">The ID skin.</param>
        /// <returns>Skin.</returns>
        public Skin GetSkin(int IDSkin)
        {
            try
            {
                // A missing skin (EdbItmNotExists) turns into null; any other exception from the
                // Skin constructor reaches the caller.
                return new Skin(infrastructure.BusinessCore, IDSkin);
            }
            catch (EdbItmNotExists)
            { return null; }
        }

        /// <summary>
        /// Gets the skin.
        /// </summary>
        /// <param name="UID">The U id.</param>
        /// <returns>Skin.</returns>
        public Skin GetSkin(string UID)
        {
            try
            {
                // The lookup by UID is scoped to the nest ID of the current user session, so the
                // same UID in another nest is not found here.
                return new Skin(infrastructure.BusinessCore, UID, infrastructure.BusinessCore.UserSession.UserNest.IDNest, true);
            }
            catch (EdbItmNotExists)
            { return null; }
        }

        /// <summary>
        /// Gets the layout information code.
        /// </summary>
        /// <param name="IDSkin">The ID skin.</param>
        /// <returns>System.String.</returns>
        public string getLayoutInfoCode(InShopModuleActionProcessorResult actionResult, int IDSkin)
        {
            string LayoutInfoStr;

            // Builds a plain concatenation with no separators. For example, skin 3, page
            // "product", an empty subtype, LayoutIncluded true and ReturnJSON false give
            // "3productTrueFalse"; a variant "red" then appends "varred".
            LayoutInfoStr = IDSkin.ToString() + actionResult.PageIdentifier + actionResult.PageIdentifierSubType + actionResult.LayoutIncluded + actionResult.ReturnJSON;
            if (!string.IsNullOrEmpty(infrastructure.BaseShopManager.ActualTemplateSetVariant))
            {
                LayoutInfoStr = LayoutInfoStr + "var" + infrastructure.BaseShopManager.ActualTemplateSetVariant;
            }
            if (!string.IsNullOrEmpty(infrastructure.BaseShopManager.ActualTemplateSetVersion))
            {
                LayoutInfoStr = LayoutInfoStr + "ver" + infrastructure.BaseShopManager.ActualTemplateSetVersion;
            }
            // Develop mode and template-set test get their own key suffixes, so their layouts are
            // kept apart from normal ones.
            if (infrastructure.BaseShopManager.IsDevelopMode) LayoutInfoStr += "#devmode";
            if (infrastructure.BaseShopManager.IsTemplateSetTest) LayoutInfoStr += "&test";
            // Static pages share one page identifier, so the mainbar template path is appended to
            // give each static page a distinct key.
            if (actionResult.PageIdentifier == "staticpage")
            {
                if (actionResult.TemplatesPath != null && actionResult.TemplatesPath["mainbar"] != null) LayoutInfoStr += actionResult.TemplatesPath["mainbar"].ToString();
            }
            return LayoutInfoStr;
        }

        /// <summary>
        /// Gets the templates.
        /// </summary>
        /// <param name="skin">The skin.</param>
        /// <param name="actionResult">The action result.</param>
        /// <returns>LayoutInfo.</returns>
        public LayoutInfo GetTemplates(Skin skin, InShopModuleActionProcessorResult actionResult)
        {
            LayoutInfo layoutInfoResult = null;


            // The cache key is the int hash of the string from getLayoutInfoCode, not the string
            // itself.
            int LayoutInfoKey = getLayoutInfoCode(actionResult, skin.IDSkin).GetHashCode();


            // The directory and variant are taken from this skin's template set only when the
            // manager has no directory yet; a value that is already set is left alone.
            if (infrastructure.BaseShopManager.ActualTemplateSetDirectory == string.Empty)
            {
                infrastructure.BaseShopManager.ActualTemplateSetDirectory = skin.TemplateSet.Directory;
                infrastructure.BaseShopManager.ActualTemplateSetVariant = skin.TemplateSet.SelectedVariant;
            }

            // int.MinValue marks the template set ID as not yet chosen.
            if (infrastructure.BaseShopManager.ActualTemplateSetID == int.MinValue) infrastructure.BaseShopManager.ActualTemplateSetID = skin.TemplateSet.IDTemplateSet;
            try
            {
                // Created first so that, if a later step throws, the catch block can report what
                // was filled in and the partial result is still returned.
                layoutInfoResult = new LayoutInfo();

                if (infrastructure.BaseShopManager.ActualSkinID != skin.IDSkin) infrastructure.BaseShopManager.ActualSkinID = skin.IDSkin;

                // Stylesheet paths are set before the templates; this step only touches SchemaPath
                // and OriginalSchemaPath.
                SetSchemaPath(skin, layoutInfoResult);

                TemplateSet templSet = skin.TemplateSet; // get templates from this template usage
                // The active profile supplies the configured start page and its window position,
                // which GetLayoutInfoResult uses for the welcome page.
                Profile p = (Profile)infrastructure.BusinessCore.ActiveProfile;

                // Get LayoutInfo from page identifier matching with name in this skin
                GetLayoutInfoResult(ref layoutInfoResult, templSet, p.DefaultPage, p.DefaultPagePosition, actionResult);
                // Cacheable results are saved under the hashed key, the session and the active
                // language. Non-cacheable ones instead carry a BriefActionResult built from the
                // action result.
                if ((actionResult == null) || (actionResult.canCache() == true))
                {
                    infrastructure.BaseShopManager.SaveDataToCache(LayoutInfoKey, layoutInfoResult, infrastructure.BusinessCore.UserSession.IDSession, infrastructure.BusinessCore.ActiveLanguage.IDLanguage);
                }
                else
                {
                    layoutInfoResult.ActionResult = new BriefActionResult(actionResult);
                }
                // LayoutIncluded is copied in both branches, after the save to cache, so the
                // stored object's flag can differ from the value set here.
                layoutInfoResult.LayoutIncluded = actionResult.LayoutIncluded;
            }
            catch (Exception ex)
            {
                // Every failure is enriched with diagnostic values, recorded through SetLastError
                // and swallowed, not rethrown; the caller gets the partially filled LayoutInfo.
                ex.Data.Add("strPageIdent", actionResult.PageIdentifier);
                if (skin != null)
                {
                    ex.Data.Add("skin.IDSkin", skin.IDSkin);
                    if (skin.TemplateSet != null)
                    {
                        ex.Data.Add("skin.TemplateSet.IDTemplateSet", skin.TemplateSet.IDTemplateSet);
                        ex.Data.Add("skin.TemplateSet.Directory", skin.TemplateSet.Directory);
                    }
                    else ex.Data.Add("skin.TemplateSet", "null");
                }
                else ex.Data.Add("skin", "null");

                // layoutInfoResult is null here only when the LayoutInfo constructor itself threw.
                if (layoutInfoResult != null)
                {
                    if (layoutInfoResult.SchemaPath != null) ex.Data.Add("LayoutInfo.SchemaPath", layoutInfoResult.SchemaPath);
                    else ex.Data.Add("LayoutInfo.SchemaPath", "null");
                    if ((layoutInfoResult.TemplatesPath != null))
                    {
                        ex.Data.Add("LayoutInfo.TemplatesPath", "this templates:");
                        // Each resolved template is added to the exception data under its own
                        // usage-type key, next to the marker entry above.
                        foreach (DictionaryEntry entry in layoutInfoResult.TemplatesPath)
                        {
                            ex.Data.Add(entry.Key, entry.Value);
                        }
                    }
                    else ex.Data.Add("LayoutInfo.TemplatesPath", "null");
                }
                else ex.Data.Add("LayoutInfo", "null");
                infrastructure.SetLastError(ex);
            }
            return layoutInfoResult;
        }
        /// <summary>
        /// Sets the schema path.
        /// </summary>
        /// <param name="skin">The skin.</param>
        /// <param name="result">The result.</param>
        public static void SetSchemaPath(Skin skin, LayoutInfo result)
        {
            // FilesPath "-" marks a schema given as a directory; any other value names the
            // stylesheet file inside the schema directory.
            if (skin.Schema.FilesPath!="-")
            {
                // skin skema je nastavena na predefinovane cad (hodnota filespath != -)
                if (!skin.Schema.IsInsertedLayoutCss(skin.Schema.SelectedLayout))
                {
                        // The original stylesheet is recorded only when the selected layout's CSS
                        // is not inserted into the page.
                        result.OriginalSchemaPath = UrlPath.Combine(new[]{"~/layout/schemata", skin.Schema.GetOriginalCssFile(skin.Schema.SelectedLayout)});
                }
                // In this branch SchemaPath is set without checking that the file exists.
                result.SchemaPath = UrlPath.Combine(new[]{"~/layout/schemata", skin.Schema.Directory,skin.Schema.FilesPath});
            }
            else
            {
                // Jako skin skema je nastaven adresar skemy (hodnota filespath = -)
                // Priklad pokud zadam jako skin skemu "Dark" bude cesta k souboru ~/layout/schemata/Dark/View/css/styles.css
                string name = "View/css/styles.css";
                // In the directory branch both paths are set only when the mapped physical file
                // exists, so SchemaPath can stay as LayoutInfo left it.
                string SchemaPath = UrlPath.Combine(new[] { "~/layout/schemata", skin.Schema.Directory, name });
                // Needs both a non-inserted layout CSS and an OriginalSchema; the original path
                // then points at View/css/styles.css in the original schema's directory.
                if (!skin.Schema.IsInsertedLayoutCss(skin.Schema.SelectedLayout) && skin.Schema.OriginalSchema != null)
                {
                    string OriginalSchemaPath = UrlPath.Combine(new[] { "~/layout/schemata", skin.Schema.OriginalSchema.Directory, name });
                    string originalSchemaFile = GetMapPathString(OriginalSchemaPath);
                    if (File.Exists(originalSchemaFile))
                        result.OriginalSchemaPath = OriginalSchemaPath;
                }
                string schemaFile = GetMapPathString(SchemaPath);
                if (File.Exists(schemaFile))
                    result.SchemaPath = SchemaPath;
            }
        }

        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <param name="TemplateID">The template ID.</param>
        /// <returns>Template.</returns>
        private Template GetTemplate(int TemplateID)
        {
            // Returns null after recording the error through SetLastError when the template with
            // this ID cannot be loaded.
            Template returnTemplate = null;
            try
            {
                returnTemplate = new Template(infrastructure.BusinessCore, TemplateID);
            }
            catch (Exception ex)
            {
                infrastructure.SetLastError(ex);
            }
            return returnTemplate;
        }

        /// <summary>
        /// Shorthand that leaves custom templates enabled.
        /// </summary>
        private Template GetTemplate (string path) { return GetTemplate(path, true); }
        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Template.</returns>
        private Template GetTemplate(string path, bool customEnabled)
        {
            Template returnTemplate = null;
            try
            {
                // OriginalPath keeps the trimmed name as given, before any extension is added or
                // the name is resolved.
                string p = path.Trim();
                returnTemplate = new Template(infrastructure.BusinessCore);
                returnTemplate.OriginalPath = p;
                // A name without an extension is treated as a user control; for example, "header"
                // becomes "header.ascx".
                if (!System.IO.Path.HasExtension(p)) p += ".ascx";

                // Rooted, app-relative and parent-relative paths are used as they stand. Bare
                // names are resolved in the current template set: custom templates are turned off
                // in designer mode and template-set test, and precompiled ones in develop mode.
                if (!p.StartsWith("/") && !p.StartsWith("../") && !p.StartsWith("~/"))
                {
                    bool devMode = infrastructure.BaseShopManager.IsDevelopMode;
                    returnTemplate.Path = this.GetTemplatePath(p, GlobalConstants.TemplatePosition.LAYOUT, infrastructure.BaseShopManager.ActualTemplateSetDirectory, infrastructure.BaseShopManager.ActualTemplateSetVariant, infrastructure.BaseShopManager.ActualTemplateSetVersion, customEnabled : customEnabled && !infrastructure.BaseShopManager.IsDesignerMode && !infrastructure.BaseShopManager.IsTemplateSetTest, precompiledEnabled : customEnabled && !devMode, isDevelopMode : devMode);
                }
                else returnTemplate.Path = p;
            }
            catch(Exception ex)
            {
                infrastructure.SetLastError(ex);
            }
            return returnTemplate;
        }


        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <param name="ActualTemplateSetID">The actual template set ID.</param>
        /// <param name="PageIdentifierName">Name of the page identifier.</param>
        /// <param name="TemplateUsageTypeName">Name of the template usage type.</param>
        /// <returns>Template.</returns>
        public Template GetTemplate(int ActualTemplateSetID, string PageIdentifierName, string TemplateUsageTypeName)
        {
            // Unlike the other GetTemplate overloads, this one writes the error with its arguments
            // and then rethrows instead of returning null.
            Template returnTemplate = null;
            try
            {
                TemplateSet actualTemplateSet = new TemplateSet(infrastructure.BusinessCore, ActualTemplateSetID);
                PageIdentifier actualPageIdent = new PageIdentifier(this.infrastructure.BusinessCore, PageIdentifierName);
                TemplateUsageType tt = new TemplateUsageType(infrastructure.BusinessCore, TemplateUsageTypeName);
                // The usage is found by the three IDs: template set, usage type and page
                // identifier.
                TemplateUsage tu = new TemplateUsage(infrastructure.BusinessCore, actualTemplateSet.IDTemplateSet, tt.IDTemplateUsageType, actualPageIdent.IDPageIdentifier);
                if (tu != null)
                    returnTemplate = tu.Template;
            }
            catch(Exception ex)
            {
                infrastructure.BaseShopManager.BusinessCore.MicroCore.WriteError(ex, (int)GlobalConstants.infrastructureError.INTERNAL_ERROR, "Layoutmodule.GetTemplate", string.Format("ActualTemplateSetID:{0};PageIdentifierName :{1};TemplateUsageTypeName:{2}", ActualTemplateSetID, PageIdentifierName, TemplateUsageTypeName));
                throw;
            }
            return returnTemplate;
        }

        /// <summary>
        /// Gets the layout information result.
        /// </summary>
        /// <param name="layInfoResult">The lay information result.</param>
        /// <param name="tempSet">The temp set.</param>
        /// <param name="startPage">The start page.</param>
        /// <param name="startPagePosition">The start page position.</param>
        /// <param name="actionResult">Akce modulu.</param>
        private void GetLayoutInfoResult(ref LayoutInfo layInfoResult, TemplateSet tempSet, string startPage, Quaretix.InShop.BusinessLayer.URLReference.EnumUrlWindowPosition startPagePosition, InShopModuleActionProcessorResult actionResult)
        {
            // The profile's start page is used only on the welcome page and only when one is
            // configured; every other page gets the templates of its page identifier.
            if (actionResult.HasPageIdentifier("welcome") && !string.IsNullOrEmpty(startPage))
            {
                // Primary position keeps the normal layout templates and then sets the mainbar to
                // the start page. Otherwise the frame-less layout template takes the LAYOUT slot
                // before the mainbar is set.
                if (startPagePosition == Quaretix.InShop.BusinessLayer.URLReference.EnumUrlWindowPosition.Primary)
                {
                    GetLayoutInfoFromPageIdentifier(ref layInfoResult, tempSet, actionResult);
                    GetLayoutInfoFromStartPageReference(ref layInfoResult, GlobalConstants.TemplatePosition.MAINBAR, startPage);
                }
                else
                {
                    //Load PageIdentity LayoutWithoutFrame with name of the skin
                    layInfoResult.TemplatesPath.Add("LAYOUT", GetTemplatePath("LayoutWithoutFrame", GlobalConstants.TemplatePosition.MAINBAR, tempSet.Directory, tempSet.SelectedVariant));
                    GetLayoutInfoFromStartPageReference(ref layInfoResult, GlobalConstants.TemplatePosition.MAINBAR, startPage);
                }
            }
            else GetLayoutInfoFromPageIdentifier(ref layInfoResult, tempSet, actionResult);

        }
        /// <summary>
        /// Gets the layout information from page identifier.
        /// </summary>
        /// <param name="layInfoResult">The lay information result.</param>
        /// <param name="tempSet">The template set.</param>
        /// <param name="actionResult">Akce modulu.</param>
        private void GetLayoutInfoFromPageIdentifier(ref LayoutInfo layInfoResult, TemplateSet tempSet, InShopModuleActionProcessorResult actionResult)
        {
            // Layout-wide templates are loaded first, when the layout is included. The page's own
            // templates follow, so page-specific usages are applied after the layout ones.
            PageIdentifier actualPageIdent = null;
            if (actionResult.LayoutIncluded)
            {
                // v pripade requestu ajax tento blok se nespusti
                //Get templates from this template usage matching with page identifier "Layout" and this skin
                actualPageIdent = new PageIdentifier(infrastructure.BusinessCore ,true);
                GetLayoutInfo(ref layInfoResult, tempSet, actualPageIdent); 
            }
            // Skips the page identifier when it names the same identifier already loaded as the
            // layout (ignoring case), so the same usages are not applied twice.
            if (!string.IsNullOrEmpty(actionResult.PageIdentifier) && (actualPageIdent == null || !actualPageIdent.Name.Equals(actionResult.PageIdentifier, StringComparison.OrdinalIgnoreCase) ))
            {
                //Template usage matching with this page identifierr and this skin
                actualPageIdent = new PageIdentifier(infrastructure.BusinessCore, actionResult.PageIdentifier);
                GetLayoutInfo(ref layInfoResult, tempSet, actualPageIdent);
                if (actionResult.PageIdentifier == "staticpage")
                {
                    // A static page may pass its own mainbar template under "mainbar", "MAINBAR"
                    // or the enum key; they are read in that order and the first non-null wins.
                    if (actionResult.TemplatesPath != null && (actionResult.TemplatesPath["mainbar"] != null || actionResult.TemplatesPath[GlobalConstants.TemplatePosition.MAINBAR] != null || actionResult.TemplatesPath["MAINBAR"] != null))
                   {
                        string MAINBARpath = string.Empty;
                        if (actionResult.TemplatesPath["mainbar"] != null)
                            MAINBARpath = actionResult.TemplatesPath["mainbar"].ToString();
                        else
                        if (actionResult.TemplatesPath["MAINBAR"] != null)
                            MAINBARpath = actionResult.TemplatesPath["MAINBAR"].ToString();
                        else
                        if (actionResult.TemplatesPath[GlobalConstants.TemplatePosition.MAINBAR] != null)
                            MAINBARpath = actionResult.TemplatesPath[GlobalConstants.TemplatePosition.MAINBAR].ToString();

                        if (!string.IsNullOrEmpty(MAINBARpath))
                        {
                            // The passed name is resolved within the template set, with its
                            // variant, before it replaces the mainbar usage.
                            string templateRealPath = GetTemplatePath(MAINBARpath, GlobalConstants.TemplatePosition.MAINBAR, tempSet.Directory, tempSet.SelectedVariant);
                            layInfoResult.UpdateTemplateByUsageType(GlobalConstants.TemplatePosition.MAINBAR, templateRealPath);
                            // MAINBAR_ORIG keeps the unresolved name: the action's own
                            // MAINBAR_ORIG if given, otherwise the raw mainbar value read above.
                            if (actionResult.TemplatesPath["MAINBAR_ORIG"] != null)
                                MAINBARpath = actionResult.TemplatesPath["MAINBAR_ORIG"].ToString();
                            layInfoResult.TemplatesPath["MAINBAR_ORIG"] = MAINBARpath;

                        }
                    }
                }
            }
            // An API template from the action result is used only when the page's usages supplied
            // none; both lookups use the enum name as a string key.
            if ((layInfoResult.TemplatesPath[GlobalConstants.TemplatePosition.API.ToString()] == null) && (actionResult.TemplatesPath != null) && (actionResult.TemplatesPath[GlobalConstants.TemplatePosition.API.ToString()] != null))
            {
                string templatePath = actionResult.TemplatesPath[GlobalConstants.TemplatePosition.API.ToString()].ToString();
                string TemplateSetDirectory = tempSet.Directory;
                string templateRealPath = GetTemplatePath(templatePath, GlobalConstants.TemplatePosition.API, TemplateSetDirectory, tempSet.SelectedVariant);
                layInfoResult.TemplatesPath[GlobalConstants.TemplatePosition.API.ToString()] = templateRealPath;
            }
        }

        /// <summary>
        /// Gets the layout information.
        /// </summary>
        /// <param name="layInfoResult">The lay information result.</param>
        /// <param name="tempSet">The user identity.</param>
        /// <param name="pageIdent">The page ident.</param>
        private void GetLayoutInfo(ref LayoutInfo layInfoResult, TemplateSet tempSet, PageIdentifier pageIdent)
        {
            //ziskani vectoru z default template setu ktere jsou zavislae z pageIdent
            TemplateUsageCollection templUsage = new TemplateUsageCollection(infrastructure.BusinessCore, "TemplateUsageCollection");

            // tato cast filtruje TemplateUsageCollection podle IDTemplateSet
            WhereFilterValue fltValue1 = templUsage.ViewFilter.FilterRoot.AddFilterValue(infrastructure.BusinessCore.Config.GetConstraint("TemplateSetID"));
            // Both filters use equality: the first on the template set ID, the second on the page
            // identifier ID, so only usages of this set for this page remain.
            fltValue1.CompareOperator = EnumCompareOperator.Equal;
            fltValue1.Value = tempSet.IDTemplateSet;

            // tato cast filtruje TemplateUsageCollection podle IDPageIdent
            WhereFilterValue fltValue2 = templUsage.ViewFilter.FilterRoot.AddFilterValue(infrastructure.BusinessCore.Config.GetConstraint("PageIdentID"));
            fltValue2.CompareOperator = EnumCompareOperator.Equal;
            fltValue2.Value = pageIdent.IDPageIdentifier;

            // ziskani filtrovanych hodnot do vectoru
            templUsage = templUsage.GetView() as TemplateUsageCollection;
            TemplateUsage objLocal = null;
            string key;
            string path;
            for (int i = 0; i < templUsage.Count; i++)
            {
                // tato cast zpracovava zfiltrovane hodnoty z vectoru a plni hodnoty do seznamu temlatPath
                objLocal = templUsage[i] as TemplateUsage;
                //zde je cesta relativni se jmenem souboru, protoze hlavni cast informace je nazev adresare kam je instalovana spmecialni skin
                key = objLocal.TemplateUsageType.Name;
                // GetPath parses the usage-type name as a TemplatePosition, so a usage type whose
                // name is not a member of that enum throws here.
                path = GetPath(objLocal, tempSet);
                string templateOriginalPath = objLocal.Template.Path;
                layInfoResult.UpdateTemplateByUsageType(key, path);
                // The raw template path of the mainbar usage, before it is resolved, is kept under
                // MAINBAR_ORIG; the key match ignores case.
                if (key.ToUpper() == "MAINBAR" && !string.IsNullOrEmpty(templateOriginalPath))
                    layInfoResult.TemplatesPath["MAINBAR_ORIG"] = templateOriginalPath;
            }
        }

        /// <summary>
        /// Gets the URL from reference.
        /// </summary>
        /// <param name="layInfoResult">The lay information result.</param>
        /// <param name="position">The position.</param>
        /// <param name="reference">The reference.</param>
        private void GetLayoutInfoFromReference(ref LayoutInfo layInfoResult, string position, URLReference reference)
        {
            string url = null;

            // A language-independent reference has one URL. Otherwise the first language attribute
            // matching the active language is used; if none matches, url stays null and null is
            // passed on.
            if (reference.LangInDependent) url = reference.URLAddress;
            else
            {
                for (int i = 0; i < reference.URLReferenceLangAttrs.Count; i++)
                {
                    if (reference.URLReferenceLangAttrs[i].Language.IDLanguage == infrastructure.BusinessCore.ActiveLanguage.IDLanguage)
                    {
                        url = reference.URLReferenceLangAttrs[i].URLAddress;
                        break;
                    }
                }
            }

            layInfoResult.UpdateTemplateByUsageType(position, url);
        }

        /// <summary>
        /// Gets the layout info start page.
        /// </summary>
        /// <param name="layInfoResult">The lay information result.</param>
        /// <param name="position">The position.</param>
        /// <param name="startPage">The start page.</param>
        private void GetLayoutInfoFromStartPageReference(ref LayoutInfo layInfoResult, GlobalConstants.TemplatePosition position, string startPage)
        {
            string path;
            // Start page values are matched ignoring case. WELCOME maps to main.ascx; CATALOGUE
            // maps to pricelist.ascx or catalogue.ascx by the product list display type; any other
            // value is a file name combined with "~/" and "files".
            if (startPage.Equals("WELCOME", StringComparison.OrdinalIgnoreCase))
            {
                path = GetTemplatePath("main.ascx", position, infrastructure.BaseShopManager.ActualTemplateSetDirectory, infrastructure.BaseShopManager.ActualTemplateSetVariant);
            }
            else if (startPage.Equals("CATALOGUE", StringComparison.OrdinalIgnoreCase))
            {
                path = infrastructure.BaseShopManager.ActualProductListDisplayType.Equals("pricelist", StringComparison.OrdinalIgnoreCase) ? "pricelist.ascx" : "catalogue.ascx";
                path = GetTemplatePath(path, position, infrastructure.BaseShopManager.ActualTemplateSetDirectory, infrastructure.BaseShopManager.ActualTemplateSetVariant);
            }
            else
            {
                path = UrlPath.Combine(new[] { "~/", "files", startPage });
            }
            layInfoResult.UpdateTemplateByUsageType(position, path);
        }


        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <param name="templateUsage">The template usage.</param>
        /// <param name="templateSet">The template set.</param>
        /// <returns>System.String.</returns>
        private string GetPath(TemplateUsage templateUsage, TemplateSet templateSet)
        {
            string path = templateUsage.Template.Path; // cesta upravena na relativni cestu k cilovemu souboru
            // Parsing ignores case, so a usage type named "mainbar" matches
            // TemplatePosition.MAINBAR.
            GlobalConstants.TemplatePosition TemplatePosition = (GlobalConstants.TemplatePosition)Enum.Parse(typeof(GlobalConstants.TemplatePosition), templateUsage.TemplateUsageType.Name, true);
            string TemplateSetDirectory = templateSet.Directory;
            return this.GetTemplatePath(path, TemplatePosition, TemplateSetDirectory, templateSet.SelectedVariant);
        }

        private static string GetMapPathString(string virtualPath)
        {
            return HostingEnvironment.MapPath(virtualPath);
        }

        /// <summary>
        /// Gets the template path.
        /// </summary>
        /// <param name="TemplatePath">The template path.</param>
        /// <param name="TemplatePosition">The template position.</param>
        /// <param name="TemplateSetDirectory">The template set directory.</param>
        /// <returns>System.String.</returns>
        public string GetTemplatePath(string TemplatePath, GlobalConstants.TemplatePosition TemplatePosition, string TemplateSetDirectory, string TemplateSetVariant)
        {
            // Custom templates are always allowed here. Precompiled ones are disabled in develop
            // mode or template-set test, and the version comes from the manager.
            string path = string.Empty;
            bool devMode = infrastructure.BaseShopManager.IsDevelopMode;
            bool precompiledEnabled = !(devMode || infrastructure.BaseShopManager.IsTemplateSetTest);
            path = this.GetTemplatePath(TemplatePath, TemplatePosition, TemplateSetDirectory, TemplateSetVariant, infrastructure.BaseShopManager.ActualTemplateSetVersion, true, precompiledEnabled, devMode);
            return path;
        }

        public string GetTemplatePath(string TemplatePath, GlobalConstants.TemplatePosition TemplatePosition, string TemplateSetDirectory, string TemplateSetVariant, string TemplateSetVersion, bool customEnabled, bool precompiledEnabled, bool isDevelopMode)
        {
            // A version other than empty or "0" selects a suffixed directory; for example,
            // directory "Shop" with version "2" becomes "Shop_v2".
            string TemplateFullPath = TemplateSetDirectory;
            string path = string.Empty;

            if (!String.IsNullOrEmpty(TemplateSetVersion) && TemplateSetVersion != "0")
                TemplateFullPath = TemplateFullPath + "_v" + TemplateSetVersion;

            // A variant-specific file name is tried first, with the Default-set fallback disabled,
            // so a missing variant file falls through to the plain name and does not pick up a
            // Default copy.
            if (!String.IsNullOrEmpty(TemplateSetVariant))
            {
                string TemplatePathVariantFile = addVariantToTemplateFileName(TemplatePath, TemplateSetVariant);
                if (customEnabled)
                {
                    string virtPath = TemplatePath;
                    if (System.IO.Path.GetExtension(virtPath) == string.Empty) virtPath += ".ascx";
                    // The custom restriction is checked against the plain name with ".ascx"
                    // appended when it has no extension, and the result also applies to the
                    // plain-name lookups below.
                    customEnabled = !isCustomTemplateRestricted(virtPath, TemplateFullPath);
                }
                path = GetTemplatePath(TemplatePathVariantFile, TemplatePosition, TemplateFullPath, customEnabled, precompiledEnabled, isDevelopMode, false);
                if (!string.IsNullOrEmpty(path)) return path;
            }

            // The plain name is looked up in the versioned directory with Default fallback, and
            // then, only when a version suffix was added, in the unversioned directory.
            path = GetTemplatePath(TemplatePath, TemplatePosition, TemplateFullPath, customEnabled, precompiledEnabled, isDevelopMode, true);
            if ((string.IsNullOrEmpty(path)) && (TemplateFullPath != TemplateSetDirectory))
            {
                path = GetTemplatePath(TemplatePath, TemplatePosition, TemplateSetDirectory, customEnabled, precompiledEnabled, isDevelopMode, true);
            }

            return path;
        }

        /// <summary>
        /// Keeps one watcher per lowercased path. If another thread registers the same path first,
        /// GetOrAdd returns that watcher and the new one is disposed.
        /// </summary>
        private static void RegisterPagesDirChanges(string path)
        {
            string pathkey = path.ToLower();
            if (!_pathWatchers.ContainsKey(pathkey))
            {
                try
                {
                    FileSystemWatcher fsw = new FileSystemWatcher(path);
                    fsw.IncludeSubdirectories = true;
                    fsw.Created += OnTemplatePathChanged;
                    fsw.Changed += OnTemplatePathChanged;
                    fsw.Deleted += OnTemplatePathChanged;
                    fsw.Renamed += OnTemplatePathRenamed;
                    fsw.EnableRaisingEvents = true;
                    if (_pathWatchers.GetOrAdd(pathkey, fsw) != fsw)
                        fsw.Dispose();
                }
                catch
                {
                    // If the watcher cannot be created, for example because the directory does not
                    // exist, the cache is flagged for refresh instead.
                    setRefreshTemplatePathCacheRequired(true);
                }
            }
        }
        private static void OnTemplatePathChanged(object sender, System.IO.FileSystemEventArgs args)
        {
            // Temporary .tmp files and names ending in ".processed" do not raise the flag; for
            // example, "header.processed.ascx" has the name "header.processed" and is ignored.
            string ext = Path.GetExtension(args.FullPath);
            string namenoext = Path.GetFileNameWithoutExtension(args.FullPath);
            if ((ext != ".tmp") && (!namenoext.EndsWith(".processed")))
                setRefreshTemplatePathCacheRequired(true);

        }
        private static void OnTemplatePathRenamed(object sender, System.IO.RenamedEventArgs args)
        {
            // Only a rename from a .tmp file into a name containing ".processed." is ignored;
            // every other rename raises the refresh flag.
            bool isProcessedFile = args.OldFullPath.EndsWith(".tmp") && args.FullPath.Contains(".processed.");
            if (!isProcessedFile)
                setRefreshTemplatePathCacheRequired(true);
        }

        private static void setRefreshTemplatePathCacheRequired(bool value)
        {
            _refreshTemplatePathCacheRequired.Bool = value;
        }
        private static bool isRefreshTemplatePathCacheRequired()
        {
            return _refreshTemplatePathCacheRequired.Bool;
        }

        /// <summary>
        /// Gets the template path.
        /// </summary>
        /// <param name="TemplatePath">The template path.</param>
        /// <param name="TemplatePosition">The template position.</param>
        /// <param name="TemplateSetDirectory">The template set directory.</param>
        /// <param name="isDevelopMode">Indicates DevelopMode</param>
        /// <returns>System.String.</returns>
        private string GetTemplatePath(string TemplatePath, GlobalConstants.TemplatePosition TemplatePosition, string TemplateSetDirectory, bool customEnabled, bool precompiledEnabled, bool isDevelopMode, bool defEnabled)
        {
            string returnPath = string.Empty;

            // Develop mode always overrides the caller and disables precompiled lookups.
            if (isDevelopMode) precompiledEnabled = false;
            // The memo key joins the name, position and directory with all flags and the language;
            // for example, "header.ascx@MAINBAR@Shop_v2&NOPRECOMP&L-1".
            string originalPath = TemplatePath + "@" + TemplatePosition.ToString() + "@" + TemplateSetDirectory;
            if (!customEnabled) originalPath += "&NOCUSTOM";
            if (!precompiledEnabled) originalPath += "&NOPRECOMP";
            if (Core != null && Core.ActiveLanguage != null) originalPath += "&L-" + Core.ActiveLanguage.IDLanguage;
           
            EnsureTemplatePathCache();
            if (_templatePathCache != null)
            {
                // Develop mode never reads from or writes to the memo, so template edits show up
                // at once.
                if (!isDevelopMode && _templatePathCache.TryGetValue(originalPath, out returnPath)) return returnPath;
            }


            returnPath = TemplatePath;

            string templateExt = Path.GetExtension(returnPath);
            string tempPath = string.Empty;
            // tempPath is filled only when the name has a directory part.
            if (!string.IsNullOrEmpty(returnPath) && ((returnPath.Contains("/") || (returnPath.Contains("\\")))))
                tempPath = Path.GetDirectoryName(returnPath);
            // A bare .htm or .html name found in ~/layout/pages is returned at once, and that
            // result is not memoized.
            if ((templateExt.CompareTo(".htm") == 0 || templateExt.CompareTo(".html") == 0) && (string.IsNullOrEmpty(tempPath)))
            {
                string pagesPath = UrlPath.Combine(new[] { "~/layout/pages", returnPath });
                string mappedPagesPath = GetMapPathString(pagesPath);
                if (File.Exists(mappedPagesPath)) return pagesPath;
            }

            // Any extension other than .ascx or .tmp is swapped for .ascx; for example, a
            // "list.htm" not found above becomes "list.ascx".
            if ((templateExt.CompareTo(".ascx") != 0) && (templateExt.CompareTo(".tmp") != 0)) returnPath = Path.ChangeExtension(returnPath, ".ascx");


            // Rooted names are checked as given, without the .ascx swap, and resolve to an empty
            // string when the file is absent.
            if ((TemplatePath.StartsWith("~")) || (TemplatePath.StartsWith("/")))
            {
                //Default page identifiier are defined by whole path
                if (existsTemplateFile(TemplatePath))
                {
                    returnPath = TemplatePath;
                }
                else returnPath = string.Empty;
            }
            else
            {

                //Default page identifiier are defined by templates name
                string fileName = Path.GetFileName(returnPath);
                if (_templateDirExistsCache == null) _templateDirExistsCache = new ConcurrentDictionary<string, bool>();

                if (customEnabled)
                {
                    // A restricted custom template turns off every custom tier below for this
                    // lookup.
                    bool isRestricted = this.isCustomTemplateRestricted(returnPath, TemplateSetDirectory);
                    if (isRestricted) customEnabled = false;
                }

                string dynamicAppPath, dynamicFilesPath, dynamicFileName, dynamicSubDirFileName, staticFilesPath, dynamicSubDirFilesPath, templatesSetDirPath, userFileItemsPath, templatesPath, staticFilePath, defaultTemplatesPath, defaultTemplatesUserPath, dynamicSubDirFlatFileName, startupFilePath, dynamicStartupDirPath, userStartupFilePath, flatFilePath;
                bool deferredPath;
                // Precompiled output lives in a folder per profile and language; for example,
                // profile 5 with language 2 gives "~/precompiled/prof_5_lang_2".
                dynamicAppPath = string.Format("~/precompiled/prof_{0}_lang_{1}", infrastructure.BusinessCore.ActiveProfile.PrimaryKey, infrastructure.BusinessCore.ActiveLanguage.IDLanguage);
                dynamicFilesPath = UrlPath.Combine(new[] { dynamicAppPath, returnPath });
                dynamicFileName = returnPath;
                // Names with subfolders also get a flat file name, which is used for the flat
                // candidates in the _STARTUP folders.
                if (returnPath.Contains("/"))
                    dynamicFileName = getFlatDirFileName(returnPath);
                dynamicSubDirFileName = UrlPath.Combine(new[] { dynamicAppPath, "_STARTUP", returnPath });
                dynamicSubDirFlatFileName = UrlPath.Combine(new[] { dynamicAppPath, "_STARTUP", dynamicFileName });
                staticFilesPath = UrlPath.Combine(new[] { "~/layout/pages", returnPath });
                staticFilePath = staticFilesPath;
                dynamicSubDirFilesPath = UrlPath.Combine(new[] { dynamicAppPath, TemplateSetDirectory });
                dynamicStartupDirPath = UrlPath.Combine(new[] { dynamicSubDirFilesPath, "_STARTUP" });
                // API templates are forced into an "api" subfolder; for example, "orders.ascx"
                // becomes "api/orders.ascx". The dynamic paths built above keep the unprefixed
                // name, and staticFilesPath is not updated.
                if (TemplatePosition == GlobalConstants.TemplatePosition.API)
                {
                    if ((string.IsNullOrEmpty(returnPath)) || (Path.GetDirectoryName(returnPath).ToLower() != "api".ToLower()))
                    {
                        returnPath = UrlPath.SimpleCombine("api", returnPath);
                        staticFilePath = UrlPath.Combine(new[] { "~/layout/pages", returnPath });
                    }
                }

                // Built after the api prefix, so the template-set and _STARTUP candidates include
                // it.
                templatesSetDirPath = UrlPath.Combine(new[] { dynamicSubDirFilesPath, returnPath });
                if (returnPath.Contains("/"))
                {
                    dynamicFileName = getFlatDirFileName(returnPath);
                    startupFilePath = UrlPath.Combine(new[] { dynamicStartupDirPath, dynamicFileName });
                    userFileItemsPath = UrlPath.Combine(new[] { dynamicSubDirFilesPath, "$$user-" + dynamicFileName });
                    userStartupFilePath = UrlPath.Combine(new[] { dynamicStartupDirPath, "$$user-" + dynamicFileName });
                    flatFilePath = UrlPath.Combine(new[] { dynamicSubDirFilesPath, dynamicFileName });
                }
                else
                {
                    startupFilePath = UrlPath.Combine(new[] { dynamicStartupDirPath, returnPath });
                    userFileItemsPath = UrlPath.Combine(new[] { dynamicSubDirFilesPath, "$$user-" + returnPath });
                    userStartupFilePath = UrlPath.Combine(new[] { dynamicStartupDirPath, "$$user-" + returnPath });
                    flatFilePath = string.Empty;
                }

                // Outgoing-mail templates are forced into an "emails" subfolder. This happens
                // after the precompiled candidates were built, so only the template-set, Default
                // and user paths carry the prefix.
                if (TemplatePosition == GlobalConstants.TemplatePosition.OUTAPP)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(returnPath) || Path.GetDirectoryName(returnPath).ToLower() != "emails".ToLower()) returnPath = UrlPath.SimpleCombine("emails", returnPath);
                    }
                    catch (Exception ex)
                    {
                        // The path is attached to the exception data and the exception is
                        // rethrown.
                        ex.Data.Add("InvalidPath", returnPath);
                        throw;
                    }
                }

                templatesPath = UrlPath.Combine(new[] { "~/layout/templates", TemplateSetDirectory, returnPath });

                defaultTemplatesPath = UrlPath.Combine(new[] { "~/layout/templates", "Default", returnPath });
                defaultTemplatesUserPath = UrlPath.Combine(new[] { "~/layout/templates", TemplateSetDirectory, "user", returnPath });

                // deferredPath marks a hit in a precompiled location, so the later tiers are
                // skipped.
                deferredPath = false;

                // Tier one needs both precompiled and custom to be enabled. It tries the user
                // startup file, the user file, the profile file, the _STARTUP file and then the
                // flat _STARTUP file, in that order.
                if (precompiledEnabled & customEnabled)
                {
                    #region #dynamic asseblies libdirdat
                    if (existsTemplateFile(userStartupFilePath, true))
                    {
                        returnPath = userStartupFilePath; deferredPath = true;
                    }
                    else if (existsTemplateFile(userFileItemsPath, true))
                    {
                        returnPath = userFileItemsPath; deferredPath = true;
                    }
                    else if (existsTemplateFile(dynamicFilesPath, true))
                    {
                        returnPath = dynamicFilesPath; deferredPath = true;
                    }
                    else if (existsTemplateFile(dynamicSubDirFileName, true))
                    {
                        returnPath = dynamicSubDirFileName; deferredPath = true;
                    }
                    else if (dynamicSubDirFileName != dynamicSubDirFlatFileName)
                    {
                        if (existsTemplateFile(dynamicSubDirFlatFileName, true))
                        {
                            returnPath = dynamicSubDirFlatFileName; deferredPath = true;
                        }
                    }


                    #endregion
                }



                if (!deferredPath)
                {

                    // Tier two, precompiled only: the template set's _STARTUP file, then the
                    // template-set file, then the flat file when the name had subfolders.
                    if (precompiledEnabled)
                    {
                        #region TemplateSetDir libdirdat
                        if (existsTemplateFile(startupFilePath))
                        {
                            returnPath = startupFilePath; deferredPath = true;
                        }
                        else if (existsTemplateFile(templatesSetDirPath))
                        {
                            returnPath = templatesSetDirPath; deferredPath = true;
                        }
                        else if (!string.IsNullOrEmpty(flatFilePath))
                        {
                            if (existsTemplateFile(flatFilePath))
                            {
                                returnPath = flatFilePath; deferredPath = true;
                            }
                        }
                        #endregion
                    }

                    if (!deferredPath)
                    {
                        // Last tier: user override, static page and API static page when custom is
                        // allowed, then the template set's own file, then the Default set when
                        // defEnabled is true; otherwise the result is empty.
                        if ((customEnabled) && (existsTemplateFile(defaultTemplatesUserPath, true)))
                        {
                            returnPath = defaultTemplatesUserPath;
                        }
                        else if ((customEnabled) && (existsTemplateFile(staticFilesPath, true)))
                        {
                            returnPath = staticFilesPath;
                        }
                        else if ((customEnabled) && (TemplatePosition == GlobalConstants.TemplatePosition.API)  && (existsTemplateFile(staticFilePath, true)))
                        {
                            returnPath = staticFilePath;
                        }
                        else if (existsTemplateFile(templatesPath))
                            returnPath = templatesPath;
                        else if ((defEnabled) && (existsTemplateFile(defaultTemplatesPath)))
                            returnPath = defaultTemplatesPath;
                        else
                            returnPath = string.Empty;
                    }
                }

                // In develop mode, a copy in a "_dev" folder beside the resolved file wins; for
                // example, ".../Shop/header.ascx" becomes ".../Shop/_dev/header.ascx" if it
                // exists.
                if (isDevelopMode && (!string.IsNullOrEmpty(returnPath)))
                {

                    string tempDevPath = UrlPath.Combine(new[] { UrlPath.GetParentPath(returnPath), "_dev" });
                    string tempDevFullName = UrlPath.Combine(new[] { tempDevPath, fileName });
                    if (existsTemplateFile(tempDevFullName)) { returnPath = tempDevFullName; }
                }
            }
            // Ensured again before storing. Empty results are memoized as well, so a lookup that
            // found nothing is not repeated outside develop mode.
            EnsureTemplatePathCache();
            if (!isDevelopMode)
                _templatePathCache.AddOrUpdate(originalPath, returnPath, updateString);
            return returnPath;
        }

        /// <summary>
        /// Clears the old memo and registers a new empty dictionary in Core.Cache under
        /// "TemplatePathCache", with a 15-minute expiration and the user-language cache type.
        /// </summary>
        private void RecreateTemplatePathCache()
        {
            this.clearTemplatePathCache();
            _templatePathCache = new ConcurrentDictionary<string, string>();
            DateTime dtExpiration = DateTime.Now.AddMinutes(15);
            this.Core.Cache.Add("TemplatePathCache", string.Empty, _templatePathCache , 0
                            , infrastructure.BaseShopManager.ActualLanguageID
                            , 0, 0
                            , 0, 9, dtExpiration
                            , CacheType.INCLUDE_USER_LANGUAGE);
        }
        #endregion
	}
}
