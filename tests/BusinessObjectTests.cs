/*
 * xUnit tests of the business objects, run against an in-memory Store that each test seeds table
 * by table through Store.Row. A test acts through object constructors on s.Core and saves. It then
 * reloads by constructing a new object with the same key and asserts on that copy, so the checks
 * read the saved state. Shop() seeds the common languages, currencies, profiles and skins, and
 * Blue() seeds one schema with two attribute values. Several tests set ActiveProfile, ActiveSkin
 * or ActiveLanguage on s.Core before reading, because the values they assert change with these.
 */
using System;
using System.Linq;
using System.Xml;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.Misc.Exceptions;
using Xunit;

namespace Quaretix.InShop.LayoutModule.Tests
{
    public class BusinessObjectTests
    {
        /// <summary>A shop: languages cs/en/de with their currencies, profile 1 (cs default, en) and 2, skins 1 and 2.</summary>
        static Store Shop()
        {
            // Each Row call names a table and then gives column and value pairs. Profile 1 links
            // only cs and en through ProfileLanguage, and en has an empty FlagImage. Profile 2 has
            // no languages at all. Language de has no CurrenciesForLanguage row. The profile tests
            // rely on these gaps.
            return new Store()
                .Row("Language", "IDLanguage", 1, "Code", "cs", "ExternalID", "lang-cs")
                .Row("Language", "IDLanguage", 2, "Code", "en", "ExternalID", "lang-en")
                .Row("Language", "IDLanguage", 3, "Code", "de", "ExternalID", "lang-de")
                .Row("Currency", "IDCurrency", 1, "Code", "CZK").Row("Currency", "IDCurrency", 2, "Code", "EUR")
                .Row("CurrenciesForLanguage", "IDCurrenciesForLanguage", 1, "IDLanguage", 1, "IDCurrency", 1)
                .Row("CurrenciesForLanguage", "IDCurrenciesForLanguage", 2, "IDLanguage", 2, "IDCurrency", 2)
                .Row("Profile", "IDProfile", 1, "TextID", "shop", "ExternalID", "prof-1", "IsDefault", true)
                .Row("Profile", "IDProfile", 2, "TextID", "b2b", "ExternalID", "prof-2", "IsDefault", false)
                .Row("ProfileLanguage", "RowID", 1, "IDProfile", 1, "IDLanguage", 1, "IsDefault", true, "FlagImage", "cz.png")
                .Row("ProfileLanguage", "RowID", 2, "IDProfile", 1, "IDLanguage", 2, "IsDefault", false, "FlagImage", "")
                .Row("RightsHolder", "ID", 1, "Name", "Web")
                .Row("Skin", "IDSkin", 1, "TextID", "summer").Row("Skin", "IDSkin", 2, "TextID", "winter");
        }

        /// <summary>
        /// Maps each item of a business collection to an int with the given selector, in the
        /// collection's order, so a whole collection can be compared with an array such as { 1, 3
        /// }; Cast throws if an item is not a BaseBusinessObject.
        /// </summary>
        static int[] Ids(BasicCollection c, Func<BaseBusinessObject, int> id) { return c.Cast<BaseBusinessObject>().Select(id).ToArray(); }

        #region B1 Profile

        [Fact]
        public void ProfileLanguagesAndCurrenciesAreKeptInTheStore()
        {
            Store s = Shop();
            Profile p = new Profile(s.Core, 1);
            Language de = new Language(s.Core, 3);
            p.AddLanguage(de);
            p.AddLanguage(de); // already there: not added twice
            // Removing en (2) leaves cs (1) from the seed and de (3) just added, which the reload
            // checks in that order.
            p.RemoveLanguage(new Language(s.Core, 2));
            p.Save();

            // The assertions read a fresh Profile, so they test what Save stored, not the instance
            // that was changed.
            Profile loaded = new Profile(s.Core, 1);
            Assert.Equal(new[] { 1, 3 }, Ids(loaded.ProfileLanguages, x => ((ProfileLanguage)x).IDLanguage));
            Assert.True(loaded.IsLanguageEnabled(de));
            Assert.False(loaded.IsLanguageEnabled(2));
            // The seed links CZK only to cs and EUR only to en; once en is removed, the test
            // expects CZK enabled and EUR not.
            Assert.True(loaded.IsCurrencyEnabled(new Currency(s.Core, 1)));
            Assert.False(loaded.IsCurrencyEnabled(new Currency(s.Core, 2)));
            Assert.Equal("cs", loaded.DefaultLanguage.Code);
            // Profile 2 has no ProfileLanguage rows, and its DefaultLanguage is expected to be
            // null rather than to throw.
            Assert.Null(new Profile(s.Core, 2).DefaultLanguage);
            Assert.Throws<EdbItmNotExists>(() => loaded.RemoveLanguage(new Language(s.Core, 2))); // not in the profile
        }

