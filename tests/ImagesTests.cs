/*
 * Tests how the layout module resolves images by identifier, schema and language, and how the
 * ImageIdentifier, Image and ImageUsageCondition classes maintain the usage rows. Shop() builds
 * three profiles reached through their domains. Blue-schema image files are placed under the site
 * folder, and the dark ones are left out. Tag tests go through RunAll on a Hosted site, while the
 * object tests in B7 set the active skin and language on the store's core with Active and work on
 * the classes directly. Run strips file timestamps so tests can compare paths that have them.
 */
using System;
using System.IO;
using System.Linq;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.Misc.Exceptions;
using Xunit;

namespace Quaretix.InShop.LayoutModule.Tests
{
    /// <summary>
    /// Results are compared as output lines. B7 compares identifiers read from the business objects
    /// instead.
    /// </summary>
    public class ImagesTests
    {
        /// <summary>Languages cs (default) and en. shop-cz: profile 1 (cs, en), skin 1 (schema blue); shop-en: profile 2 (en), skin 1;
        /// shop-dark: profile 3 (en, cs), skin 2 (schema dark), its default skin 1. Logo: blue cs and en, dark cs;
        /// Banner: one image for blue cs and en; Partner: a URL in blue cs.</summary>
        static Store Shop()
        {
            // Language 1 (cs) is the default. Schema 1 is blue and schema 2 is dark; both skins
            // use template set basic.
            Store s = new Store()
                .Row("Language", "IDLanguage", 1, "Code", "cs", "IsDefault", true).Row("Language", "IDLanguage", 2, "Code", "en", "IsDefault", false)
                .Row("TemplateSet", "IDTemplateSet", 1, "Directory", "basic")
                .Row("Schema", "IDSchema", 1, "Directory", "blue").Row("Schema", "IDSchema", 2, "Directory", "dark")
                .Row("Skin", "IDSkin", 1, "IDTemplateSet", 1, "IDSchema", 1).Row("Skin", "IDSkin", 2, "IDTemplateSet", 1, "IDSchema", 2)
                .Row("Level", "IDLevel", 1, "Type", (byte)1);
            // Index p-1 holds profile p's languages, so profile 3 speaks en by default and cs as
            // well.
            int[][] profiles = { new[] { 1, 2 }, new[] { 2 }, new[] { 2, 1 } }; // languages, the default first
            // The InputCondition of profile p maps domains[p-1] to it, and the tests pick a
            // profile by the request host.
            string[] domains = { "shop-cz.example", "shop-en.example", "shop-dark.example" };
            // The row counter runs across all profiles, giving ProfileLanguage rows 1 to 5.
            for (int p = 1, row = 1; p <= 3; p++)
            {
                // Only profile 1 is the default profile. Every profile gets skin 1 as its default
                // skin.
                s.Row("Profile", "IDProfile", p, "IsDefault", p == 1).Row("InputCondition", "IDInputCondition", p, "URL", domains[p - 1], "IDProfile", p)
                 .Row("SkinUsageCondition", "RowID", p, "IDSkin", 1, "IDProfile", p, "IsDefault", true);
                foreach (int l in profiles[p - 1])
                    s.Row("ProfileLanguage", "RowID", row++, "IDProfile", p, "IDLanguage", l, "IsDefault", l == profiles[p - 1][0]);
            }
            // Profile 3 additionally gets the non-default skin 2 (dark).
            s.Row("SkinUsageCondition", "RowID", 4, "IDSkin", 2, "IDProfile", 3, "IsDefault", false);
            string[] idents = { "Logo", "Banner", "Partner" };
            // Identifier IDs follow the array: 1 Logo, 2 Banner, 3 Partner.
            for (int i = 1; i <= 3; i++) s.Row("ImageIdentifier", "IDImageIdentifier", i, "Name", idents[i - 1]);
            // Each entry is {image ID, path, schema}. Image 3 reuses the cs logo file name in
            // dark, and image 5 is an absolute URL.
            object[][] images = { new object[] { 1, "logo.cs.svg", 1 }, new object[] { 2, "logo.en.svg", 1 }, new object[] { 3, "logo.cs.svg", 2 },
                new object[] { 4, "banner.svg", 1 }, new object[] { 5, "https://partner.example/badge.png", 1 } };
            // Every image gets the same size, and ExternalID "IMG" plus its ID, so IMG1 to IMG5;
            // IMG9 matches nothing.
            foreach (object[] i in images) s.Row("Image", "IDImage", i[0], "Path", i[1], "IDSchema", i[2], "Height", 40, "Width", 120, "ExternalID", "IMG" + i[0]);
            // Each entry is {schema, language, identifier, image}, for usage IDs 1 to 6. For
            // example, {2, 1, 1, 3} is usage 3: dark, cs, Logo, image 3. Banner's image 4 serves
            // blue in both languages (usages 4 and 5).
            int[][] usages = { new[] { 1, 1, 1, 1 }, new[] { 1, 2, 1, 2 }, new[] { 2, 1, 1, 3 }, new[] { 1, 1, 2, 4 }, new[] { 1, 2, 2, 4 }, new[] { 1, 1, 3, 5 } };
            for (int u = 0; u < usages.Length; u++)
                s.Row("ImageUsageCondition", "IDImageUsageCondition", u + 1, "IDSchema", usages[u][0], "IDLanguage", usages[u][1], "IDImageIdentifier", usages[u][2], "IDImage", usages[u][3]);
            return s;
        }

