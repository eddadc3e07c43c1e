/*
 * Starts the layout module on whole requests and checks three things: what it registers, how the
 * sample data serves the dark domain, and how texts follow the requested domain. TwoShops maps
 * each host to its own profile through InputCondition rows. Each profile has one default language
 * and its own text row, and both use the same skin, so the host alone decides which profile,
 * language and text are used.
 */
using System.Linq;
using Quaretix.InShop.Modules;
using Xunit;

namespace Quaretix.InShop.LayoutModule.Tests
{
    public class StartTests
    {
        static Store TwoShops()
        {
            return new Store()
                .Row("Language", "IDLanguage", 1, "Code", "cs", "IsDefault", true).Row("Language", "IDLanguage", 2, "Code", "en")
                .Row("Profile", "IDProfile", 1, "IsDefault", true).Row("Profile", "IDProfile", 2)
                .Row("InputCondition", "IDInputCondition", 1, "URL", "shop-cz.example", "IDProfile", 1)
                .Row("InputCondition", "IDInputCondition", 2, "URL", "shop-en.example", "IDProfile", 2)
                .Row("ProfileLanguage", "RowID", 1, "IDProfile", 1, "IDLanguage", 1, "IsDefault", true)
                .Row("ProfileLanguage", "RowID", 2, "IDProfile", 2, "IDLanguage", 2, "IsDefault", true)
                .Row("TemplateSet", "IDTemplateSet", 1, "Directory", "basic").Row("Schema", "IDSchema", 1, "Directory", "blue")
                .Row("Skin", "IDSkin", 1, "IDTemplateSet", 1, "IDSchema", 1)
                .Row("SkinUsageCondition", "RowID", 1, "IDSkin", 1, "IDProfile", 1, "IsDefault", true)
                .Row("SkinUsageCondition", "RowID", 2, "IDSkin", 1, "IDProfile", 2, "IsDefault", true)
                .Row("Level", "IDLevel", 1, "Type", (byte)1)
                .Row("UserText", "IDUserText", 1, "UserTextIdentifier", "Welcome")
                .Row("UserLanguageText", "RowID", 1, "IDUserText", 1, "IDProfile", 1, "IDLanguage", 1, "DefaultText", "Vítejte")
                .Row("UserLanguageText", "RowID", 2, "IDUserText", 1, "IDProfile", 2, "IDLanguage", 2, "DefaultText", "Welcome");
        }

        [Fact]
        public void ModuleRegistersItsTagsActionsAndPages()
        {
            // CurrencyList gives 0 because TwoShops has no Currency rows. LanguageList, asked
            // under the name Languages1, gives the one language of the shop-cz profile.
            string[] registered = TwoShops().Request("http://shop-cz.example/").Run(r => new[]
            {
                r.Module.GetModuleName(), (r.Module.RegisterTagProcessor() && r.Module.RegisterActionProcessor()).ToString(),
                string.Join(",", r.Module.GetSupportedTags().Select(t => t.Name)), r.Module.GetSupportedActions().Count.ToString(),
                r.Module.GetSupportedPageIdentifiers().Single().Name, r.Module.GetCollection("CurrencyList", new InShopModuleParametersTable()).Count.ToString(),
                r.Module.GetCollection("LanguageList", "Languages1", new InShopModuleParametersTable()).Count.ToString()
            });
            Assert.Equal("LayoutModule", registered[0]);
            Assert.Equal("True", registered[1]);
            // The module is expected to register 42 tags and 8 actions, and staticpage as its only
            // page identifier.
            Assert.Equal(42, registered[2].Split(',').Length);
            Assert.Contains("IncludeCss", registered[2].Split(','));
            Assert.Equal(new[] { "8", "staticpage", "0", "1" }, registered.Skip(3));
        }

        [Fact]
        public void SampleDataGivesTheDarkDomainItsSchemaAndTemplatesAndSavesItsProfile()
        {
            Store s = new Store();
            // Sample data is loaded with ReadXml from example/data.xml, found four directories
            // above the test's base directory, instead of building rows one by one.
            s.DB.Database.ReadXml(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../example/data.xml"));
            // The supplied path is the schema CSS that the Layout line reports for the dark
            // domain. Profile.Save runs with this=70 and reports done.
            string[] lines = s.Request("http://shop-dark.example/", new[] { "layout/schemata/dark/View/css/styles.css", "s" }).RunAll("Layout", "Profile.Save", "this=70");
            Assert.Contains("skin=DARK_SKIN schema=~/layout/schemata/dark/View/css/styles.css original= templates: LAYOUT=", lines[0]);
            Assert.Equal(new[] { "Profile.Save: done" }, lines.Skip(1));
        }

        [Fact]
        public void GetTextFollowsTheProfileOfTheDomain()
        {
            Store s = TwoShops();
            // Both hosts ask for the same TextID, and each gets the DefaultText stored for its own
            // profile and language.
            Assert.Equal(new[] { "GetText: Vítejte" }, s.Request("http://shop-cz.example/").RunAll(new[] { "GetText", "TextID=Welcome" }));
            Assert.Equal(new[] { "GetText: Welcome" }, s.Request("http://shop-en.example/").RunAll(new[] { "GetText", "TextID=Welcome" }));
        }
    }
}
