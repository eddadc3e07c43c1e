/*
 * Runs the layout module's page tags and actions against one scripted shop request. The areas
 * covered are language and currency lists, selects and changes, paging, head merging, blocks,
 * template parameters, domain conditions, template set info, inline styles and CSS. Run takes a
 * flat list in which each tag or action name is followed by its Name=value parameters, and returns
 * one "name: output" line per step. Action lines come before tag lines, and tag lines see the
 * state the actions left. An error line follows the step that caused it, and block contents come
 * last. Each Run starts from a new Shop, so state never carries from one Run to the next.
 */
using System.Linq;
using Quaretix.InShop.Modules;
using Xunit;

namespace Quaretix.InShop.LayoutModule.Tests
{
    /// <summary>Page tags, language and currency (issue 4), run as the start runs them.</summary>
    public class PageTagsTests
    {
        const string Url = "http://shop.example/";
        /// <summary>
        /// The first entry is a path under the blue schema directory and the second is the text
        /// that IncludeCss Inline=true is expected to put back into the page.
        /// </summary>
        static readonly string[] Css = { "layout/schemata/blue/style.css", "body{}" };

        /// <summary>One profile with cs (CZK, EUR) and en (EUR, dual with CZK); the skin's template set has variant dark, version 3.</summary>
        static Store Shop()
        {
            // The URL's host matches InputCondition 1, so profile 1 is used and its
            // StartConditions supply the page and langid values that GetDomainConditions reads.
            // Currency 2 (EUR) carries IDDualCurrency, so it is the dual one.
            return new Store()
                .Row("Language", "IDLanguage", 1, "Code", "cs", "Name", "Čeština", "ExternalID", "CS", "IsDefault", true)
                .Row("Language", "IDLanguage", 2, "Code", "en", "Name", "English", "ExternalID", "EN")
                .Row("Currency", "IDCurrency", 1, "Code", "CZK").Row("Currency", "IDCurrency", 2, "Code", "EUR", "IDDualCurrency", 1)
                .Row("CurrenciesForLanguage", "IDCurrenciesForLanguage", 1, "IDLanguage", 1, "IDCurrency", 1)
                .Row("CurrenciesForLanguage", "IDCurrenciesForLanguage", 2, "IDLanguage", 1, "IDCurrency", 2)
                .Row("CurrenciesForLanguage", "IDCurrenciesForLanguage", 3, "IDLanguage", 2, "IDCurrency", 2)
                .Row("Profile", "IDProfile", 1, "IsDefault", true)
                .Row("InputCondition", "IDInputCondition", 1, "URL", "shop.example", "IDProfile", 1, "StartConditions", "page=title&langid=2")
                .Row("ProfileLanguage", "RowID", 1, "IDProfile", 1, "IDLanguage", 1, "IsDefault", true)
                .Row("ProfileLanguage", "RowID", 2, "IDProfile", 1, "IDLanguage", 2, "IsDefault", false)
                .Row("TemplateSet", "IDTemplateSet", 1, "Directory", "basic", "SelectedVariant", "[3];dark")
                .Row("Schema", "IDSchema", 1, "Directory", "blue")
                .Row("Skin", "IDSkin", 1, "IDTemplateSet", 1, "IDSchema", 1)
                .Row("SkinUsageCondition", "RowID", 1, "IDSkin", 1, "IDProfile", 1, "IsDefault", true)
                .Row("Level", "IDLevel", 1, "Type", (byte)1);
        }

        static string[] Run(params string[] args) { return Shop().Request(Url, Css).RunAll(args); }

        #region M1, T2-T5: languages, currencies, collections

        [Fact]
        public void CollectionsAreTheProfilesLanguagesAndTheLanguagesCurrenciesInBothForms()
        {
            // LanguageList gives the profile's two languages. CurrencyList, asked under the name
            // CurrencyList1, gives the two currencies of the active language cs. An unknown
            // collection name returns null, which is mapped to 0 here.
            int[] counts = Shop().Request(Url).Run(r => new[] { r.Module.GetCollection("LanguageList", new InShopModuleParametersTable()).Count,
                r.Module.GetCollection("CurrencyList", "CurrencyList1", new InShopModuleParametersTable()).Count, r.Module.GetCollection("Unknown", new InShopModuleParametersTable()) == null ? 0 : 1 });
            Assert.Equal(new[] { 2, 2, 0 }, counts);
        }

