/*
 * Tests the layout module's CSP work from the outside by asserting the exact output lines of its
 * actions. CheckCSPInUserTexts and CheckCSPInCustomPage are expected to rewrite user texts, a
 * string config value and page copies with nonces and InlineStyle tags, and to record the external
 * URLs they find as usages. CreateAutoCSPHeader and the action named ProcessActionAsync build
 * headers from the ExternalResource rows, and InlineStyle writes nonced style blocks. Every test
 * starts a Store from Shop(), adds rows through Resource, Text, Texts or Resources, and turns it
 * into a Hosted site with Request, passing files and settings as flat key/value pairs. Actions
 * then run through RunAll, and state is read back through Run.
 */
using System;
using System.IO;
using System.Linq;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Modules;
using Xunit;

namespace Quaretix.InShop.LayoutModule.Tests
{
    /// <summary>The CSP jobs A5-A8 and the nonce of InlineStyle, run from the start.</summary>
    public class CspTests
    {
        /// <summary>
        /// Request URL for every site built in this class. None of these stores has an
        /// InputCondition row, so the host does not pick a profile here.
        /// </summary>
        const string Url = "http://shop.example/";
        /// <summary>
        /// Expected text wherever a nonce is written into stored texts, config values or processed
        /// page copies: a GetValue server tag rather than a literal nonce. The live nonce of a
        /// request is only seen in the InlineStyle test.
        /// </summary>
        const string Nonce = "<shop:GetValue PropertyName=CSPNonce runat=server/>";
        /// <summary>
        /// Timestamp in the past, used as LastUsedOn of resources and ObjectChanged of texts and
        /// tag groups. The second CheckCSPInUserTexts test marks a later edit by setting
        /// ObjectChanged to DateTime.Now instead.
        /// </summary>
        static readonly DateTime Changed = new DateTime(2024, 5, 1);

        /// <summary>The CSP checks on: nonces, style attributes replaced, external resources analysed.</summary>
        static readonly string[] CheckOn =
        {
            "Headers.CSP.CheckEnabled", "true",
            "Headers.CSP.AnalyzeExternalResources", "Enabled,InUserTexts,InConfigTags,InCustomPages,InStyleLinks",
            "Headers.CSP.ContentCheck", "ReplaceStyleAttribute,AddNonceAttributeToInlineScripts,AddNonceAttributeToExternalScripts,AddNonceAttributeToInlineStyles",
        };

        /// <summary>
        /// Minimal shop: one default language (cs), one default profile using it, one skin
        /// (template set basic, schema blue) bound to that profile, and one Level row. Rows are
        /// given as table name followed by column/value pairs.
        /// </summary>
        static Store Shop()
        {
            // Each Row call returns the store, so the rows chain; the (byte) cast gives Level.Type
            // a byte rather than an int.
            return new Store()
                .Row("Language", "IDLanguage", 1, "Code", "cs", "IsDefault", true)
                .Row("Profile", "IDProfile", 1, "IsDefault", true)
                .Row("ProfileLanguage", "RowID", 1, "IDProfile", 1, "IDLanguage", 1, "IsDefault", true)
                .Row("TemplateSet", "IDTemplateSet", 1, "Directory", "basic").Row("Schema", "IDSchema", 1, "Directory", "blue")
                .Row("Skin", "IDSkin", 1, "IDTemplateSet", 1, "IDSchema", 1)
                .Row("SkinUsageCondition", "RowID", 1, "IDSkin", 1, "IDProfile", 1, "IsDefault", true)
                .Row("Level", "IDLevel", 1, "Type", (byte)1);
        }

        /// <summary>
        /// Adds one ExternalResource row. Protected is true and LastUsedOn is Changed, so in the A7
        /// test these rows outlive the cleanup of old rows while the unprotected row does not,
        /// leaving a count of 3.
        /// </summary>
        static Store Resource(Store s, int id, string url, int type, int urlType, int allowance)
        {
            // ResourceType follows the directive the tests expect: type 1 appears under
            // script-src, type 3 under img-src and type 5 under frame-src.
            return s.Row("ExternalResource", "IDExternalResource", id, "Url", url, "ResourceType", type, "UrlType", urlType, "Allowance", allowance,
                "Protected", true, "LastUsedOn", Changed);
        }

