/*
 * Rewrites stored HTML so that its script and style tags carry a server-rendered CSP nonce, moves
 * inline style attributes into generated classes, and collects the external URLs the HTML
 * references as LinkedResource entries. A list filled by EnsureCSPNonceAttributeInHtml is the kind
 * of input UpdateExternalResourcesAsync reconciles against stored usage records for a page object
 * or a tag property. For page objects, it also builds a chain of parent path, host and
 * wildcard-domain resources through getParentResourceAsync. CreateAutoCSPHeaderAsync turns
 * per-type source lists into Content-Security-Policy header text that still contains {nonce} and
 * {style-attr-hashes} tokens. A CSPMarker suffix, appended to or stripped from the processed HTML,
 * records whether any tag fell under a nonce option.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web.Caching;
using System.Web;

using Quaretix.InShop.Misc.Logging;
using Quaretix.InShop.Misc.General;
using Quaretix.InShop.Utils;

using Quaretix.InShop.BasicInterfaces;
using Quaretix.InShop.BusinessLayer;

using static Quaretix.InShop.BusinessLayer.ExternalResource;


namespace Quaretix.InShop.LayoutModule
{
	public partial class LayoutModule: Quaretix.InShop.Modules.IInShopModule
		, Quaretix.InShop.Modules.IInShopModuleTagProcessor
		, Quaretix.InShop.Modules.IInShopModuleActionProcessor
        , Quaretix.InShop.Modules.IAsyncActionProcessor
    {

            #region LayoutModule Exteral Resources Analysis

            void AddExternalResource(List<Quaretix.InShop.Modules.LinkedResource> linkedResources, string url, EnumResourceType resourceType, EnumUsageType usage)
        {
            if (!String.IsNullOrEmpty(url) && UrlHasHost(url))
            {
                Quaretix.InShop.Modules.LinkedResource resource = new Quaretix.InShop.Modules.LinkedResource(url, resourceType, usage);
                linkedResources.Add(resource);
            }
        }

        bool UrlHasHost(string url)
        {
            // The host test is purely textual: protocol-relative "//host/x" and anything
            // containing "://" match, while "/x", "x.js" or a data: URL do not.
            return url.StartsWith("//") || url.Contains("://");
        }

        /// <summary>
        /// Returns the HTML with nonce attributes added where contentOptions asks for them, inline
        /// style attributes moved to generated classes, and the CSPMarker suffix set or cleared. As
        /// a side effect, it adds the external URLs it finds to linkedResources when analysis is
        /// on. The source is re-serialized only if a tag was actually edited.
        /// </summary>
        private string EnsureCSPNonceAttributeInHtml(Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser parser, string htmlSource, bool  onlyBody, List<Quaretix.InShop.Modules.LinkedResource> linkedResources,
            EnumUsageType usage,
            bool analyzeExternalResources, Modules.AnalyzeExternalResourcesOptions analyzeOptions,
            Quaretix.InShop.Modules.CSPContentCheckOptions contentOptions
            )
        {
            // Null or empty input is returned as is, without any marker handling.
            if  (String.IsNullOrEmpty(htmlSource)) return htmlSource;

            // A cheap text scan decides whether parsing is worth it, and the scan widens with the
            // options. Without analysis or style replacement, it looks for script/style tags only.
            // With analysis but without style-attribute handling, it also looks for link, script,
            // style and iframe tags. Once style attributes matter, SafeHtml.IsHtml decides.
            bool checkRequired = true;
            if (!analyzeExternalResources && !contentOptions.ReplaceStyleAttribute)
            {
                checkRequired = SafeHtml.HasScriptStyleTags(htmlSource);
            } else
            {
                if (!analyzeOptions.StyleAttrs && !contentOptions.ReplaceStyleAttribute)
                {
                    checkRequired = SafeHtml.HasLinkScriptStyleIFrameTags(htmlSource);
                } else
                    checkRequired = SafeHtml.IsHtml(htmlSource);
            }

            // No eligible tag can be present, so a stale marker from an earlier run is removed
            // before the unparsed text is returned.
            if (!checkRequired)
            {
                htmlSource = RemoveCSPMarker(htmlSource);
                return htmlSource;
            }
            Quaretix.InShop.Modules.HtmlParser.HtmlDoc.HtmlDocument document = parser.parse(htmlSource);

            // scriptStyleTags is enough for nonces. fullScriptStyleTags adds the tags whose src,
            // href or srcset can point at external resources. inlineStyleTags lists the elements
            // checked for style attributes.
            string[] scriptStyleTags = { "script", "style" };
            string[] fullScriptStyleTags = { "script", "style", "link", "video", "iframe", "img", "source" };
            string[] inlineStyleTags = { "span", "div", "p", "select", "option", "a", "input", "textarea" };

            // The full tag set is used only when analysis is both enabled in the options and
            // requested by the caller. Inline-style tag names can be added by StyleAttrs and again
            // by ReplaceStyleAttribute, so the same names may be passed to AddRange twice.
            UniqueList selectableTags = new UniqueList();
            if (analyzeOptions.Enabled && analyzeExternalResources) {
                selectableTags.AddRange(fullScriptStyleTags);
                if (analyzeOptions.StyleAttrs) selectableTags.AddRange(inlineStyleTags);
            } else {
                selectableTags.AddRange(scriptStyleTags);
            }
            if (contentOptions.ReplaceStyleAttribute) selectableTags.AddRange(inlineStyleTags);

            Quaretix.InShop.Modules.HtmlParser.HtmlDoc.HtmlTagList tags = document.SelectTags(selectableTags.ToArray());
            // isSourceChanged means the parsed document was edited and must be serialized.
            // isChange means at least one tag fell under a nonce option, and it drives the marker
            // even when the nonce was already present.
            bool isSourceChanged = false;
            bool isChange = false;

            // src and srcsetAttr are shared across loop iterations and are reassigned before each
            // read.
            string src = string.Empty;
            string srcsetAttr = string.Empty;
            foreach (Quaretix.InShop.Modules.HtmlParser.HtmlDoc.HtmlTag tag in tags) {

                // Style-attribute handling runs for every selected tag, script and style included,
                // before the per-name switch.
                if (contentOptions.ReplaceStyleAttribute || (analyzeExternalResources && analyzeOptions.StyleAttrs)) { 
                    string styleAttr =  tag.getAttribute("style");
                    if (!string.IsNullOrEmpty(styleAttr))
                    {
                        // Example: <div class="btn" style="color:red"> gets an InlineStyle server
                        // control inserted before it. That control carries class style_ plus eight
                        // hash characters and the original style, with double quotes escaped as
                        // &quot;. The div ends as class="btn style_…" without a style attribute.
                        // Identical style text always yields the same class name.
                        string className = getInlineStyleClassName(styleAttr);
                        string replacementTag = String.Format("<shop:InlineStyle class=\"{0}\" style=\"{1}\" runat=server />", className, styleAttr.Replace("\"", "&quot;"));
                        tag.ParentTag.InsertRawTextBeforeTag(replacementTag, tag);
                        string oldClass = tag.getAttribute("class");
                        // The separating space is added only when a class already exists, so a tag
                        // without one gets just the generated name.
                        if (!string.IsNullOrEmpty(oldClass)) oldClass += " ";
                        oldClass += className;
                        tag.setAttribute("class", oldClass);
                        // Only the source is marked changed and isChange is left alone, so a style
                        // replacement by itself does not append the marker.
                        tag.attributes.Remove("style");
                        isSourceChanged = true;
                    }
                }
                switch (tag.name)
                {
                    case "script":
                        bool doChange = false;
                        // Script classification: a missing or empty src counts as inline, a
                        // host-qualified src as external, and any other src as local. Each of the
                        // three kinds has its own nonce option.
                        if (!tag.hasAttribute("src"))
                        {
                            doChange = contentOptions.AddNonceAttributeToInlineScripts;
                        } else
                        {
                            src = tag.getAttribute("src");
                            if (!string.IsNullOrEmpty(src) && Quaretix.InShop.Modules.UrlPath.HasHost(src))                             
                            {
                                doChange = contentOptions.AddNonceAttributeToExternalScripts;
                                // External scripts are recorded as JavaScript resources only when
                                // a list was supplied and analysis is both requested and enabled.
                                if (linkedResources != null & analyzeExternalResources && analyzeOptions.Enabled)
                                {
                                    linkedResources.Add(new Modules.LinkedResource(src, EnumResourceType.ercJavascriptFile, usage));
                                }
                            }
                            else
                            { 
                                if (!String.IsNullOrEmpty(src))                             
                                    doChange = contentOptions.AddNonceAttributeToLocalScripts;
                                else
                                    doChange = contentOptions.AddNonceAttributeToInlineScripts;
                            }

                        }
                        if (doChange)
                        {
                            isChange = true;
                            // An existing nonce attribute is kept as it is. The value added is the
                            // GetValue server tag for CSPNonce, not a literal nonce, so the actual
                            // value comes from that control.
                            if (!tag.hasAttribute("nonce"))
                            {
                                tag.attributes.Add("nonce", new Quaretix.InShop.Modules.HtmlParser.HtmlDoc.Attribute("nonce", "<shop:GetValue PropertyName=CSPNonce runat=server/>", false));                                
                                isSourceChanged = true;
                            }
                        }
                        break;
                    case "style":
                        if (contentOptions.AddNonceAttributeToInlineStyles)
                        {
                            isChange = true;
                            if (!tag.hasAttribute("nonce"))
                            {
                                tag.attributes.Add("nonce", new Quaretix.InShop.Modules.HtmlParser.HtmlDoc.Attribute("nonce", "<shop:GetValue PropertyName=CSPNonce runat=server/>", false));
                                isSourceChanged = true;
                            }
                        }
                        // Style blocks are also scanned for referenced URLs by
                        // AddExternalResourcesInStyle when in-style link analysis is enabled.
                        if (analyzeOptions.Enabled && analyzeOptions.InStyleLinks)
                            AddExternalResourcesInStyle(tag.innerHtml, linkedResources, usage);
                        break;
                    case "link":
                        // continue skips to the next tag of the foreach, not just out of the
                        // switch. The same guard is repeated for every analysis-only tag.
                        if (!analyzeOptions.Enabled)
                        {
                            continue;
                        }
                        // rel is compared lower-cased, so rel="StyleSheet" matches, while the as
                        // attribute of preload/prefetch is compared exactly as written.
                        // Unrecognised rel values, such as canonical, add nothing.
                        string rel = tag.getAttribute("rel").ToLower();
                        src = tag.getAttribute("href");
                        if (!string.IsNullOrEmpty(src) && Quaretix.InShop.Modules.UrlPath.HasHost(src))                        {
                            if (rel == "stylesheet") {
                                linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercStylesheetFile, usage));
                            } else if (rel == "icon" || rel == "shortcut icon" || rel == "previewimage" || rel.Contains("-image")) {
                                linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercImageFile, usage));
                            }
                            else if (rel == "modulepreload")
                            {
                                linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercJavascriptFile, usage));
                            }
                            else if (rel == "preload" || rel == "prefetch")
                            {
                                // Only the four as values below are recorded. A preload or
                                // prefetch with another as value, or none, is skipped.
                                string asAttr = tag.getAttribute("as");
                                if (asAttr == "stylesheet")
                                    linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercStylesheetFile, usage));
                                else if (asAttr == "font")
                                    linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercFontFile, usage));
                                else if (asAttr == "script")
                                    linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercJavascriptFile, usage));
                                else if (asAttr == "image")
                                    linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercImageFile, usage));
                            }
                        }
                        break;
                    case "iframe":
                        if (!analyzeOptions.Enabled)
                        {
                            continue;
                        }
                        src = tag.getAttribute("src");
                        // Only host-qualified frame sources are recorded; relative ones are left
                        // out, as for video and img.
                        if (!string.IsNullOrEmpty(src) && Quaretix.InShop.Modules.UrlPath.HasHost(src)) {
                            linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercIFrameSource, usage));
                        }
                        break;
                    case "video":
                        if (!analyzeOptions.Enabled)
                        {
                            continue;
                        }
                        src = tag.getAttribute("src");
                        if (!string.IsNullOrEmpty(src) && Quaretix.InShop.Modules.UrlPath.HasHost(src)) {
                            linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercVideoFile, usage));
                        }
                        break;
                    case "img":
                        if (!analyzeOptions.Enabled)
                        {
                            continue;
                        }
                        src = tag.getAttribute("src");
                        if (!string.IsNullOrEmpty(src) && Quaretix.InShop.Modules.UrlPath.HasHost(src)) {
                            linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(src, EnumResourceType.ercImageFile, usage));
                        }
                        // Besides src, each host-qualified URL that GetSrcSetUrls extracts from
                        // srcset becomes its own image entry. A srcset with 1x and 2x candidates
                        // on another host therefore yields two entries.
                        srcsetAttr = tag.getAttribute("srcset");
                        if (!string.IsNullOrEmpty(srcsetAttr)) {
                            List<string> urls = Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser.GetSrcSetUrls(srcsetAttr);
                            foreach(string srcsetUrl in urls)
                            {
                                if (!string.IsNullOrEmpty(srcsetUrl) && Quaretix.InShop.Modules.UrlPath.HasHost(srcsetUrl))
                                {
                                    linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(srcsetUrl, EnumResourceType.ercImageFile, usage));
                                }
                            }
                        }
                        break;
                    case "source":
                        if (!analyzeOptions.Enabled)
                        {
                            continue;
                        }
                        // A source element counts only when its parent is picture, and only its
                        // srcset is read. Source tags anywhere else add nothing.
                        if (tag.ParentTag?.name == "picture")
                        {
                            srcsetAttr = tag.getAttribute("srcset");
                            if (!string.IsNullOrEmpty(srcsetAttr))
                            {
                                List<string> urls = Quaretix.InShop.Modules.HtmlParser.Parser.HtmlParser.GetSrcSetUrls(srcsetAttr);
                                foreach (string srcsetUrl in urls)
                                {
                                    if (!string.IsNullOrEmpty(srcsetUrl) && Quaretix.InShop.Modules.UrlPath.HasHost(srcsetUrl))
                                    {
                                        linkedResources.Add(new Quaretix.InShop.Modules.LinkedResource(srcsetUrl, EnumResourceType.ercImageFile, usage));
                                    }
                                }
                            }

                        }
                        break;
                }
            }
            string result = htmlSource;
            // Re-serialization via getSource(onlyBody) happens only after edits, so unchanged HTML
            // keeps its original formatting.
            if (isSourceChanged) {
                result = document.getSource(onlyBody);
            }
            // The marker reflects only isChange. It is appended once when any tag fell under a
            // nonce option, and otherwise a trailing marker is stripped.
            if (isChange)
                result = AppendCSPMarker(result);
            else
                result = RemoveCSPMarker(result);
            return result;


        }

        private static string getInlineStyleClassName(string styleAttr)
        {
            // The class name is "style_" plus the first eight characters of the MD5 hash string of
            // the exact style text. Differences in whitespace or order therefore produce different
            // classes.
            return String.Format("style_{0}", StringUtils.getMD5Hash(styleAttr).Substring(0, 8));
        }

        private static string RemoveCSPMarker(string htmlSource)
        {
            // Removes at most one trailing marker; text without one is returned unchanged.
            if (htmlSource.EndsWith(CSPMarker)) htmlSource = htmlSource.Substring(0, htmlSource.Length - CSPMarker.Length);
            return htmlSource;
        }

        private static string AppendCSPMarker(string htmlSource)
        {
            // Appending is idempotent: a second call on the same text does not add another marker.
            if (!htmlSource.EndsWith(CSPMarker)) htmlSource += CSPMarker;
            return htmlSource;
        }

        // HTML resources are added into CSP -> {parent} resource is added instead of each individual external resource (w/o parameters)
        // if same resource already exists, further processing is skipped (assuming that its parent is available in this resources collection already)
        private async Task<ExternalResource> getParentResourceAsync(string fullUrl, ExternalResourceCollection allResources, EnumResourceType resourceType, EnumUrlType urlType)
        {
            Uri uri = new Uri(fullUrl);
            string parentUrl = string.Empty;
            EnumUrlType parentUrlType = urlType;
            bool createParent = true;
            switch(urlType)
            {
                case EnumUrlType.ercURLTypeResource:
                    parentUrl = uri.Scheme + "://" + uri.Authority + Modules.UrlPath.GetParentPath(uri.AbsolutePath);
                    if (!parentUrl.EndsWith("/")) parentUrl += "/";
                    parentUrlType = EnumUrlType.ercURLTypePath;
                    break;
                case EnumUrlType.ercURLTypePath:
                    parentUrl = uri.Scheme + "://" + uri.Authority;
                    parentUrlType = EnumUrlType.ercURLTypeHost;
                    break;
                case EnumUrlType.ercURLTypeHost:
                    // Host x.y.z gives *.y.z. For hosts under either of the two listed base
                    // domains, the third-level domain is used instead, so a.b.<base> gives
                    // *.b.<base> rather than a wildcard over the whole base.
                    string baseDomain = Get2ndLevelDomain(uri.Host);
                    if (baseDomain == "shophosting.example" || baseDomain == "shophosting-sk.example") baseDomain = Get3rdLevelDomain(uri.Host);
                    parentUrl = uri.Scheme + "://*." + baseDomain;
                    createParent = false;
                    break;
            }
            // An empty parentUrl means the URL type has no parent level, so null is returned.
            if (string.IsNullOrEmpty(parentUrl)) return null;
            ExternalResource result = await allResources.FindItemAsync(parentUrl, resourceType, urlType);
            // A new parent is added to allResources before its own parent is resolved, so later
            // lookups find it instead of creating a duplicate. When a match already exists, its
            // chain is not revisited.
            if (result == null)
            {
                result = new ExternalResource(infrastructure.BusinessCore, parentUrl, resourceType, urlType, true);
                allResources.Add(result);
                if (createParent)
                    result.ParentResource = await getParentResourceAsync(parentUrl, allResources, resourceType, parentUrlType);
            }
            
            return result;
        }

        static string Get2ndLevelDomain(string domain) {
            // Keeps the last two labels: "a.b.c" gives "b.c". A name with two or fewer labels,
            // like "b.c" or "localhost", is returned unchanged.
            string[] parts = domain.Split('.');
            int cnt = parts.Length;
            if (parts.Length > 2)
                return String.Format("{0}.{1}", parts[cnt - 2], parts[cnt - 1]);
            else
                return domain;
        }

        static string Get3rdLevelDomain(string domain) {
            // Same rule with three labels: "w.x.y.z" gives "x.y.z", and names with up to three
            // labels come back unchanged.
            string[] parts = domain.Split('.');
            int cnt = parts.Length;
            if (parts.Length > 3)
                return String.Format("{0}.{1}.{2}", parts[cnt - 3], parts[cnt - 2], parts[cnt - 1]);
            else
                return domain;
        }

        /// <summary>
        /// Reconciles the stored usages of one ISObjectBase with the freshly collected links. Every
        /// existing usage starts as a removal candidate; matches are kept, missing ones are
        /// created, and the leftovers are removed before saving. A null list leaves stored usages
        /// untouched, while an empty list removes all of them.
        /// </summary>
        async Task UpdateExternalResourcesAsync(ISObjectBase iso, List<Modules.LinkedResource> linkedResources, ExternalResourceCollection allResources, ExternalResourceUsageCollection usagesForISObjectBase)
        {
            if (linkedResources == null) return;
            bool isChange = false;
            BaseBusinessObjectList usagesToRemove = await usagesForISObjectBase.GetItemsAsync();
            foreach (Modules.LinkedResource linkedResource in linkedResources)
            {
                EnumUrlType urlType = EnumUrlType.ercURLTypeFullUrl;
                string fullUrl = Modules.UrlPath.RemoveParameters(linkedResource.Url);
                if (fullUrl.StartsWith("//")) fullUrl = "http:" + fullUrl;
                
                ExternalResourceUsage existingUsage = await usagesForISObjectBase.FindItemAsync(iso, fullUrl, linkedResource.ResourceType, linkedResource.Usage, urlType);
                if (existingUsage == null)
                {
                    ExternalResource resource = await allResources.FindItemAsync(fullUrl, linkedResource.ResourceType, urlType);
                    if (resource == null)
                    {
                        // A new resource gets its parent chain starting at resource level, so
                        // path, host and wildcard entries exist for it in allResources.
                        resource = new ExternalResource(infrastructure.BusinessCore, fullUrl, linkedResource.ResourceType, urlType, true);
                        resource.ParentResource = await getParentResourceAsync(fullUrl, allResources, linkedResource.ResourceType, EnumUrlType.ercURLTypeResource);
                        allResources.Add(resource);
                        isChange = true;
                    }
                    ExternalResourceUsage newUsage = new ExternalResourceUsage(infrastructure.BusinessCore, resource, linkedResource.Usage, iso, string.Empty, true);
                    usagesForISObjectBase.Add(newUsage);
                } else { 
                    // Taking a still-referenced usage off the removal list is what keeps it.
                    usagesToRemove.Remove(existingUsage);
                }
            }
            isChange = isChange || usagesToRemove.Count > 0;
            // Only the usage collection is saved here; this method does not save allResources.
            usagesForISObjectBase.Remove(usagesToRemove);
            await usagesForISObjectBase.SaveCollectionAsync();
        }

        /// <summary>
        /// Same reconciliation for a tag property. Usages are looked up by the tag-properties view
        /// type, tag name, property name and tag group id, and they are owned by the tag group. New
        /// resources here get no parent chain.
        /// </summary>
        private async Task UpdateExternalResourcesAsync(TagProperties tagProperties, List<Modules.LinkedResource> linkedResources, ExternalResourceCollection allResources, ExternalResourceUsageCollection usagesForTagProperty)
        {
            if (linkedResources == null) return;
            bool isChange = false;
            BaseBusinessObjectList usagesToRemove = await usagesForTagProperty.GetItemsAsync();
            foreach (Modules.LinkedResource linkedResource in linkedResources)
            {
                EnumUrlType urlType = EnumUrlType.ercURLTypeFullUrl;
                string fullUrl = Modules.UrlPath.RemoveParameters(linkedResource.Url);
                if (fullUrl.StartsWith("//")) fullUrl = "http:" + fullUrl;
                ExternalResourceUsage existingUsage = await usagesForTagProperty.FindItemAsync(ISObjectTypeEnum.OTTagPropertiesView, tagProperties.Tag.Name, tagProperties.Name, tagProperties.Tag.TagGroups.UniqueID, fullUrl, linkedResource.ResourceType, linkedResource.Usage, urlType);
                if (existingUsage == null)
                {
                    ExternalResource resource = await allResources.FindItemAsync(fullUrl, linkedResource.ResourceType, urlType);
                    if (resource == null)
                    {
                        resource = new ExternalResource(infrastructure.BusinessCore, fullUrl, linkedResource.ResourceType, urlType, true);
                        allResources.Add(resource);
                        isChange = true;
                    }
                    // The usage config path is "Tag:Property", so tag Header with property Html
                    // gives "Header:Html".
                    string cfgPath = String.Format("{0}:{1}", tagProperties.Tag.Name, tagProperties.Name);
                    ExternalResourceUsage newUsage = new ExternalResourceUsage(infrastructure.BusinessCore, resource, linkedResource.Usage, tagProperties.Tag.TagGroups, cfgPath, true);
                    usagesForTagProperty.Add(newUsage);
                }
                else {
                    usagesToRemove.Remove(existingUsage);
                }
            }
            isChange = isChange || usagesToRemove.Count > 0;
            usagesForTagProperty.Remove(usagesToRemove);
            await usagesForTagProperty.SaveCollectionAsync();
        }

        #endregion

        #region Auto CSP Header

        /// <summary>
        /// True only for a list that is exactly ["*"]. For ["*", "x"], an empty list or null it is
        /// false, so 'self' is still written for those.
        /// </summary>
        private static bool containsStar(List<string> list)
        {
            if (list == null || list.Count == 0 || list.Count > 1) return false;
            return list[0] == "*";
        }

        /// <summary>
        /// Builds the CSP header text from the per-type lists returned by CreateCSPListAsync,
        /// awaited one after another. testingVersion switches the report-to group and the report
        /// URI to report-only mode. The {nonce} and {style-attr-hashes} tokens are left in the text
        /// and are not filled in here.
        /// </summary>
        private async Task<string> CreateAutoCSPHeaderAsync(AutoCSPHeaderOptions options, List<string> styleAttrs, ILogger logger, IAbortableAction abortableAction, Boolean testingVersion)
        {
            #region Validation
            List<string> scripts    = await CreateCSPListAsync(EnumResourceType.ercJavascriptFile, options, options.ScriptSrcOptions, testingVersion);
            List<string> stylesheets   = await CreateCSPListAsync(EnumResourceType.ercStylesheetFile, options, options.StyleSrcOptions,testingVersion);
            List<string> fonts   = await CreateCSPListAsync(EnumResourceType.ercFontFile, options, options.FontSrcOptions, testingVersion);
            List<string> frames   = await CreateCSPListAsync(EnumResourceType.ercIFrameSource, options, options.FrameSrcOptions, testingVersion);
            List<string> media   = await CreateCSPListAsync(EnumResourceType.ercVideoFile, options, options.MediaSrcOptions, testingVersion);
            List<string> images  = await CreateCSPListAsync(EnumResourceType.ercImageFile, options, options.ImgSrcOptions, testingVersion);

            // connect-src can be evaluated from javascript code .. 
            List<string> connectList = await CreateCSPListAsync(EnumResourceType.ercConnect, options, options.ConnectSrcOptions, testingVersion);
            List<string> workerList = await CreateCSPListAsync(EnumResourceType.ercWorker, options, options.WorkerSrcOptions, testingVersion);
            List<string> formActionList = await CreateCSPListAsync(EnumResourceType.ercFormAction, options, options.FormActionOptions, testingVersion);
            #endregion

            #region CSP Header creation

            StringBuilder sb = new StringBuilder();

            // default-src 'self' and report-uri are always written, while report-to and base-uri
            // depend on the options.
            sb.Append("default-src 'self'");            
            sb.Append("; ");
            if (options.ReportTo)
            {
                if (testingVersion)
                    sb.Append("report-to shopcspreportonly; ");
                else
                    sb.Append("report-to shopcspreport; ");
            }
            sb.Append("report-uri /inshop/webservices/webadmin.asmx/CSPHEADER_LogViolation");
            if (testingVersion) sb.Append("?mode=reportonly");
            sb.Append("; ");
            if (options.IncludeBaseUri)
            {
                sb.Append("base-uri 'self'; ");
            }
            // img-src is written only when image sources exist; without it, images fall back to
            // default-src 'self'.
            if (images.Count > 0)
            {
                sb.Append("img-src ");
                if (!containsStar(images)) sb.Append("'self' ");
                sb.Append(String.Join(" ", images));
                sb.Append("; ");
            }

            sb.Append("script-src ");
            if (!containsStar(scripts)) sb.Append("'self' ");
            sb.Append("'nonce-{nonce}' ");
            sb.Append("'report-sample'");
            if (options.ScriptSrcOptions.StrictDynamicEnabled) sb.Append(" 'strict-dynamic'");
            if (scripts.Count > 0) sb.Append(' ');
            sb.Append(String.Join(" ", scripts));            
            sb.Append("; ");

            sb.Append("style-src ");
            if (!containsStar(stylesheets)) sb.Append(" 'self'");
            sb.Append(" 'nonce-{nonce}'");
            sb.Append(" 'report-sample'");
            if (stylesheets.Count > 0) sb.Append(' ');
            sb.Append(String.Join(" ", stylesheets));
            sb.Append("; ");

            // font-src always allows data: fonts in addition to the listed sources.
            sb.Append("font-src ");
            if (!containsStar(fonts)) sb.Append("'self' ");
            sb.Append("data:");
            if (fonts.Count > 0) sb.Append(' ');
            sb.Append(String.Join(" ", fonts));
            sb.Append("; ");

            // The remaining directives appear only when their list has entries, each with 'self'
            // unless the list is just "*".
            if (frames.Count > 0)
            {
                sb.Append("frame-src");
                if (!containsStar(frames)) sb.Append(" 'self'");
                if (frames.Count > 0) sb.Append(' ');
                sb.Append(String.Join(" ", frames));
                sb.Append("; ");
            }

            if (media.Count > 0)
            {
                sb.Append("media-src");
                if (!containsStar(media)) sb.Append(" 'self'");
                if (media.Count > 0) sb.Append(' ');
                sb.Append(String.Join(" ", media));
                sb.Append("; ");
            }

            if (connectList.Count > 0)
            {
                sb.Append("connect-src");
                if (!containsStar(connectList)) sb.Append(" 'self'");
                if (connectList.Count > 0) sb.Append(' ');
                sb.Append(String.Join(" ", connectList));
                sb.Append("; ");
            }


            if (workerList.Count > 0)
            {
                sb.Append("worker-src");
                if (!containsStar(workerList)) sb.Append(" 'self'");
                if (workerList.Count > 0) sb.Append(' ');
                sb.Append(String.Join(" ", workerList));
                sb.Append("; ");
            }

            if (formActionList.Count > 0)
            {
                sb.Append("form-action");
                if (!containsStar(formActionList)) sb.Append(" 'self'");
                if (formActionList.Count > 0) sb.Append(' ');
                sb.Append(String.Join(" ", formActionList));
                sb.Append("; ");
            }


            string cspHeader;
            // style-src-attr permits hashed inline style attributes through 'unsafe-hashes'. It is
            // written last with no trailing "; ", whereas without style attributes the header ends
            // in "; ".
            if (styleAttrs.Count > 0) {                
                if (styleAttrs.Count > 200) styleAttrs = styleAttrs.Take(200).ToList();
                sb.Append("style-src-attr 'unsafe-hashes'");
                sb.Append(" 'report-sample'");
                sb.Append(" {style-attr-hashes}");
                cspHeader = sb.ToString();
            } else
            {
                cspHeader = sb.ToString();
            }
            #endregion
            return cspHeader;

        }

        #endregion

    }
}
