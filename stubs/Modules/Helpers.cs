// Stand-in for the InShop engine: URL helpers, CSP settings, linked resources and the head parser of its
// Modules namespace.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.HtmlControls;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Agility = HtmlAgilityPack;

namespace Quaretix.InShop.Modules
{
    public enum EnumCSPLevel { DISABLED = 0, ALLOWED = 1, HTTPS = 2, ADVISED = 3, SECURE = 4, STRICT = 5, MAXIMUM = 6 }

    public enum EnumCSPUsageType { DISABLED = 0, CONTENT_SECURITY_POLICY = 1, CONTENT_SECURITY_POLICY_CSP2_COMPATIBLE = 2 }

    public static class AutoCSPNonceFactory
    {
        public const int DEFAULT_NONCE_BITS = 128;
    }

    public class AnalyzeExternalResourcesOptions
    {
        public bool Enabled { get; set; }
        public bool InUserTexts { get; set; }
        public bool InConfigTags { get; set; }
        public bool InCustomPages { get; set; }
        public bool InStyleLinks { get; set; }
        public bool StyleAttrs { get; set; }
    }

    public class CSPContentCheckOptions
    {
        public bool ReplaceStyleAttribute { get; set; }
        public bool AddNonceAttributeToInlineScripts { get; set; }
        public bool AddNonceAttributeToExternalScripts { get; set; }
        public bool AddNonceAttributeToLocalScripts { get; set; }
        public bool AddNonceAttributeToInlineStyles { get; set; }
    }

    /// <summary>A URL found in content, with its kind and the kind of content it was found in.</summary>
    public class LinkedResource
    {
        public LinkedResource(string url, ExternalResource.EnumResourceType resourceType, ExternalResource.EnumUsageType usage)
        {
            Url = url; ResourceType = resourceType; Usage = usage;
        }
        public string Url { get; set; }
        public ExternalResource.EnumResourceType ResourceType { get; set; }
        public ExternalResource.EnumUsageType Usage { get; set; }
    }

    public class ExternalResourceUsagesUpdateResult
    {
        public int AddedCount { get; set; }
        public int RemovedCount { get; set; }

        /// <summary>Records the external resources of a page (a template or custom page) as its usages.</summary>
        internal static Task<ExternalResourceUsagesUpdateResult> UpdateAsync(BusinessCore core, string virtualPath, List<LinkedResource> resources)
        {
            ExternalResourceUsagesUpdateResult result = new ExternalResourceUsagesUpdateResult();
            ExternalResourceCollection all = new ExternalResourceCollection(core, "ExternalResourceCollection");
            ExternalResourceUsageCollection usages = new ExternalResourceUsageCollection(core, "ExternalResourceUsageCollection");
            usages.DynamicSql.FilterRoot.AddFilterValue(core.Config.GetConstraint("Path")).Value = virtualPath;
            List<BaseBusinessObject> old = usages.GetItems().ToList();
            foreach (LinkedResource r in resources)
            {
                ExternalResourceUsage existing = old.Cast<ExternalResourceUsage>().FirstOrDefault(u => u.Is(u.ObjectID, virtualPath, r.Url, r.ResourceType, r.Usage));
                if (existing != null) { old.Remove(existing); continue; }
                ExternalResource resource = all.FindItemAsync(r.Url, r.ResourceType, ExternalResource.EnumUrlType.ercURLTypeFullUrl).Result
                    ?? new ExternalResource(core, r.Url, r.ResourceType, ExternalResource.EnumUrlType.ercURLTypeFullUrl, true);
                resource.LastUsedOn = DateTime.Today;
                resource.Save();
                usages.Add(new ExternalResourceUsage(core, resource, r.Usage, new Page(core, virtualPath), virtualPath, true));
                result.AddedCount++;
            }
            usages.Remove(old);
            result.RemovedCount = old.Count;
            usages.SaveCollection(false);
            return Task.FromResult(result);
        }

        /// <summary>A page of the site as the owner of usages.</summary>
        class Page : ISObjectBase
        {
            readonly MicroCore.ISObjectBaseAttributes _Attributes = new MicroCore.ISObjectBaseAttributes();
            public Page(BusinessCore core, string path) : base(0, core, path, 0, false) { }
            protected override MicroCore.BaseAttributes Attributes { get { return _Attributes; } }
        }
    }

    public interface IFriendlyURLManager
    {
        bool CreateFriendlyURLForObject(object obj, bool forLanguage, object level, int languageID, InShopModuleInfrastructure infrastructure, bool absolute, bool create, ref string url);
    }

    /// <summary>The engine's friendly URLs of levels and products, made from the store in the given language: its code, then
    /// the names (from the object's LangAttrs row in that language, if it has one) of a level's parent levels and the level,
    /// or a product's name and key.</summary>
    public class FriendlyURLManager : IFriendlyURLManager
    {
        public bool CreateFriendlyURLForObject(object obj, bool forLanguage, object level, int languageID, InShopModuleInfrastructure infrastructure, bool absolute, bool create, ref string url)
        {
            BusinessCore core = infrastructure.BusinessCore;
            string path = string.Empty;
            if (obj is Level)
                for (Level l = (Level)obj; l.ParentLevel != null; l = l.ParentLevel) path = Slug(NameIn(core, "Level", l.IDLevel, languageID, l.Name)) + "/" + path;
            else if (obj is Product)
                path = Slug(NameIn(core, "Product", ((Product)obj).IDProduct, languageID, ((Product)obj).Name)) + "-" + ((Product)obj).IDProduct;
            else return false;
            url = "/" + core.GetLanguage(languageID).Code + "/" + path;
            return true;
        }

