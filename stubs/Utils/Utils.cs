// Stand-in for the InShop engine: helpers of its Utils namespace and its CSS parser (Utils.CSSParser),
// which hands on to ExCSS.
using System;
using System.Collections.Generic;
using System.Linq;
using Quaretix.InShop.BasicInterfaces;

namespace Quaretix.InShop.Utils
{
    /// <summary>An abortable action that throws when it is asked to stop.</summary>
    public class AwaitableAbortableAction : IAbortableAction
    {
        readonly IAbortableAction _Inner;
        public AwaitableAbortableAction(IAbortableAction inner) { _Inner = inner; }
        public bool IsAbortRequested() { return _Inner != null && _Inner.IsAbortRequested(); }
        public void ThrowIfAbortRequested() { if (IsAbortRequested()) throw new Misc.Exceptions.ETaskAbortedException(); }
    }

    /// <summary>A list that takes each value once.</summary>
    public class UniqueList<T> : List<T>
    {
        public new void Add(T item) { if (!Contains(item)) base.Add(item); }
    }

    public class UniqueList : UniqueList<string> { }
}

namespace Quaretix.InShop.Utils.CSSParser
{
    public enum EnumSrcType { Url, Local }

    public class ImportRule { public string Url { get; set; } }

    public class FontSource
    {
        public EnumSrcType SrcType { get; set; }
        public string Url { get; set; }
    }

    public class FontFaceRule { public IEnumerable<FontSource> Sources { get; set; } }

    /// <summary>Reads the @import and @font-face rules of a style sheet.</summary>
    public class CSSParser
    {
        public string InnerText { get; set; }

        ExCSS.Stylesheet Parse() { return new ExCSS.StylesheetParser().Parse(InnerText ?? string.Empty); }

        static string UrlOf(string value)
        {
            int i = value.IndexOf("url(", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return value.Trim().Trim('"', '\'');
            int j = value.IndexOf(')', i);
            return value.Substring(i + 4, (j < 0 ? value.Length : j) - i - 4).Trim().Trim('"', '\'');
        }

        public List<ImportRule> GetImportRules()
        {
            return Parse().ImportRules.Select(r => new ImportRule { Url = UrlOf(r.Href) }).ToList();
        }

        public List<FontFaceRule> GetFontFaceRules()
        {
            return Parse().FontfaceSetRules.Select(r => new FontFaceRule
            {
                Sources = (r.Source ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)
                    .Select(s => new FontSource { SrcType = s.StartsWith("url(", StringComparison.OrdinalIgnoreCase) ? EnumSrcType.Url : EnumSrcType.Local, Url = UrlOf(s) }).ToList()
            }).ToList();
        }
    }
}
