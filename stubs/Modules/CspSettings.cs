// Stand-in for the InShop engine: the shop's CSP settings. The engine keeps them in its configuration; the stand-in
// reads them from the site's web.config appSettings:
//   Headers.CSP.CheckEnabled                       true: the CSP checks of content run (IsCSPCheckEnabled)
//   Headers.CSP.AnalyzeExternalResources           the options that are on, e.g. "Enabled,InUserTexts,InStyleLinks"
//   Headers.CSP.ContentCheck.<name> (or .ContentCheck for every name: usertexts, custompage)
//                                                  the options that are on, e.g. "ReplaceStyleAttribute,AddNonceAttributeToInlineScripts"
using System;
using System.Linq;
using System.Reflection;
using System.Web.Configuration;

namespace Quaretix.InShop.Modules
{
    internal static class CspSettings
    {
        /// <summary>Options whose named bool properties are on, from the first of the settings that is given.</summary>
        internal static T Options<T>(params string[] settings) where T : new()
        {
            T options = new T();
            string flags = settings.Select(s => WebConfigurationManager.AppSettings[s]).FirstOrDefault(v => v != null) ?? string.Empty;
            foreach (string flag in flags.Split(',').Select(f => f.Trim()).Where(f => f.Length > 0))
            {
                PropertyInfo p = typeof(T).GetProperty(flag, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) throw new ArgumentException(string.Format("{0} has no option {1}", typeof(T).Name, flag));
                p.SetValue(options, true);
            }
            return options;
        }
    }
}