        /// <summary>
        /// Adds a user text and its language row for profile 1 and language 1. The HTML sits in
        /// DefaultText with Text empty and UseUserText false, and GetText returns exactly that
        /// HTML. ExternalID equals the identifier, which is what usages show as ObjectID, for
        /// example "Video".
        /// </summary>
        static Store Text(Store s, int id, string uid, string html)
        {
            return s.Row("UserText", "IDUserText", id, "UserTextIdentifier", uid, "ExternalID", uid, "ObjectChanged", Changed)
                .Row("UserLanguageText", "RowID", id, "IDUserText", id, "IDProfile", 1, "IDLanguage", 1, "DefaultText", html, "Text", "", "UseUserText", false);
        }

        /// <summary>Two texts and a string config property with scripts, styles and external URLs; an allowed star domain.</summary>
        static Store Texts()
        {
            // Banner holds a stylesheet link, a style attribute and an inline script; Video holds
            // an iframe and a script whose URL has a query. The Footer tag group (ExternalID G1)
            // gets one string property, Html, whose value for profile 1 is an external script.
            Store s = Text(Text(Shop(), 1, "Banner", "<link href=\"https://cdn.example.org/a.css\"><div style=\"color:red\">A</div><script>go()</script>"), 2, "Video",
                "<iframe src=\"https://video.example.com/e/1\"></iframe><script src=\"https://cdn.example.net/w.js?v=2\"></script>")
                .Row("TagGroups", "IDTagGroups", 1, "Name", "Footer", "ExternalID", "G1", "ObjectChanged", Changed)
                .Row("Tag", "IDTag", 1, "Name", "Footer", "IDTagGroups", 1)
                .Row("TagProperties", "IDTagProperties", 1, "Name", "Html", "Type", "System.String", "IDTag", 1, "LangDependant", false)
                .Row("TagPropertiesValues", "IDTagPropertiesValues", 1, "IDTagProperties", 1, "IDProfile", 1, "Value", "<script src=\"https://stats.example.org/s.js\"></script>");
            // Star-domain resource 1; the video iframe URL falls under it.
            return Resource(s, 1, "https://*.example.com", 5, 5, 1);
        }

        /// <summary>The usages of the store as "object path url", in key order.</summary>
        static string Usages(Example.Request r)
        {
            // Reads rows through the DBEngine of the request's business core, the same object the
            // actions write to.
            DBEngine db = r.Manager.BusinessCore.DBEngineMod;
            return string.Join(", ", db.Rows("ExternalResourceUsage").Select(u => (u["ObjectID"] + " " + u["Path"]).Trim() + " "
                + db.Rows("ExternalResource").First(e => DBEngine.ValueEquals(e["IDExternalResource"], u["IDExternalResource"]))["Url"]));
        }

        #region A5 CheckCSPInUserTexts

        /// <summary>
        /// A5, first run with all checks on.
        /// </summary>
        [Fact]
        public void CheckCSPInUserTextsAddsNoncesReplacesStylesRecordsResourcesAndClearsTheTextCache()
        {
            // Passing null for the files adds no site files; CheckOn fills the params settings
            // list.
            Hosted h = Texts().Request(Url, null, CheckOn);
            // Before the check, GetText returns the stored HTML unchanged.
            Assert.Equal(new[] { "GetText: <link href=\"https://cdn.example.org/a.css\"><div style=\"color:red\">A</div><script>go()</script>" }, h.RunAll("GetText", "TextID=Banner"));

            // RunAll takes action names, each followed by its "key=value" parameters, and returns
            // one line per result. Extra lines prefixed "async:" report the background work.
            string[] lines = h.RunAll("CheckCSPInUserTexts", "GetText", "TextID=Banner");
            // The action itself only reports that the async work started; its outcome comes in the
            // later async lines.
            Assert.Equal("CheckCSPInUserTexts: result=True page= redirect= message=Async action starting", lines[0]);
            // By the time GetText runs, the text is already rewritten and served fresh. The link
            // tag is self-closed, the style attribute moves into an InlineStyle tag with a
            // generated class that the div now carries, the inline script gets a nonce, and a
            // CSPNONCE marker comment is appended.
            Assert.Equal("GetText: <link href=\"https://cdn.example.org/a.css\" /><shop:InlineStyle class=\"style_b64e6d9e\" style=\"color:red\" runat=server /><div class=\"style_b64e6d9e\">A</div>"
                + "<script nonce=\"" + Nonce + "\">go()</script><!-- CSPNONCE -->", lines[1]);
            // The summary line holds two counts: 2 of the 2 changed texts got nonces, and 7 new
            // external resources were added.
            Assert.Contains("async: result=True page= redirect= message=Doplněn nonce atribut do 2 textů z 2 změněných; Bylo doplněno 7 nových externích zdrojů", lines);
            Assert.Contains("async: result=True page=dynamic_security_part redirect= message=", lines); // the header is asked for after the check

            // Only three usages are recorded: the Banner stylesheet URL is not among them, and the
            // script URL is stored without its query "?v=2".
            Assert.Equal("Video https://video.example.com/e/1, Video https://cdn.example.net/w.js, G1 Footer:Html https://stats.example.org/s.js", h.Run(Usages));
            // The config value is rewritten in place: the nonce attribute is appended after src
            // and the CSPNONCE marker follows.
            Assert.Equal("<script src=\"https://stats.example.org/s.js\" nonce=\"" + Nonce + "\"></script><!-- CSPNONCE -->",
                h.Run(r => (string)r.Manager.BusinessCore.DBEngineMod.Rows("TagPropertiesValues").Single()["Value"]));
        }