        [Fact]
        public void SkinUsageConditionsAreAddedEditedDeletedAndSelectedByTheActiveSkin()
        {
            Store s = Shop();
            Skin summer = new Skin(s.Core, 1), winter = new Skin(s.Core, 2);
            Profile p = new Profile(s.Core, 1);
            // The active profile and skin are set before the conditions are added;
            // SelectedSkinUsageConditions is later read against the active skin, which is switched
            // to winter further down.
            s.Core.ActiveProfile = p;
            s.Core.ActiveSkin = summer;
            // Summer is added twice and winter once, all for cs. The reload expects two selected
            // conditions while summer is active, so both identical summer conditions are stored,
            // three rows in all.
            foreach (Skin skin in new[] { summer, summer, winter })
                p.AddNewSkinUsageCondition(new SkinUsageCondition(s.Core) { Skin = skin, Language = new Language(s.Core, 1) });
            p.Save();

            Profile loaded = new Profile(s.Core, 1);
            Assert.Equal(2, loaded.SelectedSkinUsageConditions.Count);
            // The edit goes through a separate SkinUsageCondition loaded by the RowID of the first
            // stored condition, which EditSkinUsageCondition then hands back to the profile.
            SkinUsageCondition edited = new SkinUsageCondition(s.Core, ((SkinUsageCondition)loaded.AllSkinUsageConditions[0]).RowID);
            edited.IsDefault = true;
            edited.Language = new Language(s.Core, 2);
            loaded.EditSkinUsageCondition(edited);
            // Deletes the second summer condition, so the three stored conditions become the two
            // that AllSkinUsageConditions counts after the reload.
            loaded.DeleteSkinUsageCondition((SkinUsageCondition)loaded.SelectedSkinUsageConditions[1]);
            loaded.DeleteSkinUsageCondition(new SkinUsageCondition(s.Core)); // not among them: nothing deleted
            loaded.Save();

            // With winter active, only the winter condition (IDSkin 2) is selected, while
            // AllSkinUsageConditions still lists both remaining rows.
            s.Core.ActiveSkin = winter;
            Profile again = new Profile(s.Core, 1);
            Assert.Equal(2, again.AllSkinUsageConditions.Count);
            SkinUsageCondition first = (SkinUsageCondition)again.AllSkinUsageConditions[0];
            Assert.True(first.IsDefault);
            Assert.Equal("en", first.Language.Code);
            Assert.Equal(new[] { 2 }, Ids(again.SelectedSkinUsageConditions, x => ((SkinUsageCondition)x).IDSkin));
            // Winter is in profile 1 through its usage condition; profile 2 has no conditions at
            // all.
            Assert.True(winter.IsInProfile(again));
            Assert.False(winter.IsInProfile(new Profile(s.Core, 2)));
        }

        [Fact]
        public void DefaultPageOfAProfileAndItsPosition()
        {
            // Profile 1's reference is language independent, with address contact.htm and
            // WindowType 2. Profile 2's reference has an empty address of its own, and one
            // language attribute row gives o-nas.htm for cs (language 1).
            Store s = Shop()
                .Row("URLReference", "IDURLReference", 1, "ReferID", "profile_1", "URLAddress", "contact.htm", "LangInDependent", true, "IsDefault", true, "WindowType", 2)
                .Row("URLReference", "IDURLReference", 2, "ReferID", "profile_2", "URLAddress", "", "LangInDependent", false, "IsDefault", true, "WindowType", 1)
                .Row("URLReferenceLangAttrs", "IDURLReferenceLangAttrs", 1, "IDURLReference", 2, "IDLanguage", 1, "URLAddress", "o-nas.htm");
            // Profile 2's default page depends on the active language, so the language is set
            // before reading.
            s.Core.ActiveLanguage = new Language(s.Core, 1);
            Profile shop = new Profile(s.Core, 1), b2b = new Profile(s.Core, 2);
            // Replace turns backslashes into slashes, so the path compares the same whichever
            // separator joins it.
            Assert.Equal("profile_1/contact.htm", shop.DefaultPage.Replace('\\', '/'));
            // In these assertions, WindowType 2 gives WINDOW_POPUP and WindowType 1 gives
            // WINDOW_NEW.
            Assert.Equal(URLReference.EnumUrlWindowPosition.WINDOW_POPUP, shop.DefaultPagePosition);
            // The language-dependent path puts the language's ExternalID after the ReferID, here
            // profile_2_lang-cs.
            Assert.Equal("profile_2_lang-cs/o-nas.htm", b2b.DefaultPage.Replace('\\', '/'));
            Assert.Equal(URLReference.EnumUrlWindowPosition.WINDOW_NEW, b2b.DefaultPagePosition);
            s.Core.ActiveLanguage = new Language(s.Core, 2); // no address in English: the welcome page
            Assert.Equal("WELCOME", b2b.DefaultPage);
            // On the welcome fallback, the position is Primary, whatever the reference's
            // WindowType.
            Assert.Equal(URLReference.EnumUrlWindowPosition.Primary, b2b.DefaultPagePosition);
        }