        /// <summary>
        /// Path/content pairs. No dark file exists, so dark paths never get a timestamp.
        /// </summary>
        static readonly string[] Files = { "layout/schemata/blue/images/logo.cs.svg", "<svg/>", "layout/schemata/blue/images/logo.en.svg", "<svg/>",
            "layout/schemata/blue/images/banner.svg", "<svg/>", "images/buy.svg", "<svg/>" };

        /// <summary>The lines of a run with the file timestamps cut off.</summary>
        static string[] Run(Hosted h, params string[] args) { return h.RunAll(args).Select(l => System.Text.RegularExpressions.Regex.Replace(l, @"\?timestamp=\d{14}", "?ts")).ToArray(); }

        #region T1 image tags

        /// <summary>
        /// T1 on shop-cz (profile 1, cs, blue).
        /// </summary>
        [Fact]
        public void ImageTagsGiveTheImageOfTheActiveSchemaAndLanguage()
        {
            Store s = Shop();
            // IncludeLinkedImage with UseAlt returns the Banner image. The button Src loses its
            // "~" prefix. The Partner URL is returned as is without a timestamp, and an unknown
            // identifier yields an empty result.
            Assert.Equal(new[] {
                "IncludeImage: ~/layout/schemata/blue/images/logo.cs.svg?ts", "IncludeLinkedImage: ~/layout/schemata/blue/images/banner.svg?ts",
                "IncludeButton: /images/buy.svg?ts", "GetImageUrl: https://partner.example/badge.png", "IncludeImage: " },
                Run(s.Request("http://shop-cz.example/", Files), "IncludeImage", "ImageIdentifier=Logo", "IncludeLinkedImage", "ImageIdentifier=Logo",
                    "AltImageIdentifier=Banner", "UseAlt:bool=true", "IncludeButton", "Src=~/images/buy.svg", "GetImageUrl", "ImageIdentifier=Partner",
                    "IncludeImage", "ImageIdentifier=Unknown"));
            // shop-en is profile 2, English, so the blue en logo is returned.
            Assert.Equal(new[] { "GetImageUrl: ~/layout/schemata/blue/images/logo.en.svg?ts" },
                Run(s.Request("http://shop-en.example/", Files), "GetImageUrl", "ImageIdentifier=Logo"));
        }