        [Fact]
        public void LanguageSelectOffersTheProfilesLanguagesAndMarksTheActiveOne()
        {
            // In the default mode each language is a link showing its ExternalID, and the active
            // one gets the SelectedLangClass. ShowMode=select lists the Name values with the
            // active one selected. ImageWithCode builds the flag path from the ExternalID.
            string[] lines = Run("LanguageSelect", "SelectedLangClass=sel", "LanguageSelect", "ShowMode=select", "ItemMode=name", "LanguageSelect", "ShowMode=linkhorizontal", "ItemMode=imagewithcode");
            Assert.Equal("LanguageSelect: <div class=\"sel\"><a href=\"scripts/shop.aspx?action=DoChangeLanguage&amp;LangID=1\">CS</a></div><div><a href=\"scripts/shop.aspx?action=DoChangeLanguage&amp;LangID=2\">EN</a></div>", lines[0]);
            Assert.Contains("<option selected=\"selected\" value=\"1\">Čeština</option>", lines[1]);
            Assert.Contains("<option value=\"2\">English</option>", lines[1]);
            Assert.Contains("LangID=2\"><span><img src=\"~/images/flags/EN.png\" alt=\"EN\" border=\"0\" />&nbsp;EN</span></a>", lines[2]);
        }

        [Fact]
        public void CurrencySelectOffersTheLanguagesCurrenciesWithTheChosenOneSelected()
        {
            // Index 1 is CurrencySelect, because the action's line comes first.
            string select = Run("DoChangeCurrency", "CurrID=2", "CurrencySelect")[1];
            Assert.Contains("<option value=\"1\">CZK</option>", select);
            Assert.Contains("<option selected=\"selected\" value=\"2\">EUR</option>", select);
            Assert.EndsWith("<input name=\"action\" value=\"DoChangeCurrency\" type=\"hidden\" /></div></form>", select);
            // a currency the language does not have: the language's first one is offered as selected
            Assert.Contains("<option selected=\"selected\" value=\"2\">EUR</option>", Run("DoChangeLanguage", "LangID=2", "DoChangeCurrency", "CurrID=1", "CurrencySelect")[2]);
        }

        [Fact]
        public void LanguageAndCurrencyTagsReadTheActiveOnesOrTheCollectionsItem()
        {
            // Property names are matched without regard to case. Collection tags join one value
            // per item with " | ". CZK is not dual and EUR is. An unknown property gives empty
            // output followed by its own error line.
            Assert.Equal(new[] { "GetLanguage: cs", "GetCurrency: CZK", "GetCurrency: False", "LanguageList/GetLanguage: Čeština | English",
                "CurrencyList/GetCurrency: False | True", "GetLanguage: ", "error: Member 'Language.Nothing' not found." },
                Run("GetLanguage", "Property=Code", "GetCurrency", "Property=Code", "GetCurrency", "Property=isdualcurrency", "LanguageList/GetLanguage", "Property=Name",
                    "CurrencyList/GetCurrency", "Property=isdualcurrency", "GetLanguage", "Property=Nothing"));
        }

        [Fact]
        public void PagingTagsFollowTheRenderedItem()
        {
            // GetItemsCount gives 0 before any collection has been rendered, and 2 after
            // LanguageList. With PageSize=1 and two languages there are two pages of one item
            // each, so every item is last on its page and its index on the page is 1. The final
            // GetPageSize reports that 1.
            Assert.Equal(new[] { "GetItemsCount: 0", "LanguageList/IsLastItemIndexOnPage: True | True", "LanguageList/GetItemIndex: 1 | 2",
                "LanguageList/IsFirstItemIndex: True | False", "LanguageList/IsLastItemIndex: False | True", "LanguageList/GetItemIndexOnPage: 1 | 1",
                "LanguageList/IsFirstItemIndexOnPage: True | True", "LanguageList/GetPageIndex: 1 | 2", "LanguageList/GetPageCount: 2 | 2", "GetItemsCount: 2", "GetPageSize: 1" },
                Run("GetItemsCount", "LanguageList/IsLastItemIndexOnPage", "PageSize=1", "LanguageList/GetItemIndex", "PageSize=1", "LanguageList/IsFirstItemIndex", "PageSize=1",
                    "LanguageList/IsLastItemIndex", "PageSize=1", "LanguageList/GetItemIndexOnPage", "PageSize=1", "LanguageList/IsFirstItemIndexOnPage", "PageSize=1",
                    "LanguageList/GetPageIndex", "PageSize=1", "LanguageList/GetPageCount", "PageSize=1", "GetItemsCount", "GetPageSize"));
        }