        [Fact]
        public void MerchantEmailsAreTheMailBasicTagValuesOfTheProfile()
        {
            // Seeds a MailBasic tag in a tag group with two properties; their DefaultValue gives
            // the e-mails before any are set.
            Store s = Shop()
                .Row("TagGroups", "IDTagGroups", 1, "ExternalID", "E3B725FC-3476-4C6D-B6AB-17559C01321C")
                .Row("Tag", "IDTag", 1, "Name", "MailBasic", "IDTagGroups", 1)
                .Row("TagProperties", "IDTagProperties", 1, "IDTag", 1, "Name", "RecipientAddress", "Type", "System.String", "DefaultValue", "orders@shop.cz")
                .Row("TagProperties", "IDTagProperties", 2, "IDTag", 1, "Name", "SenderAddress", "Type", "System.String", "DefaultValue", "info@shop.cz");
            Profile p = new Profile(s.Core, 1);
            // p is made the active profile before its e-mails are read or set, and profile 2 is
            // made active before its own are read.
            s.Core.ActiveProfile = p;
            Assert.Equal("orders@shop.cz", p.MerchantRecipientEmail);
            p.MerchantSenderEmail = "sales@shop.cz";
            p.MerchantRecipientEmail = "eshop@shop.cz";
            Assert.Equal("sales@shop.cz", p.MerchantSenderEmail);
            Assert.Equal("eshop@shop.cz", p.MerchantRecipientEmail);
            s.Core.ActiveProfile = new Profile(s.Core, 2);
            Assert.Equal("info@shop.cz", new Profile(s.Core, 2).MerchantSenderEmail);
        }

        [Fact]
        public void FlagPicturesAreFoundInTheFileStore()
        {
            Store s = Shop();
            Profile p = new Profile(s.Core, 1);
            // The file row uses the flag code that GetFlagCode gives for cs's ExternalID as its
            // sub-level, with level 9; the test expects the picture lookups to find it through
            // that code.
            s.Row("DSG_SQLFS_File", "guidID", "9f0c", "intSubLevelID", p.GetFlagCode("lang-cs"), "intLevelID", 9);
            // Single throws unless exactly one picture info comes back.
            PictureInfo flag = p.GetPictureInfos(null).Single(); // English has no flag image
            // The property name is Flag_ followed by the language's ExternalID, and the path is
            // the ProfileLanguage's FlagImage.
            Assert.Equal(new[] { "cz.png", "9f0c", "Flag_lang-cs" }, new[] { flag.Path, flag.PictureID, flag.Property });
            Assert.Equal("9f0c", p.GetPictureGuid("Flag_lang-cs"));
            // A flag with no file row, or a property that is not a flag, gives an empty string
            // rather than null.
            Assert.Equal("", p.GetPictureGuid("Flag_lang-en"));
            Assert.Equal("", p.GetPictureGuid("Logo"));
        }

        [Fact]
        public void DefaultProfileIsTheOneWithTheDefaultBit()
        {
            Store s = Shop();
            // True asks for the profile with IsDefault set; per the second assertion, false gives
            // the one without it.
            Assert.Equal("shop", new Profile(s.Core, true).Name);
            Assert.Equal("b2b", new Profile(s.Core, false).Name);
            // Clears the bit directly in the underlying DataTable, which skips the business
            // objects.
            s.DB.Database.Tables["Profile"].Rows[0]["IsDefault"] = false;
            Assert.Equal(1, new Profile(s.Core, true).IDProfile); // the key is cached
            // A fresh Store has no profile rows, so asking for the default profile throws.
            Assert.Throws<EdbItmNotExists>(() => new Profile(new Store().Core, true));
        }