        /// <summary>
        /// A second run should only look at objects changed since the previous one.
        /// </summary>
        [Fact]
        public void CheckCSPInUserTextsTakesOnlyWhatChangedSinceItsLastRunAndKeepsTheUsages()
        {
            // The first run sets the baseline time and records the usages that are compared later.
            Hosted h = Texts().Request(Url, null, CheckOn);
            h.RunAll("CheckCSPInUserTexts");
            string usages = h.Run(Usages);
            h.Run(r =>
            {
                DBEngine db = r.Manager.BusinessCore.DBEngineMod; // the config value is edited again: its group changes
                // Overwrites the already processed value with a script without a nonce and an
                // element with a style attribute.
                db.Rows("TagPropertiesValues").Single()["Value"] = "<script src=\"https://stats.example.org/s.js\"></script><p style=\"top:0\">c</p>";
                db.Rows("TagGroups").Single()["ObjectChanged"] = DateTime.Now;
                return 0;
            });
            // No user text changed, so both counts in the summary are 0, yet the edited config
            // value below is processed again.
            Assert.Equal("async: result=True page= redirect= message=Doplněn nonce atribut do 0 textů z 0 změněných", h.RunAll("CheckCSPInUserTexts").Last());
            Assert.Equal(usages, h.Run(Usages)); // the usage of the edited value is found, not added twice
            // The rewritten value again starts with the script carrying a nonce.
            Assert.StartsWith("<script src=\"https://stats.example.org/s.js\" nonce=", h.Run(r => (string)r.Manager.BusinessCore.DBEngineMod.Rows("TagPropertiesValues").Single()["Value"]));
        }

        [Fact]
        public void CheckCSPInUserTextsStopsWhenTheCheckIsOffAndFailsNamingABrokenText()
        {
            // Without CheckOn, the check is off and the async line says no nonce is needed.
            Assert.Equal("async: result=True page= redirect= message=Nonce attribute is not required",
                Texts().Request(Url).RunAll("CheckCSPInUserTexts").Last());

            // The space in the host makes this URL unusable, and the run of a store holding only
            // this text should fail.
            Hosted h = Text(Shop(), 1, "Broken", "<script src=\"https://bad host/x.js\"></script>").Request(Url, null, CheckOn);
            // The failure line names the text by its identifier, here "Broken".
            Assert.StartsWith("async: result=False page= redirect= message= error=Chyba při kontrole CSP nonce atributu v uživatelském textu. IDText=Broken",
                h.RunAll("CheckCSPInUserTexts").Last());
            // Even after the failure, user texts are reported as not locked.
            Assert.False(h.Run(r => LayoutModule.IsUserTextsLocked())); // the lock is given back
        }

        #endregion

        #region A6 CheckCSPInCustomPage

        /// <summary>
        /// Custom page with an external stylesheet, a styled paragraph and an inline script; it is
        /// the unchanged original in the next test.
        /// </summary>
        const string Page = "<html><head><link rel=\"stylesheet\" href=\"https://cdn.example.net/p.css\"></head>"
            + "<body><p style=\"margin:0\">P</p><script>p()</script></body></html>";