        [Fact]
        public void InheritanceReadsTheTablesThatEarlierRequestsCached()
        {
            // shop-dark: profile 3, English, dark schema.
            Hosted h = Shop().Request("http://shop-dark.example/", Files);
            // dark in English: the Czech dark logo is the default language's; nothing of the default skin is cached yet
            Assert.Equal(new[] { "IncludeImage: ~/layout/schemata/dark/images/logo.cs.svg", "IncludeImage: " },
                Run(h, "IncludeImage", "ImageIdentifier=Logo", "IncludeImage", "ImageIdentifier=Banner", "inheritance=SCHEMA"));
            // The request switches to shop-en, shows the Logo there, then returns to shop-dark
            // within the same hosted run.
            h.Run(r => { r.Next("http://shop-en.example/"); r.RunAll(new[] { "IncludeImage", "ImageIdentifier=Logo" }); r.Next("http://shop-dark.example/"); return 0; });
            // Without a mode and with LANGUAGE, Banner stays empty because no dark Banner exists
            // in any language. SCHEMA and LANGUAGESCHEMA now reach the blue Banner.
            Assert.Equal(new[] { "IncludeImage: ", "IncludeImage: ", "IncludeImage: ~/layout/schemata/blue/images/banner.svg?ts",
                "IncludeImage: ~/layout/schemata/blue/images/banner.svg?ts", "IncludeImage: " },
                Run(h, "IncludeImage", "ImageIdentifier=Banner", "IncludeImage", "ImageIdentifier=Banner", "inheritance=LANGUAGE",
                    "IncludeImage", "ImageIdentifier=Banner", "inheritance=SCHEMA", "IncludeImage", "ImageIdentifier=Banner", "inheritance=LANGUAGESCHEMA",
                    "IncludeImage", "ImageIdentifier=Banner", "inheritance=schema")); // the mode's name is case-sensitive
        }

        [Fact]
        public void TimestampIsTheFilesTimeOnlyForLocalFilesAndWhenTheSettingAsks()
        {
            string[] on = Shop().Request("http://shop-cz.example/", Files).Run(r =>
            {
                // Sets a known write time so the timestamp can be compared exactly; the result is
                // not passed through Run, so nothing is stripped.
                File.SetLastWriteTime(Path.Combine(r.Manager.SiteFolder, "images", "buy.svg"), new DateTime(2024, 5, 6, 18, 30, 15));
                return r.RunAll(new[] { "IncludeButton", "Src=~/images/buy.svg", "IncludeButton", "Src=/images/missing.svg", "IncludeImage", "ImageUrl=//cdn.example/a.png" });
            });
            // The 14 digits are the write time as year, month, day, hour, minute, second. The
            // missing file and the protocol-relative URL get no timestamp.
            Assert.Equal(new[] { "IncludeButton: /images/buy.svg?timestamp=20240506183015", "IncludeButton: /images/missing.svg", "IncludeImage: //cdn.example/a.png" }, on);
            // With StaticContent.AppendTimestamp false, even an existing local file has none.
            Assert.Equal(new[] { "IncludeImage: ~/layout/schemata/blue/images/logo.cs.svg" },
                Shop().Request("http://shop-cz.example/", Files, "StaticContent.AppendTimestamp", "false").RunAll("IncludeImage", "ImageIdentifier=Logo"));
        }

        [Fact]
        public void AnAlternativeImageNeedsUseAlt()
        {
            // UseAlt=false returns the Logo itself. With AltImageIdentifier but no UseAlt, the
            // expected output is an empty result and then a null-reference error line.
            Assert.Equal(new[] { "IncludeImage: ~/layout/schemata/blue/images/logo.cs.svg?ts", "IncludeImage: ", "error: Object reference not set to an instance of an object" },
                Run(Shop().Request("http://shop-cz.example/", Files), "IncludeImage", "ImageIdentifier=Logo", "AltImageIdentifier=Banner", "UseAlt:bool=false",
                    "IncludeImage", "ImageIdentifier=Logo", "AltImageIdentifier=Banner"));
        }

        #endregion

        #region P7 images API