        #endregion

        #region B2 Skin

        [Fact]
        public void LockedSkinKeepsItsSchema()
        {
            Store s = Shop().Row("Schema", "IDSchema", 1, "Directory", "blue").Row("Schema", "IDSchema", 2, "Directory", "red");
            Skin skin = new Skin(s.Core, 1) { Schema = new Schema(s.Core, 1) };
            // The schema is saved before LockSchema, and the reload shows that the lock itself is
            // stored.
            skin.Save();
            skin.LockSchema();
            Skin loaded = new Skin(s.Core, 1);
            Assert.True(loaded.SchemaLocked);
            loaded.Schema = new Schema(s.Core, 1); // the same schema: no change
            // While the schema is locked, any other schema, null included, throws
            // EPropertyProtectionViolation; only the same schema passes.
            Assert.Throws<EPropertyProtectionViolation>(() => loaded.Schema = new Schema(s.Core, 2));
            Assert.Throws<EPropertyProtectionViolation>(() => loaded.Schema = null);
            loaded.UnlockSchema();
            loaded.Schema = new Schema(s.Core, 2);
            // After UnlockSchema the change is allowed and saved, and a fresh Skin reads the red
            // directory.
            loaded.Save();
            Assert.Equal("red", new Skin(s.Core, 1).Schema.Directory);
        }

        #endregion

        #region B3 Schema and SchemaVariant

        /// <summary>Schema "blue" (1) with layouts H_3COL, H_LEVY_HLAVNI and their css files, main variant: color and a definition of h1.</summary>
        static Schema Blue(Store s)
        {
            // LayoutIdentifiers, PossibleSchemata and InsertedCss are parallel semicolon lists.
            // H_3COL pairs with a.css and 0, and H_LEVY_HLAVNI with b.css and 1. That is why the
            // later tests find b.css and an inserted css only for H_LEVY_HLAVNI.
            s.Row("Schema", "IDSchema", 1, "Directory", "blue", "ExternalID", "sch-blue", "LayoutIdentifiers", "H_3COL;H_LEVY_HLAVNI", "PossibleSchemata", "a.css;b.css", "InsertedCss", "0;1");
            Schema blue = new Schema(s.Core, 1);
            // The main variant gets a CSS variable color=red and a CSS definition font=bold under
            // selector h1; most Values assertions start from these two.
            blue.MainVariant.SetSchemaAttributeValue(SchemaAttributeUsage.CSSVARIABLE, "color", "red", true);
            blue.MainVariant.SetSchemaAttributeValue(SchemaAttributeUsage.CSSDEFINITION, "font", "h1", "bold", true, false, true);
            blue.Save();
            // Returns a freshly loaded Schema, so callers start from what was saved.
            return new Schema(s.Core, 1);
        }

        /// <summary>
        /// Gives Name=Value strings in the variant's attribute order, such as { "color=red",
        /// "font=bold" } for Blue's main variant.
        /// </summary>
        static string[] Values(SchemaVariant v) { return v.SchemaAttributes.Cast<SchemaAttribute>().Select(a => a.Name + "=" + a.Value).ToArray(); }

