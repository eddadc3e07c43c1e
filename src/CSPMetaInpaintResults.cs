/*
 * Fills the placeholders of a CSP template with source lists. CreateAsync loads the shop's
 * external resources once, then replaces each {name} in the content. {nonce} becomes the nonce
 * source or nothing. A name found in Directives becomes a space-separated list built by
 * GetSources, using that directive's options from GetListOptions. Any other name is left as
 * written. The work runs synchronously, and SourcesCount totals the entries written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.Utils;

namespace Quaretix.InShop.LayoutModule
{
    public enum EnumCSPVersion { BY_BROWSER, CSP3_ONLY, CSP3, CSP3_WITH_CSP2_FALLBACK }

    /// <summary>
    /// CSP level template with its meta placeholders ({script-src}, {img-src}, ..., {nonce}) filled
    /// from the allowed external resources.
    /// </summary>
    public class CSPMetaInpaintResults
    {
        /// <summary>
        /// The value carries a shop:GetValue server tag for the CSPNonce property, so the actual
        /// nonce is filled in when the page is rendered, not here.
        /// </summary>
        private const string NonceSource = "'nonce-<shop:GetValue PropertyName=CSPNonce runat=server/>'";

        /// <summary>
        /// Maps each directive placeholder to the resource type whose external resources it lists.
        /// </summary>
        private static readonly Dictionary<string, ExternalResource.EnumResourceType> Directives = new Dictionary<string, ExternalResource.EnumResourceType>
        {
            { "img-src", ExternalResource.EnumResourceType.ercImageFile },
            { "media-src", ExternalResource.EnumResourceType.ercVideoFile },
            { "style-src", ExternalResource.EnumResourceType.ercStylesheetFile },
            { "script-src", ExternalResource.EnumResourceType.ercJavascriptFile },
            { "font-src", ExternalResource.EnumResourceType.ercFontFile },
            { "frame-src", ExternalResource.EnumResourceType.ercIFrameSource },
            { "connect-src", ExternalResource.EnumResourceType.ercConnect },
            { "worker-src", ExternalResource.EnumResourceType.ercWorker },
            { "form-action", ExternalResource.EnumResourceType.ercFormAction },
        };

        public string InpaintedContent { get; private set; }

        /// <summary>
        /// Counts every entry written into directive placeholders, including 'self', '*' and the
        /// nonce; a directive appearing twice counts twice, and {nonce} itself adds nothing.
        /// </summary>
        public int SourcesCount { get; private set; }

        public static Task<CSPMetaInpaintResults> CreateAsync(string content, BusinessCore core, LayoutModule.AutoCSPHeaderOptions options, AwaitableAbortableAction abortableAction)
        {
            CSPMetaInpaintResults result = new CSPMetaInpaintResults();
            // Loaded once, before replacing, and shared by every placeholder of the content.
            List<ExternalResource> resources = new ExternalResourceCollection(core, "ExternalResourceCollection").GetItems().Cast<ExternalResource>().ToList();
            // Matches lowercase letters and hyphens in braces, e.g. "{img-src}" gives "img-src";
            // null content yields an empty result.
            result.InpaintedContent = Regex.Replace(content ?? string.Empty, @"\{([a-z\-]+)\}", m =>
            {
                // Checked at each placeholder; the exception leaves Regex.Replace, so no result is
                // returned.
                abortableAction.ThrowIfAbortRequested();
                string name = m.Groups[1].Value;
                if (name == "nonce") return options.NoncesEnabled ? NonceSource : string.Empty;
                if (!Directives.ContainsKey(name)) return m.Value;
                List<string> sources = GetSources(resources, Directives[name], options, GetListOptions(name, options));
                // Appended after GetSources, whatever its allowance: with 'self', ALLOW_ALL,
                // nonces and strict-dynamic on, script-src becomes "'self' * 'nonce-…'
                // 'strict-dynamic'", adding 4 to SourcesCount.
                if (name == "script-src" && options.NoncesEnabled)
                {
                    sources.Add(NonceSource);
                    if (options.ScriptSrcOptions.StrictDynamicEnabled) sources.Add("'strict-dynamic'");
                }
                result.SourcesCount += sources.Count;
                return string.Join(" ", sources);
            });
            return Task.FromResult(result);
        }

        private static LayoutModule.AutoCSPListOptions GetListOptions(string directive, LayoutModule.AutoCSPHeaderOptions options)
        {
            switch (directive)
            {
                case "img-src": return options.ImgSrcOptions;
                case "media-src": return options.MediaSrcOptions;
                case "style-src": return options.StyleSrcOptions;
                case "script-src": return options.ScriptSrcOptions;
                case "font-src": return options.FontSrcOptions;
                case "frame-src": return options.FrameSrcOptions;
                case "connect-src": return options.ConnectSrcOptions;
                case "worker-src": return options.WorkerSrcOptions;
                // Reached for form-action, as CreateAsync only calls this for names in Directives.
                default: return options.FormActionOptions;
            }
        }

        private static List<string> GetSources(List<ExternalResource> resources, ExternalResource.EnumResourceType type, LayoutModule.AutoCSPHeaderOptions options, LayoutModule.AutoCSPListOptions listOptions)
        {
            List<string> sources = new List<string>();
            // Order of entries: 'self', then 'unsafe-inline' (script and style types only), then
            // '*' or the resources.
            if (listOptions.SelfAllowed) sources.Add("'self'");
            if ((type == ExternalResource.EnumResourceType.ercJavascriptFile && listOptions.AllowInlineScript)
                || (type == ExternalResource.EnumResourceType.ercStylesheetFile && listOptions.AllowInlineStyle))
                sources.Add("'unsafe-inline'");
            // ALLOW_ALL and DISALLOW_ALL return before any resource is read; other values filter
            // resources below.
            switch (listOptions.ExternalSourcesAllowance)
            {
                case LayoutModule.CSPSourceListOption.ALLOW_ALL:
                    sources.Add("*");
                    return sources;
                case LayoutModule.CSPSourceListOption.DISALLOW_ALL:
                    return sources;
            }
            foreach (ExternalResource resource in resources.Where(r => r.ResourceType == type))
            {
                // ALLOWED resources always pass; AUTO ones only under ALLOW_AUTO.
                bool allowed = resource.Allowance == ExternalResource.EnumAllowance.ALLOWED
                    || (resource.Allowance == ExternalResource.EnumAllowance.AUTO && listOptions.ExternalSourcesAllowance == LayoutModule.CSPSourceListOption.ALLOW_AUTO);
                if (!allowed || (!listOptions.AllowDisabled && resource.IsParentDisabled())) continue;
                // Duplicates are dropped, so at host level two files on one host give a single
                // entry.
                string source = options.UrlLevel == ExternalResource.EnumUrlType.ercURLTypeFullUrl ? resource.Url : GetHost(resource.Url);
                if (!sources.Contains(source)) sources.Add(source);
            }
            return sources;
        }

        private static string GetHost(string url)
        {
            Uri uri;
            return Uri.TryCreate(url.StartsWith("//") ? "https:" + url : url, UriKind.Absolute, out uri) ? uri.Scheme + "://" + uri.Authority : url;
        }
    }
}
