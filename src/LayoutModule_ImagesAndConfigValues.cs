/*
 * Resolves images, stylesheets, language and currency selectors, collection paging flags and
 * configuration values for the layout module's tags. Images come from the first defined tag
 * parameter. An identifier resolves first through the session schema variant in server mode, then
 * through a cached images table keyed by schema and language, with optional inheritance fallbacks.
 * Local image and CSS paths can get a timestamp query taken from the file's last write time.
 * Config values resolve in order: a domain-specific appSettings value when any "fordomain[" key
 * exists, then the language table, then the profile and template-set table, and finally the tag
 * itself. The Load methods fill the lookup tables from stored procedures, keyed by lowercased tag
 * name plus property name, and in server mode "srv_" keys replace their plain counterparts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using System.Web.UI.WebControls;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.Modules;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Misc.General;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Web.UI;
using System.IO;



namespace Quaretix.InShop.LayoutModule
{
    public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
    {
        /// <summary>
        /// The first defined source wins, in this order: AltImageIdentifier (only while UseAlt is
        /// true), ImageIdentifier, Src, ImageUrl. When none is defined, the fresh empty ImageInfo
        /// is returned. A missing item (EdbItmNotExists) is silently ignored. Any other exception
        /// is recorded through SetLastError, and the partly built result is still returned.
        /// </summary>
        private ImageInfo IncludeImage(InShopModuleParametersTable parameters)
        {
            ImageInfo oImageInfo = new ImageInfo();
            try
            {
                // Enum.TryParse here is case-sensitive, so "LANGUAGE" selects LANGUAGE, while the
                // default "none" or a lowercase "language" fails and falls back to NONE, which
                // means no inheritance fallback.
                string strInheritance = (string)parameters.GetValue("inheritance", typeof(string), "none");
                EnumImageInheritance inheritance;
                if (!Enum.TryParse<EnumImageInheritance>(strInheritance, out inheritance)) inheritance = EnumImageInheritance.NONE;

                if (parameters.IsDefined("AltImageIdentifier", string.Empty) && (bool)parameters["UseAlt"])
                    oImageInfo = GetImageInfo(parameters["AltImageIdentifier"].ToString(), inheritance);
                else if (parameters.IsDefined("ImageIdentifier", string.Empty))
                    oImageInfo = GetImageInfo(parameters["ImageIdentifier"].ToString(), inheritance);
                else if (parameters.IsDefined("Src", string.Empty))
                {
                    string src = Convert.ToString(parameters["Src"]);
                    // Absolute http and https URLs are kept as given. Anything else, for example a
                    // "~/"-prefixed path, is made application-absolute before it is stored.
                    if (!src.StartsWith("http://") && !src.StartsWith("https://"))src = UrlPath.MakeVirtualPathAppAbsolute(src);
                    oImageInfo.Path = src;
                }
                else if (parameters.IsDefined("ImageUrl", string.Empty))
                {
                    string src = Convert.ToString(parameters["ImageUrl"]);
                    if (!src.StartsWith("http://") && !src.StartsWith("https://")) src = UrlPath.MakeVirtualPathAppAbsolute(src);
                    oImageInfo.Path = src;
                }

                if (!string.IsNullOrEmpty(oImageInfo.Path) && AppendTimestampToStaticFilesEnabled && !oImageInfo.Path.StartsWith("http://") && !oImageInfo.Path.StartsWith("https://") && !oImageInfo.Path.StartsWith("//"))
                {
                    oImageInfo.Path = AppendTimestampToStaticFiles(oImageInfo.Path);                    
                }
            }
            catch (EdbItmNotExists)
            {
                // obrazek nebyl nalezen...
            }
            catch (Exception exc)
            {
                // The error is only recorded, so tag rendering carries on with whatever image data
                // was built before the failure.
                infrastructure.BaseShopManager.SetLastError(exc);
            }
            return oImageInfo;
        }

        /// <summary>
        /// Reads StaticContent.AppendTimestamp from the web config once, defaulting to true when it
        /// is absent, and afterwards answers from the nullable backing field.
        /// </summary>
        public bool AppendTimestampToStaticFilesEnabled
        {
            get
            {
                if (!_AppendTimestampToStaticFilesEnabled.HasValue) {
                    _AppendTimestampToStaticFilesEnabled = getWebConfigValue("StaticContent.AppendTimestamp", true);
                }
                return _AppendTimestampToStaticFilesEnabled.Value;
            }
        }

        private String MapPath(string MapPath)
        {
            // The parameter deliberately shares the method's name; the mapping to a physical file
            // path is delegated entirely to GetMapPathString.
            return GetMapPathString(MapPath);
        }

        /// <summary>
        /// Returns the input unchanged when the path is empty, already carries "timestamp=", maps
        /// to no existing file, or when anything throws. The catch is empty, so a bad path never
        /// breaks rendering.
        /// </summary>
        private string AppendTimestampToStaticFiles(string path) {
            string result = path;
            try
            {                
                // The "timestamp=" check keeps a path from being stamped twice when it passes
                // through here more than once.
                if (!string.IsNullOrEmpty(path) && !path.Contains("timestamp="))
                {
                    string localPath = this.MapPath(path);
                    if (System.IO.File.Exists(localPath))
                    {
                        DateTime lastModifiedTime = System.IO.File.GetLastWriteTime(localPath);
                        // The stamp is the file's local last-write time as 14 digits
                        // (yyyyMMddHHmmss). It is set as a URL parameter on the original virtual
                        // path, not on the mapped disk path. Each rewrite of the file therefore
                        // changes the URL.
                        result = UrlPath.SetUrlParameter(result, "timestamp", lastModifiedTime.ToString("yyyyMMddHHmmss"));
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Vytahne tag IMAGE podle zadaneho identifikacniho textu
        /// </summary>
        /// <param name="strImageIdent">Identifikatorr objektu image</param>
        /// <returns></returns>
        private ImageInfo GetImageInfo(string strImageIdent)
        {
            // With NONE inheritance, GetImageInfoEx only tries the active schema and language key,
            // without any fallback.
            return GetImageInfo(strImageIdent, EnumImageInheritance.NONE);
        }

        /// <summary>
        /// Vrati URL obrazku
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string GetImageUrl(InShopModuleParametersTable parameters)
        {
            // Returns whatever Path IncludeImage produced, including the value of its empty result
            // when no source matched or lookup failed.
            return this.IncludeImage(parameters).Path;
        }

        /// <summary>
        /// Zacleni CSS (tag INCLUDECSS): odkaz na soubor, nebo (Inline) jeho obsah primo v HTML
        /// ForSchema - Href je cesta v adresari schematu aktivniho skinu
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string IncludeCss(InShopModuleParametersTable parameters)
        {
            // Emits either an inline style block holding the file's content or a stylesheet link
            // tag. Any failure leaves the empty string.
            string result = string.Empty;
            try
            {
                string href = (string)parameters.GetValue("Href", typeof(string), string.Empty);
                // An empty or missing Href yields no markup at all.
                if (string.IsNullOrEmpty(href))
                    return result;

                // With ForSchema, Href is taken relative to the active skin's schema folder,
                // joined after "~/layout/schemata" and the schema directory.
                if ((bool)parameters.GetValue("ForSchema", typeof(bool), false))
                    href = UrlPath.Combine(new[] { "~/layout/schemata", ((Skin)infrastructure.BusinessCore.ActiveSkin).Schema.Directory, href });

                // External hrefs are never inlined, stamped or rewritten; they go straight into
                // the link tag.
                bool external = href.StartsWith("http://") || href.StartsWith("https://") || href.StartsWith("//");
                // Inlining needs all three: a local href, Inline set to true, and an existing
                // mapped file. If any is missing, a link tag is emitted instead.
                if (!external && (bool)parameters.GetValue("Inline", typeof(bool), false) && File.Exists(this.MapPath(href)))
                {
                    string cspNonce = infrastructure.BaseShopManager.CSPNonce;
                    // When the output may be tag-cached, a shop:GetValue tag for CSPNonce replaces
                    // the concrete nonce, and post-processing is flagged. The cached HTML then
                    // gets its nonce filled in later instead of keeping one request's value.
                    if (infrastructure.BaseShopManager.TagCachingContext != null && infrastructure.BaseShopManager.TagCachingContext.IsCachingPossible)
                    {
                        cspNonce = "<shop:GetValue PropertyName=\"CSPNonce\" runat=server />";
                        infrastructure.BaseShopManager.TagCachingContext.PostProcessingRequired = true;
                    }
                    // The file's content is inserted between the style tags as-is, without
                    // encoding.
                    return "<style nonce=\"" + cspNonce + "\">" + StaticFunctions.GetHtml(this.MapPath(href)) + "</style>";
                }

                if (!external)
                {
                    // Stamping runs before the path is made application-absolute, so
                    // AppendTimestampToStaticFiles maps the path in its original "~/" or relative
                    // form.
                    if (AppendTimestampToStaticFilesEnabled)
                        href = AppendTimestampToStaticFiles(href);
                    href = UrlPath.MakeVirtualPathAppAbsolute(href);
                }
                // The href is attribute-encoded. For example, the "&" that separates an existing
                // query from "timestamp=" is written as "&amp;".
                result = "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(href) + "\" />";
            }
            catch (Exception exc)
            {
                // After an exception, result is still empty, so the tag renders nothing.
                infrastructure.BaseShopManager.SetLastError(exc);
            }
            return result;
        }

        /// <summary>
        /// Vrati variantu schematu ulozenou v session (v server modu)
        /// </summary>
        /// <returns></returns>

        public SchemaVariant getSessionSchemaVariant() {
            // Works only in server mode with infrastructure and its shop manager present. The
            // session entry "ActiveSchemaVariant" must be a string. The special name "$$working"
            // selects the schema's WorkingVariant; any other name is looked up among SAVED
            // variants. In every other case the method returns null.
            if (Core.ServerMode && infrastructure != null && infrastructure.BaseShopManager != null) {


                object schema = infrastructure.BaseShopManager.LoadDataFromSession("ActiveSchemaVariant");
                if (schema != null && schema is string) {
                    string uniqueName = (string)schema;
                    Schema scheme = (infrastructure.BaseShopManager.BusinessCore.ActiveSkin as Skin).Schema;
                    if (scheme != null) {
                        SchemaVariant schemaVariant = null;
                        if(uniqueName == "$$working"){
                            schemaVariant = scheme.WorkingVariant;
                        } else
                        schemaVariant = scheme.GetSchemaVariant(SchemaVariantUsage.SAVED, uniqueName);
                        return schemaVariant;                        
                    }

                }
            }
            return null;         
        }

        /// <summary>
        /// In server mode, returns the session entry "ActiveTemplateSetVariant" when it is a
        /// string. Outside server mode, or when the entry is missing or not a string, it returns
        /// null.
        /// </summary>
        public string getSessionTemplateSetVariant() {
            if (Core.ServerMode && infrastructure != null && infrastructure.BaseShopManager != null)
            {
                object tstSet = infrastructure.BaseShopManager.LoadDataFromSession("ActiveTemplateSetVariant");
                if (tstSet != null && tstSet is string)
                {
                    string uniqueName = (string)tstSet;
                    return uniqueName;
                }

                
            }
            return null;
        }

        /// <summary>
        /// Vytahne tag IMAGE podle zadaneho identifikacniho textu
        /// </summary>
        /// <param name="strImageIdent">Identifikatorr objektu image</param>
        /// <returns></returns>
        private ImageInfo GetImageInfo(string strImageIdent, EnumImageInheritance inheritance)
        {
            // In server mode, lookup runs in three steps: first the IMAGE attribute of the session
            // schema variant, then the identifier prefixed with "srv_", then the plain identifier.
            // For example, "logo" with no session variant is tried as "srv_logo" and then as
            // "logo". Outside server mode, only the plain identifier is looked up.
            bool server_mode = Core.ServerMode;
            ImageInfo result = new ImageInfo();
            if (server_mode)
            {
                // V server modu pouzijeme variantu schematu ze session
                SchemaVariant sVariant = getSessionSchemaVariant();
                if (sVariant != null)
                {
                    SchemaAttribute imageAttribute = sVariant.GetSchemaAttribute(SchemaAttributeUsage.IMAGE, strImageIdent);
                    if (imageAttribute != null)
                    {
                        // Builds a site-rooted URL under /inshop/layout/schemata/<schema
                        // directory>/images/ from the attribute's value. This URL is not passed
                        // through MakeVirtualPathAppAbsolute, though IncludeImage may still stamp
                        // it.
                        result.Path = "/inshop/layout/schemata/" + sVariant.Schema.Directory + "/images/" + imageAttribute.Value;
                    }
                }

                if (result.IsEmpty)
                    result = this.GetImageInfoEx("srv_" + strImageIdent, inheritance);
            }
            else result = new ImageInfo();

            // Covers both the non-server case and the server case where both earlier steps came
            // back empty.
            if (!server_mode || result.IsEmpty)
                result = this.GetImageInfoEx(strImageIdent, inheritance);
            return result;
        }

        /// <summary>
        /// Vytahne tag IMAGE podle zadaneho identifikacniho textu
        /// </summary>
        /// <param name="strImageIdent">Identifikatorr objektu image</param>
        /// <returns></returns>
        private ImageInfo GetImageInfoEx(string strImageIdent, EnumImageInheritance inheritance)
        {
            // The cache key joins the schema ID and the language ID; for example, schema 3 with
            // language 2 gives "SchemaID_3_&_LanguageID_2". The active key's table is ensured
            // first. LANGUAGE then retries the active schema with the default language. SCHEMA
            // retries the default skin's schema with the active language. LANGUAGESCHEMA tries
            // both of those and then the default skin's schema with the default language. NONE
            // stops after the first lookup.
            ImageInfo oImageInfo = new ImageInfo();
            try
            {
                string strKey = string.Format("SchemaID_{0}_&_LanguageID_{1}", (infrastructure.BusinessCore.ActiveSkin as Skin).Schema.IDSchema.ToString(), infrastructure.BusinessCore.ActiveLanguage.IDLanguage.ToString());
                // Only the table for the active schema and language is ensured here. The fallback
                // keys below go straight to LoadImageInfoFromCache.
                ensureImagesTableInCache();

                oImageInfo = this.LoadImageInfoFromCache(strKey, strImageIdent);

                if (oImageInfo.IsEmpty)
                {
                    string schemaKeyFormat;
                    if (inheritance == EnumImageInheritance.LANGUAGE)
                    {
                        // The language fallback swaps in the business core's default language
                        // while keeping the active schema.
                        schemaKeyFormat = string.Format("SchemaID_{0}_&_LanguageID_{1}", (infrastructure.BusinessCore.ActiveSkin as Skin).Schema.IDSchema.ToString(), infrastructure.BusinessCore.GetDefaultLanguage().IDLanguage.ToString());
                        oImageInfo = this.LoadImageInfoFromCache(schemaKeyFormat, strImageIdent);                        
                    } else if (inheritance == EnumImageInheritance.SCHEMA)
                    {
                        // default schema
                        Skin skin = this.GetDefaultSkin(infrastructure.BusinessCore.ActiveProfile as Profile);
                        schemaKeyFormat = string.Format("SchemaID_{0}_&_LanguageID_{1}", skin.IDSchema, infrastructure.BusinessCore.ActiveLanguage.IDLanguage.ToString());
                        oImageInfo = this.LoadImageInfoFromCache(schemaKeyFormat, strImageIdent);
                    } else if (inheritance == EnumImageInheritance.LANGUAGESCHEMA) {                        
                        // try with default language that is currently used instead of languages
                        schemaKeyFormat = string.Format("SchemaID_{0}_&_LanguageID_{1}", (infrastructure.BusinessCore.ActiveSkin as Skin).Schema.IDSchema.ToString(), infrastructure.BusinessCore.GetDefaultLanguage().IDLanguage.ToString());
                        oImageInfo = this.LoadImageInfoFromCache(schemaKeyFormat, strImageIdent);
                        // in that language nothing has been found
                        if (oImageInfo.IsEmpty) //skin default schema
                        {
                            Skin skin = this.GetDefaultSkin(infrastructure.BusinessCore.ActiveProfile as Profile);
                            schemaKeyFormat = string.Format("SchemaID_{0}_&_LanguageID_{1}", skin.IDSchema, infrastructure.BusinessCore.ActiveLanguage.IDLanguage.ToString());
                            oImageInfo = this.LoadImageInfoFromCache(schemaKeyFormat, strImageIdent);   
                            // skin default schema in default language
                            if (oImageInfo.IsEmpty)
                            {
                                // This is the last LANGUAGESCHEMA step; if it is empty too, the
                                // empty result is returned.
                                schemaKeyFormat = string.Format("SchemaID_{0}_&_LanguageID_{1}", skin.IDSchema, infrastructure.BusinessCore.GetDefaultLanguage().IDLanguage.ToString());
                                oImageInfo = this.LoadImageInfoFromCache(schemaKeyFormat, strImageIdent);
                            }
                        }                        
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing skin or schema, yields an ImageInfo with an
                // empty path and int.MinValue for both integer arguments.
                oImageInfo = new ImageInfo(string.Empty, int.MinValue, int.MinValue);
            }

            return oImageInfo;
        }

        private void ensureImagesTableInCache()
        {
            string strKey = string.Format("SchemaID_{0}_&_LanguageID_{1}", (infrastructure.BusinessCore.ActiveSkin as Skin).Schema.IDSchema.ToString(), infrastructure.BusinessCore.ActiveLanguage.IDLanguage.ToString());
            // The cache is queried by the type InShopImagesTable and the hash code of the key
            // string, not by the string itself. The images for the active schema and language are
            // saved only when no table is found.
            InShopImagesTable imagesTable = (InShopImagesTable) infrastructure.BaseShopManager.LoadDataFromCache(typeof(InShopImagesTable), strKey.GetHashCode());
            if (imagesTable == null)
                this.SaveImagesToCache((infrastructure.BusinessCore.ActiveSkin as Skin).Schema, infrastructure.BusinessCore.ActiveLanguage);
        }

        /// <summary>
        /// Vytahne zobrazeni hodnot pro tag LANGUAGESELECT
        /// </summary>
        /// <returns></returns>
        private object GetLanguageSelect(InShopModuleParametersTable parameters)
        {
            // ItemMode chooses how items are built: name, image, imagewithcode, imagewithname, or
            // codes for any other value. ShowMode chooses the renderer: radio buttons, select, or
            // links for anything else. Both modes are compared in lowercase.
            string strOut = string.Empty;
            string strShowMode = (string)parameters["ShowMode"];
            string strItemMode = (string)parameters["ItemMode"];

            Profile oProfile = (Profile)infrastructure.BusinessCore.ActiveProfile;
            ProfileLanguageCollection profileLanguageCollection = oProfile.ProfileLanguages;

            System.Collections.IEnumerable languageCollection = null;
            switch (strItemMode.ToLower())
            {
                case "name":
                    languageCollection = this.GetLanguageNameItems(profileLanguageCollection);
                    break;
                case "image":
                    languageCollection = this.GetLanguageFlagsItems(profileLanguageCollection);
                    break;
                case "imagewithcode":
                    languageCollection = this.GetLanguageFlagsWithCodeItems(profileLanguageCollection);
                    break;
                case "imagewithname":
                    languageCollection = this.GetLanguageFlagsWithNameItems(profileLanguageCollection);
                    break;
                default:
                    languageCollection = this.GetLanguageCodeItems(profileLanguageCollection);
                    break;
            }

            switch (strShowMode.ToLower())
            {
                case "radiobuttonhorizontal":
                case "radiobuttonvertical":
                    // The horizontal and vertical radio values reach the same renderer with the
                    // same parameters. Every item builder's result is cast to ListItemCollection,
                    // so each builder must return that type.
                    strOut = this.GetRadioButtonLanguageSelect((System.Web.UI.WebControls.ListItemCollection)languageCollection, parameters);
                    break;
                case "select":
                    strOut = this.GetComboLanguageSelect((System.Web.UI.WebControls.ListItemCollection)languageCollection, parameters);
                    break;
                case "linkhorizontal":
                case "linkvertical":
                default:
                    strOut = this.GetLanguageLinks((System.Web.UI.WebControls.ListItemCollection)languageCollection, parameters);
                    break;
            }

            return strOut;
        }

        /// <summary>
        /// Vytahne zobrazeni hodnot pro tag CURRENCYSELECT (fixne)
        /// </summary>
        /// <returns></returns>
        private object GetCurrencySelect()
        {
            // Builds a self-submitting form that posts to scripts/shop.aspx. It holds a drop-down
            // named CurrID and a hidden "action" field set to DoChangeCurrency. Each option shows
            // a currency code and carries its IDCurrency as the value.
            StringWriter oWriter = new StringWriter();
            HtmlTextWriter oHTWriter = new HtmlTextWriter(oWriter);

            oHTWriter.Write("<form id=\"changecurrform\" action=\"scripts/shop.aspx\" method=\"post\"><div>");

            DropDownList oCtrl = new DropDownList();

            Language language = this.infrastructure.BusinessCore.GetLanguage(this.infrastructure.BaseShopManager.ActualLanguageID);
            CurrenciesForLanguageCollection currencyCollection = new CurrenciesForLanguageCollection(infrastructure.BusinessCore, "CurrenciesForLanguagesCollection", language);
            ListItem oItem = null;

            CurrenciesForLanguage currencyForLanguage = null;
            for (int i = 0; i < currencyCollection.Count; i++)
            {
                currencyForLanguage = currencyCollection[i];
                oItem = new ListItem(currencyForLanguage.Currency.Code, currencyForLanguage.Currency.IDCurrency.ToString());
                oCtrl.Items.Add(oItem);
                // int.MinValue means no currency has been chosen yet, so no option is preselected
                // in this loop.
                if (this.infrastructure.BaseShopManager.ActualCurrencyID != int.MinValue)
                    if (currencyForLanguage.Currency.IDCurrency == this.infrastructure.BaseShopManager.ActualCurrencyID)
                    {
                        oCtrl.SelectedIndex = oCtrl.Items.IndexOf(oItem);
                    }
            }
            if (oCtrl.SelectedItem == null)
                oCtrl.SelectedIndex = oCtrl.Items.IndexOf(oCtrl.Items.FindByValue(language.IDCurrency.ToString()));
            // Attributes queued on the HtmlTextWriter attach to the next tag it begins, so they
            // must be added right before the control renders. The select gets the name CurrID and
            // submits its form on change.
            oHTWriter.AddAttribute(HtmlTextWriterAttribute.Name, "CurrID");
            oHTWriter.AddAttribute(HtmlTextWriterAttribute.Onchange, "form.submit()");
            oCtrl.RenderControl(oHTWriter);

            HiddenField oCtrlH = new HiddenField();
            // The same queuing gives the hidden input the name "action" and the value
            // DoChangeCurrency, which the posted form carries.
            oHTWriter.AddAttribute(HtmlTextWriterAttribute.Name, "action");
            oHTWriter.AddAttribute(HtmlTextWriterAttribute.Value, "DoChangeCurrency");
            oCtrlH.RenderControl(oHTWriter);

            oHTWriter.Write("</div></form>");

            // InnerWriter is the StringWriter created above, so this returns all the markup
            // written to it.
            return oHTWriter.InnerWriter.ToString();
        }

        /// <summary>
        /// Vrati pocet itemu v aktualni kolekci
        /// </summary>
        /// <returns></returns>
        private object GetItemsCount()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionItemsCount.ToString();
        }

        private object GetUsedQuery()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionUsedQuery;
        }

        private object GetCollectionTime()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionTime;
        }

        private object GetItemIndex()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionItemIndex;
        }

        private bool GetIsFirstItemIndex()
        {
            // The collection's item index is 1-based, so the first item has index 1.
            return this.infrastructure.BaseShopManager.ActualCollectionItemIndex == 1 ? true : false;
        }

        private bool GetIsLastItemIndex()
        {
            // An index equal to or above the item count counts as the last item.
            return this.infrastructure.BaseShopManager.ActualCollectionItemIndex >= this.infrastructure.BaseShopManager.ActualCollectionItemsCount ? true : false;
        }

        private object GetItemIndexOnPage()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionItemIndexOnPage.ToString();
        }

        private bool GetIsFirstItemIndexOnPage()
        {
            // Turns the 1-based item index into a 0-based one, so the first item of each page
            // gives a remainder of 0. With page size 10, item 11 gives 10 % 10 = 0, which is true.
            // The page size must be above zero for the modulo to work.
            int index = this.infrastructure.BaseShopManager.ActualCollectionItemIndex - 1;
            int size = this.infrastructure.BaseShopManager.ActualCollectionPageSize;
            if (index % size == 0)
                return true;
            else
                return false;
        }

        private bool GetIsLastItemIndexOnPage()
        {
            int index = this.infrastructure.BaseShopManager.ActualCollectionItemIndex - 1;
            int size = this.infrastructure.BaseShopManager.ActualCollectionPageSize;
            // Returns true either for the very last item of the collection or for every
            // page-size-th item. With size 10, item 10 gives (9 + 1) % 10 = 0, which is true. With
            // 23 items, item 23 gives index 22 = 23 - 1, which is also true.
            if (index == (this.infrastructure.BaseShopManager.ActualCollectionItemsCount - 1))
                return true;
            if (((index + 1) % size) == 0)
                return true;
            return false;
        }

        private object GetPageIndex()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionPageIndex.ToString();
        }

        private object GetPageCount()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionPageCount.ToString();
        }

        private object GetPageSize()
        {
            return this.infrastructure.BaseShopManager.ActualCollectionPageSize.ToString();
        }

        /// <summary>
        /// Vraci identifier, ktereho se pak lze zeptat na nastaveni
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private PageIdentifier GetPageIdentifier(string name)
        {
            return new PageIdentifier(infrastructure.BusinessCore, name);
        }

        public Int32 GetDefaultLanguageID(Int32 profileID)
        {
            // Takes the first profile language flagged IsDefault. If none is flagged, the loop
            // ends on the last language and returns its ID. An empty collection leaves language
            // null, so reading IDLanguage throws.
            Profile pf = this.GetProfile(profileID);
            ProfileLanguageCollection languageCollection = new ProfileLanguageCollection(infrastructure.BusinessCore, "ProfileLanguageCollection", pf);
            ProfileLanguage language = null;

            for (int i = 0; i < languageCollection.Count; i++)
            {
                language = languageCollection[i];
                if (language.IsDefault)
                {
                    break;
                }
            }
            return language.IDLanguage;
        }

        public Int32 GetDefaultLanguageID(Profile profile)
        {
            // Same search as the ID overload, but it works on the given Profile object and skips
            // the GetProfile call.
            ProfileLanguageCollection languageCollection = new ProfileLanguageCollection(infrastructure.BusinessCore, "ProfileLanguageCollection", profile);
            ProfileLanguage language = null;

            for (int i = 0; i < languageCollection.Count; i++)
            {
                language = languageCollection[i];
                if (language.IsDefault)
                {
                    break;
                }
            }
            return language.IDLanguage;
        }

        public Int32 GetDefaultCurrencyID(Int32 languageID)
        {
            // Loads the language by ID and returns the currency ID stored on it.
            Language hsLanguage = new Quaretix.InShop.BusinessLayer.Language(infrastructure.BusinessCore, languageID);
            return hsLanguage.IDCurrency;
        }

        #region Private Methods



        /// <summary>
        /// Vraci ID aktivni sady sablon, cachovane
        /// </summary>
        /// <returns></returns>
        private Int32 getActiveTemplateSetID()
        {
            // Computed on the first call and kept in the nullable backing field. It prefers the
            // active skin's TemplateSet and otherwise its DefaultTemplateSet. The result is 0 when
            // there is no skin or when both sets are null.
            if (!_ActiveTemplateSetID.HasValue) {
                Skin sk = (Skin)Core.ActiveSkin;
                int idTs = 0;
                if(sk != null){
                    if(sk.TemplateSet != null) idTs = sk.TemplateSet.IDTemplateSet;
                    else if(sk.DefaultTemplateSet != null) idTs = sk.DefaultTemplateSet.IDTemplateSet;
                }
                _ActiveTemplateSetID = idTs;

            }
            return _ActiveTemplateSetID.Value;           
        }

        /// <summary>
        /// Nahraje nastaveni pro profil a aktivni sadu sablon
        /// </summary>
        /// <returns></returns>
        public Hashtable GetConfigValues(Profile profile)
        {
            // Loads config values for the profile combined with the cached active template set ID.
            int tsI = getActiveTemplateSetID();
            return GetConfigValues(profile.IDProfile, tsI);
        }

        public Hashtable GetConfigLangValues(int IDProfile, int IDLanguage)
        {
            
                // In server mode, every key containing "srv_" is renamed with each "srv_" removed,
                // and it overwrites any plain entry of that name. For example, "srv_headertitle"
                // replaces "headertitle". The keys are collected first because changing a
                // Hashtable while enumerating its Keys throws.
                Hashtable HT = LoadConfigLangValues(IDProfile, IDLanguage);
                
                if(infrastructure != null && infrastructure.BusinessCore.ServerMode){
                List<string> keysList = new List<string>();
                foreach (string key in HT.Keys)
                {
                    if (key.Contains("srv_")) {
                        string oldkey = key.Replace("srv_", "");
                        keysList.Add(key);
                    }
                }
                foreach (string key in keysList) {
                    string newkey = key.Replace("srv_", "");
                    HT[newkey] = HT[key];
                    HT.Remove(key);                    
                }                    
            }

            return HT;
        }

        public Hashtable LoadConfigLangValues(Int32 IDProfile, Int32 IDLanguage)
        {
            // Calls sp_read_ConfigLangValues for the profile and language. Each row is keyed as
            // the lowercase of Tag_Name followed by TagProperty_Name, so "Header" and "Title" give
            // "headertitle". A failing row is recorded with its name and skipped. A later row with
            // the same key overwrites an earlier one.
            Hashtable HT = new Hashtable();
            System.Data.Common.DbDataReader reader = null;
            try
            {
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@intIDProfile", System.Data.DbType.Int32);
                param[0].Value = IDProfile;
                param[1] = new SqlParameter("@intIDLanguage", System.Data.DbType.Int32);
                param[1].Value = IDLanguage;
                
                using (reader = this.infrastructure.DBEngine.ExecuteReader(CommandType.StoredProcedure, "sp_read_ConfigLangValues", param))
                {
                    string sName = null;
                        object objVal = null;
                        Type type = null;
                        while (reader.Read())
                        {
                            try
                            {
                                sName = Convert.ToString(reader["Tag_Name"]) + Convert.ToString(reader["TagProperty_Name"]);
                                sName = sName.ToLower();
                                string type_str = Convert.ToString(reader["TagProperty_Type"]);
                                // The type name ends at the first '/', so "System.Int32/extra"
                                // becomes "System.Int32" before Type.GetType resolves it.
                                if (type_str.Contains("/"))
                                {
                                    int sp = type_str.IndexOf('/');
                                    type_str = type_str.Substring(0, sp);
                                }
                                type = Type.GetType(type_str);
                                objVal = this.infrastructure.BaseShopManager.ConvertToSystemType(reader["TagProperty_Value"], type);
                                HT[sName] = objVal;
                            }
                            catch (Exception exc)
                            {
                                infrastructure.SetLastError(exc,string.Format("Read Config Param {0}",sName));                                
                            }
                            
                        }
                    
                }
            }
            catch (Exception exc)
            {
                // Failure of the whole call is recorded, and the rows read so far are still
                // returned.
                infrastructure.SetLastError(exc);
            }
            finally
            {
                // The using block already disposes the reader, so this Close also covers a reader
                // that was assigned before an exception.
                if (reader != null)
                    reader.Close();
            }

            return HT;
        }

        public Hashtable GetConfigValues(Int32 IDProfile, Int32 IDTemplateSet)
        {
            // Same server-mode promotion of "srv_" keys as GetConfigLangValues, applied here to
            // the profile and template-set table.
            Hashtable HT = LoadConfigValues(IDProfile, IDTemplateSet);
            if(infrastructure != null && infrastructure.BusinessCore.ServerMode){
                List<string> keysList = new List<string>();
                foreach (string key in HT.Keys)
                {
                    if (key.Contains("srv_")) {
                        string oldkey = key.Replace("srv_", "");
                        keysList.Add(key);
                    }
                }
                foreach (string key in keysList) {
                    string newkey = key.Replace("srv_", "");
                    HT[newkey] = HT[key];
                    HT.Remove(key);                    
                }                    
            }

            return HT;
        }


        /// <summary>
        /// Nacte hodnoty konfigurace pro profil a sadu sablon
        /// </summary>
        /// <param name="IDProfile"></param>
        /// <param name="IDTemplateSet"></param>
        /// <returns>Hashtable s hodnotami konfigurace</returns>
        private Hashtable LoadConfigValues(Int32 IDProfile, Int32 IDTemplateSet)
        {
            // Calls sp_read_ConfigValues for the profile and template set. Each row holds the
            // stored value when it is supported and present; otherwise it holds the template
            // default, or the property default when there is no template default. Keys follow the
            // same "tagnameproperty" lowercase rule as LoadConfigLangValues.
            Hashtable HT = new Hashtable();
            System.Data.Common.DbDataReader reader = null;
            try
            {
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@intIDProfile", System.Data.DbType.Int32);
                param[0].Value = IDProfile;
                param[1] = new SqlParameter("@intIDTemplateSet", System.Data.DbType.Int32);
                param[1].Value = IDTemplateSet;
                using (reader = this.infrastructure.DBEngine.ExecuteReader(CommandType.StoredProcedure, "sp_read_ConfigValues", param))
                {
                        string sName = null;
                        object objVal = null;
                        object defValue = null;
                        Type type = null;            
                        while (reader.Read())
                        {
                            try
                            {
                                sName = Convert.ToString(reader["Tag_Name"]) + Convert.ToString(reader["TagProperty_Name"]);
                                sName = sName.ToLower();
                                string type_str = Convert.ToString(reader["TagProperty_Type"]);
                                if (type_str.Contains("/"))
                                {
                                    int sp = type_str.IndexOf('/');
                                    type_str = type_str.Substring(0, sp);
                                }
                                type = Type.GetType(type_str);
                                objVal = null;
                                bool valueIsSupported = true;

                                object defBaseDefValue = null;
                                defValue = null;

                                // DefValueForTemplate_strDefaultValue
                                if (reader.FieldCount > 6 && !reader.IsDBNull(6))
                                {
                                    defBaseDefValue = this.infrastructure.BaseShopManager.ConvertToSystemType(reader["DefValueForTemplate_strDefaultValue"], type);
                                    if (defBaseDefValue != null)
                                        defValue = defBaseDefValue;
                                }

                                // DefValueForTemplate_bitIsSupported
                                if (reader.FieldCount > 7 && !reader.IsDBNull(7))
                                {
                                    valueIsSupported = (bool)this.infrastructure.BaseShopManager.ConvertToSystemType(reader["DefValueForTemplate_bitIsSupported"], typeof(bool));
                                }

                                bool valueExistsInDB = false;

                                // je hodnota podporovana?
                                // existuje hodnota v DB?
                                if (valueIsSupported && ((reader.FieldCount >= 6 && !reader.IsDBNull(5)) || (reader.FieldCount < 6 && !reader.IsDBNull(2))))
                                {
                                    objVal = this.infrastructure.BaseShopManager.ConvertToSystemType(reader["TagProperty_Value"], type);
                                    valueExistsInDB = true;
                                }
                                else
                                {
                                    // The property's own default is used only when no template
                                    // default exists. For example, an unsupported row with a
                                    // stored "10" still ends up with a default.
                                    defValue = this.infrastructure.BaseShopManager.ConvertToSystemType(reader["TagProperty_DefaultValue"], type);

                                    if (defBaseDefValue != null)
                                    {
                                        defValue = defBaseDefValue;
                                    }
                                    objVal = defValue;
                                }
                                // Only values that came from the database are checked against the
                                // template's possible values. A value outside the list is replaced
                                // by the template default, or by null when there is no template
                                // default.
                                if (valueExistsInDB && reader.FieldCount > 6)
                                {
                                    string strPossibleValues = this.infrastructure.BaseShopManager.ConvertToSystemType(reader["DefValueForTemplate_strPossibleValues"], typeof(string)) as string;
                                    if (!string.IsNullOrEmpty(strPossibleValues))
                                    {
                                        bool isOK = TagProperties.IsPossibleValue(strPossibleValues, objVal, type);
                                        if (!isOK)
                                            objVal = defValue;
                                    }
                                }


                                // Removing before adding lets a later row with the same key
                                // replace the earlier one instead of throwing from Add.
                                if (HT.Contains(sName))
                                    HT.Remove(sName);
                                HT.Add(sName, objVal);
                            }
                            catch (Exception exc)
                            {
                                if(infrastructure != null) infrastructure.SetLastError(exc, string.Format("Read Config Param {0}", sName));
                            }

                        }
                    
                }
            }
            catch (Exception exc)
            {
                if (infrastructure != null)infrastructure.SetLastError(exc);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return HT;
        }

        /// <summary>
        /// Vrati nazvy konfiguracnich hodnot (tag.vlastnost) pro profil a sadu sablon
        /// </summary>
        /// <param name="IDProfile"></param>
        /// <param name="IDTemplateSet"></param>
        /// <returns>Seznam nazvu konfiguracnich hodnot</returns>
        public List<string> GetConfigNames(Int32 IDProfile, Int32 IDTemplateSet)
        {
            // Uses the same procedure as LoadConfigValues but keeps only names, in the dotted
            // lowercase form "tag.property", unlike the undotted keys of the value tables.
            // Duplicate rows give duplicate names.
            List<string> names = new List<string>();

            System.Data.Common.DbDataReader reader = null;
            try
            {
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@intIDProfile", System.Data.DbType.Int32);
                param[0].Value = IDProfile;
                param[1] = new SqlParameter("@intIDTemplateSet", System.Data.DbType.Int32);
                param[1].Value = IDTemplateSet;
                using (reader = this.infrastructure.DBEngine.ExecuteReader(CommandType.StoredProcedure, "sp_read_ConfigValues", param))
                {

                        while (reader.Read())
                        {
                            string sName = string.Empty;
                            try
                            {
                                sName = Convert.ToString(reader["Tag_Name"]) + "." + Convert.ToString(reader["TagProperty_Name"]);
                                sName = sName.ToLower();
                                names.Add(sName);
                            }
                            catch (Exception exc)
                            {
                                if (infrastructure != null) infrastructure.SetLastError(exc, string.Format("Read Config Param {0}", sName));
                            }

                        }
                    
                }
            }
            catch (Exception exc)
            {
                if (infrastructure != null) infrastructure.SetLastError(exc);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return names;
        }

        /// <summary>
        /// Vytahne hodlnotu z Inshop config
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private object GetConfigValue(InShopModuleParametersTable parameters)
        {
            // Both Config and Property must be non-empty; otherwise the result is null. A string
            // array result is joined with ";", so {"a","b"} becomes "a;b".
            object retVal = null;

            string config = (string)parameters.GetValue("Config", typeof(string), string.Empty);
            string property = (string)parameters.GetValue("Property", typeof(string), string.Empty);
            if (!string.IsNullOrEmpty(config) && !string.IsNullOrEmpty(property))
            {
                retVal = this.GetConfigValue(config, property);
                if (retVal != null && retVal is string[])
                {
                    retVal = string.Join(";", (string[])retVal);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Vytahne hodnotu z Inshop config; podporuje atributy Config a Property
        /// i atribut config ve tvaru config.property
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private object GetConfig(InShopModuleParametersTable parameters)
        {
            // Separate Config and Property attributes win. Without them, "config" is read as a
            // single "config.property" text, for example "Basket.ShowTax". In that form a missing
            // property part throws EAttributesMissing, and the exception is not caught here.
            object retVal = null;

            string config = (string)parameters.GetValue("Config", typeof(string), string.Empty);
            string property = (string)parameters.GetValue("Property", typeof(string), string.Empty);

            if (!string.IsNullOrEmpty(config) && !string.IsNullOrEmpty(property))
            {
                retVal = this.GetConfigValue(config, property);
                if (retVal != null && retVal is string[])
                {
                    retVal = string.Join(";", (string[])retVal);
                }
                return retVal;
            }


            config = (string)parameters.GetValue("config", "parameter", typeof(string), string.Empty);
            if (!string.IsNullOrEmpty(config))
            {
                retVal = this.GetConfigValue(config);
                if (retVal != null && retVal is string[])
                {
                    retVal = string.Join(";", (string[])retVal);
                }
            }

            return retVal;
        }

        private object GetWebConfig(InShopModuleParametersTable parameters)
        {
            object retVal = null;
            if (parameters.IsDefined("Config", string.Empty) && parameters.IsDefined("Property", string.Empty))
            {
                string config = parameters["Config"].ToString();
                string property = parameters["Property"].ToString();

                // The config name gets the "WebConfig." prefix, so Config "Foo" with Property
                // "Bar" is looked up under the lowercase key "webconfig.foobar".
                retVal = this.GetConfigValue(@"WebConfig." + config, property);
                if (retVal != null && retVal is string[])
                {
                    retVal = string.Join(";", (string[])retVal);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Vytahne hodnotu z configu zadanou ve tvaru config.property
        /// </summary>
        /// <param name="configProperty"></param>
        /// <returns></returns>
        public object GetConfigValue(string configProperty)
        {
            string config;
            string property = null;
            // The first part becomes the config name and the second part, if present, the
            // property. An empty or missing property throws before any lookup.
            string[] subCfg = StaticFunctions.SplitNameValue(configProperty, '.');
            config = subCfg[0];
            if (subCfg.Length > 1) property = subCfg[1];

            if (string.IsNullOrEmpty(property))
                throw new EAttributesMissing("Attribute Config must contain property");

            return GetConfigValue(config, property);
        }

        /// <summary>
        /// Vytahne hodlnotu z Inshop config
        /// </summary>
        /// <param name="config"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public object GetConfigValue(string config, string property)
        {
            // The default value is string.Empty, and the default is applied when nothing is found.
            return GetConfigValue(config, property, string.Empty);
        }

        /// <summary>
        /// Vytahne hodlnotu z Inshop config
        /// </summary>
        /// <param name="config"></param>
        /// <param name="property"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public object GetConfigValue(string config, string property, object defValue)
        {
            return GetConfigValue(config, property, defValue, true);
        }


        /// <summary>
        /// Read once per process into a static nullable field. Domain-specific lookup turns on as
        /// soon as any appSettings key starts with "fordomain[", in any letter case.
        /// </summary>
        private static bool IsConfigByDomainEnabled
        {
            get
            {
                if (!_IsConfigByDomainEnabled.HasValue) {
                    _IsConfigByDomainEnabled = getIsConfigByDomainEnabled();
                }
                return _IsConfigByDomainEnabled.Value;
            }
        }

        private static bool getIsConfigByDomainEnabled() {
            string[] allKeys = System.Web.Configuration.WebConfigurationManager.AppSettings.AllKeys;
            foreach (string key in allKeys) {
                if (key.ToLower().StartsWith("fordomain["))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches keys that start with "fordomain[" and end with ":" followed by config, ".", and
        /// property, ignoring case. For example, "ForDomain[x]:Basket.ShowTax" matches config
        /// "Basket" with property "ShowTax".
        /// </summary>
        private bool ExistsConfigValueForAnyDomain(string config, string property) {
            string[] allKeys = System.Web.Configuration.WebConfigurationManager.AppSettings.AllKeys;
            foreach (string key in allKeys)
            {
                if (key.ToLower().StartsWith("fordomain["))
                if (key.ToLower().EndsWith(":" + config.ToLower() + "." + property.ToLower()))
                    return true;                
            }

            return false;
        }

        /// <summary>
        /// The lookup tries sources in order, and the first hit wins: the domain value, the
        /// language table, the main table, and finally the tag. A key in the main table is returned
        /// even if its value is null. A miss there returns defValue only when useDefValue is true.
        /// </summary>
        private object GetConfigValue(string config, string property, object defValue, bool useDefValue)
        {

            Tag cfgTag = null;

            if (LayoutModule.IsConfigByDomainEnabled)
            {
                object retValByDomain = this.GetConfigValueForDomain(config, property, defValue);

                // During precompilation, a tag whose config has any domain-specific key is marked
                // not precompilable, because its value depends on the requesting domain. A fresh
                // result object replaces any earlier one on each call.
                if (infrastructure != null && infrastructure.BaseShopManager.Precompilling)
                {
                    infrastructure.BaseShopManager.TagPrecompilationResult = new InShopTagPrecompilationResult();

                    if (this.ExistsConfigValueForAnyDomain(config, property))
                        infrastructure.BaseShopManager.TagPrecompilationResult.IsPrecompilable = false;
                    else
                        infrastructure.BaseShopManager.TagPrecompilationResult.IsPrecompilable = true;
                }

                // A null domain value means no domain override, so the search continues in the
                // tables below.
                if (retValByDomain != null)
                    return retValByDomain;
            }
            

            // Language-specific values are consulted only when an active language exists, and they
            // override entries in the main table.
            if (Core.ActiveLanguage != null)
            {
                Hashtable HTLang = this.getCfgLangTable();
                if (HTLang != null)
                {
                    // Table keys are config followed by property, in lowercase with no separator,
                    // so ("Basket", "ShowTax") is looked up as "basketshowtax".
                    string strProperty = (config + property).ToLower();
                    if (HTLang.Contains(strProperty))
                        return HTLang[strProperty];
                }
            }

            Hashtable HT = this.getCfgTable();
            if (HT != null)
            {
                string strProperty = (config + property).ToLower();
                if (HT.Contains(strProperty))
                {
                    object value = HT[strProperty];
                    return value;
                }
               else if(useDefValue) return defValue;
               else return null;
            }
            else
            {
                // Used only when there is no main table. Errors while fetching the tag are
                // swallowed, and a missing tag returns defValue whatever useDefValue is.
                try
                {
                    cfgTag = this.GetTag(config);
                }
                catch
                {
                }
                if (cfgTag != null)
                {
                    object retVal = this.GetConfigValue(cfgTag, property, useDefValue);

                    return retVal;
                }
                else
                    return defValue;
            }
        }
        #endregion
    }
}