        [Fact]
        public void SchemaCloneCopiesItsVariantsIntoTheNewSchema()
        {
            Store s = new Store();
            Schema blue = Blue(s);
            // Only the working variant changes to navy, so the clone has to keep its main and
            // working variants apart.
            blue.WorkingVariant.SetSchemaAttributeValue(SchemaAttributeUsage.CSSVARIABLE, "color", "navy", false);
            blue.Save();

            Schema copy = blue.Clone("blue2");
            Schema loaded = new Schema(s.Core, copy.IDSchema);
            Assert.Equal("blue2", loaded.Directory);
            // The clone records schema 1 as its original, and the css lookups below go through it.
            Assert.Equal(1, loaded.OriginalSchema.IDSchema);
            Assert.Equal(new[] { "color=red", "font=bold" }, Values(loaded.MainVariant));
            Assert.Equal(new[] { "color=navy", "font=bold" }, Values(loaded.WorkingVariant));
            Assert.Equal(2, new Schema(s.Core, 1).SchemaVariants.Count);
            // The clone finds blue/b.css through its original's directory. For H_HLAVNI_PRAVY,
            // which is not among blue's layouts, it gives an empty string. Blue itself has no
            // original schema and throws for H_3COL.
            Assert.Equal("blue/b.css", loaded.GetOriginalCssFile(Layout.H_LEVY_HLAVNI));
            Assert.Equal("", loaded.GetOriginalCssFile(Layout.H_HLAVNI_PRAVY));
            Assert.Throws<EdbItmNotExists>(() => blue.GetOriginalCssFile(Layout.H_3COL)); // no original and no built-in one
            Assert.True(loaded.IsInsertedLayoutCss(Layout.H_LEVY_HLAVNI));
            Assert.False(loaded.IsInsertedLayoutCss(Layout.H_3COL));
            Assert.False(loaded.IsInsertedLayoutCss(Layout.H_HLAVNI_PRAVY));

            s.Row("ImageUsageCondition", "IDImageUsageCondition", 1, "IDSchema", 1, "IDImage", 9); // an image that is gone
            // With a usage condition pointing at an image id that has no Image row, the whole
            // clone fails with EdbItmNotExists.
            Assert.Throws<EdbItmNotExists>(() => new Schema(s.Core, 1).Clone("blue3"));
        }

        [Fact]
        public void WorkingVariantsBecomeTheMainOnes()
        {
            Store s = new Store();
            Schema blue = Blue(s);
            // Right after Blue, the working variant has not been changed.
            Assert.False(blue.IsChangedWorkingSchemaVariant());
            blue.WorkingVariant.SetSchemaAttributeValue(SchemaAttributeUsage.CSSVARIABLE, "color", "navy", false);
            // The slider variant is changed on its own and is checked by its own pair of methods.
            blue.WorkingSliderVariant.SetSchemaAttributeValue(SchemaAttributeUsage.SLIDER, "speed", "5", true);
            blue.Save();
            blue = new Schema(s.Core, 1);
            Assert.True(blue.IsChangedWorkingSchemaVariant());
            Assert.True(blue.IsChangedWorkingSlider());
            // Each Use...AsMain call promotes one working variant. After the reload, main holds
            // navy and speed=5, and neither working variant counts as changed.
            blue.UseWorkingVariantAsMain();
            blue.UseWorkingSliderAsMain();

            Schema loaded = new Schema(s.Core, 1);
            Assert.Equal(new[] { "color=navy", "font=bold" }, Values(loaded.MainVariant));
            Assert.Equal(new[] { "speed=5" }, Values(loaded.MainSliderVariant));
            Assert.False(loaded.IsChangedWorkingSchemaVariant());
            Assert.False(loaded.IsChangedWorkingSlider());
        }

        [Fact]
        public void SchemaVariantCssVariablesDefinitionsCopyAndClear()
        {
            Store s = new Store();
            SchemaVariant main = Blue(s).MainVariant;
            Assert.Equal(new[] { "color" }, main.CssVariables.Cast<SchemaAttribute>().Select(a => a.Name));
            Assert.Equal(new[] { "font" }, main.CssDefinitions.Cast<SchemaAttribute>().Select(a => a.Name));
            // GetCssDefinitions filters by selector: one definition for h1, none for h2.
            Assert.Equal(1, main.GetCssDefinitions("h1").Count);
            Assert.Equal(0, main.GetCssDefinitions("h2").Count);
            // Selector is set on a freshly loaded definitions collection; h1 is the only selector
            // Blue saved, so the count stays 1.
            SchemaCssDefinitionCollection h1 = new Schema(s.Core, 1).MainVariant.CssDefinitions;
            h1.Selector = "h1";
            Assert.Equal(1, h1.Count);
            Assert.Equal(1, main.GetCssVariables().Count);
            // Color holds "red", which is not a number, and the assertion expects the fallback 5.
            Assert.Equal(5, main.GetIntSchemaAttribute(SchemaAttributeUsage.CSSVARIABLE, "color", 5));
            // With the last argument false, setting an attribute the variant lacks (margin)
            // throws; the calls with true on other below add new attributes.
            Assert.Throws<ArgumentException>(() => main.SetSchemaAttributeValue(SchemaAttributeUsage.CSSVARIABLE, "margin", "1px", false));

            SchemaVariant other = new SchemaVariant(s.Core, main.Schema);
            other.SetSchemaAttributeValue(SchemaAttributeUsage.CSSVARIABLE, "margin", "1px", true);
            other.SetSchemaAttributeValue(SchemaAttributeUsage.CSSVARIABLE, "color", "blue", true);
            // other joins the schema's variants and is saved through the schema.
            main.Schema.SchemaVariants.Add(other);
            main.Schema.Save();
            Assert.False(main.EqualsTo(other));
            // CopyTo replaces other's attributes: margin and blue go, and other ends with main's
            // color=red and font=bold.
            main.CopyTo(other);
            Assert.Equal(new[] { "color=red", "font=bold" }, Values(other));
            Assert.True(main.EqualsTo(other));
            // After Clear the variants differ again; EqualsTo(null) gives false instead of
            // throwing.
            other.Clear();
            Assert.False(main.EqualsTo(other));
            Assert.False(main.EqualsTo(null));
        }