        [Fact]
        public void ImageFilesAreAssignedToASchemaAndTheCacheReloaded()
        {
            // After the file is assigned, the Logo still shows the cs file until SaveImagesToCache
            // reloads the cache; then it shows the en file. The new image is Image 6, and Image 1
            // no longer appears in GetAllImages. IMG9 finds nothing, and an unknown identifier
            // reports EdbItmNotExists.
            Assert.Equal(new[] {
                "IncludeImage: ~/layout/schemata/blue/images/logo.cs.svg?ts", "LayoutModule.AssignImageFileToSchema: done",
                "IncludeImage: ~/layout/schemata/blue/images/logo.cs.svg?ts", "LayoutModule.SaveImagesToCache: done",
                "IncludeImage: ~/layout/schemata/blue/images/logo.en.svg?ts", "LayoutModule.GetAllImages: [Image 2, Image 3, Image 4, Image 5, Image 6]",
                "LayoutModule.GetImage: Image 6", "LayoutModule.GetImage: null", "LayoutModule.AssignImageFileToSchema: EdbItmNotExists: OBJECT_NOT_FOUND" },
                Run(Shop().Request("http://shop-cz.example/", Files), "IncludeImage", "ImageIdentifier=Logo",
                    "LayoutModule.AssignImageFileToSchema", "fileName=logo.en.svg", "imageIdent=Logo", "schema=1", "saveSchema=true", "IncludeImage", "ImageIdentifier=Logo",
                    "LayoutModule.SaveImagesToCache", "schema=1", "language=1", "shopManager=this", "reload=true", "IncludeImage", "ImageIdentifier=Logo",
                    "LayoutModule.GetAllImages", "LayoutModule.GetImage", "ImageIdentifier=Logo", "Schema=1", "LayoutModule.GetImage", "ExternalID=IMG9",
                    "LayoutModule.AssignImageFileToSchema", "fileName=x.svg", "imageIdent=Unknown", "schema=1", "saveSchema=true"));
        }

        [Fact]
        public void RemovingAnImageFromASchemaKeepsAnImageOtherUsagesShare()
        {
            // Each line is cut after its first ": " and only the first eight are compared. Image 4
            // also serves Banner in English, so removing Banner from blue leaves the en lookup at
            // Image 4 while the cs lookup is null. Image 1 serves only the Logo, and after its
            // removal it is gone from the list. Removing an unknown identifier still reports done.
            Assert.Equal(new[] { "True", "done", "null", "Image 4", "False", "done", "[Image 2, Image 3, Image 4, Image 5]", "done" },
                Run(Shop().Request("http://shop-cz.example/"), "LayoutModule.IsImageUsedByOtherIdentifier", "Image=4", "ImageIdentifier=Banner", "schema=1", "language=1",
                    "LayoutModule.RemoveImageFromSchema", "schema=1", "imageIdent=Banner", "saveSchema=true",
                    "LayoutModule.GetImageForSchema", "strImageIdentifier=Banner", "schema=1", "LayoutModule.GetImageForSchema", "strImageIdentifier=Banner", "schema=1", "language=2",
                    "LayoutModule.IsImageUsedByOtherIdentifier", "Image=1", "ImageIdentifier=Logo", "schema=1", "language=1",
                    "LayoutModule.RemoveImageFromSchema", "schema=1", "imageIdent=Logo", "saveSchema=true", "LayoutModule.GetAllImages",
                    "LayoutModule.RemoveImageFromSchema", "schema=1", "imageIdent=Unknown", "saveSchema=true").Select(l => l.Substring(l.IndexOf(": ") + 2)).Take(8));
        }

        [Fact]
        public void AFileAssociatedAgainInAnotherLanguageReusesItsUnassignedImage()
        {
            // English is active on shop-dark, and no dark Banner exists yet.
            Hosted h = Shop().Request("http://shop-dark.example/");
            // all.svg is expected under the schemata folder without a schema directory, and
            // without a timestamp because the file does not exist.
            string[] args = { "LayoutModule.AssociateImageFileWithSchema", "fileName=all.svg", "imageIdent=Banner", "schema=2", "asServerObject=false",
                "LayoutModule.GetImageForSchema", "strImageIdentifier=Banner", "schema=2", "IncludeImage", "ImageIdentifier=Banner" };
            Assert.Equal(new[] { "done", "Image 6", "~/layout/schemata/images/all.svg" }, h.RunAll(args).Select(l => l.Substring(l.IndexOf(": ") + 2)));
            // Switching to cs and associating the same file again yields Image 6 again, not a
            // seventh image.
            h.Run(r => { r.Manager.SetActiveLanguageToBusinessCore(1); return 0; });
            Assert.Equal(new[] { "done", "Image 6", "~/layout/schemata/images/all.svg" }, h.RunAll(args).Select(l => l.Substring(l.IndexOf(": ") + 2)));
        }