        /// <summary>
        /// A6: the processed copy is written beside the page as name.processed.htm, and the
        /// original stays as it was.
        /// </summary>
        [Fact]
        public void CheckCSPInCustomPageWritesTheProcessedCopyAndRecordsThePageResources()
        {
            // Files are path/content pairs placed under the site folder. The page q.htm uses a
            // single-quoted style attribute holding double quotes.
            Hosted h = Shop().Request(Url, new[] { "pages/p.htm", Page, "pages/q.htm", "<p style='font-family:\"Open Sans\"'>Q</p>" }, CheckOn);
            Assert.Equal("CheckCSPInCustomPage: result=True page= redirect= message=Async action starting",
                h.RunAll("CheckCSPInCustomPage", "VirtualPath=~/pages/p.htm")[0]);
            // GetMapPathString maps the site-relative names to disk paths, so both the original
            // and the copy are read back.
            string[] files = h.Run(r => new[] { "pages/p.htm", "pages/p.processed.htm" }.Select(f => File.ReadAllText(r.Manager.GetMapPathString(f))).ToArray());
            Assert.Equal(Page, files[0]);
            // Same rewrites as in user texts: self-closed link, InlineStyle with a generated
            // class, nonced script, trailing CSPNONCE marker.
            Assert.Equal("<html><head><link rel=\"stylesheet\" href=\"https://cdn.example.net/p.css\" /></head><body><shop:InlineStyle class=\"style_1386d503\" style=\"margin:0\" runat=server />"
                + "<p class=\"style_1386d503\">P</p><script nonce=\"" + Nonce + "\">p()</script></body></html><!-- CSPNONCE -->", files[1]);
            // For a page, both ObjectID and Path of the usage are the virtual path, so the line
            // shows it twice.
            Assert.Equal("~/pages/p.htm ~/pages/p.htm https://cdn.example.net/p.css", h.Run(Usages));

            h.RunAll("CheckCSPInCustomPage", "VirtualPath=~/pages/q.htm"); // a quoted font name stays inside the tag's style
            // The quotes of the font name become &quot; so they stay valid inside the
            // double-quoted style attribute.
            Assert.Contains(" style=\"font-family:&quot;Open Sans&quot;\" runat=server />", h.Run(r => File.ReadAllText(r.Manager.GetMapPathString("pages/q.processed.htm"))));
        }

        [Fact]
        public void CheckCSPInCustomPageLeavesAnEmptyCopyForAPlainPageAndFailsForAMissingOne()
        {
            // This page has no styles, scripts or external URLs.
            Hosted h = Shop().Request(Url, new[] { "pages/plain.htm", "<p>plain</p>" }, CheckOn);
            // Nothing to change still counts as success, with an empty message.
            Assert.Equal("async: result=True page= redirect= message=", h.RunAll("CheckCSPInCustomPage", "VirtualPath=~/pages/plain.htm").Last());
            // The processed copy is still created, but with length zero.
            Assert.Equal(0L, h.Run(r => new FileInfo(r.Manager.GetMapPathString("pages/plain.processed.htm")).Length));
            // A missing page gives result False with an empty message.
            Assert.Equal("async: result=False page= redirect= message=", h.RunAll("CheckCSPInCustomPage", "VirtualPath=~/pages/none.htm").Last());
            // Run returns "thrown" only if the unknown action name raises
            // EInShopModuleActionIsNotExists.
            Assert.Equal("thrown", h.Run(r =>
            {
                // The module is cast to IAsyncActionProcessor to call ProcessActionAsync directly.
                // GetAwaiter().GetResult() blocks and rethrows the task's exception itself, not
                // wrapped in an AggregateException, so the catch below can match it.
                try { ((IAsyncActionProcessor)r.Module).ProcessActionAsync("CheckCSPInNothing", new InShopModuleParametersTable(), null, null).GetAwaiter().GetResult(); }
                catch (EInShopModuleActionIsNotExists) { return "thrown"; }
                return "run";
            }));
        }

        #endregion

        #region A7 CreateAutoCSPHeader

        /// <summary>
        /// Three protected resources: a script host (type 1, Allowance 1), the star domain (type 5,
        /// Allowance 1) and an image URL (type 3, Allowance 0). Only the image URL has a usage, by
        /// object T1 with an empty Path.
        /// </summary>
        static Store Resources()
        {
            Store s = Resource(Resource(Resource(Shop(), 1, "https://cdn.example.net", 1, 3, 1), 2, "https://*.example.com", 5, 5, 1), 3, "https://img.example.net/a.png", 3, 0, 0);
            return s.Row("ExternalResourceUsage", "IDExternalResourceUsage", 1, "IDExternalResource", 3, "UsageType", 1, "ObjectID", "T1", "Path", "");
        }