        [Fact]
        public void SchemaPicturesAreTheCssFilesOfItsLayouts()
        {
            Store s = new Store();
            Schema blue = Blue(s);
            // The file row sits at the level and sub-level the schema gives for H_LEVY_HLAVNI, so
            // only b.css gets a picture id and a.css keeps an empty one.
            s.Row("DSG_SQLFS_File", "guidID", "77ab", "intSubLevelID", blue.GetPictureSubLevel("H_LEVY_HLAVNI"), "intLevelID", blue.GetPictureLevel("H_LEVY_HLAVNI"));
            Assert.Equal(new[] { "a.css:", "b.css:77ab" }, blue.GetPictureInfos(null).Select(i => i.Path + ":" + i.PictureID));
            // The lowercase layout name still finds the guid, so this lookup ignores case.
            Assert.Equal("77ab", blue.GetPictureGuid("h_levy_hlavni"));
            Assert.Equal("", blue.GetPictureGuid("H_HLAVNI_PRAVY"));
            // A layout the schema does not list gives int.MinValue as its sub-level.
            Assert.Equal(int.MinValue, blue.GetPictureSubLevel("H_HLAVNI_PRAVY"));

            // Schema 2 has no layout list, and schema 3 lists a layout with no css entry; both
            // give empty results rather than throwing.
            s.Row("Schema", "IDSchema", 2, "Directory", "dark").Row("Schema", "IDSchema", 3, "Directory", "red", "LayoutIdentifiers", "H_3COL_F");
            Assert.Equal("", new Schema(s.Core, 2).GetPictureGuid("H_3COL")); // no layouts
            Assert.False(new Schema(s.Core, 2).IsInsertedLayoutCss(Layout.H_3COL));
            Assert.Equal("", new Schema(s.Core, 3).GetPictureGuid("H_3COL_F")); // a layout without its css file
        }

        #endregion

        #region B4 TemplateSet and Template

        [Fact]
        public void TemplateSetCopyHasCopiesOfTheTemplatesAndTheirUsages()
        {
            // SelectedVariant holds the version and the variant together: "[1.2];red" is read as
            // version 1.2 and variant red, and the copy keeps both.
            Store s = new Store()
                .Row("TemplateSet", "IDTemplateSet", 1, "Name", "Basic", "Directory", "basic", "SelectedVariant", "[1.2];red")
                .Row("PageIdentifier", "IDPageIdentifier", 1, "Name", "welcome").Row("PageIdentifier", "IDPageIdentifier", 2, "Name", "list")
                .Row("Template", "IDTemplate", 1, "IDTemplateSet", 1, "Path", "home.htm").Row("Template", "IDTemplate", 2, "IDTemplateSet", 1, "Path", "list.htm")
                .Row("TemplateUsage", "IDTemplateUsage", 1, "IDTemplate", 1, "IDTemplateSet", 1, "IDTemplateUsageType", 1, "IDPageIdentifier", 1)
                .Row("TemplateUsage", "IDTemplateUsage", 2, "IDTemplate", 2, "IDTemplateSet", 1, "IDTemplateUsageType", 1, "IDPageIdentifier", 2);
            // The first argument becomes the copy's Directory (basic2) and the second its Name
            // (Basic 2).
            TemplateSet copy = new TemplateSet(s.Core, 1).CreateCopy("basic2", "Basic 2");

            TemplateSet loaded = new TemplateSet(s.Core, copy.IDTemplateSet);
            Assert.Equal(new[] { "Basic 2", "basic2", "red", "1.2" }, new[] { loaded.Name, loaded.Directory, loaded.SelectedVariant, loaded.SelectedVersion });
            Template[] templates = loaded.Templates.Cast<Template>().ToArray();
            Assert.Equal(new[] { "home.htm", "list.htm" }, templates.Select(t => t.Path));
            // Each copied template has exactly one usage, or Single throws, and each usage points
            // at the copied set, not at set 1.
            TemplateUsage[] usages = templates.Select(t => (TemplateUsage)t.TemplateUsages.Cast<TemplateUsage>().Single()).ToArray();
            Assert.Equal(new[] { "welcome", "list" }, usages.Select(u => u.PageIdentifier.Name));
            Assert.All(usages, u => Assert.Equal(copy.IDTemplateSet, u.TemplateSet.IDTemplateSet));
            // The source set keeps its own two templates.
            Assert.Equal(2, new TemplateSet(s.Core, 1).Templates.Count);
        }