        [Fact]
        public void ImageLookupsFallBackToTheDefaultLanguageAndTheDefaultSkin()
        {
            // On shop-dark in English: GetImage falls back to the cs Logo (Image 3) and to the
            // default skin's Banner (Image 4). GetImageForSchema does not fall back and returns
            // null. GetImageFromDB follows its mode: LANGUAGE finds no Banner but finds the Logo,
            // while SCHEMA and LANGUAGESCHEMA reach Image 4. Lines starting with "error" are
            // dropped before cutting.
            Assert.Equal(new[] { "Image 3", "Image 4", "null", "null", "Image 4", "Image 4", "Image 3", "Image 4", "~/layout/schemata/dark/images/logo.cs.svg",
                "done", "EdbItmNotExists: OBJECT_NOT_FOUND" },
                Run(Shop().Request("http://shop-dark.example/"), "LayoutModule.GetImage", "ImageIdentifier=Logo", "Schema=2", "LayoutModule.GetImage", "ImageIdentifier=Banner", "Schema=2",
                    "LayoutModule.GetImageForSchema", "strImageIdentifier=Logo", "schema=2", "LayoutModule.GetImageFromDB", "strImageIdentifier=Banner", "inheritance=LANGUAGE",
                    "LayoutModule.GetImageFromDB", "strImageIdentifier=Banner", "inheritance=SCHEMA", "LayoutModule.GetImageFromDB", "strImageIdentifier=Banner", "inheritance=LANGUAGESCHEMA",
                    "LayoutModule.GetImageFromDB", "strImageIdentifier=Logo", "inheritance=LANGUAGE", "LayoutModule.GetImage", "ImageID=4", "LayoutModule.GetImagePath", "image=3",
                    "LayoutModule.AddActiveUsageCondition", "img=4", "strImgIdent=Logo", "LayoutModule.GetImageFromDB", "strImageIdentifier=Unknown", "inheritance=NONE")
                .Where(l => !l.StartsWith("error")).Select(l => l.Substring(l.IndexOf(": ") + 2)));
        }

        #endregion

        #region B7 ImageIdentifier and image usages

        /// <summary>
        /// Builds a fresh Shop() and sets the core's active skin and language directly, without a
        /// request.
        /// </summary>
        static Store Active(int skin, int language)
        {
            Store s = Shop();
            s.Core.ActiveSkin = new Skin(s.Core, skin);
            s.Core.ActiveLanguage = new Language(s.Core, language);
            return s;
        }

