// Stand-in for the InShop engine: its part in a module's page tags. The engine hands a tag's inner content
// as a template, keeps the parameters of a called template (its CallTemplate tag) for the tags inside it,
// and, when the page is rendered, writes the head collected in the page cache and puts each block into the
// place of its InsertBlock tag.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Quaretix.InShop.Modules
{
    /// <summary>The inner content of a tag, as the engine's page parser hands it: literal HTML.</summary>
    public class LiteralTemplate : ITemplate
    {
        readonly string _Html;
        public LiteralTemplate(string html) { _Html = html; }
        public void InstantiateIn(Control container) { container.Controls.Add(new LiteralControl(_Html)); }
    }

    public static class PageTags
    {
        /// <summary>The engine's CallTemplate tag: the parameters of the called template, for the tags inside it.</summary>
        public static void CallTemplate(IBaseShopManager manager, InShopModuleParametersTable parameters)
        {
            AttributeCollection values = new AttributeCollection(new StateBag(true));
            foreach (DictionaryEntry p in parameters) values[p.Key.ToString().ToLower()] = Convert.ToString(p.Value);
            manager.SaveDataToPageCache("CallTemplateParameters", values);
        }

        /// <summary>The page as rendered after its tags: the head from the page cache and each block in its place.</summary>
        public static List<string> Render(IBaseShopManager manager)
        {
            List<string> lines = new List<string>();
            Hashtable head = manager.LoadDataFromPageCache("htmlhead") as Hashtable;
            if (head != null)
            {
                StringWriter sw = new StringWriter();
                HtmlTextWriter writer = new HtmlTextWriter(sw);
                if (head["title"] != null) writer.Write("<title>" + System.Web.HttpUtility.HtmlEncode(head["title"]) + "</title>");
                foreach (HtmlMeta meta in (head["metas"] as List<HtmlMeta>) ?? new List<HtmlMeta>()) meta.RenderControl(writer);
                foreach (HtmlLink link in (head["links"] as List<HtmlLink>) ?? new List<HtmlLink>()) link.RenderControl(writer);
                bool atStart = Convert.ToBoolean(manager.LoadDataFromPageCache("htmlhead-atstart") ?? false);
                lines.Add((atStart ? "head (at start): " : "head: ") + sw);
            }
            Dictionary<string, Control> places = manager.LoadDataFromPageCache("PageBlocks") as Dictionary<string, Control>;
            foreach (var place in places ?? new Dictionary<string, Control>())
            {
                if (place.Value == null) continue;
                place.Value.Controls.Add(new LiteralControl(manager.LoadDataFromPageCache("BLOCK$$" + place.Key) as string ?? string.Empty));
                lines.Add("block " + place.Key + ": " + Misc.General.StaticFunctions.RenderControl(place.Value));
            }
            return lines;
        }
    }
}
