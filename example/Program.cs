// The start of the LayoutModule: a small console program that plays the InShop engine for one request.
// It hosts ASP.NET on the site folder (the program is built into its bin folder), reads the data file into the
// engine's stand-in, makes the HttpContext for a URL, creates LayoutModule and calls Initialize, lets the module
// pick the profile, language and skin as the engine does, and then runs what the command line names, printing
// each result: the action first, then the tags.
//
//   mono example/site/bin/Example.exe [--data FILE] [--site FOLDER] URL [Name [param=value ...]] ... [URL ...]
//
// A Name is an action (DoChangeLanguage, ...), a tag (GetText, ...), or Collection/Tag: the tag is then run
// for each item of the collection, as the engine renders a collection. "Modules" lists what the module registers.
// As the engine does, the start gives a tag's left-out optional parameters their registered defaults, hands a
// Block=html parameter as the tag's inner template, records a tag's exception as an error, takes "CallTemplate
// name=value ..." as the parameters of a called template for the tags after it, and at the end prints the page's
// head and blocks (Head, DefineBlock, InsertBlock) as rendered.
// A Name with a dot is a public call, "Import into=Class.Collection this=KEY file=FILE" the engine's import of layout data (see
// Calls.cs); param:bool=true hands a bool. "Session name=value ..." puts values into the request's session first, as the engine's
// designer does in server mode. The URL's query routes the request as the engine does: page, levelid (or level), productid and
// manufacturerid. A later URL starts the next request; on the same host it is the same visitor's: the session, language and
// currency stay, and the previous URL is the Referer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Modules;
using Layout = Quaretix.InShop.LayoutModule;