        [Fact]
        public void ImageIdentifierCreatesUpdatesAndDeletesTheImageOfTheActiveSchemaAndLanguage()
        {
            // Dark skin with English; no usage exists for the dark English Banner.
            Store s = Active(2, 2);
            ImageIdentifier banner = new ImageIdentifier(s.Core, "Banner");
            Assert.Null(banner.SelectedImage);
            // CreateImage gives the identifier a selected image; it is stored once that image is
            // saved.
            banner.CreateImage();
            banner.SelectedImage.Path = "dark.svg";
            banner.SelectedImage.Save();
            Image created = new ImageIdentifier(s.Core, "Banner").SelectedImage;
            // A new identifier object finds the saved image in schema 2.
            Assert.Equal(new object[] { "dark.svg", 2 }, new object[] { created.Path, created.IDSchema });

            ImageIdentifier logo = new ImageIdentifier(s.Core, "Logo");
            Image blue = new Image(s.Core, 2);
            // The new usage points dark English at Image 2; DefaultImage stays the dark cs Image
            // 3.
            logo.UpdateImage(blue); // dark in English: the blue English image
            blue.Save();
            Assert.Equal(2, new ImageIdentifier(s.Core, "Logo").SelectedImage.IDImage);
            Assert.Equal(3, logo.DefaultImage.IDImage);
            new ImageIdentifier(s.Core, "Logo").DeleteImage();
            Assert.Null(new ImageIdentifier(s.Core, "Logo").SelectedImage);
            // Deleting the dark English Logo leaves only Image 2's blue usage.
            Assert.Equal(new[] { 1 }, new Image(s.Core, 2).ImageUsages.Cast<ImageUsageCondition>().Select(u => u.IDSchema)); // blue's own usage is left

            Assert.Throws<EdbItmNotExists>(() => new ImageIdentifier(s.Core, "Unknown"));
            Assert.Throws<EdbItmNotExists>(() => new ImageIdentifier(s.Core, "Unknown")); // the miss is remembered
        }

        [Fact]
        public void ReplacingOrDeletingTheImageOfAnIdentifierKeepsTheUsageOfAnotherThatSharesIt()
        {
            // Each branch runs on a fresh store, so deleting and replacing are checked separately.
            foreach (bool delete in new[] { true, false })
            {
                // Blue cs is active. Badge usage 7 shares Image 4 with Banner usages 4 and 5.
                Store s = Active(1, 1).Row("ImageIdentifier", "IDImageIdentifier", 4, "Name", "Badge")
                    .Row("ImageUsageCondition", "IDImageUsageCondition", 7, "IDSchema", 1, "IDLanguage", 1, "IDImageIdentifier", 4, "IDImage", 4);
                ImageIdentifier banner = new ImageIdentifier(s.Core, "Banner");
                // Both branches act only on Banner's blue cs usage, number 4.
                if (delete) banner.DeleteImage(); else banner.UpdateImage(new Image(s.Core, 1));
                // Usages 5 and 7 remain for Image 4 in either branch.
                Assert.Equal(new[] { 5, 7 }, new Image(s.Core, 4).ImageUsages.Cast<ImageUsageCondition>().Select(u => u.IDImageUsageCondition));
            }
        }

        [Fact]
        public void UsageFindersMatchSchemaLanguageAndIdentifier()
        {
            // Blue English is active; Logo's usages are 1, 2 and 3.
            Store s = Active(1, 2);
            ImageUsageConditionCollection usages = new ImageIdentifier(s.Core, "Logo").ImageUsages;
            // Schema 2 with language 1 matches usage 3, so the result is Image 3. The call with
            // plain IDs (2, 2) finds no match.
            Assert.Equal(3, usages.GetImageBySchemaAndLang(new Schema(s.Core, 2), new Language(s.Core, 1)).IDImage);
            Assert.Null(usages.GetImageBySchemaAndLang(2, 2));
            // Schema 1, language 2 and identifier 1 match usage 2; identifier 2 matches none of
            // the Logo's usages.
            Assert.Equal(2, usages.GetUsageBySchemaAndLangAndImgIdent(1, 2, 1).IDImageUsageCondition);
            Assert.Null(usages.GetUsageBySchemaAndLangAndImgIdent(1, 2, 2));
            Assert.Equal(3, usages.GetUsageBySchemaAndLang(new Schema(s.Core, 2), new Language(s.Core, 1)).IDImageUsageCondition);
            // Removes usage 1 from this collection. The check on Image 4 shows Banner's usages 4
            // and 5 unaffected.
            usages.Remove(usages[0]);
            Assert.Equal(new[] { 2, 3 }, usages.Cast<ImageUsageCondition>().Select(u => u.IDImageUsageCondition));
            Assert.Equal(new[] { 4, 5 }, new Image(s.Core, 4).ImageUsages.Cast<ImageUsageCondition>().Select(u => u.IDImageUsageCondition));
        }

        #endregion
    }
}
