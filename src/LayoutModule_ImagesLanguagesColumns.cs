/*
 * Supplies the layout module's helpers for localized texts, schema images, language selectors and
 * page column visibility. Texts come from a texts table held in an instance field, which is
 * refreshed from the shop manager's cache when the active language or profile changes, or they
 * come straight from the page cache. Images are gathered into a per-schema-and-language table
 * keyed by lowercased identifier name and stored in the shared cache under the hash of a
 * schema/language key string. Language helpers turn profile languages into list items and render
 * them as radio buttons, a drop-down or links that trigger the DoChangeLanguage action. Column
 * helpers combine the active skin's layout with a configuration value chosen by page type.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.Configuration;
using System.Collections.Concurrent;
using System.Xml.Serialization;

using Quaretix.InShop.Misc.General;
using Quaretix.InShop.Misc.Cache;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.Modules;
using static Quaretix.InShop.Misc.General.StaticFunctions;
using static Quaretix.InShop.Misc.General.StringUtils;

namespace Quaretix.InShop.LayoutModule
{
    public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
    {
        /// <summary>
        /// Looks up a text by identifier in the texts table kept in _textsTable, loading it from
        /// the shared cache under textsKey's hash only when no table is held yet or the active
        /// language or profile has changed. A later call with a different textsKey but the same
        /// language and profile therefore reuses the table already held. Returns null when there is
        /// no shop manager, no table or no entry.
        /// </summary>
        private string LoadTextFromMemoryCache(string textsKey, string txtIdentifier)
        {
            string result = null;
            if (infrastructure.BaseShopManager != null)
            {
                // A null or empty identifier is looked up under the empty string, and any other
                // identifier is lowercased, so lookups ignore case as long as the table keys are
                // lowercase.
                string firstKeyValue = (!String.IsNullOrEmpty(txtIdentifier)) ? txtIdentifier.ToLower() : String.Empty;
                InShopTextsTable texts = _textsTable;
                // The language and profile IDs remembered with the table decide whether it is
                // stale; the cache is not consulted again while both still match.
                if (texts == null || _TextsForLang != infrastructure.BaseShopManager.ActualLanguageID || _TextsForProfile != infrastructure.BaseShopManager.ActualProfileID)
                {
                    _textsTable = (InShopTextsTable)infrastructure.BaseShopManager.LoadDataFromCache(typeof(InShopTextsTable), textsKey.GetHashCode());
                    texts = _textsTable;
                    // These fields are updated even when the cache returned null, so the same
                    // language and profile will retry the load only while the table stays null.
                    _TextsForLang = infrastructure.BaseShopManager.ActualLanguageID;
                    _TextsForProfile = infrastructure.BaseShopManager.ActualProfileID;
                }
                if (texts != null && texts.Contains(firstKeyValue))
                    result = Convert.ToString(texts[firstKeyValue]);
            }
            else return null;

            return result;
        }

        /// <summary>
        /// Checks three sources in order: the held field, the page cache under the lowercased key,
        /// then the shared cache under the key's hash. Returns true only for a table that has at
        /// least one entry. A table found here is not stored in _textsTable.
        /// </summary>
        private bool IsTextTableLoaded(string textsKey)
        {
            if (infrastructure.BaseShopManager != null)
            {
                InShopTextsTable texts = _textsTable;
                if (texts == null)
                    texts = (InShopTextsTable)infrastructure.BaseShopManager.LoadDataFromPageCache(textsKey.ToLower());
                if (texts == null)
                    texts = (InShopTextsTable)infrastructure.BaseShopManager.LoadDataFromCache(typeof(InShopTextsTable), textsKey.GetHashCode());
                return (texts != null && texts.Count > 0);
            }
            else return false;
        }

        /// <summary>
        /// Reads the texts table from the page cache under the lowercased textsKey on every call,
        /// with no reuse through the instance field. Returns null when the shop manager, the table
        /// or the entry is missing.
        /// </summary>
        private string LoadTextFromPageCache(string textsKey, string txtIdentifier)
        {
            string result = null;
            if (infrastructure.BaseShopManager != null)
            {
                string firstKeyValue = (!String.IsNullOrEmpty(txtIdentifier)) ? txtIdentifier.ToLower() : String.Empty;
                InShopTextsTable texts = (InShopTextsTable)infrastructure.BaseShopManager.LoadDataFromPageCache(textsKey.ToLower());
                if (texts != null && texts.Contains(firstKeyValue))
                    result = Convert.ToString(texts[firstKeyValue]);
            }
            else return null;

            return result;
        }

        /// <summary>
        /// Builds the image identifier collection for the schema, limited to the current language
        /// through the DynamicSql flag. On an exception it records the error and returns null.
        /// </summary>
        private ImageIdentifierForSchemaCollection GetSelectedImageIdentifiers(Schema schema)
        {
            ImageIdentifierForSchemaCollection usages = null;
            try
            {
                usages = new ImageIdentifierForSchemaCollection(infrastructure.BusinessCore, "ImageIdentifierForSchemaCollection", schema);
                usages.DynamicSql.ForCurrentLang = true;
            }
            catch (Exception e)
            {
                infrastructure.SetLastError(e);
            }
            return usages;
        }

        /// <summary>
        /// Uses the infrastructure's shop manager and never forces a reload, so an already cached
        /// table is left as it is.
        /// </summary>
        public void SaveImagesToCache(Schema schema, Language language)
        {
            SaveImagesToCache(schema, language, infrastructure.BaseShopManager, false);
        }

        /// <summary>
        /// Builds the image table for a schema and language once and caches it, unless reload
        /// forces a rebuild. For example, schema 3 with language 2 gives the key
        /// "SchemaID_3_&amp;_LanguageID_2", and its hash is the cache key. A reader must build the
        /// same string to find the table.
        /// </summary>
        public void SaveImagesToCache(Schema schema, Language language, IBaseShopManager shopManager, bool reload)
        {
            try
            {
                string iKey = string.Format("SchemaID_{0}_&_LanguageID_{1}", schema.IDSchema.ToString(), language.IDLanguage.ToString());

                InShopImagesTable imagesInfo = null;
                imagesInfo = (InShopImagesTable)shopManager.LoadDataFromCache(typeof(InShopImagesTable), iKey.GetHashCode());
                if (imagesInfo == null || reload)
                {
                    imagesInfo = new InShopImagesTable();

                    ImageIdentifierForSchemaCollection usages = GetSelectedImageIdentifiers(schema);
                    // On reload, caching is turned off on the collection and it is refreshed, so
                    // the rebuilt table reflects current data rather than cached rows.
                    if (reload)
                        usages.CacheEnabled = false;
                    if (reload)
                        usages.Refresh();

                    ImageIdentifier ii;
                    Image image;
                    string key;
                    for (int i = 0; i < usages.Count; i++)
                    {
                        ii = usages[i];
                        // Caching is also switched off on each identifier's image usages during a
                        // reload.
                        if (reload)
                            ii.ImageUsages.CacheEnabled = false;
                        key = ii.Name.ToLower();
                        // A selected image takes priority over the default image. An identifier
                        // that has neither is left out of the table.
                        image = (ii.SelectedImage != null) ? ii.SelectedImage : ii.DefaultImage;

                        if (image != null)
                        {
                            ImageInfo usageInfo = new ImageInfo(GetImagePath(image), image.Height, image.Width);
                            // Names are compared after lowercasing, so if "Logo" and "LOGO" both
                            // occur, the first one wins.
                            if (!imagesInfo.Contains(key))
                                imagesInfo.Add(key, usageInfo);
                        }
                    }

                    // The table is saved even when it is empty, so later calls without reload skip
                    // the rebuild.
                    shopManager.SaveDataToCache(iKey.GetHashCode(), imagesInfo);
                }
            }
            catch (Exception e)
            {
                // Errors are reported through the infrastructure when there is one, and otherwise
                // through the shop manager that was passed in.
                if (infrastructure != null)
                    infrastructure.SetLastError(e);
                else
                    shopManager.SetLastError(e);
            }
        }

        /// <summary>
        /// Returns the cached ImageInfo for an identifier, using the same lowercasing as the save
        /// step. A missing table, a missing key or any exception all yield a new empty ImageInfo,
        /// so callers always get an object back.
        /// </summary>
        private ImageInfo LoadImageInfoFromCache(string imagesKey, string imageIdentifier)
        {
            ImageInfo result;
            try
            {
                string firstKeyValue = (!String.IsNullOrEmpty(imageIdentifier)) ? imageIdentifier.ToLower() : String.Empty;
                InShopImagesTable imagesInfo = (InShopImagesTable)infrastructure.BaseShopManager.LoadDataFromCache(typeof(InShopImagesTable),
                    imagesKey.GetHashCode());
                if (imagesInfo != null && imagesInfo.Contains(firstKeyValue))
                {
                    result = (ImageInfo)imagesInfo[firstKeyValue];
                }
                else
                {
                    result = new ImageInfo();
                }
            }
            catch (Exception)
            {
                //cache nemuze vratit data, data se musi nacist jinak
                result = new ImageInfo();
            }

            return result;
        }

        /// <summary>
        /// Resolves the identifier name to its record, then loads the usage condition for that
        /// schema, language and identifier ID. On failure it returns null, and the error is
        /// recorded only when a shop manager exists.
        /// </summary>
        private ImageUsageCondition GetImageUsageCondition(string strImageIdent, Schema schema, Language language)
        {
            ImageUsageCondition rsImageUsage = null;
            try
            {
                ImageIdentifier imageIdentifier = new ImageIdentifier(infrastructure.BusinessCore, strImageIdent);
                rsImageUsage = new ImageUsageCondition(infrastructure.BusinessCore, schema.IDSchema, language.IDLanguage, imageIdentifier.IDImageIdentifier);
            }
            catch (Exception e)
            {
                if (infrastructure.BaseShopManager != null)
                    infrastructure.BaseShopManager.SetLastError(e);
            }

            return rsImageUsage;
        }

        /// <summary>
        /// Zajisti ziskani skutecnych dat z image, pokud neni nastaveny pouzita se dal prioritou
        /// --> Vybrane schema, vybrany jazyk
        /// --> Vybrane schema, defaultni jazyk
        /// --> Defaultni schema, vybrany jazyk
        /// </summary>
        /// <param name="strImageIdentifier"></param>
        /// <param name="inheritance"></param>
        /// <returns></returns>
        public Image GetImageFromDB(string strImageIdentifier, EnumImageInheritance inheritance)
        {
            // The exact pair of active schema and active language is tried first, and inheritance
            // chooses the fallbacks. For example, with selected schema 5, language 2, default
            // schema 1 and default language 1, LANGUAGESCHEMA tries (5,2), (5,1), (1,2) and then
            // (1,1).
            Image image = null;
            int selectedSchema = 0;
            int defaultSchema = 0;
            int selectedLang = 0;
            int defaultLang = 0;

            // Without an active skin, or without a default skin, the schema ID stays 0.
            Skin skin = Core.ActiveSkin as Skin;
            if (skin != null)
                selectedSchema = skin.IDSchema;

            Skin defaultSkin = GetDefaultSkin(Core.ActiveProfile as Profile);
            if (defaultSkin != null)
                defaultSchema = defaultSkin.IDSchema;


            selectedLang = Core.ActiveLanguage.IDLanguage;
            defaultLang = Core.GetDefaultLanguageID();

            ImageIdentifier imageIdentifier = new ImageIdentifier(infrastructure.BusinessCore, strImageIdentifier);

            // The exact lookup is skipped unless both the selected schema and the selected
            // language are positive.
            if (selectedLang > 0 && selectedSchema > 0)
            {
                image = imageIdentifier.ImageUsages.GetImageBySchemaAndLang(selectedSchema, selectedLang);
            }

            if (image == null)
            {
                // LANGUAGE falls back to the default language within the selected schema, and
                // SCHEMA falls back to the default schema with the selected language. Any other
                // inheritance value leaves the result null.
                switch (inheritance)
                {
                    case EnumImageInheritance.LANGUAGE:
                        image = imageIdentifier.ImageUsages.GetImageBySchemaAndLang(selectedSchema, defaultLang);
                        break;

                    case EnumImageInheritance.SCHEMA:
                        image = imageIdentifier.ImageUsages.GetImageBySchemaAndLang(defaultSchema, selectedLang);
                        break;

                    case EnumImageInheritance.LANGUAGESCHEMA:
                        image = imageIdentifier.ImageUsages.GetImageBySchemaAndLang(selectedSchema, defaultLang);
                        if (image == null)
                            image = imageIdentifier.ImageUsages.GetImageBySchemaAndLang(defaultSchema, selectedLang);
                        if (image == null)
                            image = imageIdentifier.ImageUsages.GetImageBySchemaAndLang(defaultSchema, defaultLang);
                        break;
                }
            }

            return image;
        }

        /// <summary>
        /// Uses the business core's active language.
        /// </summary>
        public Image GetImageForSchema(string strImageIdentifier, Schema schema)
        {
            return GetImageForSchema(strImageIdentifier, schema, infrastructure.BusinessCore.ActiveLanguage);
        }

        /// <summary>
        /// Returns null when the usage condition could not be built.
        /// </summary>
        public Image GetImageForSchema(string strImageIdentifier, Schema schema, Language language)
        {
            Image image = null;
            ImageUsageCondition rsImageUsage = GetImageUsageCondition(strImageIdentifier, schema, language);
            if (rsImageUsage != null)
            {
                image = rsImageUsage.Image;
            }

            return image;
        }

        public string GetImagePath(Image image)
        {
            string result;

            if (!image.Path.Trim().StartsWith("http://") && !image.Path.Trim().StartsWith("https://"))
            {
                string absPath;
                if (image.Schema != null)
                    absPath = UrlPath.Combine("~/layout/schemata", image.Schema.Directory, "images");
                else
                    absPath = UrlPath.Combine("~/layout/schemata", "images");


                // A path that UrlPath does not treat as relative is returned unchanged.
                if (UrlPath.IsRelativeUrl(image.Path))
                    result = UrlPath.Combine(absPath, image.Path);
                else
                    result = image.Path;
            }
            else
                result = image.Path;
            

            return result;
        }      

        /// <summary>
        /// Each item's value is the language ID as a string, which the selectors later match
        /// against ActualLanguageID. The item text here is the language name.
        /// </summary>
        private IEnumerable GetLanguageNameItems(ProfileLanguageCollection profileLanguages)
        {
            ListItemCollection items = new ListItemCollection();
            for (int c = 0; c < profileLanguages.Count; c++)
            {
                items.Add(new ListItem(profileLanguages[c].Language.Name, profileLanguages[c].Language.IDLanguage.ToString()));
            }

            return items;
        }

        /// <summary>
        /// The item text is rendered img HTML, so the control that shows it must not encode it.
        /// </summary>
        private IEnumerable GetLanguageFlagsItems(ProfileLanguageCollection profileLanguages)
        {
            ListItemCollection items = new ListItemCollection();
            for (int c = 0; c < profileLanguages.Count; c++)
            {
                items.Add(new ListItem(GetLanguageImageLink(profileLanguages[c]), profileLanguages[c].Language.IDLanguage.ToString()));
            }

            return items;
        }

        /// <summary>
        /// The flag and the language code are joined with a non-breaking space entity.
        /// </summary>
        private IEnumerable GetLanguageFlagsWithCodeItems(ProfileLanguageCollection profileLanguages)
        {
            ListItemCollection items = new ListItemCollection();
            string text = String.Empty;
            for (int c = 0; c < profileLanguages.Count; c++)
            {
                text = String.Format("{0}&nbsp;{1}", GetLanguageImageLink(profileLanguages[c]), GetLanguageCode(profileLanguages[c]));
                items.Add(new ListItem(text, profileLanguages[c].Language.IDLanguage.ToString()));
            }

            return items;
        }

        /// <summary>
        /// The flag and the language name are joined with a non-breaking space entity.
        /// </summary>
        private IEnumerable GetLanguageFlagsWithNameItems(ProfileLanguageCollection profileLanguages)
        {
            ListItemCollection items = new ListItemCollection();
            string text = String.Empty;
            for (int c = 0; c < profileLanguages.Count; c++)
            {
                text = String.Format("{0}&nbsp;{1}", GetLanguageImageLink(profileLanguages[c]), profileLanguages[c].Language.Name);
                items.Add(new ListItem(text, profileLanguages[c].Language.IDLanguage.ToString()));
            }

            return items;
        }

        /// <summary>
        /// The text is the language code alone.
        /// </summary>
        private IEnumerable GetLanguageCodeItems(ProfileLanguageCollection profileLanguages)
        {
            ListItemCollection items = new ListItemCollection();
            string text = String.Empty;
            for (int c = 0; c < profileLanguages.Count; c++)
            {
                items.Add(new ListItem(GetLanguageCode(profileLanguages[c]), profileLanguages[c].Language.IDLanguage.ToString()));
            }

            return items;
        }

        /// <summary>
        /// The language code is the ExternalID of the language's ISObject.
        /// </summary>
        private string GetLanguageCode(ProfileLanguage profileLanguage)
        {
            return profileLanguage.Language.ISObject.ExternalID;
        }

        /// <summary>
        /// A flag file set on the profile language is taken from layout/img/flags. Otherwise a PNG
        /// named after the language's UniqueID is taken from images/flags. In both cases the alt
        /// text is the language code.
        /// </summary>
        private string GetLanguageImageLink(ProfileLanguage profileLanguage)
        {
            string result = String.Empty;

            if (!String.IsNullOrEmpty(profileLanguage.FlagImage))
            {
                HtmlImage img = new HtmlImage();
                img.Src = UrlPath.Combine("~/layout/img/flags", profileLanguage.FlagImage);
                img.Alt = GetLanguageCode(profileLanguage);
                img.Border = 0;

                result = StaticFunctions.RenderControl(img);
            }

            else
            {
                HtmlImage img = new HtmlImage();
                img.Src = UrlPath.Combine("~/images/flags", profileLanguage.Language.UniqueID + ".png");
                img.Alt = GetLanguageCode(profileLanguage);
                img.Border = 0;

                result = StaticFunctions.RenderControl(img);
            }

            return result;
        }

        private string GetRadioButtonLanguageSelect(ListItemCollection items, InShopModuleParametersTable parameters)
        {
            MyRadioButtonList rbl = new MyRadioButtonList();
            rbl.ID = "LangID";
            // A ShowMode value ending in "horizontal", in any letter case, lays the items out
            // horizontally; any other value lays them out vertically.
            rbl.RepeatDirection = ((string)parameters["ShowMode"]).EndsWith("horizontal", StringComparison.OrdinalIgnoreCase)
              ? RepeatDirection.Horizontal : RepeatDirection.Vertical;
            rbl.DataSource = items;
            // "text" and "value" are the ListItem properties that the data binding reads.
            rbl.DataTextField = "text";
            rbl.DataValueField = "value";
            rbl.DataBind();
            // When no item matches the active language, FindByValue returns null, IndexOf gives -1
            // and no item is selected.
            rbl.SelectedIndex = rbl.Items.IndexOf(rbl.Items.FindByValue(infrastructure.BaseShopManager.ActualLanguageID.ToString()));

            string action = "Action=DoChangeLanguage";
            for (int r = 0; r < rbl.Items.Count; r++)
            {
                // Each item gets a postback reference that carries the DoChangeLanguage action
                // argument.
                rbl.Items[r].Attributes.Add("onchange", infrastructure.BaseShopManager.Page.ClientScript.GetPostBackEventReference(rbl, action));
            }

            return StaticFunctions.RenderControl(rbl);
        }

        /// <summary>
        /// Renders the items as a drop-down named LangID. It preselects the active language and
        /// posts back DoChangeLanguage whenever the choice changes.
        /// </summary>
        private string GetComboLanguageSelect(ListItemCollection items, InShopModuleParametersTable parameters)
        {
            DropDownList ddl = new DropDownList();
            ddl.ID = "LangID";
            ddl.DataSource = items;
            ddl.DataTextField = "text";
            ddl.DataValueField = "value";
            ddl.DataBind();
            ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByValue(infrastructure.BaseShopManager.ActualLanguageID.ToString()));

            string action = "Action=DoChangeLanguage";
            ddl.Attributes.Add("onchange", infrastructure.BaseShopManager.Page.ClientScript.GetPostBackEventReference(ddl, action));

            return StaticFunctions.RenderControl(ddl);
        }

        /// <summary>
        /// Renders one link per language to shop.aspx with action=DoChangeLanguage and the item's
        /// LangID. In horizontal mode a span sits inside each link, and links are separated by
        /// &amp;nbsp;. In vertical mode each link sits inside its own div.
        /// </summary>
        private string GetLanguageLinks(ListItemCollection items, InShopModuleParametersTable parameters)
        {
            StringBuilder result = new StringBuilder();
            string selectedClass = (string)parameters["SelectedLangClass"];
            bool showModeHorizontal = ((string)parameters["ShowMode"]).EndsWith("horizontal", StringComparison.OrdinalIgnoreCase);

            string containerTagHTML = showModeHorizontal ? "span" : "div";
            HtmlGenericControl container = null;
            HtmlGenericControl aLink = null;

            foreach (ListItem item in items)
            {
                aLink = new HtmlGenericControl("a");
                aLink.Attributes.Add("href", String.Format("scripts/shop.aspx?action=DoChangeLanguage&LangID={0}", item.Value));

                container = new HtmlGenericControl(containerTagHTML);
                // Item values are language ID strings, so they parse to ints. The container of the
                // active language gets the SelectedLangClass class.
                if (Convert.ToInt32(item.Value) == infrastructure.BaseShopManager.ActualLanguageID)
                    container.Attributes.Add("class", selectedClass);

                if (showModeHorizontal)
                {
                    if (result.Length > 0)
                        result.Append("&nbsp;");
                    container.InnerHtml = item.Text;
                    aLink.Controls.Add(container);
                    result.Append(StaticFunctions.RenderControl(aLink));
                }
                else
                {
                    aLink.InnerHtml = item.Text;
                    container.Controls.Add(aLink);
                    container.AppRelativeTemplateSourceDirectory = "~";
                    result.Append(StaticFunctions.RenderControl(container));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns true only for the three layouts that have a footer. Unlike the side columns, the
        /// footer is not filtered by the page-type configuration.
        /// </summary>
        private bool FooterColumnEnabled(InShopModuleParametersTable parameters)
        {
            bool result = false;
            switch ((infrastructure.BusinessCore.ActiveSkin as Skin).Schema.SelectedLayout)
            {
                case Layout.H_3COL_F:
                case Layout.H_LEVY_HLAVNI_F:
                case Layout.H_HLAVNI_PRAVY_F:
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// First requires a layout that has a left column, then lets the page-type configuration
        /// switch it off.
        /// </summary>
        private bool LeftColumnEnabled(InShopModuleParametersTable parameters)
        {
            bool result = false;
            Layout l = (infrastructure.BusinessCore.ActiveSkin as Skin).Schema.SelectedLayout;
            switch (l)
            {
                case Layout.H_3COL_F:
                case Layout.H_LEVY_HLAVNI_PRAVY:
                case Layout.H_LEVY_HLAVNI_F:
                case Layout.H_LEVY_HLAVNI:
                    result = true;
                    break;
            }

            // The configuration is read only when the layout has the column, so it can hide a
            // column but never add one the layout lacks.
            if (result)
            {
                string config = GetPageTypeConfig();
                result = ShowColumnEnabled(config, "left", result);
            }

            return result;
        }

        /// <summary>
        /// Same scheme as the left column, using the layouts that have a right column.
        /// </summary>
        private bool RightColumnEnabled(InShopModuleParametersTable parameters)
        {
            bool result = false;
            Layout l = (infrastructure.BusinessCore.ActiveSkin as Skin).Schema.SelectedLayout;
            switch (l)
            {
                case Layout.H_3COL_F:
                case Layout.H_HLAVNI_PRAVY:
                case Layout.H_HLAVNI_PRAVY_F:
                case Layout.H_LEVY_HLAVNI_PRAVY:
                    result = true;
                    break;
            }

            if (result)
            {
                string config = GetPageTypeConfig();
                result = ShowColumnEnabled(config, "right", result);
            }

            return result;
        }

        /// <summary>
        /// Emits a style block at most once per class name for each module instance. It returns an
        /// empty string when there is no style, when the page cache sets InlineStyleSuppressed, or
        /// when the class was already emitted. A missing class name is generated from the style
        /// text.
        /// </summary>
        private string GetInlineStyle(InShopModuleParametersTable parameters)
        {
            string className = parameters.GetValue("class", String.Empty);
            string styleAttr = parameters.GetValue("style", String.Empty);
            if (String.IsNullOrEmpty(styleAttr))
                return String.Empty;

            if (String.IsNullOrEmpty(className))
            {
                // connection to register inline style
                className = getInlineStyleClassName(styleAttr);
            }

            bool inlineStyleSuppressed = StaticFunctions.ConvertToBool(infrastructure.BaseShopManager.LoadDataFromPageCache("InlineStyleSuppressed"), false);
            if (inlineStyleSuppressed)
            {
                return String.Empty;
            }

            // The set is created on first use and remembers the class names whose style has
            // already been written.
            if (_registeredInlineStyles == null)
            {
                _registeredInlineStyles = new HashSet<string>();
                _registeredInlineStyles.Add(className);
            }
            else
            {
                if (!_registeredInlineStyles.Contains(className))
                    _registeredInlineStyles.Add(className);
                else
                    return String.Empty;
            }

            string cspNonce = infrastructure.BaseShopManager.CSPNonce;
            // When the tag output can be cached, the nonce becomes a server tag placeholder and
            // post-processing is flagged. Each response then gets its own nonce instead of the one
            // cached with the markup.
            if (infrastructure.BaseShopManager.TagCachingContext != null && infrastructure.BaseShopManager.TagCachingContext.IsCachingPossible)
            {
                cspNonce = "<shop:GetValue PropertyName=\"CSPNonce\" runat=server />";
                infrastructure.BaseShopManager.TagCachingContext.PostProcessingRequired = true;
            }

            // The placeholders use {: and :} as delimiters, so the literal braces of the CSS rule
            // are not treated as placeholders. For example, class "x1" with style "color:red"
            // yields a style element containing ".x1 { color:red }".
            string template = "<style nonce=\"{:cspnonce:}\">.{:classname:} { {:styleattr:} }</style>";
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("cspnonce", cspNonce);
            args.Add("classname", className);
            args.Add("styleattr", styleAttr);
            string result = StringUtils.Format(template, "{:", ":}", args, false);
            return result;
        }

        /// <summary>
        /// Answers a column query named by the property parameter. "vcount" counts the main column
        /// plus each enabled side column; for example, H_3COL_F with no configuration restriction
        /// gives 3. An empty or unknown property yields true.
        /// </summary>
        private object ColumnEnabled(InShopModuleParametersTable parameters)
        {
            string property = (string)parameters.GetValue("property", typeof(string), String.Empty);
            switch (property.ToLower())
            {
                case "left":
                    return LeftColumnEnabled(parameters);
                case "right":
                    return RightColumnEnabled(parameters);
                case "footer":
                    return FooterColumnEnabled(parameters);
                case "vcount":
                    int count = 1;
                    if (RightColumnEnabled(parameters))
                        count++;
                    if (LeftColumnEnabled(parameters))
                        count++;
                    return count;
                default: // default je true
                    return true;
            }
        }

        /// <summary>
        /// Maps a layout configuration value to the visibility of one column. "onlyleft" with
        /// "left" gives true and with "right" gives false. "none" gives false and "twocolumns"
        /// gives true. Any other value keeps defaultValue. Letter case is ignored.
        /// </summary>
        private bool ShowColumnEnabled(string configValue, string column, bool defaultValue)
        {
            bool result = defaultValue;
            switch (configValue.ToLower())
            {
                case "onlyleft":
                    result = column.ToLower() == "left";
                    break;
                case "onlyright":
                    result = column.ToLower() == "right";
                    break;
                case "none":
                    result = false;
                    break;
                case "twocolumns":
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Chooses which CustomizeLayout setting applies to the current page. The welcome page uses
        /// TitlePageLayout. Catalogue pages that are not product-detail pages use CatalogueLayout.
        /// Product-detail pages use ProductDetailLayout, and every other page uses
        /// OtherPagesLayout. Identifiers are compared with case sensitivity.
        /// </summary>
        private string GetPageTypeConfig()
        {
            string result = String.Empty;

            if (infrastructure.BaseShopManager.ActualPageIdentifier == "welcome")
                result = (string)infrastructure.BaseShopManager.GetConfigValue("CustomizeLayout", "TitlePageLayout", typeof(string), String.Empty);
            else
            if (Array.IndexOf(catalogueIdents, infrastructure.BaseShopManager.ActualPageIdentifier) > -1 && Array.IndexOf(productsDetailIdents, infrastructure.BaseShopManager.ActualPageIdentifier) < 0)
                result = (string)infrastructure.BaseShopManager.GetConfigValue("CustomizeLayout", "CatalogueLayout", typeof(string), String.Empty);
            else
            if (Array.IndexOf(productsDetailIdents, infrastructure.BaseShopManager.ActualPageIdentifier) > -1)
                result = (string)infrastructure.BaseShopManager.GetConfigValue("CustomizeLayout", "ProductDetailLayout", typeof(string), String.Empty);
            else
                result = (string)infrastructure.BaseShopManager.GetConfigValue("CustomizeLayout", "OtherPagesLayout", typeof(string), String.Empty);

            return result;
        }

        /// <summary>
        /// Decides visibility from a page-scope setting. "ignoretitlepage" hides the column on the
        /// welcome page. "onlycatalogue" shows it only on catalogue pages, and
        /// "onlycatalogueandtitle" also shows it on the welcome page. Any other value gives true.
        /// </summary>
        private bool ColumnEnabledByConfiguration(string layout)
        {
            bool result = true;

            switch (layout.ToLower())
            {
                case "ignoretitlepage":
                    result = !(infrastructure.BaseShopManager.ActualPageIdentifier == "welcome");
                    break;
                case "onlycatalogue":
                    result = Array.IndexOf(catalogueIdents, infrastructure.BaseShopManager.ActualPageIdentifier) > -1;
                    break;
                case "onlycatalogueandtitle":
                    result = Array.IndexOf(catalogueIdents, infrastructure.BaseShopManager.ActualPageIdentifier) > -1;
                    if (!result)
                        result = infrastructure.BaseShopManager.ActualPageIdentifier == "welcome";
                    break;
            }

            return result;
        }
             
        /// <summary>
        /// Page identifiers are matched exactly by Array.IndexOf, so their letter case matters.
        /// </summary>
        private static string[] catalogueIdents = new string[] { "productlist_catalogue", "productdetailpageable", "productdetailsimple", "productlist_pricelist", "advancedsearch" };
        private static string[] productsDetailIdents = new string[] { "productdetailsimple", "productdetailpageable", "productdetailbigpicture", "ProductQueryEmail", "SendlinkEmail","BetterPriceEmail" };

        /// <summary>
        /// Returns null for an empty name or ".". Otherwise it loads every tag group and returns
        /// the first whose name matches, ignoring case, or null when none matches.
        /// </summary>
        public TagGroups GetTagGroupsByName(string groupName)
        {
            if (String.IsNullOrEmpty(groupName) || groupName == ".")
                return null;

            TagGroupsCollection tagGroups = new TagGroupsCollection(infrastructure.BusinessCore, "TagGroupsCollection");
            for (int c = 0; c < tagGroups.Count; c++)
            {
                TagGroups tag = tagGroups[c];
                if (tag.Name.ToLower() == groupName.ToLower())
                    return tag;
            }
            return null;
        }
        /// <summary>
        /// Writes its own radio input and label for each item instead of the base markup, so item
        /// text such as flag HTML is written unencoded. Each input submits its form when changed or
        /// clicked.
        /// </summary>
        private class MyRadioButtonList : RadioButtonList
        {
            protected override void  RenderItem(ListItemType itemType, int repeatIndex, RepeatInfo repeatInfo, HtmlTextWriter writer)
            {
                string isChecked = (this.Items[repeatIndex].Selected) ? "checked" : String.Empty;
                string action = String.Empty;

                action = "onchange=\"form.submit()\" onclick=\"form.submit()\"";

                // {0} is the item index, used in both the input id and the label's for attribute.
                // {1} is the language ID and {2} the item text placed after the label. {3} is
                // "checked" or empty, and {4} holds the submit handlers.
                string result = "<input id=\"LangID_{0}\" name=\"LangID\" value=\"{1}\" {3} type=\"radio\" {4}><label for=\"LangID_{0}\"/>{2}";
                result = String.Format(result, repeatIndex,
                    this.Items[repeatIndex].Value, this.Items[repeatIndex].Text, isChecked, action);
                writer.Write(result);
            }

            protected override void CreateChildControls()
            {
                base.CreateChildControls();
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // The hidden field makes a plain form submit carry action=DoChangeLanguage
                // together with the chosen LangID.
                writer.Write("<input type=\"hidden\" name=\"action\" value=\"DoChangeLanguage\"/>");
                base.Render(writer);
            }
        }
        /// <summary>
        /// Static, so every module instance shares this lock.
        /// </summary>
        private static Quaretix.InShop.Misc.Cache.RunLock _UserTextsCSPCheckLock = new Quaretix.InShop.Misc.Cache.RunLock();

        /// <summary>
        /// Static dictionaries and flags are shared by all instances and requests, which is why the
        /// dictionary is concurrent.
        /// </summary>
        private static ConcurrentDictionary<string, FileSystemWatcher> _pathWatchers = new ConcurrentDictionary<string, FileSystemWatcher>();
        private static Quaretix.InShop.Misc.Cache.LockBool _refreshTemplatePathCacheRequired = new Quaretix.InShop.Misc.Cache.LockBool(false);
        /// <summary>
        /// Loaded lazily once per instance from a fixed template set identifier within the current
        /// user's nest. A value of 0 means it has not been loaded yet.
        /// </summary>
        public int DefaultTemplateSetID
        {
            get
            {
                if (_DefaultTemplateSetID == 0)
                {
                    TemplateSet ts = new TemplateSet(Core, "UJN9ADF9-8BA1-39B9-8182-74152B92HJ85", Core.UserSession.UserNest.IDNest, false);
                    if (ts != null)
                        _DefaultTemplateSetID = ts.IDTemplateSet;
                    else
                        _DefaultTemplateSetID = -1;
                }

                return _DefaultTemplateSetID;
            }
        }

        /// <summary>
        /// Read from the LayoutByDomain.Debug app setting on first access. The nullable field
        /// caches the value, including false.
        /// </summary>
        public bool DebugLayoutByDomain
        {
            get
            {
                if (!_DebugLayoutByDomain.HasValue)
                {
                    _DebugLayoutByDomain = this.getWebConfigValue("LayoutByDomain.Debug", false);
                }

                return _DebugLayoutByDomain.Value;
            }
        }

        /// <summary>
        /// Accepts "1" or "true" and "0" or "false", ignoring case for the words. A missing setting
        /// or any other text, for example "yes", returns defValue.
        /// </summary>
        private bool getWebConfigValue(string name, bool defValue)
        {
            object s = WebConfigurationManager.AppSettings[name];
            if (s != null)
            {
                if (s.ToString() == "1" || s.ToString().ToLower() == "true")
                    return true;
                if (s.ToString() == "0" || s.ToString().ToLower() == "false")
                    return false;
            }
            return defValue;
        }

        /// <summary>
        /// Converts the raw setting to the requested type through ConvertToSystemType. Returns null
        /// when the setting is absent.
        /// </summary>
        private object getWebConfigValue(string name, Type type)
        {
            object s = WebConfigurationManager.AppSettings[name];
            if (s != null)
            {
                return StaticFunctions.ConvertToSystemType(s, type);
            }
            return null;
        }

        /// <summary>
        /// Returns the raw setting text, or defValue when the setting is absent. An empty setting
        /// is returned as is.
        /// </summary>
        private string getWebConfigValue(string name, string defValue)
        {
            object s = WebConfigurationManager.AppSettings[name];
            if (s != null)
            {
                return s.ToString();
            }
            return defValue;
        }

    }
}