        [Fact]
        public void SelectedVersionAndVariantAreKeptInOneValue()
        {
            Store s = new Store().Row("TemplateSet", "IDTemplateSet", 1, "SelectedVariant", "[1");
            TemplateSet set = new TemplateSet(s.Core, 1); // no version without "];"
            Assert.Equal(new[] { "[1", "" }, new[] { set.SelectedVariant, set.SelectedVersion });
            // Variant and version are set separately, stored in the one value, and read back apart
            // after a reload.
            set.SelectedVariant = "dark";
            set.SelectedVersion = "3";
            set.Save();
            set = new TemplateSet(s.Core, 1);
            Assert.Equal(new[] { "dark", "3" }, new[] { set.SelectedVariant, set.SelectedVersion });
            // Clearing only the variant keeps version 3.
            set.SelectedVariant = "";
            set.Save();
            Assert.Equal(new[] { "", "3" }, new[] { new TemplateSet(s.Core, 1).SelectedVariant, new TemplateSet(s.Core, 1).SelectedVersion });
        }

        #endregion

        #region B8 Other

        [Fact]
        public void PageIdentifiersAndTemplateUsageTypesAreReadByNameOrDefault()
        {
            Store s = new Store()
                .Row("PageIdentifier", "IDPageIdentifier", 1, "Name", "welcome", "Default", true).Row("PageIdentifier", "IDPageIdentifier", 2, "Name", "list", "Default", false)
                .Row("TemplateUsageType", "IDTemplateUsageType", 1, "Name", "mainbar").Row("TemplateUsageType", "IDTemplateUsageType", 2, "Name", "leftbar");
            // Lookup by name uses the Name column, and true picks the row whose Default is set; an
            // unknown name throws EdbItmNotExists.
            Assert.Equal(2, new PageIdentifier(s.Core, "list").IDPageIdentifier);
            Assert.Equal("welcome", new PageIdentifier(s.Core, true).Name);
            Assert.Equal(2, new TemplateUsageType(s.Core, "leftbar").IDTemplateUsageType);
            Assert.Throws<EdbItmNotExists>(() => new PageIdentifier(s.Core, "basket"));
            Assert.Throws<EdbItmNotExists>(() => new TemplateUsageType(s.Core, "footer"));
        }