        #endregion

        #region A1, A2: changing the language and the currency

        [Fact]
        public void DoChangeLanguageMakesTheLanguageActiveForTheTagsAfterIt()
        {
            // GetLanguage is listed before the action yet prints en, because actions run first.
            // The active currency becomes en's only currency, EUR. LanguageList still lists both
            // of the profile's languages.
            Assert.Equal(new[] { "DoChangeLanguage: result=True page=welcome redirect= message=", "GetLanguage: en", "GetCurrency: EUR", "LanguageList/GetLanguage: cs | en" },
                Run("GetLanguage", "Property=Code", "GetCurrency", "Property=Code", "DoChangeLanguage", "LangID=2", "LanguageList/GetLanguage", "Property=Code"));
        }

        [Fact]
        public void DoChangeCurrencyMakesTheCurrencyActiveKeepsItInTheCartAndReturnsToTheList()
        {
            // Level 2 is a child of level 1 and is named Shoes. On a product list page the
            // redirect is built from the active language code and the lowercased level name,
            // giving /cs/shoes/. The chosen currency is also stored in the session under
            // Cart:IDCurrency.
            string[] r = Shop().Row("Level", "IDLevel", 2, "IDParentLevel", 1, "Name", "Shoes").Request(Url + "?page=productlist_catalogue&levelid=2").Run(x =>
                x.RunAll(new[] { "DoChangeCurrency", "CurrID=2", "GetCurrency", "Property=Code" }).Concat(new[] { (string)x.Manager.Session["Cart:IDCurrency"] }).ToArray());
            Assert.Equal(new[] { "DoChangeCurrency: result=True page=productlist_catalogue redirect=/cs/shoes/ message=", "GetCurrency: EUR", "2" }, r);
        }

        [Fact]
        public void AChangeOnAProductDetailReturnsToThatProductInTheActiveLanguageOrNowhereWhenItIsUnknown()
        {
            // Next switches the request URL inside one run. For product 5 the language-2 name Boot
            // and the id give /en/boot-5. Product 9 has no row, so the redirect stays empty.
            string[] r = Shop().Row("Product", "ID", 5, "Name", "Red boot").Row("ProductLangAttrs", "IDProduct", 5, "IDLanguage", 2, "Name", "Boot").Request(Url).Run(x =>
            {
                x.Next(Url + "?page=productdetailsimple&productid=5");
                string[] known = x.RunAll(new[] { "DoChangeLanguage", "LangID=2" });
                x.Next(Url + "?page=productdetailpageable&productid=9");
                return known.Concat(x.RunAll(new[] { "DoChangeCurrency", "CurrID=2" })).ToArray();
            });
            Assert.Equal(new[] { "DoChangeLanguage: result=True page=productdetailsimple redirect=/en/boot-5 message=", "DoChangeCurrency: result=True page=productdetailpageable redirect= message=" }, r.Take(2));
        }

        [Fact]
        public void AWrongLanguageOrCurrencyIsAnErrorAndChangesNothing()
        {
            // LangID 9 is not a language of the profile. The action returns result=False with page
            // error, one error line follows, and cs stays active.
            string[] unknown = Run("DoChangeLanguage", "LangID=9", "GetLanguage", "Property=Code");
            Assert.Equal(new[] { "DoChangeLanguage: result=False page=error redirect= message=", "GetLanguage: cs" }, unknown.Take(2));
            Assert.Single(unknown.Skip(2), l => l.StartsWith("error: "));
            // CurrID=abc cannot be read as a number, and the second DoChangeLanguage has no
            // LangID. Neither returns a result, each adds an EIncorrectInputFormat error, and CZK
            // stays active.
            string[] malformed = Run("DoChangeCurrency", "CurrID=abc", "GetCurrency", "Property=Code", "DoChangeLanguage");
            Assert.Equal(new[] { "DoChangeCurrency: no result", "DoChangeLanguage: no result", "GetCurrency: CZK" }, malformed.Take(3));
            Assert.Equal(2, malformed.Count(l => l.Contains("EIncorrectInputFormat")));
        }

        #endregion

        #region T10-T13: head, blocks, template parameters, domain conditions, template set