        /// <summary>Runs CreateAutoCSPHeader with the level template of the site configured; the file written, else "none".</summary>
        static string CreateAutoCSPHeader(Example.Request r)
        {
            // Points the level file property at the template that the test places under App_Data.
            r.Manager.Shop.Properties["ContentSecurityPolicy:LevelFilePath"] = r.Manager.GetMapPathString("~/App_Data/csp_lvl3.beyond");
            r.RunAll(new[] { "CreateAutoCSPHeader" });
            // The header part is read from the application's base directory, not from the site
            // folder, and a missing file yields "none".
            string written = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dynamic_security_part.txt");
            return File.Exists(written) ? File.ReadAllText(written) : "none";
        }

        [Fact]
        public void CreateAutoCSPHeaderFillsTheLevelTemplateWithTheAllowedSources()
        {
            // Level template whose placeholders in braces are filled per directive; {nonce}
            // belongs to style-src.
            string[] files = { "App_Data/csp_lvl3.beyond", "script-src {script-src}; img-src {img-src}; frame-src {frame-src}; style-src {style-src} {nonce}" };
            // Adds an unprotected resource last used 10 days ago. Level 3 is selected and
            // resources older than 5 days are to be removed.
            Hosted h = Resources().Row("ExternalResource", "IDExternalResource", 4, "Url", "https://old.example.net/o.png", "ResourceType", 3, "UrlType", 0, "Allowance", 0,
                "Protected", false, "LastUsedOn", DateTime.Today.AddDays(-10)).Request(Url, files, "Security:CSPLevel", "3", "Security:CSPRemoveOlderDays", "5");
            // Each directive starts with 'self'. script-src gets the script host, a nonce and
            // 'strict-dynamic'. img-src gets only the origin of the image URL, even though that
            // resource has Allowance 0 (it is the one with a usage). frame-src gets the star
            // domain, and {nonce} becomes 'nonce-…'.
            Assert.Equal("script-src 'self' https://cdn.example.net 'nonce-" + Nonce + "' 'strict-dynamic'; img-src 'self' https://img.example.net; "
                + "frame-src 'self' https://*.example.com; style-src 'self' 'nonce-" + Nonce + "'", h.Run(CreateAutoCSPHeader));
            Assert.Equal(3, h.Run(r => r.Manager.BusinessCore.DBEngineMod.Rows("ExternalResource").Count())); // the unused one older than the configured days is removed
        }

        [Fact]
        public void CreateAutoCSPHeaderWritesNothingWithoutALevelOrWithoutItsTemplate()
        {
            // No CSPLevel setting means no header file.
            Assert.Equal("none", Resources().Request(Url).Run(CreateAutoCSPHeader));
            // Level 4 is set, but no template file is provided.
            Hosted h = Resources().Request(Url, null, "Security:CSPLevel", "4");
            Assert.Equal("none", h.Run(CreateAutoCSPHeader));
            // The expected last line of a RunAll with no actions is an error naming level 4.
            Assert.Equal("error: Cannot find the configuration file for Content Security Policy at level 4 - SECURE", h.RunAll().Last());
        }

        #endregion

        #region A8 the header-string variant

        [Fact]
        public void HeaderStringVariantSetsTheActiveAndTestHeadersAndWritesCSPHeaderTxt()
        {
            // ADVISED is the active level. An empty readme.txt is the only file given under
            // App_Data.
            Hosted h = Resources().Request(Url, new[] { "App_Data/readme.txt", "" }, "Headers.CSP.Auto.ActiveLevel", "ADVISED");
            // Expected active header: the image resource appears with its full URL and the star
            // domain under frame-src. The script host does not appear, and {nonce} is left as
            // written.
            const string Active = "default-src 'self'; report-uri /inshop/webservices/webadmin.asmx/CSPHEADER_LogViolation; base-uri 'self'; img-src 'self' https://img.example.net/a.png; "
                + "script-src 'self' 'nonce-{nonce}' 'report-sample' 'strict-dynamic'; style-src  'self' 'nonce-{nonce}' 'report-sample'; font-src 'self' data:; frame-src 'self' https://*.example.com; ";
            // The test header reports with ?mode=reportonly and has no img-src, but is otherwise
            // the same as the active one.
            const string Test = "default-src 'self'; report-uri /inshop/webservices/webadmin.asmx/CSPHEADER_LogViolation?mode=reportonly; base-uri 'self'; "
                + "script-src 'self' 'nonce-{nonce}' 'report-sample' 'strict-dynamic'; style-src  'self' 'nonce-{nonce}' 'report-sample'; font-src 'self' data:; frame-src 'self' https://*.example.com; ";
            // The action is literally named ProcessActionAsync; its message ends with the active
            // header.
            Assert.Equal(new[] { "ProcessActionAsync: result=True page= redirect= message=CSPHeader was created. CSPHeader=" + Active }, h.RunAll("ProcessActionAsync"));
            // Both headers end up on the manager and in CSPHeader.txt as four key=value lines with
            // empty hash lists. Replacing CRLF with LF keeps the comparison independent of the
            // line endings written.
            Assert.Equal(new[] { Active, Test, "ActiveCSPHeader=" + Active + "\nActiveStyleAttrHashes=\nTestCSPHeader=" + Test + "\nTestStyleAttrHashes=\n" },
                h.Run(r => new[] { r.Manager.CSPHeader, r.Manager.TestCSPHeader, File.ReadAllText(r.Manager.GetMapPathString("~/App_Data/CSPHeader.txt")).Replace("\r\n", "\n") }));
        }