        [Fact]
        public void SvgGradientOfADirectionOrAnAngle()
        {
            // "to right" gives a horizontal line, x from 0% to 100% with y at 0%. The transparent
            // start becomes rgba(0,0,0,0) at 0%, and the empty stop is dropped. "blue" with no
            // offset keeps an empty offset, and the end color goes at 100%.
            string svg = new SvgGradient { Orientation = "to right", StartingColor = "transparent", EndingColor = "#fff", ColorStops = new[] { "red 30%", "", "blue" } }.GetSVGValue();
            Assert.Contains("x1=\"0%\" y1=\"0%\" x2=\"100%\" y2=\"0%\"", svg);
            Assert.Equal(new[] { "rgba(0,0,0,0) 0%", "red 30%", "blue ", "#fff 100%" },
                System.Text.RegularExpressions.Regex.Matches(svg, "stop-color=\"(.*?)\" offset=\"(.*?)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1] + " " + m.Groups[2]));
            // An angle is drawn as a bottom-to-top line turned by that angle about the centre 0.5
            // 0.5.
            svg = new SvgGradient { Orientation = "45deg", StartingColor = "red", EndingColor = "blue" }.GetSVGValue();
            Assert.Contains("x1=\"0%\" y1=\"100%\" x2=\"0%\" y2=\"0%\" gradientTransform=\"rotate(45 0.5 0.5)\"", svg);
        }

        [Fact]
        public void FilterSavesItsConditionTreeAndBelongsToItsGroup()
        {
            Store s = new Store();
            FilterGroup group = new FilterGroup(s.Core);
            group.Save();
            LaySelectConditionNode root = new LaySelectConditionNode(s.Core) { Operator = (short)EnumBindOperator.OR };
            Filter filter = new Filter(s.Core) { IsEnabled = true, SelectConditionNode = root, FilterGroup = group };
            filter.Save(); // the root node is saved first
            // Each child node is saved, with root as its parent, before the condition that points
            // to it; the reload expects the children in the order Price, Name.
            foreach (string constraint in new[] { "Price", "Name" })
            {
                LaySelectConditionNode node = new LaySelectConditionNode(s.Core) { SelectConditionNodeParent = root };
                node.Save();
                new LaySelectCondition(s.Core) { Constraint = constraint, PossibleValues = "1", SelectConditionNode = node }.Save();
            }
            new Filter(s.Core) { FilterGroup = group }.Save(); // no conditions: no tree

            FilterGroup loaded = new FilterGroup(s.Core, group.IDFilterGroup);
            Filter[] filters = loaded.Filters.Cast<Filter>().ToArray();
            // filters[1] is the filter saved without conditions, so Filters keeps the order of
            // saving.
            Assert.Null(filters[1].SelectConditionNode);
            LaySelectConditionNode tree = filters[0].SelectConditionNode;
            Assert.Equal((short)EnumBindOperator.OR, tree.Operator);
            LaySelectConditionNode[] children = tree.SelectConditionNodes.Cast<LaySelectConditionNode>().ToArray();
            Assert.Equal(new[] { "Price", "Name" }, children.Select(n => ((LaySelectCondition)n.SelectConditions.Cast<object>().Single()).Constraint));
            // The second child's parent is the root, and the children have no nodes of their own.
            Assert.Equal(tree.IDSelectConditionNode, children[1].SelectConditionNodeParent.IDSelectConditionNode);
            Assert.Equal(0, children[0].SelectConditionNodes.Count);
        }

        [Fact]
        public void ImportedTemplateUsagesAndCssVariablesGoThroughTheExchangeHooks()
        {
            Store s = new Store().Row("PageIdentifier", "IDPageIdentifier", 1, "Name", "welcome").Row("PageIdentifier", "IDPageIdentifier", 2, "Name", "list");
            Template template = new Template(s.Core) { Path = "home.htm" };
            template.Save();
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<x><u IDTemplateUsageType='1' strPageIdentifier='list'/><u IDTemplateUsageType='2' strPageIdentifier='basket'/></x>");
            DataExchange.Import(template.TemplateUsages, xml.DocumentElement); // basket is no page identifier: none

            // The first usage reads list, and the unmatched second one reads "".
            Assert.Equal(new[] { "list", "" }, new Template(s.Core, template.IDTemplate).TemplateUsages.Cast<TemplateUsage>().Select(u => u.StrPageIdentifier));
            TemplateUsage listed = new Template(s.Core, template.IDTemplate).TemplateUsages.Cast<TemplateUsage>().First();
            listed.StrPageIdentifier = null; // the link is cleared
            Assert.Null(listed.PageIdentifier);
            // A usage with no strPageIdentifier attribute at all throws EExchangeItemMissing,
            // unlike an unknown name, which is imported with none.
            xml.LoadXml("<x><u IDTemplateUsageType='1'/></x>");
            Assert.Throws<EExchangeItemMissing>(() => DataExchange.Import(template.TemplateUsages, xml.DocumentElement));

            SchemaVariant main = Blue(s).MainVariant;
            // The same element is imported both as a CSS variable and as a CSS definition under
            // its Selector h1. After a reload, margin=2px exists in both, although setting margin
            // with false threw ArgumentException earlier.
            xml.LoadXml("<x><a Name='margin' Selector='h1' Value='2px'/></x>");
            DataExchange.Import(main.CssVariables, xml.DocumentElement);
            DataExchange.Import(main.CssDefinitions, xml.DocumentElement);
            main = new Schema(s.Core, 1).MainVariant;
            Assert.Equal("2px", main.GetStrSchemaAttribute(SchemaAttributeUsage.CSSVARIABLE, "margin"));
            Assert.Equal("2px", main.GetSchemaAttribute(SchemaAttributeUsage.CSSDEFINITION, "margin", "h1").Value);
        }

        #endregion
    }
}