        [Fact]
        public void HeadMergesTitleMetasAndLinksIntoThePagesHead()
        {
            // The second Head has atstart=true, so its title and meta order come first. Its
            // description loses its markup, its empty keywords do not replace the earlier "a", and
            // links from both calls are kept. Only one merged head line is added after the three
            // tag lines.
            string[] lines = Run("Head", "Text=<title>Shop</title><meta name=\"keywords\" content=\"a\"><meta name=\"description\" content=\"All\"><link rel=\"icon\" href=\"/i.png\">",
                "Head", "atstart=true", "Text=<title>Shoes</title><meta name=\"description\" content=\"<b>Shoes</b>\"><meta name=\"keywords\" content=\"\"><meta name=\"robots\" content=\"all\"><link rel=\"next\" href=\"/2\">",
                "Head");
            Assert.Equal("head (at start): <title>Shoes</title><meta name=\"description\" content=\"Shoes\"/><meta name=\"keywords\" content=\"a\"/><meta name=\"robots\" content=\"all\"/>"
                + "<link href=\"/i.png\" rel=\"icon\" /><link href=\"/2\" rel=\"next\" />", lines[3]);
            Assert.Equal(4, lines.Length);
        }

        [Fact]
        public void BlocksAreCollectedAndInsertedWhereInsertBlockStands()
        {
            // Blocks are written after all tags, so the InsertBlock for Scripts picks up
            // definitions that come later. AtStart=true puts <b>0</b> in front. A second
            // DefineBlock for Foot replaces <p>old</p>. A DefineBlock or InsertBlock without
            // BlockName adds no block line.
            string[] lines = Run("InsertBlock", "BlockName=Scripts", "DefineBlock", "BlockName=Scripts", "Block=<b>a</b>", "IncludeInBlock", "BlockName=Scripts", "Block=<b>c</b>",
                "IncludeInBlock", "BlockName=Scripts", "AtStart=true", "Block=<b>0</b>", "DefineBlock", "BlockName=Foot", "Block=<p>old</p>", "DefineBlock", "BlockName=Foot", "Block=<p>f</p>",
                "InsertBlock", "BlockName=Foot", "DefineBlock", "Block=<p>lost</p>", "InsertBlock");
            Assert.Equal(new[] { "block Scripts: <b>0</b><b>a</b><b>c</b>", "block Foot: <p>f</p>" }, lines.Skip(9));
        }

        [Fact]
        public void TemplateParametersAndDomainConditionsAreReadFromThePage()
        {
            // CallTemplate sets a parameter that later GetTemplateParameter calls read, with the
            // name matched without regard to case. A parameter that was never set, or a condition
            // missing from StartConditions, gives empty output.
            Assert.Equal(new[] { "GetTemplateParameter: ", "CallTemplate: ", "GetTemplateParameter: red", "GetTemplateParameter: ", "GetDomainConditions: title", "GetDomainConditions: 2", "GetDomainConditions: " },
                Run("GetTemplateParameter", "Parameter=Color", "CallTemplate", "color=red", "GetTemplateParameter", "Parameter=Color", "GetTemplateParameter", "Parameter=Size",
                    "GetDomainConditions", "Property=page", "GetDomainConditions", "Property=langid", "GetDomainConditions", "Property=level"));
        }

        [Fact]
        public void DomainConditionsGiveNumbersForLevelAndLanguageAndNothingWithoutAConditionAndParametersGoToTheCachingContext()
        {
            object[] r = Shop().Request(Url).Run(x =>
            {
                // Installing a caching context before CallTemplate lets the test see the parameter
                // recorded as the string "10" in Variables.
                x.Manager.TagCachingContext = new TagCachingContext();
                x.RunAll(new[] { "CallTemplate", "Size=10", "GetTemplateParameter", "Parameter=size" });
                // Calling ProcessTag directly returns the number 2 for langid rather than text. On
                // a host with no InputCondition it returns null.
                return new object[] { x.Module.ProcessTag("GetDomainConditions", new InShopModuleParametersTable { { "Property", "langid" } }), x.Manager.TagCachingContext.Variables["size"] };
            });
            Assert.Equal(new object[] { 2, "10" }, r);
            Assert.Null(Shop().Request("http://other.example/").Run(x => x.Module.ProcessTag("GetDomainConditions", new InShopModuleParametersTable { { "Property", "page" } })));
        }

