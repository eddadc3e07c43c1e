/*
 * Tests how the layout module picks profiles, skins, template paths, schemata and column layouts,
 * and how ViewTemplate and CreatePage503 behave. Each test builds the in-memory store from Shop()
 * and opens a request for a URL, optionally with the Site file pairs and configuration key/value
 * pairs. It then either runs tag arguments and compares the printed lines, or runs a lambda
 * against the request's Module and Manager and compares the strings it collects. Several tests
 * change files in the site folder during a run, so later values in the same lambda depend on those
 * steps and, in places, on a one-second wait. CreatePage503 tests also start a local HTTP listener
 * that plays the shop's own page.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Quaretix.InShop.Modules;
using Xunit;
using TemplatePosition = Quaretix.InShop.GlobalConstants.TemplatePosition;

namespace Quaretix.InShop.LayoutModule.Tests
{
    /// <summary>Layout selection (issue 5): profiles, skins, templates, template sets, schemata, ViewTemplate, CreatePage503.</summary>
    public class LayoutTests
    {
        /// <summary>Two domains: shop-cz.example (profile 1, default, cs) and shop-en.example (profile 2, en, default level 4; with
        /// ?b2b=1 profile 3). Skin 1 (template set basic, schema blue) by default, skin 2 (modern with version 2.1 and variant dark,
        /// schema red) for profile 2 in English, for profile 3 under level 3 and for profile 1 with manufacturer 1; skins 3 and 4 are the responsive skin
        /// and its 2023 year. Levels: root 1, category 5 with only the hidden department 6, hidden department 2, department 3 with level 4.</summary>
        static Store Shop()
        {
            // Later expectations rest on these rows. Profile 4 has no ProfileLanguage rows, and
            // its DefaultLevelID points at the root level 1 of Type 3. Template 5 (news.ascx) has
            // no file in Site. Each Usage call takes id, template set, usage type, page and
            // template. So Usage(3, 1, 3, 2, 5) puts news.ascx in the LEFTBAR of the welcome page
            // for set basic, and Usage(5, 1, 3, 3, 4) puts menu.ascx in the cart page's LEFTBAR.
            return new Store()
                .Row("Language", "IDLanguage", 1, "Code", "cs", "IsDefault", true, "IDCurrency", 1).Row("Language", "IDLanguage", 2, "Code", "en", "IDCurrency", 2)
                .Row("Profile", "IDProfile", 1, "IsDefault", true).Row("Profile", "IDProfile", 2, "DefaultLevelID", 4).Row("Profile", "IDProfile", 3)
                .Row("Profile", "IDProfile", 4, "DefaultLevelID", 1)
                .Row("InputCondition", "IDInputCondition", 1, "URL", "shop-cz.example", "IDProfile", 1, "StartConditions", "page=title")
                .Row("InputCondition", "IDInputCondition", 2, "URL", "shop-en.example", "IDProfile", 2, "StartConditions", "page=title&lang=en")
                .Row("InputCondition", "IDInputCondition", 3, "URL", "shop-en.example", "URLAtributes", "b2b=1", "IDProfile", 3, "StartConditions", "page=b2b&level=3", "FilterConditions", "manufacturer=7")
                .Row("ProfileLanguage", "RowID", 1, "IDProfile", 1, "IDLanguage", 1, "IsDefault", true)
                .Row("ProfileLanguage", "RowID", 2, "IDProfile", 2, "IDLanguage", 1, "IsDefault", false)
                .Row("ProfileLanguage", "RowID", 3, "IDProfile", 2, "IDLanguage", 2, "IsDefault", true)
                .Row("ProfileLanguage", "RowID", 4, "IDProfile", 3, "IDLanguage", 2, "IsDefault", true)
                .Row("Level", "IDLevel", 1, "Type", (byte)3)
                .Row("Level", "IDLevel", 5, "IDParentLevel", 1, "Type", (byte)2).Row("Level", "IDLevel", 6, "IDParentLevel", 5, "Type", (byte)1, "Hidden", true)
                .Row("Level", "IDLevel", 2, "IDParentLevel", 1, "Type", (byte)1, "Hidden", true)
                .Row("Level", "IDLevel", 3, "IDParentLevel", 1, "Type", (byte)1).Row("Level", "IDLevel", 4, "IDParentLevel", 3, "Type", (byte)0)
                .Row("LevelLangAttrs", "IDLevel", 3, "IDLanguage", 1).Row("LevelLangAttrs", "IDLevel", 3, "IDLanguage", 2)
                .Row("TemplateSet", "IDTemplateSet", 1, "Name", "basic", "Directory", "basic")
                .Row("TemplateSet", "IDTemplateSet", 2, "Name", "modern", "Directory", "modern", "SelectedVariant", "[2.1];dark")
                .Row("Schema", "IDSchema", 1, "Directory", "blue", "FilesPath", "style.css", "BuiltIn", true)
                .Row("Schema", "IDSchema", 2, "Directory", "red", "FilesPath", "-", "SelectedLayout", "H_HLAVNI_PRAVY", "LayoutIdentifiers", "H_HLAVNI_PRAVY", "InsertedCss", "false", "IDOriginalSchema", 1)
                .Row("SchemaVariant", "IDSchemaVariant", 1, "IDSchema", 2, "Usage", (short)3, "Name", "autumn")
                .Row("Skin", "IDSkin", 1, "IDTemplateSet", 1, "IDSchema", 1, "ExternalID", "MAIN")
                .Row("Skin", "IDSkin", 2, "IDTemplateSet", 2, "IDSchema", 2, "ExternalID", "MODERN")
                .Row("Skin", "IDSkin", 3, "IDTemplateSet", 1, "IDSchema", 1, "ExternalID", "IS5_RESPONSIVE_SKIN")
                .Row("Skin", "IDSkin", 4, "IDTemplateSet", 2, "IDSchema", 2, "ExternalID", "IS5_RESPONSIVE_SKIN_2023")
                .Row("SkinUsageCondition", "RowID", 1, "IDSkin", 1, "IDProfile", 1, "IsDefault", true)
                .Row("SkinUsageCondition", "RowID", 2, "IDSkin", 1, "IDProfile", 2, "IsDefault", true)
                .Row("SkinUsageCondition", "RowID", 3, "IDSkin", 2, "IDProfile", 2, "IDLanguage", 2, "IsDefault", false)
                .Row("SkinUsageCondition", "RowID", 4, "IDSkin", 2, "IDProfile", 3, "IDLevel", 3, "IsDefault", false)
                .Row("SkinUsageCondition", "RowID", 5, "IDSkin", 3, "IDProfile", 4, "IsDefault", true)
                .Row("SkinUsageCondition", "RowID", 6, "IDSkin", 2, "IDProfile", 1, "IDManufacturer", 1, "IsDefault", false)
                .Row("PageIdentifier", "IDPageIdentifier", 1, "Name", "Layout", "Default", true).Row("PageIdentifier", "IDPageIdentifier", 2, "Name", "welcome", "Default", false)
                .Row("PageIdentifier", "IDPageIdentifier", 3, "Name", "cart", "Default", false).Row("PageIdentifier", "IDPageIdentifier", 4, "Name", "staticpage", "Default", false)
                .Row("TemplateUsageType", "IDTemplateUsageType", 1, "Name", "LAYOUT").Row("TemplateUsageType", "IDTemplateUsageType", 2, "Name", "MAINBAR")
                .Row("TemplateUsageType", "IDTemplateUsageType", 3, "Name", "LEFTBAR")
                .Row("Template", "IDTemplate", 1, "IDTemplateSet", 1, "Path", "layout.ascx").Row("Template", "IDTemplate", 2, "IDTemplateSet", 1, "Path", "main.ascx")
                .Row("Template", "IDTemplate", 3, "IDTemplateSet", 1, "Path", "cart.ascx").Row("Template", "IDTemplate", 4, "IDTemplateSet", 1, "Path", "menu.ascx")
                .Row("Template", "IDTemplate", 5, "IDTemplateSet", 1, "Path", "news.ascx").Row("Template", "IDTemplate", 6, "IDTemplateSet", 2, "Path", "layout.ascx")
                .Row("Template", "IDTemplate", 7, "IDTemplateSet", 2, "Path", "main.ascx").Row("Template", "IDTemplate", 8, "IDTemplateSet", 2, "Path", "cart.ascx")
                .Usage(1, 1, 1, 1, 1).Usage(2, 1, 2, 2, 2).Usage(3, 1, 3, 2, 5).Usage(4, 1, 2, 3, 3).Usage(5, 1, 3, 3, 4)
                .Usage(6, 2, 1, 1, 6).Usage(7, 2, 2, 2, 7).Usage(8, 2, 2, 3, 8)
                .Row("UserText", "IDUserText", 1, "UserTextIdentifier", "Error503").Row("UserText", "IDUserText", 2, "UserTextIdentifier", "Error503Button")
                .Row("UserLanguageText", "RowID", 1, "IDUserText", 1, "IDProfile", 1, "IDLanguage", 1, "DefaultText", "Obchod se spouští.")
                .Row("UserLanguageText", "RowID", 2, "IDUserText", 2, "IDProfile", 1, "IDLanguage", 1, "DefaultText", "Znovu");
        }

        /// <summary>The site: templates of both sets (news.ascx is missing), version folders, custom folders, schemata.</summary>
        static readonly string[] Site =
        {
            "layout/templates/basic/layout.ascx", "l", "layout/templates/basic/main.ascx", "m", "layout/templates/basic/cart.ascx", "c",
            "layout/templates/basic/menu.ascx", "m", "layout/templates/basic/about.ascx", "a", "layout/templates/basic/user/menu.ascx", "custom",
            "layout/pages/about.ascx", "custom", "layout/templates/modern/layout.ascx", "l", "layout/templates/modern/main.ascx", "m",
            "layout/templates/modern/cart.ascx", "c", "layout/templates/modern_v2.1/cart.ascx", "c", "layout/templates/modern_v2.1/layout_dark.ascx", "l",
            "layout/templates/modern_v10.0/cart.ascx", "c", "layout/templates/modern_vnext/cart.ascx", "c",
            "layout/schemata/blue/style.css", "s", "layout/schemata/blue/View/css/styles.css", "s", "layout/schemata/red/View/css/styles.css", "s",
            "inshop/scripts/shop.aspx", "-"
        };

        /// <summary>The templates of the layout that the start prints after running the arguments.</summary>
        static string Layout(Hosted h, params string[] args)
        {
            // Single throws unless exactly one printed line starts with "Layout:", so a run that
            // prints no layout, or prints two, fails here.
            string line = h.RunAll(args).Single(l => l.StartsWith("Layout:"));
            // 11 is the length of "templates: ", so the result is only the space-separated
            // position=path list after it.
            return line.Substring(line.IndexOf("templates: ") + 11);
        }

        #region P2-P4 profile, its defaults, skin

        [Fact]
        public void ProfileIsChosenByTheDomainAndItsUrlAttributesElseTheDefaultOne()
        {
            Store s = Shop();
            // The b2b=1 URL attribute picks input condition 3, whose start conditions set
            // page=b2b.
            Assert.Equal(new[] { "GetDomainConditions: b2b" }, s.Request("http://shop-en.example/?b2b=1").RunAll("GetDomainConditions", "Property=page"));
            string[] found = s.Request("http://shop-cz.example/").Run(r =>
            {
                Func<string, string, string> profile = (url, query) =>
                {
                    // GetProfile also stores the filter conditions of the matched domain in the
                    // page cache, so reading "filterconditions" right after each call shows which
                    // input condition was applied.
                    Profile p = r.Module.GetProfile(new HttpRequest(string.Empty, url, query));
                    // Only the keys are joined, so a profile without filter conditions yields "2:"
                    // and condition 3 yields "3:manufacturer".
                    return p.IDProfile + ":" + string.Join(",", ((System.Collections.Hashtable)r.Manager.LoadDataFromPageCache("filterconditions")).Keys.Cast<string>());
                };
                // The expected values show the host matching ignores case (SHOP-EN gives profile
                // 3) and b2b=2 falls back to plain profile 2. They also show isDomain accepts a
                // "|" separated list of whole domain names ("shop-cz" alone is false), and
                // GetProfile(0) gives the default profile 1.
                return new[] { profile("http://shop-en.example/", ""), profile("http://SHOP-EN.example/", "b2b=1"), profile("http://shop-en.example/", "b2b=2"),
                    profile("http://other.example/", "b2b=1"), string.Join("&", r.Module.GetStartupConditionByDomain("shop-en.example").Keys.Cast<string>().OrderBy(k => k)),
                    (r.Module.GetStartupConditionByDomain("other.example") == null).ToString(),
                    string.Join(",", r.Module.GetParametersFromQueryString("a=1&&b").Values.Cast<string>()),
                    r.Module.isDomain("www.example|SHOP-CZ.example").ToString(), r.Module.isDomain("shop-cz").ToString(),
                    r.Module.GetProfile(0).IDProfile.ToString(), r.Module.GetDefaultProfile().IDProfile.ToString(), r.Module.GetProfiles().Count.ToString() };
            });
            // an unknown domain gives the default profile and leaves the conditions of the last domain found
            Assert.Equal(new[] { "2:", "3:manufacturer", "2:", "1:", "lang&page", "True", "1,1", "True", "False", "1", "1", "4" }, found);
        }

        [Fact]
        public void ProfileDefaultsAreItsLanguageItsLevelOrTheFirstVisibleDepartmentAndTheLanguagesCurrency()
        {
            // On shop-en.example profile 2 applies, so the active language is its default en and
            // the selected level is its DefaultLevelID 4. Profile 1 has no DefaultLevelID and gets
            // department 3 with no error. Profile 4's level 1 is rejected: it adds exactly one
            // error to ErrorList, and department 3 is used instead.
            string[] defaults = Shop().Request("http://shop-en.example/").Run(r => new[]
            {
                r.Manager.BusinessCore.ActiveLanguage.Code, r.Manager.SelectedLevel.IDLevel.ToString(), r.Module.GetDefaultCurrencyID(1).ToString(),
                r.Module.GetDefaultLanguageID(3).ToString(), r.Module.GetDefaultLanguageID(r.Module.GetProfile(1)).ToString(),
                r.Module.GetDefaultLanguageForProfile(r.Module.GetProfile(4)) == null ? "none" : "?",
                r.Module.GetDefaultLevel(r.Module.GetProfile(1)).IDLevel.ToString(), r.Manager.ErrorList.Count.ToString(),
                r.Module.GetDefaultLevel(r.Module.GetProfile(4)).IDLevel.ToString(), r.Manager.ErrorList.Single().UserMessage
            });
            // the first department is found under the root's later children when the first child (category 5) holds only hidden ones
            Assert.Equal(new[] { "en", "4", "1", "2", "1", "none", "3", "0", "3", "Default Level is not valid for profile " }, defaults);
        }

        [Fact]
        public void SkinIsChosenByUsageConditionsParentLevelsDefaultsAndTheFallbackYear()
        {
            // the skins table is the request's: it is made again for each profile, language and level
            string[] skins = Shop().Request("http://shop-cz.example/", Site, "ForDomain[example]:webconfig.skin.lite_fallback", "2023").Run(r =>
            {
                // Each call sets the language and level the skin conditions are matched against,
                // then asks for the skin of the given profile.
                Func<int, int, int, string> skin = (profile, language, level) =>
                {
                    // Clearing SkinsTable makes GetSkin build the table again from the current
                    // profile, language and level; without it every call would reuse the first
                    // call's skins.
                    r.Manager.SkinsTable = null;
                    r.Manager.BusinessCore.ActiveLanguage = r.Manager.BusinessCore.GetLanguage(language);
                    r.Manager.SelectedLevel = r.Manager.BusinessCore.GetLevel(level, true);
                    return r.Module.GetSkin(r.Module.GetProfile(profile)).UniqueID;
                };
                // Traced against the usage rows: profile 2 in en (language 2) gets MODERN by row
                // 3, but MAIN in cs. Profile 3 gets MODERN at level 4 below level 3 by row 4, but
                // MAIN at level 3 itself. Profile 4's default skin 3 turns into its 2023 skin
                // because of the lite_fallback setting. Profile 3 has no default row yet its
                // default skin is MAIN.
                return new[] { skin(1, 2, 3), skin(2, 2, 3), skin(2, 1, 3), skin(3, 2, 4), skin(3, 2, 3), skin(4, 1, 3),
                    r.Module.GetDefaultSkin(r.Module.GetProfile(3)).UniqueID, r.Module.GetSkins(r.Module.GetProfile(2)).Count.ToString(),
                    r.Module.GetSkin("MODERN").IDSkin.ToString(), (r.Module.GetSkin("NONE") == null && r.Module.GetSkin(99) == null).ToString() };
            });
            Assert.Equal(new[] { "MAIN", "MODERN", "MAIN", "MODERN", "MAIN", "IS5_RESPONSIVE_SKIN_2023", "MAIN", "2", "2", "True" }, skins);
            // a condition matches the whole key: manufacturer 10 is not manufacturer 1
            Store s = Shop();
            // Each value opens its own request, so the skin comes from the request's own setup and
            // not from a table left by the other value.
            Assert.Equal(new[] { "MODERN", "MAIN" }, new[] { "1", "10" }.Select(m => s.Request("http://shop-cz.example/?manufacturerid=" + m).Run(r => ((Skin)r.Manager.BusinessCore.ActiveSkin).UniqueID)));
        }

        #endregion

        #region P1 layout, template paths

        [Fact]
        public void LayoutOfAPageIsTheSkinsTemplateUsagesWithVersionVariantAndCustomFolders()
        {
            Store s = Shop();
            // On shop-en.example the skin is MODERN, whose set modern carries version 2.1 and
            // variant dark. LAYOUT therefore resolves to layout_dark.ascx in modern_v2.1, and
            // cart.ascx is found in modern_v2.1 too. The modern set has no LEFTBAR usage, so none
            // is printed; MAINBAR_ORIG keeps the template's own path.
            Assert.Equal("LAYOUT=~/layout/templates/modern_v2.1/layout_dark.ascx MAINBAR=~/layout/templates/modern_v2.1/cart.ascx MAINBAR_ORIG=cart.ascx",
                Layout(s.Request("http://shop-en.example/", Site), "Layout", "PageIdentifier=cart"));
            Hosted cz = s.Request("http://shop-cz.example/", Site);
            // Set basic's LEFTBAR menu.ascx resolves to the custom file in basic/user, which takes
            // the place of the standard menu.ascx.
            Assert.Equal("LAYOUT=~/layout/templates/basic/layout.ascx LEFTBAR=~/layout/templates/basic/user/menu.ascx MAINBAR=~/layout/templates/basic/cart.ascx MAINBAR_ORIG=cart.ascx",
                Layout(cz, "Layout", "PageIdentifier=cart"));
            // news.ascx of the welcome page's left bar is missing from the site folder
            Assert.Equal("LAYOUT=~/layout/templates/basic/layout.ascx LEFTBAR= MAINBAR=~/layout/templates/basic/main.ascx MAINBAR_ORIG=main.ascx", Layout(cz, "Layout"));
        }

        [Fact]
        public void TemplateSetNotChosenByTheEngineIsTheSkinsByNameAndVariant()
        {
            string[] chosen = Shop().Request("http://shop-en.example/", Site).Run(r =>
            {
                // Emptying both values makes GetTemplates take the directory and variant from the
                // skin's template set, the name modern and the variant dark out of "[2.1];dark".
                r.Manager.ActualTemplateSetDirectory = string.Empty;
                r.Manager.ActualTemplateSetVariant = string.Empty;
                // The welcome page of set modern maps MAINBAR to main.ascx. modern_v2.1 holds no
                // main.ascx, so the path falls back to the plain modern folder, while LAYOUT still
                // finds the versioned variant file.
                LayoutInfo info = r.Module.GetTemplates((Skin)r.Manager.BusinessCore.ActiveSkin, new InShopModuleActionProcessorResult(true, "welcome"));
                // getLayoutInfoCode is expected to join the passed number, the page, the result
                // flag, the variant and the version into one key. GetTemplate returns the stored
                // Path without any folder resolution.
                return new[] { r.Manager.ActualTemplateSetDirectory, r.Manager.ActualTemplateSetVariant, (string)info.TemplatesPath["MAINBAR"], (string)info.TemplatesPath["LAYOUT"],
                    r.Module.getLayoutInfoCode(new InShopModuleActionProcessorResult(true, "cart"), 2), r.Module.GetTemplate(1, "cart", "LEFTBAR").Path };
            });
            Assert.Equal(new[] { "modern", "dark", "~/layout/templates/modern/main.ascx", "~/layout/templates/modern_v2.1/layout_dark.ascx", "2cartTruevardarkver2.1", "menu.ascx" }, chosen);
        }

        [Fact]
        public void TemplatePathTriesVersionVariantAndCustomFoldersAndFollowsChangesOfTheSite()
        {
            string[] paths = Shop().Request("http://shop-cz.example/", Site).Run(r =>
            {
                // Only the file, folder, variant and version change between calls. The second
                // boolean-false call below shows that the sixth argument controls whether the
                // custom pages folder is tried.
                Func<string, string, string, string, string> path = (file, dir, variant, version) => r.Module.GetTemplatePath(file, TemplatePosition.MAINBAR, dir, variant, version, true, true, false);
                // Traced against Site: version 10.0 finds modern_v10.0/cart.ascx. Version 3.0 has
                // no folder, so plain modern/cart.ascx is used. Variant dark turns layout.ascx
                // into layout_dark.ascx in modern_v2.1. A missing file gives an empty string.
                // "about" without an extension is found in layout/pages first.
                string[] found = { path("cart", "modern", "", "10.0"), path("cart", "modern", "dark", "3.0"), path("main.ascx", "modern", "dark", "2.1"),
                    path("layout.ascx", "modern", "dark", "2.1"), path("missing.ascx", "modern", "dark", "2.1"), path("about", "basic", "", ""),
                    r.Module.GetTemplatePath("about", TemplatePosition.MAINBAR, "basic", "", "", false, true, false), null };
                // Removing the custom page must change the next result for the same arguments,
                // which only happens once the cached path is dropped.
                File.Delete(HostingEnvironment.MapPath("~/layout/pages/about.ascx"));
                Thread.Sleep(1000); // the watcher of the site folder invalidates the template path cache
                // With the custom page gone, about resolves to the template set's own about.ascx.
                found[7] = path("about", "basic", "", "");
                return found;
            });
            Assert.Equal(new[] { "~/layout/templates/modern_v10.0/cart.ascx", "~/layout/templates/modern/cart.ascx", "~/layout/templates/modern/main.ascx",
                "~/layout/templates/modern_v2.1/layout_dark.ascx", "", "~/layout/pages/about.ascx", "~/layout/templates/basic/about.ascx", "~/layout/templates/basic/about.ascx" }, paths);
        }

        [Fact]
        public void SchemaPathsAreThoseOfTheSkinsSchemaAndItsOriginalFoundInTheSite()
        {
            string[] schema = Shop().Request("http://shop-en.example/", Site).Run(r =>
            {
                // shop-en.example uses skin MODERN with schema red, whose FilesPath "-" leads to
                // View/css/styles.css. Its original schema 1 (blue) supplies the original path.
                LayoutInfo before = r.Module.GetLayoutInfoWithoutTemplates();
                File.Delete(HostingEnvironment.MapPath("~/layout/schemata/blue/View/css/styles.css"));
                // Calling again after the delete shows the original path is checked against the
                // site each time: it becomes null, while the red path is unchanged.
                LayoutInfo after = r.Module.GetLayoutInfoWithoutTemplates();
                return new[] { before.SchemaPath, before.OriginalSchemaPath, after.SchemaPath, after.OriginalSchemaPath ?? "none" };
            });
            Assert.Equal(new[] { "~/layout/schemata/red/View/css/styles.css", "~/layout/schemata/blue/View/css/styles.css", "~/layout/schemata/red/View/css/styles.css", "none" }, schema);
            // Schema blue has FilesPath style.css, so on shop-cz.example (skin MAIN) that file is
            // used directly.
            Assert.Equal("~/layout/schemata/blue/style.css", Shop().Request("http://shop-cz.example/", Site).Run(r => r.Module.GetLayoutInfoWithoutTemplates().SchemaPath));
        }

        #endregion

        #region T6 schema, page layout, columns

        [Fact]
        public void SchemaLayoutAndColumnsFollowTheActiveSkinAndThePageType()
        {
            Store s = Shop();
            // Configuration pairs alternate key and value; the ForDomain[example] keys set one
            // layout per page type for the cz request.
            string[] config = { "ForDomain[example]:CustomizeLayout.TitlePageLayout", "onlyleft", "ForDomain[example]:CustomizeLayout.OtherPagesLayout", "none",
                "ForDomain[example]:CustomizeLayout.CatalogueLayout", "onlyleft", "ForDomain[example]:CustomizeLayout.ProductDetailLayout", "onlyright" };
            // Each Property line configures the ColumnEnabled tag that precedes it, so the tags
            // produce one line each for the schema directory, page layout, left, right, column
            // count and top.
            string[] tags = { "GetSchema", "Property=Directory", "PageLayout", "ColumnEnabled", "Property=left", "ColumnEnabled", "Property=right", "ColumnEnabled", "Property=vcount", "ColumnEnabled", "Property=top" };
            Hosted cz = s.Request("http://shop-cz.example/", Site, config);
            // Skip(1) drops the line printed by the leading Layout tag. With TitlePageLayout
            // onlyleft, the welcome page shows the left column, hides the right and counts 2
            // columns.
            Assert.Equal(new[] { "GetSchema: blue", "PageLayout: hlmrf", "ColumnEnabled: True", "ColumnEnabled: False", "ColumnEnabled: 2", "ColumnEnabled: True" },
                cz.RunAll(new[] { "Layout", "PageIdentifier=welcome" }.Concat(tags).ToArray()).Skip(1));
            // The cart page falls under OtherPagesLayout none, so the left column is off and the
            // count drops to 1.
            Assert.Equal(new[] { "ColumnEnabled: False", "ColumnEnabled: 1" }, cz.RunAll("Layout", "PageIdentifier=cart", "ColumnEnabled", "Property=left", "ColumnEnabled", "Property=vcount").Skip(1));
            // page=productdetailsimple selects ProductDetailLayout onlyright, so left is off and
            // right on.
            Assert.Equal(new[] { "ColumnEnabled: False", "ColumnEnabled: True" },
                s.Request("http://shop-cz.example/?page=productdetailsimple", Site, config).RunAll("ColumnEnabled", "Property=left", "ColumnEnabled", "Property=right"));
            // On shop-en.example the red schema of skin MODERN applies together with the domain's
            // own twocolumns setting.
            Assert.Equal(new[] { "GetSchema: red", "PageLayout: hmr", "ColumnEnabled: False", "ColumnEnabled: True", "ColumnEnabled: 2", "ColumnEnabled: True" },
                s.Request("http://shop-en.example/", Site, "ForDomain[shop-en.example]:CustomizeLayout.OtherPagesLayout", "twocolumns").RunAll(tags));
        }

        #endregion

        #region P8, P9 template sets and schemata

        [Fact]
        public void TemplateSetVersionsAreTheVersionFoldersNewestFirst()
        {
            // The added custom Layout.ascx declares template set version 2.1, which
            // GetCurrentTemplateSetVersionByCustomLayout is expected to read back.
            string[] sets = Shop().Request("http://shop-en.example/", Site.Concat(new[] { "layout/pages/Layout.ascx", "<shop:SetTemplateSetVersion value=\"2.1\" runat=server /><div></div>" }).ToArray()).Run(r =>
            {
                TemplateSet modern = r.Module.GetTemplateSet("MODERN");
                // Outside server mode no session variant is read, so this yields null even if the
                // session held one.
                string notServer = r.Module.getSessionTemplateSetVariant() ?? "none";
                r.Manager.BusinessCore.ServerMode = true;
                r.Manager.Session["ActiveTemplateSetVariant"] = "light";
                // The version list is ordered by number, not text: 10.0 comes before 2.1, and
                // modern_vnext is left out. The read with true appends "0". Set basic has no
                // version folders, so its last version is empty.
                return new[] { string.Join(",", r.Module.GetAllTemplateSetVersions(modern)), string.Join(",", r.Module.ReadAllTemplateSetVersions(modern, true)),
                    r.Module.GetLastTemplateSetVersion(r.Module.GetTemplateSets()[0] as TemplateSet) + "-", r.Module.GetCurrentTemplateSetVersionByCustomLayout(),
                    string.Join(",", r.Module.GetModifiedTemplatesList("basic").OrderBy(x => x, StringComparer.Ordinal)), (r.Module.GetTemplateSet("none") == null).ToString(), notServer, r.Module.getSessionTemplateSetVariant(),
                    r.Module.GetTemplatePath("about", TemplatePosition.MAINBAR, "basic", "", "", true, true, false) };
            });
            // after the list, the custom page of the customizable set is still taken
            Assert.Equal(new[] { "10.0,2.1", "10.0,2.1,0", "-", "2.1", "~/layout/pages/Layout.ascx,~/layout/pages/about.ascx", "True", "none", "light", "~/layout/pages/about.ascx" }, sets);
        }

        /// <summary>
        /// Versions are cached for the application: a folder created after the first read does not
        /// show up even in a following request.
        /// </summary>
        [Fact]
        public void TemplateSetVersionsAreReadOnceForTheApplication()
        {
            string[] versions = Shop().Request("http://shop-en.example/", Site).Run(r =>
            {
                string first = string.Join(",", r.Module.GetAllTemplateSetVersions(r.Module.GetTemplateSet("MODERN")));
                Directory.CreateDirectory(r.Manager.GetMapPathString("~/layout/templates/modern_v11.0"));
                // The next request on the same hosted application must still see the list read
                // before the folder existed.
                r.Next("http://shop-en.example/");
                return new[] { first, string.Join(",", r.Module.GetAllTemplateSetVersions(r.Module.GetTemplateSet("MODERN"))) };
            });
            Assert.Equal(new[] { "10.0,2.1", "10.0,2.1" }, versions);
        }

        [Fact]
        public void SchemataAndTheSessionsSchemaVariantInServerMode()
        {
            string[] schemata = Shop().Request("http://shop-en.example/", Site).Run(r =>
            {
                // As with template set variants, outside server mode the session is not consulted
                // and null comes back.
                string notServer = r.Module.getSessionSchemaVariant() == null ? "none" : "?";
                r.Manager.BusinessCore.ServerMode = true;
                r.Manager.Session["ActiveSchemaVariant"] = "autumn";
                // The session value "autumn" matches the name of schema variant 1 of schema 2.
                SchemaVariant saved = r.Module.getSessionSchemaVariant();
                r.Manager.Session["ActiveSchemaVariant"] = "$$working";
                // "$$working" matches no named variant; the expected result is a variant whose
                // Usage is WORKING.
                return new[] { r.Module.GetSchemata().Count.ToString(), notServer, saved.IDSchemaVariant + " " + saved.Name, r.Module.getSessionSchemaVariant().Usage.ToString() };
            });
            Assert.Equal(new[] { "2", "none", "1 autumn", "WORKING" }, schemata);
        }

        #endregion

        #region A3 ViewTemplate, A4 CreatePage503

        [Fact]
        public void ViewTemplateShowsAStaticPageByPageIdentifiersTemplateIdOrPath()
        {
            // All assertions share one request host h, so the variations below differ only by
            // their tag arguments.
            Hosted h = Shop().Request("http://shop-cz.example/", Site);
            const string layout = "LAYOUT=~/layout/templates/basic/layout.ascx ";
            // Of the pages welcome;cart only the cart template's MAINBAR is printed, without the
            // LEFTBAR usages the layout would otherwise add.
            Assert.Equal(layout + "MAINBAR=~/layout/templates/basic/cart.ascx MAINBAR_ORIG=cart.ascx", Layout(h, "ViewTemplate", "PageIdentifier=welcome;cart", "Layout"));
            // ShowPage with TemplateID=3 reaches the same cart.ascx as the page identifier did.
            Assert.Equal(layout + "MAINBAR=~/layout/templates/basic/cart.ascx MAINBAR_ORIG=cart.ascx", Layout(h, "ShowPage", "TemplateID=3", "Layout"));
            Assert.Equal(layout + "MAINBAR=~/layout/pages/about.ascx MAINBAR_ORIG=about", Layout(h, "ViewTemplate", "Path=cart;about", "Layout")); // the last template takes the position
            // UserTemplateEnabled=false skips layout/pages, so the set's own about.ascx is taken.
            Assert.Equal(layout + "MAINBAR=~/layout/templates/basic/about.ascx MAINBAR_ORIG=about", Layout(h, "ViewTemplate", "Path=about", "UserTemplateEnabled=false", "Layout"));
            // LayoutNotIncluded=true leaves LAYOUT out, and menu resolves to the custom user
            // folder.
            Assert.Equal("MAINBAR=~/layout/templates/basic/user/menu.ascx MAINBAR_ORIG=menu", Layout(h, "ViewTemplate", "Path=menu", "LayoutNotIncluded=true", "Layout"));
            // A path with no file leaves only the layout entry.
            Assert.Equal(layout.Trim(), Layout(h, "ViewTemplate", "Path=missing", "Layout"));
            // A shown template is reported as the staticpage page identifier.
            Assert.Equal(new[] { "ViewTemplate: result=True page=staticpage redirect= message=" }, h.RunAll("ViewTemplate", "Path=about"));
        }

        /// <summary>Serves the shop's error page (the custom 503 template's when asked by viewtemplate) on a free port of this machine.</summary>
        sealed class ErrorPageServer : IDisposable
        {
            /// <summary>
            /// Closed by Dispose, which also ends the Serve loop.
            /// </summary>
            readonly HttpListener _Listener = new HttpListener();
            /// <summary>
            /// Set once in the constructor and used by tests to build the shop URL.
            /// </summary>
            public readonly int Port;
            /// <summary>
            /// Mutable so a test can swap the page served on later requests; it holds the
            /// ErrorLayout div that CreatePage503 fills.
            /// </summary>
            public string Page = "<html><head><title>Shop</title></head><body><div id=\"ErrorLayout\"><p>Error</p></div></body></html>";

            public ErrorPageServer()
            {
                // Binding to port 0 makes the system pick a free loopback port; stopping at once
                // releases it for the HttpListener below.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                _Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                _Listener.Start();
                // A background thread does not keep the test process alive once the test ends.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                // Answers one request at a time until the listener is closed.
                while (_Listener.IsListening)
                {
                    HttpListenerContext c;
                    // Closing the listener makes a blocked GetContext throw one of these, which
                    // ends the thread quietly.
                    try { c = _Listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    // Only a request to shop.aspx whose query holds viewtemplate&path=503 gets the
                    // custom body; every other request gets Page.
                    bool custom = c.Request.Url.Query.Contains("viewtemplate&path=503") && c.Request.Url.AbsolutePath == "/inshop/scripts/shop.aspx";
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(custom ? "<html><body>custom 503</body></html>" : Page);
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }

            /// <summary>
            /// Closing the listener stops Serve through the exceptions caught around GetContext.
            /// </summary>
            public void Dispose() { _Listener.Close(); }
        }

        [Fact]
        public void CreatePage503WritesTheShopsErrorPageWithTheLocalizedTextAndRefresh()
        {
            using (ErrorPageServer server = new ErrorPageServer())
            {
                Hosted h = Shop().Request("http://127.0.0.1:" + server.Port + "/", Site);
                Assert.Equal(new[] { "CreatePage503: result=True page= redirect= message=Error page /inshop/~503.htm was created by standard error template" }, h.RunAll("CreatePage503"));
                string page = h.Run(r => File.ReadAllText(HostingEnvironment.MapPath("~/inshop/~503.htm")));
                // The localized texts go into the ErrorLayout div as the message and a reload
                // button.
                Assert.Contains("<div id=\"ErrorLayout\"><div class=\"errormessage\"><p>Obchod se spouští. <button onclick=\"window.location.reload();\">Znovu</button></p></div></div>", page);
                // A refresh meta tag of 15 seconds is added inside the served page's head.
                Assert.Contains("<head><title>Shop</title><meta http-equiv=\"refresh\" content=\"15\"></head>", page);
                // TrimStart removes a possible UTF-8 byte order mark before the start of the
                // written file is compared.
                Assert.StartsWith("<!-- \r\n  Tento soubor neupravujte", page.TrimStart('\uFEFF'));
                // With overwrite=false an existing ~503.htm is kept, and the result is still True.
                Assert.Equal(new[] { "CreatePage503: result=True page= redirect= message=Page ~503.htm already exists and overwrite=false" }, h.RunAll("CreatePage503", "overwrite=false"));

                // Without the ErrorLayout div there is nowhere to insert the message, so the next
                // run fails.
                server.Page = "<html><body><p>no error layout</p></body></html>";
                Assert.StartsWith("CreatePage503: result=False page= redirect= message=Target div[@id='ErrorLayout'] was not found in html source", h.RunAll("CreatePage503")[0]);

                // Creating layout/pages/503.ascx and waiting a second lets the module notice the
                // custom template before the next run.
                h.Run(r => { File.WriteAllText(HostingEnvironment.MapPath("~/layout/pages/503.ascx"), "503"); Thread.Sleep(1000); return 0; });
                Assert.Equal(new[] { "CreatePage503: result=True page= redirect= message=Page ~503.htm created by custom 503.ascx template" }, h.RunAll("CreatePage503"));
                // With the custom template the file ends with the body the listener serves for
                // viewtemplate&path=503.
                Assert.EndsWith("<html><body>custom 503</body></html>", h.Run(r => File.ReadAllText(HostingEnvironment.MapPath("~/inshop/~503.htm"))));
            }
        }

        [Fact]
        public void CreatePage503ReportsAShopThatDoesNotAnswer()
        {
            int port;
            // Disposing at once leaves a port that nothing listens on, so the request below gets
            // no answer.
            using (ErrorPageServer server = new ErrorPageServer()) port = server.Port;
            string[] lines = Shop().Request("http://127.0.0.1:" + port + "/", Site).RunAll("CreatePage503");
            // The failure prints the error text after "error=" on the first line and again on a
            // line of its own.
            Assert.StartsWith("CreatePage503: result=False page= redirect= message= error=", lines[0]);
            Assert.StartsWith("error: ", lines[1]);
        }

        #endregion
    }

    /// <summary>
    /// Keeps Shop() short by writing TemplateUsage rows in one call each.
    /// </summary>
    static class LayoutStoreExtensions
    {
        /// <summary>A template usage: the template of a template set for a usage type on a page.</summary>
        public static Store Usage(this Store s, int id, int templateSet, int usageType, int page, int template)
        {
            // The argument order is id, template set, usage type, page identifier, template, so
            // Usage(8, 2, 2, 3, 8) puts template 8 in the MAINBAR of page 3 for set 2.
            return s.Row("TemplateUsage", "IDTemplateUsage", id, "IDTemplateSet", templateSet, "IDTemplateUsageType", usageType, "IDPageIdentifier", page, "IDTemplate", template);
        }
    }
}