        static string NameIn(BusinessCore core, string table, int id, int languageID, string name)
        {
            System.Data.DataRow row = core.DBEngineMod.Rows(table + "LangAttrs").FirstOrDefault(r => DBEngine.ValueEquals(r["ID" + table], id) && DBEngine.ValueEquals(r["IDLanguage"], languageID));
            return row != null && row.Table.Columns.Contains("Name") && row["Name"] != DBNull.Value ? (string)row["Name"] : name;
        }

        static string Slug(string name) { return System.Text.RegularExpressions.Regex.Replace(name.ToLowerInvariant(), @"[^\p{L}\p{N}]+", "-").Trim('-'); }
    }

    public static class FriendlyURLManagerAccessor
    {
        public static IFriendlyURLManager Current { get; set; } = new FriendlyURLManager();
    }

    /// <summary>Parses a shop tag ("shop:Name Param=Value ...", run through the shop manager) or the inner HTML
    /// of a page head (into its title, metas and links).</summary>
    public class ShopParser : IInshopParser
    {
        readonly IBaseShopManager _ShopManager;

        public ShopParser(IBaseShopManager shopManager) { _ShopManager = shopManager; }

        public object Parse(object content, ParseType type = ParseType.ShopTag)
        {
            if (type == ParseType.ShopTag)
            {
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(Convert.ToString(content), @"^shop:(\w+)((?:\s+\w+\s*=\s*(?:""[^""]*""|'[^']*'|[^\s]+))*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (!m.Success) return null;
                InShopModuleParametersTable parameters = new InShopModuleParametersTable();
                foreach (System.Text.RegularExpressions.Match p in System.Text.RegularExpressions.Regex.Matches(m.Groups[2].Value, @"(\w+)\s*=\s*(""[^""]*""|'[^']*'|[^\s]+)"))
                    parameters[p.Groups[1].Value] = p.Groups[2].Value.Trim('"', '\'');
                return _ShopManager.ProcessTag(m.Groups[1].Value, parameters);
            }
            Agility.HtmlDocument d = new Agility.HtmlDocument();
            d.LoadHtml(Convert.ToString(content));
            Hashtable result = new Hashtable();
            Agility.HtmlNode title = d.DocumentNode.SelectSingleNode("//title");
            if (title != null) result["title"] = HttpUtility.HtmlDecode(title.InnerText);
            var metas = d.DocumentNode.Descendants("meta").Select(n =>
            {
                HtmlMeta m = new HtmlMeta { Name = n.GetAttributeValue("name", string.Empty), Content = n.GetAttributeValue("content", string.Empty) };
                string equiv = n.GetAttributeValue("http-equiv", null);
                if (equiv != null) m.HttpEquiv = equiv;
                return m;
            }).ToList();
            if (metas.Count > 0) result["metas"] = metas;
            var links = d.DocumentNode.Descendants("link").Select(n =>
            {
                HtmlLink l = new HtmlLink { Href = n.GetAttributeValue("href", string.Empty) };
                foreach (Agility.HtmlAttribute a in n.Attributes) if (a.Name != "href") l.Attributes[a.Name] = a.Value;
                return l;
            }).ToList();
            if (links.Count > 0) result["links"] = links;
            return result;
        }
    }

    public static class UrlPath
    {
        /// <summary>Joins URL parts with single slashes.</summary>
        public static string Combine(params string[] parts)
        {
            string result = string.Empty;
            foreach (string p in parts.Where(p => !string.IsNullOrEmpty(p)))
                result = result.Length == 0 ? p : result.TrimEnd('/') + "/" + p.TrimStart('/');
            return result;
        }

        public static string SimpleCombine(string a, string b) { return a + b; }

        public static bool HasHost(string url)
        {
            return url != null && (url.StartsWith("//") || url.IndexOf("://", StringComparison.Ordinal) > 0);
        }

        public static bool IsRelativeUrl(string url) { return !HasHost(url) && !(url ?? string.Empty).StartsWith("/"); }

        public static string GetParentPath(string path)
        {
            string p = (path ?? string.Empty).TrimEnd('/');
            int i = p.LastIndexOf('/');
            return i <= 0 ? "/" : p.Substring(0, i);
        }

        /// <summary>A URL of the domain ("/inshop/a.aspx" on "shop.example" is "http://shop.example/inshop/a.aspx").</summary>
        public static string GetAbsoluteUrl(string url, string domain) { return HasHost(url) ? url : "http://" + domain + "/" + url.TrimStart('/'); }

        public static string MakeVirtualPathAppAbsolute(string path) { return (path ?? string.Empty).StartsWith("~") ? path.Substring(1) : path; }

        public static string RemoveParameters(string url)
        {
            int i = (url ?? string.Empty).IndexOfAny(new[] { '?', '#' });
            return i < 0 ? url : url.Substring(0, i);
        }

        public static string AppendSlashToPathIfNeeded(string path) { return path.EndsWith("/") ? path : path + "/"; }

        public static string GetFileName(string path) { return RemoveParameters(path).Substring(RemoveParameters(path).LastIndexOf('/') + 1); }

        public static string GetFileNameWithoutExtension(string path) { return System.IO.Path.GetFileNameWithoutExtension(GetFileName(path)); }

        public static string ResolveAbsoluteUrl(string url)
        {
            HttpContext c = HttpContext.Current;
            return c == null || HasHost(url) ? url : c.Request.Url.GetLeftPart(UriPartial.Authority) + MakeVirtualPathAppAbsolute(url);
        }

        public static string SetUrlParameter(string url, string name, string value)
        {
            string path = RemoveParameters(url);
            var query = HttpUtility.ParseQueryString(url.Length > path.Length ? url.Substring(path.Length + 1) : string.Empty);
            query[name] = value;
            return path + "?" + query;
        }
    }
}
