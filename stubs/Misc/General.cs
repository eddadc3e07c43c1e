// Stand-in for the InShop engine: helpers of its Misc.General and SharedUtils namespaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Xml;
using Quaretix.InShop.DatabaseLayer;

namespace Quaretix.InShop.Misc.General
{
    public static class StaticFunctions
    {
        /// <summary>The child element of that name, else the attribute of that name.</summary>
        public static XmlNode GetNode(XmlNode node, string name)
        {
            return (XmlNode)node.SelectSingleNode(name) ?? (node.Attributes == null ? null : node.Attributes[name]);
        }

        /// <summary>The HTML a control renders.</summary>
        public static string RenderControl(Control control)
        {
            StringWriter sw = new StringWriter();
            control.RenderControl(new HtmlTextWriter(sw));
            return sw.ToString();
        }

        public static T ConvertTo<T>(object value, T defaultValue)
        {
            if (value == null || (value is string && ((string)value).Length == 0)) return defaultValue;
            try { return (T)DBEngine.ToType(value, typeof(T)); }
            catch (Exception) { return defaultValue; }
        }

        public static bool ConvertToBool(object value, bool defaultValue) { return ConvertTo(value, defaultValue); }

        public static string ArrayToString(IEnumerable values, string separator)
        {
            return values == null ? string.Empty : string.Join(separator, values.Cast<object>());
        }

        public static Hashtable CloneTable(Hashtable table) { return (Hashtable)table.Clone(); }

        /// <summary>The content of an HTML file.</summary>
        public static string GetHtml(string path) { return File.ReadAllText(path); }

        public static string[] SplitNameValue(string value, char separator)
        {
            int i = value.IndexOf(separator);
            return i < 0 ? new[] { value } : new[] { value.Substring(0, i), value.Substring(i + 1) };
        }

        public static object ConvertToSystemType(object value, Type type)
        {
            if (type == null) return value;
            if (value is string && ((string)value).Length == 0 && type != typeof(string)) return null;
            if (type == typeof(string[]) && !(value is string[]) && value != null && value != DBNull.Value) return Convert.ToString(value).Split(';');
            return DBEngine.ToType(value, type);
        }
    }

    public static class StringUtils
    {
        /// <summary>Replaces {name} by its value; an unknown name is given to the tag callback, and stays where it gives none.</summary>
        public static string Format(string text, Dictionary<string, string> values, Func<string, string> tagValue)
        {
            if (text == null) return null;
            return Regex.Replace(text, @"\{([^{}]+)\}", m =>
            {
                string key = m.Groups[1].Value, value;
                if (values != null && values.TryGetValue(key, out value)) return value;
                return tagValue != null ? tagValue(key) ?? m.Value : m.Value;
            });
        }

        /// <summary>Replaces open+name+close by the value of name; unknown names stay unless removeUnknown.</summary>
        public static string Format(string text, string open, string close, Dictionary<string, string> values, bool removeUnknown)
        {
            return Regex.Replace(text, Regex.Escape(open) + "(.*?)" + Regex.Escape(close), m =>
            {
                string value;
                return values.TryGetValue(m.Groups[1].Value, out value) ? value : (removeUnknown ? string.Empty : m.Value);
            });
        }

        public static string getMD5Hash(string value)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)).Select(b => b.ToString("x2")));
        }

        /// <summary>A hash code of the string that is the same in every process (FNV-1a).</summary>
        public static int GetHashCodeInvariant(string value)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in value ?? string.Empty) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }
    }
}

namespace Quaretix.InShop.Misc.General
{
    public static class SafeHtml
    {
        static readonly Regex Tag = new Regex(@"<\s*/?\s*([a-zA-Z][a-zA-Z0-9]*)[^>]*>");

        public static bool IsHtml(string text) { return text != null && Tag.IsMatch(text); }

        static bool HasTags(string text, params string[] names)
        {
            return text != null && Tag.Matches(text).Cast<Match>().Any(m => names.Contains(m.Groups[1].Value.ToLowerInvariant()));
        }

        public static bool HasScriptStyleTags(string text) { return HasTags(text, "script", "style") || (text != null && Regex.IsMatch(text, @"\sstyle\s*=", RegexOptions.IgnoreCase)); }

        public static bool HasLinkScriptStyleIFrameTags(string text) { return HasTags(text, "link", "script", "style", "iframe", "img", "video", "audio", "source") || HasScriptStyleTags(text); }

        public static string HTMLToPlainText(string html) { return HttpUtility.HtmlDecode(Tag.Replace(html ?? string.Empty, string.Empty)); }

        /// <summary>Plain text made safe for HTML: encoded, line breaks kept.</summary>
        public static string SimpleFilter(string text)
        {
            return (text ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }
    }
}

namespace Quaretix.InShop.SharedUtils
{
    public static class XmlFormatter
    {
        public static bool BoolParse(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static string Format(bool value) { return value ? "1" : "0"; }
    }
}