        [Fact]
        public void HeaderStringVariantReportsToTheShopWhenAskedAndNeedsTheRegister()
        {
            string[] files = { "App_Data/readme.txt", "" };
            // ReportToEnabled=true adds "report-to shopcspreport" before report-uri.
            Assert.StartsWith("ProcessActionAsync: result=True page= redirect= message=CSPHeader was created. CSPHeader=default-src 'self'; report-to shopcspreport; report-uri",
                Resources().Request(Url, files, "Headers.CSP.Auto.ActiveLevel", "ADVISED").RunAll("ProcessActionAsync", "ReportToEnabled=true")[0]);
            // Shop() alone has no ExternalResource rows.
            Hosted h = Shop().Request(Url, files, "Headers.CSP.Auto.ActiveLevel", "ADVISED");
            // That store makes the action fail with an empty header, and the next check shows no
            // CSPHeader.txt is written.
            Assert.Equal(new[] { "ProcessActionAsync: result=False page= redirect= message=ExternalResources support is not installed in DB CSPHeader=" }, h.RunAll("ProcessActionAsync"));
            Assert.False(h.Run(r => File.Exists(r.Manager.GetMapPathString("~/App_Data/CSPHeader.txt"))));
        }

        #endregion

        #region T14 InlineStyle nonce

        [Fact]
        public void InlineStyleWritesTheNonceOfTheRequestOncePerClass()
        {
            // T14 needs no CSP settings; the nonce comes from the request.
            Hosted h = Shop().Request(Url);
            string nonce = h.Run(r => r.Manager.CSPNonce);
            // The first call has no class, so one is derived from the style; it matches the class
            // A5 gives "color:red". The third call names that class again with the same style and
            // writes nothing, because the class was already written in this request.
            Assert.Equal(new[]
            {
                "InlineStyle: <style nonce=\"" + nonce + "\">.style_b64e6d9e { color:red }</style>", // the class A5 gives a replaced style="color:red"
                "InlineStyle: <style nonce=\"" + nonce + "\">.big { font-size:2em }</style>", "InlineStyle: "
            }, h.RunAll("InlineStyle", "style=color:red", "InlineStyle", "class=big", "style=font-size:2em", "InlineStyle", "class=style_b64e6d9e", "style=color:red"));

            // When tag caching is possible, the nonce is written as a GetValue server tag, with
            // PropertyName quoted unlike Nonce. The block also marks the result as needing
            // post-processing.
            Assert.Equal(new[] { "<style nonce=\"<shop:GetValue PropertyName=\"CSPNonce\" runat=server />\">.cached { top:0 }</style>", "True", "" }, h.Run(r =>
            {
                r.Manager.TagCachingContext = new TagCachingContext { IsCachingPossible = true };
                string cached = r.Run("InlineStyle", new InShopModuleParametersTable { { "class", "cached" }, { "style", "top:0" } });
                // After InlineStyleSuppressed is saved to the page cache, even a new class writes
                // nothing.
                r.Manager.SaveDataToPageCache("InlineStyleSuppressed", true);
                return new[] { cached, r.Manager.TagCachingContext.PostProcessingRequired.ToString(), r.Run("InlineStyle", new InShopModuleParametersTable { { "class", "other" }, { "style", "top:0" } }) };
            }));
        }

        #endregion
    }
}
