/*
 * Exercises the layout module's configuration values, tags and tag groups, user texts and text
 * groups, and its ErrorMessages tag against an in-memory store. Each test calls Shop() for a fresh
 * store, sometimes adds rows, and then takes one of two routes. It either opens a request for one
 * of the two shop URLs and runs tags with RunAll, whose output lines read "TagName: output"
 * followed by any "error: ..." lines, or it calls the module and business objects directly inside
 * Run. Writes made through Save are checked by loading the object again from the same store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Modules;
using Xunit;

namespace Quaretix.InShop.LayoutModule.Tests
{
    /// <summary>Config values, tags and tag groups, user texts and text groups, error messages (issue 6).</summary>
    public class ConfigTextsTests
    {
        /// <summary>Two shops (cz: cs default + en, en: en) on template set 1; tag Shop with a language, an int (possible
        /// 2;3;4, template-set default 2), a bool and a list property; texts in groups Common (priority 1) and Countries (0).</summary>
        static Store Shop()
        {
            // Languages cs (1, default) and en (2); domain shop-cz maps to profile 1 with cs
            // default plus en, and shop-en maps to profile 2 with en only. Both profiles use skin
            // 1 on template set 1. Tag 1 "Shop" is in group Shop, and tag 2 "WebConfig.Skin" is in
            // group Web.
            Store s = new Store()
                .Row("Language", "IDLanguage", 1, "Code", "cs", "IsDefault", true, "ExternalID", "CS").Row("Language", "IDLanguage", 2, "Code", "en", "IsDefault", false, "ExternalID", "EN")
                .Row("Profile", "IDProfile", 1, "IsDefault", true).Row("Profile", "IDProfile", 2, "IsDefault", false)
                .Row("InputCondition", "IDInputCondition", 1, "URL", "shop-cz.example", "IDProfile", 1)
                .Row("InputCondition", "IDInputCondition", 2, "URL", "shop-en.example", "IDProfile", 2)
                .Row("ProfileLanguage", "RowID", 1, "IDProfile", 1, "IDLanguage", 1, "IsDefault", true)
                .Row("ProfileLanguage", "RowID", 2, "IDProfile", 1, "IDLanguage", 2, "IsDefault", false)
                .Row("ProfileLanguage", "RowID", 3, "IDProfile", 2, "IDLanguage", 2, "IsDefault", true)
                .Row("TemplateSet", "IDTemplateSet", 1, "Name", "basic", "Directory", "basic").Row("Schema", "IDSchema", 1, "Directory", "blue")
                .Row("Skin", "IDSkin", 1, "IDTemplateSet", 1, "IDSchema", 1)
                .Row("SkinUsageCondition", "RowID", 1, "IDSkin", 1, "IDProfile", 1, "IsDefault", true)
                .Row("SkinUsageCondition", "RowID", 2, "IDSkin", 1, "IDProfile", 2, "IsDefault", true)
                .Row("Level", "IDLevel", 1, "Type", (byte)1)
                .Row("TagGroups", "IDTagGroups", 1, "Name", "Shop", "ExternalID", "SHOP").Row("TagGroups", "IDTagGroups", 2, "Name", "Web", "ExternalID", "WEB")
                .Row("Tag", "IDTag", 1, "Name", "Shop", "IDTagGroups", 1).Row("Tag", "IDTag", 2, "Name", "WebConfig.Skin", "IDTagGroups", 2);
            // Each row gives the property name, its CLR type name, its default value and its
            // possible values, where empty means any value is allowed.
            string[][] props = { new[] { "Title", "System.String", "InShop", "" }, new[] { "Columns", "System.Int32", "3", "2;3;4" },
                new[] { "ShowPrices", "System.Boolean", "true", "" }, new[] { "Payments", "System.String[]", "card;cash", "" }, new[] { "Width", "System.Int32", "960", "" } };
            // Property IDs follow array order: Title 1, Columns 2, ShowPrices 3, Payments 4, Width
            // 5. Only Columns has possible values, so only it gets PossibleTexts, which pair
            // two/three/four with 2/3/4. Only Title is language-dependent, and each priority
            // equals its index.
            for (int i = 0; i < props.Length; i++)
                s.Row("TagProperties", "IDTagProperties", i + 1, "IDTag", 1, "Name", props[i][0], "Type", props[i][1], "DefaultValue", props[i][2],
                    "PossibleValues", props[i][3], "PossibleTexts", props[i][3] == "" ? "" : "two;three;four", "LangDependant", i == 0, "Priority", i);
            // Profile values: Columns is 4 for profile 1 and 7 for profile 2, which is outside
            // 2;3;4. ShowPrices is false and Width is the non-integer "wide" for profile 1, and
            // Payments is card;transfer for profile 2. Template set 1 gives Columns the default 2
            // with Czech value texts. Title has profile 1 language texts in cs and en. The two
            // change-log rows record Columns 3→4 and ShowPrices true→false. Group Countries is a
            // child of Common.
            s.Row("TagProperties", "IDTagProperties", 6, "IDTag", 2, "Name", "lite_fallback", "Type", "System.String", "DefaultValue", "2020")
                .Row("TagPropertiesValues", "IDTagPropertiesValues", 1, "IDTagProperties", 2, "IDProfile", 1, "Value", "4")
                .Row("TagPropertiesValues", "IDTagPropertiesValues", 2, "IDTagProperties", 2, "IDProfile", 2, "Value", "7")
                .Row("TagPropertiesValues", "IDTagPropertiesValues", 3, "IDTagProperties", 3, "IDProfile", 1, "Value", "false")
                .Row("TagPropertiesValues", "IDTagPropertiesValues", 4, "IDTagProperties", 4, "IDProfile", 2, "Value", "card;transfer")
                .Row("TagPropertiesValues", "IDTagPropertiesValues", 5, "IDTagProperties", 5, "IDProfile", 1, "Value", "wide")
                .Row("TagPropertiesDefValueForTemplate", "IDTagPropertiesDefValueForTemplate", 1, "IDTagProperties", 2, "IDTemplateSet", 1,
                    "DefaultValue", "2", "PossibleValues", "2;3;4", "PossibleTexts", "dvě;tři;čtyři", "IsSupported", true)
                .Row("TagPropertyLangValue", "IDRow", 1, "IDTagProperties", 1, "IDLanguage", 1, "IDProfile", 1, "Value", "Obchod")
                .Row("TagPropertyLangValue", "IDRow", 2, "IDTagProperties", 1, "IDLanguage", 2, "IDProfile", 1, "Value", "The shop")
                .Row("TagPropertiesChangeLog", "IDRow", 1, "IDTagProperties", 2, "PrevValue", "3", "NewValue", "4")
                .Row("TagPropertiesChangeLog", "IDRow", 2, "IDTagProperties", 3, "PrevValue", "true", "NewValue", "false")
                .Row("TextGroup", "IDTextGroup", 1, "Priority", 1, "ExternalID", "COMMON", "TextID", "Common")
                .Row("TextGroup", "IDTextGroup", 2, "Priority", 0, "IDParentTextGroup", 1, "ExternalID", "COUNTRIES", "TextID", "Countries");
            // Each entry holds the identifier, the text group ID, then texts for profile 1/cs,
            // profile 1/en and profile 2/en; null means no row. Footer nests a GetText tag and the
            // {Hours} text, which exists only in Czech.
            string[][] texts = { new[] { "Welcome", "1", "Vítejte", "Welcome", "Welcome!" }, new[] { "Greeting", "1", "Dobrý den, {0} {1}!", "Hello, {0} {1}!", "Hi {0}" },
                new[] { "Footer", "1", "{ShopUrl} {shop:GetText TextID=Welcome} {Hours}", null, "{ShopUrl} {shop:GetText TextID=Welcome}" },
                new[] { "Hours", "1", "Po–Pá", null, null }, new[] { "EAttributesMissing", "1", "Chybí vlastnost", null, "Property missing" },
                new[] { "Country_CZ", "2", "Česko", "Czechia", "Czech Republic" }, new[] { "Country_SK", "2", "Slovensko", "Slovakia", "Slovakia" } };
            // Counts language-text rows across all texts, so RowIDs stay unique and gap-free even
            // though null texts are skipped.
            int row = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                // Text IDs and their group-link IDs are both i + 1, which gives seven texts, IDs 1
                // to 7.
                s.Row("UserText", "IDUserText", i + 1, "UserTextIdentifier", texts[i][0]).Row("UserTextInTextGroup", "IDUserTextInTextGroup", i + 1, "IDUserText", i + 1, "IDTextGroup", int.Parse(texts[i][1]));
                // j = 2 gives profile 1/language 1, j = 3 gives profile 1/language 2, and j = 4
                // gives profile 2/language 2. For example, Hours gets only the single row for
                // profile 1/cs.
                for (int j = 2; j < 5; j++)
                    if (texts[i][j] != null)
                        s.Row("UserLanguageText", "RowID", ++row, "IDUserText", i + 1, "IDProfile", j == 4 ? 2 : 1, "IDLanguage", j == 2 ? 1 : 2, "DefaultText", texts[i][j], "UseUserText", false);
            }
            return s;
        }

        /// <summary>
        /// The host names match the InputCondition URLs, so Cz is served with profile 1 and En with
        /// profile 2.
        /// </summary>
        const string Cz = "http://shop-cz.example/", En = "http://shop-en.example/";

        /// <summary>
        /// Formats a hashtable as key=value pairs sorted by key, joining string-array values with
        /// ';', e.g. "shoppayments=card;transfer", so that assertions do not depend on hashtable
        /// order. The keys must be strings, or Cast throws.
        /// </summary>
        static string Table(Hashtable t) { return string.Join(",", t.Keys.Cast<string>().OrderBy(k => k).Select(k => k + "=" + (t[k] is string[] ? string.Join(";", (string[])t[k]) : t[k]))); }

        #region Jobs

        [Fact]
        public void ConfigTagsGiveProfileLanguageDomainAndTemplateSetValues()
        {
            Store s = Shop();
            // Name/value pairs of domain settings. The first applies only to shop-en. The second
            // names the parent domain "example", and the Cz run below shows it reaching shop-cz as
            // well.
            string[] settings = { "ForDomain[shop-en.example]:Shop.ShowPrices", "false", "ForDomain[example]:WebConfig.Skin.lite_fallback", "2023" };
            // RunAll takes a tag name followed by its parameters. Config takes the single dotted
            // form "Tag.Property", while GetConfigValue and GetWebConfig take Config and Property
            // separately.
            string[] cz = s.Request(Cz, null, settings).RunAll("GetConfigValue", "Config=Shop", "Property=Title", "Config", "config=Shop.Columns",
                "GetConfigValue", "Config=Shop", "Property=Payments", "GetWebConfig", "Config=Skin", "Property=lite_fallback", "GetConfigValue", "Config=Shop", "Property=Nothing");
            // Title is the Czech language value, and Columns is profile 1's valid 4. Payments
            // falls back to the default because profile 1 has no value. An unknown property gives
            // an empty output. Only the first five lines are compared.
            Assert.Equal(new[] { "GetConfigValue: Obchod", "Config: 4", "GetConfigValue: card;cash", "GetWebConfig: 2023", "GetConfigValue: " }, cz.Take(5));
            // Profile 2 has no language value for Title, so the tag default "InShop" is expected.
            // ShowPrices false comes only from the shop-en domain setting.
            string[] en = s.Request(En, null, settings).RunAll("GetConfigValue", "Config=Shop", "Property=Title", "Config", "Config=Shop", "Property=Columns",
                "GetConfigValue", "Config=Shop", "Property=ShowPrices", "GetConfigValue", "Config=Shop", "Property=Payments");
            // 7 is not a possible value in template set 1: its default there
            Assert.Equal(new[] { "GetConfigValue: InShop", "Config: 2", "GetConfigValue: false", "GetConfigValue: card;transfer" }, en);
        }

        [Fact]
        public void GetTextFillsItsIdTemplateParametersAndPlaceholders()
        {
            Store s = Shop();
            // GetDynText fills {0} in its text ID from idparam0, which makes Country_SK. param1
            // and param2 fill {0} and {1} of Greeting. For the unknown text, the "text" parameter
            // or DefaultEN is expected depending on the shop.
            string[] args = { "GetText", "TextID=Welcome", "GetDynText", "TextID=Country_{0}", "idparam0=SK", "GetText", "TextID=Greeting", "param1=Jan", "param2=Novák",
                "GetText", "TextID=Footer", "GetText", "TextID=NoSuchText", "text=Ahoj", "DefaultEN=Hello" };
            // The Czech Footer resolves {ShopUrl} to the request URL, runs the nested GetText tag
            // and inserts the Hours text.
            Assert.Equal(new[] { "GetText: Vítejte", "GetDynText: Slovensko", "GetText: Dobrý den, Jan Novák!", "GetText: http://shop-cz.example/ Vítejte Po–Pá", "GetText: Ahoj" },
                s.Request(Cz).RunAll(args));
            // Profile 2's Greeting uses only {0}, so the second parameter is dropped. Its Footer
            // has no {Hours}. The missing text gives DefaultEN in this English-only shop.
            Assert.Equal(new[] { "GetText: Welcome!", "GetDynText: Slovakia", "GetText: Hi Jan", "GetText: http://shop-en.example/ Welcome!", "GetText: Hello" },
                s.Request(En).RunAll(args));
        }

        [Fact]
        public void ConfigAndGetDynTextReadTheParametersTheyRegister()
        {
            Hosted h = Shop().Request(Cz);
            // Takes the parameter names as the module registers them: Config's single name first,
            // then GetDynText's text ID and its first ID parameter. This relies on
            // GetSupportedTags listing Config before GetDynText.
            string[] names = h.Run(r => r.Module.GetSupportedTags().Where(t => t.Name == "Config" || t.Name == "GetDynText").SelectMany(t => t.TagParameters).Select(p => p.Name).ToArray());
            // Because the registered names are used instead of literals, a renamed parameter
            // passes only if the tag also reads it under the new name.
            Assert.Equal(new[] { "Config: 4", "GetDynText: Slovensko" }, h.RunAll("Config", names[0] + "=Shop.Columns", "GetDynText", names[1] + "=Country_{0}", names[2] + "=SK").Take(2));
        }

        [Fact]
        public void ErrorMessagesShowTheErrorsTheStartRecorded()
        {
            // Both leading tags fail: Config gets no property, and Greeting lacks its second
            // parameter. ErrorMessages then reads the recorded errors, and the two "error:" lines
            // follow the tag outputs at indexes 7 and 8.
            string[] lines = Shop().Request(Cz).RunAll("Config", "config=Shop", "GetText", "TextID=Greeting", "param1=Jan", "ErrorMessages", "Property=usererror",
                "ErrorMessages", "Property=firsterror", "ErrorMessages", "Property=lasterror", "ErrorMessages", "Property=test", "Exception=EAttributesMissing",
                "ErrorMessages", "Property=test", "Exception=FormatException");
            // the config name has no property; the text has a second parameter that is not given
            Assert.Equal(new[] { "ErrorMessages: Chybí vlastnost", "ErrorMessages: EAttributesMissing", "ErrorMessages: " + lines[8].Substring("error: ".Length),
                "ErrorMessages: true", "ErrorMessages: false", "error: Attribute Config must contain property" }, lines.Skip(2).Take(6));
            // Without any recorded error, "test" answers false and the request prints no error
            // lines.
            Assert.Equal("ErrorMessages: false", Shop().Request(Cz).RunAll("ErrorMessages", "Property=test").Single());
        }

        [Fact]
        public void ConfigApiReadsTheTablesOfProfileAndLanguageAndReloadsThem()
        {
            // Runs in the En request, so the active profile is 2, whose Columns value 7 is
            // replaced by the template-set default 2.
            string[] r = Shop().Request(En).Run(x =>
            {
                LayoutModule m = x.Module;
                Tag shop = m.GetTag("Shop");
                // The list overload returns the typed string array of profile 2, and its "card"
                // default is ignored because a value exists. An unknown property returns the given
                // default 5.
                string before = m.GetConfigValue(shop, "Columns") + " " + string.Join(";", (string[])m.GetConfigValue(new List<object> { shop }, "Payments", "card")) + " " + m.GetConfigValue("Shop", "Nothing", 5);
                shop.SetTagValue("Columns", 3);
                shop.Save();
                // The value saved one line earlier is not yet seen: GetConfigValue still reads the
                // loaded tables, so this gives 2.
                string stale = m.GetConfigValue("Shop.Columns").ToString();
                // After reloading, both the tag overload and the dotted-name overload give the
                // saved 3.
                m.ReloadConfigTables();
                // GetConfigValues(profile 2, language 1) and GetConfigLangValues(profile 1,
                // language 2) return hashtables keyed by the lower-case tag and property names
                // without a dot. The language table holds only the language-dependent Title.
                // GetConfigNames returns the dotted lower-case names in property-ID order.
                return new[] { before, stale, m.GetConfigValue(shop, "Columns") + " " + m.GetConfigValue("Shop.Columns"), Table(m.GetConfigValues(2, 1)),
                    Table(m.GetConfigLangValues(1, 2)), string.Join(",", m.GetConfigNames(1, 1)) };
            });
            Assert.Equal(new[] { "2 card;transfer 5", "2", "3 3" }, r.Take(3)); // 7 is not possible in the template set
            // ShowPrices has no profile 2 value, so the boolean default is formatted as "True",
            // and lite_fallback keeps its tag default 2020.
            Assert.Equal("shopcolumns=3,shoppayments=card;transfer,shopshowprices=True,shoptitle=InShop,shopwidth=960,webconfig.skinlite_fallback=2020", r[3]);
            Assert.Equal("shoptitle=The shop", r[4]);
            Assert.Equal("shop.title,shop.columns,shop.showprices,shop.payments,shop.width,webconfig.skin.lite_fallback", r[5]);
        }

        [Fact]
        public void ConfigTableFollowsTheActiveSkinAfterItWasRead()
        {
            string[] r = Shop().Request(Cz).Run(x =>
            {
                Tag shop = x.Module.GetTag("Shop");
                // Profile 1's valid value 4 is read first, which loads a config table for profile
                // 1.
                string cz = x.Module.GetConfigValue(shop, "Columns").ToString();
                x.Manager.BusinessCore.ActiveProfile = x.Module.GetProfile(2); // the module serves the next shop on another skin
                x.Manager.ActualSkinID = 2;
                // The same tag read again after the switch gives profile 2's result 2 rather than
                // the 4 read earlier.
                return new[] { cz, x.Module.GetConfigValue(shop, "Columns").ToString() };
            });
            Assert.Equal(new[] { "4", "2" }, r);
        }

        [Fact]
        public void ReloadedConfigTablesServeAChangedLanguageValueInThisRequestAndTheNext()
        {
            Hosted h = Shop().Request(Cz);
            string[] r = h.Run(x =>
            {
                string before = (string)x.Module.GetConfigValue("Shop", "Title");
                Tag shop = x.Module.GetTag("Shop");
                // Language 1 is Czech, the active language of the Cz request.
                shop.SetTagLangValue("Title", 1, "Lípa");
                shop.Save();
                x.Module.ReloadConfigTables();
                string reloaded = (string)x.Module.GetConfigValue("Shop", "Title");
                // Starts the next request for the same shop in the same host. The expected "Lípa"
                // shows that the reloaded tables are still used there.
                x.Next(Cz);
                return new[] { before, reloaded, (string)x.Module.GetConfigValue("Shop", "Title") };
            });
            Assert.Equal(new[] { "Obchod", "Lípa", "Lípa" }, r);
        }

        [Fact]
        public void TextsApiFindsTextsAndGroupsAndClearsItsCache()
        {
            string[] r = Shop().Request(Cz).Run(x =>
            {
                LayoutModule m = x.Module;
                BusinessCore core = x.Manager.BusinessCore;
                // Text lookup ignores case ("welcome"), and an unknown text gives null. The
                // two-argument IsUserTextInDB with 1 answers False for Welcome. LoadTextsFromDB
                // with 0 returns all seven texts of profile 1/cs.
                string found = string.Join(",", m.GetTextValue("welcome"), m.GetTextValue("NoSuchText") ?? "null", m.IsUserTextInDB("Welcome"), m.IsUserTextInDB("Welcome", 1),
                    m.IsUserTextInDB("NoSuchText"), m.GetUserText("NoSuchText") == null, m.LoadTextsFromDB((Profile)core.ActiveProfile, core.ActiveLanguage, 0).Count);
                // Expects two groups, one of them top-level because Countries has a parent.
                // GetTextGroup finds a group by its ExternalID and returns null for an unknown
                // one.
                string groups = string.Join(",", m.GetTextGroups().Count, m.GetTopLevelTextGroups().Count, m.GetTextGroup("COUNTRIES").TextID, m.GetTextGroup("NONE") == null, LayoutModule.IsUserTextsLocked());
                UserText created = m.CreateUserText();
                created.UserTextIdentifier = "Delivery";
                created.SetTextValue("Zdarma", core.ActiveLanguage);
                created.Save();
                // The new text is saved but not yet found, because the text cache built by the
                // earlier lookups is still in use.
                string beforeClear = m.GetTextValue("Delivery") ?? "null";
                m.ClearTextCache();
                // Clearing the cache makes the next lookup read the saved text "Zdarma".
                return new[] { found, groups, beforeClear, m.GetTextValue("Delivery") };
            });
            Assert.Equal(new[] { "Vítejte,null,True,False,False,True,7", "2,1,Countries,True,False", "null", "Zdarma" }, r);
        }

        [Fact]
        public void TagGroupsAndTagsAreFoundAndCreated()
        {
            string[] r = Shop().Request(Cz).Run(x =>
            {
                LayoutModule m = x.Module;
                TagGroups mail = m.CreateTagGroup();
                mail.Name = "Mail";
                Tag basic = mail.CreateTag();
                basic.Name = "MailBasic";
                // Setting a value on a tag of a new group also creates that property, and saving
                // the group saves the tag with it.
                basic.SetTagValue("Sender", "shop@example.com", true);
                mail.Save();
                // Groups are listed in creation order. GetTagGroups(string) matches the
                // ExternalID, while GetTagGroupsByName and FindTag ignore case. The new tag's
                // value is returned at once without ReloadConfigTables.
                return new[] { string.Join(",", m.GetTagGroups().Cast<TagGroups>().Select(g => g.Name)), m.GetTagGroups("WEB").Name, (m.GetTagGroups("NONE") == null).ToString(),
                    m.GetTagGroupsByName("shop").Tags.FindTag("SHOP").Name, (m.GetTagGroupsByName(".") == null).ToString(), (m.GetTag("NoSuchTag") == null).ToString(),
                    m.GetTag("MailBasic").TagGroups.Name + " " + m.GetConfigValue("MailBasic", "Sender") };
            });
            Assert.Equal(new[] { "Shop,Web,Mail", "Web", "True", "Shop", "True", "True", "Mail shop@example.com" }, r);
        }

        [Fact]
        public void UserTextsKeepTheirLanguageTextsAndTextGroups()
        {
            Store s = Shop();
            // No request is used here, so the active profile and language are set on the core
            // directly before texts are read.
            s.Core.ActiveProfile = new Profile(s.Core, 1);
            s.Core.ActiveLanguage = new Language(s.Core, 1);
            Language en = new Language(s.Core, 2);
            UserText greeting = new UserText(s.Core, "Greeting");
            // TextValue follows the active language (cs) and GetTextValue(2) gives profile 1's
            // English text. DefaultTextSK is null because the store has no Slovak text.
            Assert.Equal(new[] { "Dobrý den, {0} {1}!", "Hello, {0} {1}!", "Dobrý den, {0} {1}!", null }, new[] { greeting.TextValue, greeting.GetTextValue(2), greeting.DefaultTextCS, greeting.DefaultTextSK });
            Assert.Equal("Common", greeting.TextGroup.TextID);
            greeting.SetTextValue("Nazdar", en);
            greeting.Save();
            Assert.Equal("Nazdar", new UserText(s.Core, "Greeting").GetUserLanguageText(2).GetText());
            // Reset leaves the three language-text rows in place: the count at the end of this
            // block is still 3.
            greeting.ResetTextValue(en); // back to the default text
            greeting.Save();
            Assert.Equal("Hello, {0} {1}!", new UserText(s.Core, "Greeting").GetTextValue(2));

            UserText copy = new UserText(s.Core);
            // CopyTo copies all three language texts, and CopyDefaultTextsTo copies the same
            // profile/language pairs: 1/1, 1/2 and 2/2.
            greeting.CopyTo(copy);
            copy.UserTextIdentifier = "Greeting2";
            copy.Save();
            UserText defaults = new UserText(s.Core) { UserTextIdentifier = "Greeting3" };
            greeting.CopyDefaultTextsTo(defaults);
            defaults.Save();
            Assert.Equal(3, new UserText(s.Core, "Greeting2").AllUserLanguageTexts.Count);
            Assert.Equal(new[] { "1/1", "1/2", "2/2" }, new UserText(s.Core, "Greeting3").AllUserLanguageTexts.Cast<UserLanguageText>().Select(t => t.IDProfile + "/" + t.IDLanguage));
            Assert.Equal(3, new UserText(s.Core, "Greeting").AllUserLanguageTexts.Count);

            TextGroup countries = new TextGroup(s.Core, 2);
            // Moves the copy into Countries and takes Country_SK out of it, so the saved group
            // holds Country_CZ and Greeting2.
            countries.Add(copy);
            countries.Remove(new UserText(s.Core, "Country_SK"));
            countries.Save();
            TextGroup loaded = new TextGroup(s.Core, 2);
            Assert.Equal(new[] { "Country_CZ", "Greeting2" }, loaded.AllUserTexts.Cast<UserText>().Select(t => t.UserTextIdentifier));
            Assert.Equal(2, loaded.SelectedUserTexts.Count);
            // Welcome belongs to Common, so the Countries group does not find it.
            Assert.Null(loaded.GetUserText("Welcome"));
            // Common has children because Countries names it as its parent group.
            Assert.True(new TextGroup(s.Core, 1).HasChildGroups);
        }

        [Fact]
        public void TagPropertiesGiveTypedLanguageAndTemplateSetValues()
        {
            Store s = Shop();
            s.Core.ActiveProfile = new Profile(s.Core, 1);
            s.Core.ActiveLanguage = new Language(s.Core, 1);
            Tag shop = new Tag(s.Core, "Shop");
            TemplateSet basic = new TemplateSet(s.Core, 1);
            // Values come from profile 1. Title's text cannot be read as an integer, so
            // GetIntTagValue returns the given 9. A missing property reads as an empty string.
            Assert.Equal(new object[] { 4, 4, 9, false, "", "The shop" }, new object[] { shop.GetTagValue("Columns"), shop.GetIntTagValue("Columns", 0),
                shop.GetIntTagValue("Title", 9), shop.GetBoolTagValue("ShowPrices", true), shop.GetStrTagValue("Nothing"), shop.GetTagLangValue("Title", 2) });
            TagProperties columns = shop.TagProperties.FindByName("columns");
            // DefaultValue is the tag default typed as int (3), and GetDefaultValue(basic) is the
            // template-set default 2. Value texts are looked up by position in the possible
            // values, so 3 gives "three" and 4 gives "čtyři" in the template set's texts. The
            // current 4 is allowed.
            Assert.Equal(new object[] { 3, 2, "three", "čtyři", false }, new object[] { columns.DefaultValue, columns.GetDefaultValue(basic), columns.GetValueText(3),
                columns.GetDefaultForTemplate(basic).GetValueText(4), columns.IsInvalidValue(basic) });
            // 9 is outside 2;3;4, so the value becomes invalid for the template set.
            columns.TagValue.Value = 9;
            Assert.True(columns.IsInvalidValue(basic));
            TagProperties width = shop.TagProperties.FindByName("width");
            width.TagValue.Value = 1024;
            Assert.False(width.IsInvalidValue(basic)); // no allowed values and no rule of the template set

            // Sets Title per language ID in one call, and the reload below returns both entries.
            shop.SetTagValue2("Title", new Dictionary<int, string> { { 1, "Lípa" }, { 2, "Linden" } }, false);
            shop.Save();
            Assert.Equal("1:Lípa,2:Linden", string.Join(",", ((Dictionary<int, string>)new Tag(s.Core, "Shop").GetTagValue2("Title")).Select(v => v.Key + ":" + v.Value)));
            // Removes only language 2's text, which leaves the single Czech value.
            shop.ResetLangValue("Title", 2);
            shop.Save();
            Assert.Equal(1, new Tag(s.Core, "Shop").GetTagProperty("Title").TagPropertyLangValues.Count);
            columns = new Tag(s.Core, "Shop").GetTagProperty("Columns");
            // Only profile 2's row is dropped; profile 1's value row stays.
            columns.RemoveValueForProfile(2); // another profile's value than the active one's
            columns.Save();
            Assert.Equal(new[] { 1 }, new Tag(s.Core, "Shop").GetTagProperty("Columns").TagPropertiesValues.Cast<TagPropertiesValues>().Select(v => v.IDProfile));

            var log = new TagGroups(s.Core, 1).ReadChangesLogAsync().Result.Cast<GlobalSectionChangeLogItem>();
            // Each log item exposes the property name and its new value, and the expected order is
            // the reverse of the change-log row IDs.
            Assert.Equal(new[] { "ShowPrices false", "Columns 4" }, log.Select(i => i.Values["KeyName"] + " " + i.Values["strNewValue"]));
        }

        #endregion

        #region Rules and error paths

        [Fact]
        public void ProfileValueGivesWayToTheTemplateSetAndBadValuesAreReported()
        {
            // Adds a template-set rule for ShowPrices with default true and IsSupported false.
            Store s = Shop().Row("TagPropertiesDefValueForTemplate", "IDTagPropertiesDefValueForTemplate", 2, "IDTagProperties", 3, "IDTemplateSet", 1, "DefaultValue", "true", "IsSupported", false);
            // Width's profile value "wide" cannot be read as an Int32, so an empty output and a
            // read error for shopwidth are expected.
            string[] r = s.Request(Cz).RunAll("GetConfigValue", "Config=Shop", "Property=ShowPrices", "GetConfigValue", "Config=Shop", "Property=Width");
            Assert.Equal(new[] { "GetConfigValue: True", "GetConfigValue: ", "error: Read Config Param shopwidth" }, r); // unsupported: the template set's default
        }

        [Fact]
        public void TagsOfAGroupAndPropertiesOfATagAreOrderedByPriority()
        {
            // Adds Basket with priority 9, Menu with priority 1, and a Logo property with priority
            // -1 on Shop.
            Store s = Shop().Row("Tag", "IDTag", 3, "Name", "Basket", "IDTagGroups", 1, "Priority", 9).Row("Tag", "IDTag", 4, "Name", "Menu", "IDTagGroups", 1, "Priority", 1)
                .Row("TagProperties", "IDTagProperties", 7, "IDTag", 1, "Name", "Logo", "Type", "System.String", "Priority", -1);
            TagCollection tags = new TagGroups(s.Core, 1).Tags;
            // Ordering applies only once OrderByPriority is set on each collection. Logo then
            // comes first, and Shop, which has no priority row, comes before Menu.
            tags.OrderByPriority = true;
            TagPropertiesCollection properties = tags.FindTag("Shop").TagProperties;
            properties.OrderByPriority = true;
            Assert.Equal("Shop,Menu,Basket Logo,Title,Columns,ShowPrices,Payments,Width",
                string.Join(",", tags.Cast<Tag>().Select(t => t.Name)) + " " + string.Join(",", properties.Cast<TagProperties>().Select(p => p.Name)));
        }

        [Fact]
        public void DomainValueIsFoundForParentDomainsAndTypedWithoutDefault()
        {
            // "*.example" matches shop-cz.example, but ".cz-shop.example" names a different
            // domain, so Title keeps its Czech value.
            object[] r = Shop().Request(Cz, null, "ForDomain[*.example]:Shop.Columns", "5", "ForDomain[.cz-shop.example]:Shop.Title", "x").Run(x => new[]
            {
                x.Module.GetConfigValue("Shop", "Columns"), x.Module.GetConfigValue("Shop", "Columns", null), x.Module.GetConfigValue("Shop", "Title", null)
            });
            // Without a default argument the domain value stays the raw string "5". Passing a
            // default, even null, converts it to the property's Int32 type.
            Assert.Equal(new object[] { "5", 5, "Obchod" }, r);
        }

        [Fact]
        public void TextsFallBackToTheDefaultLanguageAndToTheFallbackOfTheTag()
        {
            string[] r = Shop().Request(Cz).Run(x =>
            {
                // Switches profile 1 to English for the rest of this request.
                x.Manager.BusinessCore.ActiveLanguage = new Language(x.Manager.BusinessCore, 2);
                InShopModuleParametersTable p = new InShopModuleParametersTable { { "TextID", "Nothing" }, { "text", "Ahoj" }, { "DefaultEN", "Hello" } };
                // Hours has no English text, so the default-language Czech text is expected. For
                // the missing text, DefaultEN wins over "text" because English is active.
                return new[] { x.Module.GetTextValue("Hours"), x.Module.GetTextValue("Welcome"), (string)x.Module.ProcessTag("GetText", p) };
            });
            Assert.Equal(new[] { "Po–Pá", "Welcome", "Hello" }, r);
        }

        [Fact]
        public void WithoutSpLoadTextsTextsComeFromTheProfileCollectionAndThePageCacheUntilCleared()
        {
            string[] r = Shop().Request(Cz).Run(x =>
            {
                DBEngine.Procedures.Remove("spLoadTexts"); // a database without it: the texts of groups of priority 0 are loaded for the profile
                LayoutModule m = x.Module;
                Func<string> texts = () => m.GetTextValue("Welcome") + "|" + m.GetTextValue("Greeting") + "|" + m.GetTextValue("Country_SK");
                // Lists the page-cache entries whose keys begin with "profileid", where the texts
                // of a profile and language are kept.
                Func<string> pageKeys = () => string.Join(",", x.Manager.PageCache.Keys.Cast<string>().Where(k => k.StartsWith("profileid")));
                string first = texts(), keys = pageKeys();
                // Changes the stored texts of profile 1/cs after the first read, to show that
                // later reads come from the page cache.
                foreach (DataRow row in x.Manager.BusinessCore.DBEngineMod.Rows("UserLanguageText").Where(t => (int)t["IDProfile"] == 1 && (int)t["IDLanguage"] == 1))
                    row["DefaultText"] = "new " + row["DefaultText"];
                string cached = texts();
                // Removes the page-cache entry, so the next read loads the changed rows.
                m.ClearTextCache();
                return new[] { first, keys, cached, pageKeys(), texts() };
            });
            Assert.Equal(new[] { "Vítejte|Dobrý den, {0} {1}!|Slovensko", "profileid_1_&_languageid_1", "Vítejte|Dobrý den, {0} {1}!|Slovensko", "",
                "new Vítejte|new Dobrý den, {0} {1}!|new Slovensko" }, r);
        }

        [Fact]
        public void UserErrorIsTheTextOfTheFirstErrorAndTheMessageAddsItsArrayOrTableRow()
        {
            // Gives the ExceptionWithFormatConsts type a Czech text with one placeholder, which
            // the exception's format value fills.
            Store s = Shop().Row("UserText", "IDUserText", 8, "UserTextIdentifier", "ExceptionWithFormatConsts")
                .Row("UserLanguageText", "RowID", 99, "IDUserText", 8, "IDProfile", 1, "IDLanguage", 1, "DefaultText", "Chybí {0}", "UseUserText", false);
            string[] r = s.Request(Cz).Run(x =>
            {
                // Runs ErrorMessages with a Row parameter. With an empty Property, Message "array"
                // joins the user array and "table" reads the user-table entry named by Row.
                Func<string, string, string> tag = (property, message) => (string)x.Module.ProcessTag("ErrorMessages",
                    new InShopModuleParametersTable { { "Property", property }, { "Message", message }, { "Row", "row" } });
                Error plain = new Error(new Exception("plain"), "Zkuste to znovu", null);
                plain.UserArray.Add("a"); plain.UserArray.Add("b"); plain.UserTable["row"] = "value";
                // This error is recorded first, so usererror gives its user text and firsterror,
                // with a message, prefixes the exception type name.
                x.Manager.SetLastError(plain);
                string[] first = { tag("usererror", ""), tag("firsterror", "message"), tag("", "array"), tag("", "table") };
                // Each error list is cleared so that the next recorded error becomes the first.
                x.Manager.ErrorList.Clear();
                // The type's text "Chybí {0}" is filled with "Title".
                x.Manager.SetLastError(new ExceptionWithFormatConsts("m", "Title"));
                string formatted = tag("usererror", "");
                x.Manager.ErrorList.Clear();
                x.Manager.SetLastError(new ExceptionWithCode("Welcome", "coded"));
                return first.Concat(new[] { formatted, tag("usererror", "") }).ToArray();
            });
            Assert.Equal(new[] { "Zkuste to znovu", "Exception\r\nZkuste to znovu", "a,b", "value", "Chybí Title", " Vítejte" }, r); // the code's text follows the type's text (none)
        }

        #endregion
    }
}