namespace Quaretix.InShop.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "example/data.xml", site = "example/site";
            List<string> rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--site") site = args[++i];
                else rest.Add(args[i]);
            }
            if (rest.Count == 0)
            {
                Console.Error.WriteLine("usage: Example.exe [--data FILE] [--site FOLDER] URL [Name [param=value ...]] ...");
                return 2;
            }
            Request request = Request.Host(Path.GetFullPath(site));
            request.Start(Path.GetFullPath(data), rest[0]);
            // a later URL is the next request of the same application: the same data and the same cache
            for (int i = 1, next; i <= rest.Count; i = next + 1)
            {
                next = rest.FindIndex(i, a => a.StartsWith("http://") || a.StartsWith("https://"));
                if (next < 0) next = rest.Count;
                foreach (string line in request.RunAll(rest.GetRange(i, next - i).ToArray()))
                    Console.WriteLine(line);
                if (next < rest.Count) { Console.WriteLine(rest[next]); request.Next(rest[next]); }
            }
            return 0;
        }
    }

    /// <summary>One request as the engine runs it, in the ASP.NET application of the site folder.</summary>
    public partial class Request : MarshalByRefObject
    {
        public BaseShopManager Manager { get; private set; }
        public Layout.LayoutModule Module { get; private set; }

        /// <summary>A request object in a new ASP.NET application domain on the site folder.</summary>
        public static Request Host(string siteFolder)
        {
            return (Request)ApplicationHost.CreateApplicationHost(typeof(Request), "/", siteFolder);
        }

        /// <summary>The request of a URL, as the ASP.NET host makes it.</summary>
        class WorkerRequest : SimpleWorkerRequest
        {
            readonly Uri _Uri;
            readonly string _Referer;
            public WorkerRequest(Uri uri, string referer) : base(uri.AbsolutePath.TrimStart('/'), uri.Query.TrimStart('?'), new StringWriter()) { _Uri = uri; _Referer = referer; }
            public override string GetServerName() { return _Uri.Host; }
            public override int GetLocalPort() { return _Uri.Port; }
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderHost ? _Uri.Authority : index == HeaderReferer ? _Referer : base.GetKnownRequestHeader(index);
            }
        }

        /// <summary>The shop manager of the visitor's previous request, and the visitor's session.</summary>
        BaseShopManager _Visitor;
        SessionStateItemCollection _SessionItems;

        public void Start(string dataFile, string url)
        {
            Start(DBEngine.FromXml(dataFile), url);
        }

        /// <summary>The engine's part of a request: the context, the module, then profile, language, routing, level and skin.</summary>
        public void Start(DBEngine db, string url)
        {
            Uri uri = new Uri(url);
            BaseShopManager visitor = _Visitor;
            HttpContext context = HostingEnvironment.IsHosted
                ? new HttpContext(new WorkerRequest(uri, visitor == null ? null : visitor.Context.Request.Url.ToString()))
                : new HttpContext(new HttpRequest(string.Empty, uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
            HttpContext.Current = context;
            if (visitor == null) _SessionItems = new SessionStateItemCollection();
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("1", _SessionItems, new HttpStaticObjectsCollection(), 20, visitor == null, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            BusinessCore core = new BusinessCore(db);
            BaseShopManager manager = new BaseShopManager(core, context, HostingEnvironment.IsHosted ? HttpRuntime.AppDomainAppPath : Directory.GetCurrentDirectory());
            if (visitor != null) foreach (var value in visitor.Session) manager.Session[value.Key] = value.Value;

            Layout.LayoutModule module = new Layout.LayoutModule();
            module.Initialize(new InShopModuleInfrastructure(db, core.LogModule, core.Cache, core, null, manager));
            manager.Modules.Add(module);

            Layout.Profile profile = module.GetProfile(context.Request);
            core.ActiveProfile = profile;
            core.ActiveLanguage = visitor != null ? core.GetLanguage(visitor.ActualLanguageID) : module.GetDefaultLanguageForProfile(profile) ?? core.GetDefaultLanguage();
            if (visitor != null && visitor.ActualCurrencyID > 0)
            {
                manager.ActualCurrencyID = visitor.ActualCurrencyID;
                core.PriceModule.ActiveCurrency = new Currency(core, visitor.ActualCurrencyID);
            }
            manager.SelectedLevel = module.GetDefaultLevel(profile);
            // the engine's routing of the URL
            System.Collections.Specialized.NameValueCollection query = context.Request.QueryString;
            int id;
            manager.ActualPageIdentifier = query["page"];
            if (int.TryParse(query["levelid"] ?? query["level"], out id))
            {
                manager.ActualLevelID = id;
                try { manager.SelectedLevel = core.GetLevel(id, false); }
                catch (Exception e) { manager.SetLastError(e); } // an unknown level: the profile's default stays
            }
            if (int.TryParse(query["productid"], out id))
            {
                manager.ActualProductID = id;
                try { manager.ActualDetailedProduct = new SelectedProductPart { Product = new Product(core, id) }; }
                catch (Exception e) { manager.SetLastError(e); } // an unknown product: no detailed product
            }
            if (int.TryParse(query["manufacturerid"], out id)) manager.ActualManufacturerID = id;
            Layout.Skin skin = module.GetSkin(profile);
            core.ActiveSkin = skin;
            if (skin != null)
            {
                manager.ActualSkinID = skin.IDSkin;
                manager.ActualTemplateSetID = skin.IDTemplateSet;
                manager.ActualTemplateSetDirectory = skin.TemplateSet.Directory;
                manager.ActualTemplateSetVariant = skin.TemplateSet.SelectedVariant;
                manager.ActualTemplateSetVersion = skin.TemplateSet.SelectedVersion;
            }
            Manager = manager;
            Module = module;
        }

        /// <summary>The next request of the application, on the same data; on the same host, of the same visitor.</summary>
        public void Next(string url)
        {
            _Objects.Clear();
            LastActionResult = null;
            _Visitor = new Uri(url).Host == Manager.Context.Request.Url.Host ? Manager : null;
            Start(Manager.BusinessCore.DBEngineMod, url);
        }

        /// <summary>Runs names with their name=value parameters, the action first; the lines printed.</summary>
        public string[] RunAll(string[] args)
        {
            var commands = new List<KeyValuePair<string, InShopModuleParametersTable>>();
            foreach (string a in args)
            {
                int eq = a.IndexOf('=');
                if (eq < 0 || commands.Count == 0) commands.Add(new KeyValuePair<string, InShopModuleParametersTable>(a, new InShopModuleParametersTable()));
                else if (a.Substring(0, eq).EndsWith(":bool")) commands[commands.Count - 1].Value[a.Substring(0, eq - 5)] = bool.Parse(a.Substring(eq + 1)); // a bound value: handed typed
                else commands[commands.Count - 1].Value[a.Substring(0, eq)] = a.Substring(eq + 1);
            }
            List<string> lines = new List<string>();
            foreach (var command in commands.OrderBy(c => c.Key.Equals("Session", StringComparison.OrdinalIgnoreCase) ? 0 : IsAction(c.Key) ? 1 : 2))
            {
                string result = string.Empty;
                try { result = Run(command.Key, command.Value); }
                catch (Exception e) { Manager.SetLastTagError(e); }
                lines.Add(command.Key + ": " + result);
            }
            lines.AddRange(PageTags.Render(Manager));
            foreach (InShopModuleActionProcessorResult r in Manager.AsyncResults)
                lines.Add("async: " + Format(r));
            foreach (Error e in Manager.ErrorList)
                lines.Add("error: " + e.Formated());
            return lines.ToArray();
        }

        public bool IsAction(string name)
        {
            return Module.GetSupportedActions().Any(a => a.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        static string Format(InShopModuleActionProcessorResult r)
        {
            if (r == null) return "no result";
            InShopModuleAsyncActionProcessorResult a = r as InShopModuleAsyncActionProcessorResult;
            return string.Format("result={0} page={1} redirect={2} message={3}", r.Result, r.PageIdentifier, r.RedirectUrl, r.SystemMessage)
                + (string.IsNullOrEmpty(r.Error) ? string.Empty : " error=" + r.Error) + (a == null ? string.Empty : " CSPHeader=" + a.ResultData["CSPHeader"]);
        }

        /// <summary>The result of the request's action, which the engine hands to the layout.</summary>
        public InShopModuleActionProcessorResult LastActionResult { get; private set; }

        /// <summary>The engine renders the page of the action's result, or the page PageIdentifier= (the routed page, else welcome): its layout.</summary>
        string RequestLayout(InShopModuleParametersTable parameters)
        {
            InShopModuleActionProcessorResult r = LastActionResult ?? new InShopModuleActionProcessorResult(true, parameters.ContainsKey("PageIdentifier") ? (string)parameters["PageIdentifier"] : HttpContext.Current.Request.QueryString["page"] ?? "welcome");
            Manager.ActualPageIdentifier = r.PageIdentifier;
            Layout.LayoutInfo info = Module.GetLayoutInfo(r, HttpContext.Current.Request);
            Layout.Skin skin = (Layout.Skin)Manager.BusinessCore.ActiveSkin;
            return string.Format("profile={0} language={1} level={2} skin={3} ", Manager.ActualProfileID, Manager.BusinessCore.ActiveLanguage.Code,
                Manager.SelectedLevel.IDLevel, skin == null ? "-" : skin.UniqueID) + Show(info);
        }

        static string Show(Layout.LayoutInfo info)
        {
            return string.Format("schema={0} original={1} templates: {2}", info.SchemaPath, info.OriginalSchemaPath,
                string.Join(" ", info.TemplatesPath.Keys.Cast<string>().OrderBy(k => k).Select(k => k + "=" + info.TemplatesPath[k])));
        }

        /// <summary>Runs an action, a tag, or Collection/Tag for each item of the collection.</summary>
        public string Run(string name, InShopModuleParametersTable parameters)
        {
            if (name.Equals("Modules", StringComparison.OrdinalIgnoreCase))
                return string.Format("{0} {1}.{2} by {3}, {4}; tags: {5}; actions: {6}; pages: {7}", Module.GetModuleName(), Module.GetMajorVersion(), Module.GetMinorVersion(), Module.GetAuthor(), Module.GetCompany(),
                    string.Join(", ", Module.GetSupportedTags().Select(t => t.Name)), string.Join(", ", Module.GetSupportedActions().Select(a => a.Name)),
                    string.Join(", ", Module.GetSupportedPageIdentifiers().Select(p => p.Name)));
            if (name.Equals("Layout", StringComparison.OrdinalIgnoreCase))
                return RequestLayout(parameters);
            if (IsAction(name))
            {
                // the engine hands a page's physical path with its virtual one
                if (parameters.ContainsKey("VirtualPath") && !parameters.ContainsKey("PhysicalPath"))
                    parameters["PhysicalPath"] = Manager.GetMapPathString(Convert.ToString(parameters["VirtualPath"]));
                return Format(LastActionResult = Module.ProcessAction(name, parameters));
            }
            // the engine's call of the module's CSP header builder
            if (name.Equals("ProcessActionAsync", StringComparison.OrdinalIgnoreCase))
                return Format(Module.ProcessActionAsync(parameters, Manager.BusinessCore.LogModule).GetAwaiter().GetResult());
            if (IsCall(name)) return Call(name, parameters);
            if (name.Equals("Import", StringComparison.OrdinalIgnoreCase)) return Import(parameters);
            if (name.Equals("Session", StringComparison.OrdinalIgnoreCase))
            {
                Manager.BusinessCore.ServerMode = true; // the designer's session values count in server mode
                foreach (string key in parameters.Keys) Manager.Session[key] = parameters[key];
                return string.Empty;
            }
            if (name.Equals("CallTemplate", StringComparison.OrdinalIgnoreCase)) { PageTags.CallTemplate(Manager, parameters); return string.Empty; }
            if (parameters["Block"] is string) parameters["Block"] = new LiteralTemplate((string)parameters["Block"]);
            Manager.CurrentControl = new PlaceHolder();
            foreach (InShopModuleTagInfoParam p in Module.GetSupportedTags().Where(t => t.Name.Equals(name.Substring(name.IndexOf('/') + 1), StringComparison.OrdinalIgnoreCase)).SelectMany(t => t.TagParameters))
                if (p.IsOptional && !parameters.ContainsKey(p.Name)) parameters[p.Name] = p.DefaultValue;
            int slash = name.IndexOf('/');
            if (slash < 0) return Convert.ToString(Module.ProcessTag(name, parameters));
            string collectionTag = name.Substring(0, slash), childTag = name.Substring(slash + 1);
            IInShopCollection collection = Module.GetCollection(collectionTag, parameters);
            if (collection == null) return string.Empty;
            if (parameters.ContainsKey("PageSize")) collection.PageSize = Convert.ToInt32(parameters["PageSize"]);
            string identity = collectionTag + "1";
            Manager.RegisterCollection(identity, collection);
            List<string> items = new List<string>();
            for (int i = 0; i < collection.Count; i++)
            {
                Manager.SetCollectionItem(identity, i);
                items.Add(Convert.ToString(Module.ProcessTag(identity, childTag, parameters)));
            }
            return string.Join(" | ", items);
        }
    }
}