        [Fact]
        public void TemplateSetVariantAndVersionAreTheSkinsSelectedOnes()
        {
            // The expected variant and version come from the SelectedVariant value "[3];dark".
            // SetTemplateSetVersion writes nothing.
            Assert.Equal(new[] { "GetTemplateSetVariant: dark", "GetTemplateSetVersion: 3", "SetTemplateSetVersion: " }, Run("GetTemplateSetVariant", "GetTemplateSetVersion", "SetTemplateSetVersion"));
        }

        #endregion

        #region T14, T15: inline styles and CSS

        [Fact]
        public void InlineStyleIsWrittenOncePerClassWithTheNonce()
        {
            // The nonce is read first so that the expected style tags can be compared with it. A
            // second InlineStyle for class a writes nothing, even with a different style. A style
            // without a class gets a generated style_ class of 8 hex digits, and a class without a
            // style writes nothing.
            string[] r = Shop().Request(Url).Run(x => new[] { x.Manager.CSPNonce }.Concat(x.RunAll(new[] { "InlineStyle", "class=a", "style=color:red", "InlineStyle", "class=a", "style=color:blue",
                "InlineStyle", "style=margin:0", "InlineStyle", "class=b" })).ToArray());
            Assert.Equal("InlineStyle: <style nonce=\"" + r[0] + "\">.a { color:red }</style>", r[1]);
            Assert.Equal("InlineStyle: ", r[2]);
            Assert.Matches("^InlineStyle: <style nonce=\"" + System.Text.RegularExpressions.Regex.Escape(r[0]) + "\">\\.style_[0-9a-f]{8} \\{ margin:0 \\}</style>$", r[3]);
            Assert.Equal("InlineStyle: ", r[4]);
        }

        [Fact]
        public void InlineStyleLeavesTheNonceToACachedTagAndIsSuppressedByThePage()
        {
            string[] r = Shop().Request(Url).Run(x =>
            {
                // When caching is possible, the nonce is written as a GetValue placeholder and
                // PostProcessingRequired is set. Once InlineStyleSuppressed is saved to the page
                // cache, later InlineStyle tags write nothing.
                x.Manager.TagCachingContext = new TagCachingContext { IsCachingPossible = true };
                string cached = x.RunAll(new[] { "InlineStyle", "class=a", "style=color:red" })[0];
                x.Manager.SaveDataToPageCache("InlineStyleSuppressed", "true");
                return new[] { cached, x.Manager.TagCachingContext.PostProcessingRequired.ToString(), x.RunAll(new[] { "InlineStyle", "class=b", "style=color:red" })[0] };
            });
            Assert.Equal(new[] { "InlineStyle: <style nonce=\"<shop:GetValue PropertyName=\"CSPNonce\" runat=server />\">.a { color:red }</style>", "True", "InlineStyle: " }, r);
        }

        [Fact]
        public void IncludeCssLinksOrInlinesTheSchemasCss()
        {
            // ForSchema resolves the href under the blue schema directory and adds a 14-digit
            // timestamp. Inline=true inlines the content supplied for that path with the nonce. An
            // external URL, or a path with no supplied content, is still linked, with ~ resolved
            // to /. IncludeCss without an Href writes nothing.
            string[] r = Shop().Request(Url, Css).Run(x => new[] { x.Manager.CSPNonce }.Concat(x.RunAll(new[] { "IncludeCss", "Href=style.css", "ForSchema=true",
                "IncludeCss", "Href=style.css", "ForSchema=true", "Inline=true", "IncludeCss", "Href=https://cdn.example/a.css", "Inline=true", "IncludeCss", "Href=~/css/none.css", "Inline=true", "IncludeCss" })).ToArray());
            Assert.Matches("^IncludeCss: <link rel=\"stylesheet\" type=\"text/css\" href=\"/layout/schemata/blue/style.css\\?timestamp=\\d{14}\" />$", r[1]);
            Assert.Equal("IncludeCss: <style nonce=\"" + r[0] + "\">body{}</style>", r[2]);
            Assert.Equal(new[] { "IncludeCss: <link rel=\"stylesheet\" type=\"text/css\" href=\"https://cdn.example/a.css\" />",
                "IncludeCss: <link rel=\"stylesheet\" type=\"text/css\" href=\"/css/none.css\" />", "IncludeCss: " }, r.Skip(3));
        }

        #endregion
    }
}
