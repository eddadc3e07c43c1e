using System;
using System.Data;
using System.IO;
using System.Web.Hosting;
using Quaretix.InShop.Example;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;

namespace Quaretix.InShop.LayoutModule.Tests
{
    /// <summary>Small data made in a test: tables of the object store filled row by row.</summary>
    public class Store
    {
        public readonly DBEngine DB = new DBEngine();
        public readonly BusinessCore Core;

        /// <summary>The test sites of earlier runs go.</summary>
        static Store()
        {
            // Sites of earlier runs are removed once per process. A folder still in use raises
            // IOException and is left.
            foreach (string old in Directory.GetDirectories(Path.GetTempPath(), "layoutmodule-site*"))
                try { Directory.Delete(old, true); } catch (IOException) { }
        }

        public Store() { Core = new BusinessCore(DB); }

        /// <summary>A request of the start on this data in an ASP.NET application on a new site folder
        /// (with the given files, as path, content pairs, and web.config settings); the assemblies go to its bin folder.</summary>
        public Hosted Request(string url, string[] files = null, params string[] settings)
        {
            string site = Path.Combine(Path.GetTempPath(), "layoutmodule-site" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // Only the product assemblies, the example host, this test assembly and its libraries
            // go into bin, where the ASP.NET application loads them.
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(f), @"^(Quaretix\..*\.dll|Example\.exe|LayoutModule\.Tests\.dll|HtmlAgilityPack\.dll|ExCSS\.dll|xunit\.(assert|core|abstractions)\.dll)$"))
                    File.Copy(f, Path.Combine(site, "bin", Path.GetFileName(f)));
            // files holds path, content pairs; an odd length throws on the last path.
            for (int i = 0; files != null && i < files.Length; i += 2)
            {
                string path = Path.Combine(site, files[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
            string appSettings = string.Empty;
            // settings holds key, value pairs.
            for (int i = 0; i < settings.Length; i += 2) appSettings += string.Format("<add key=\"{0}\" value=\"{1}\"/>", settings[i], settings[i + 1]);
            File.WriteAllText(Path.Combine(site, "web.config"), "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            string data = Path.Combine(site, "data.xml");
            // The data is written after the Row calls made so far. Rows added later never reach
            // this site.
            DB.Database.WriteXml(data, XmlWriteMode.WriteSchema);
            // The Hosted object lives in the new application domain, and calls on it are
            // marshalled across by reference.
            Hosted hosted = (Hosted)ApplicationHost.CreateApplicationHost(typeof(Hosted), "/", site);
            hosted.Start(data, url);
            return hosted;
        }

        /// <summary>Adds a row; values come as "Column", value pairs.</summary>
        public Store Row(string table, params object[] pairs)
        {
            // A table is made on first use, and a column on its first value, typed by that value.
            // A null value throws on GetType, and rows that omit a column leave it DBNull.
            DataTable t = DB.Database.Tables[table] ?? DB.Database.Tables.Add(table);
            DataRow r = t.NewRow();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                string column = (string)pairs[i];
                if (!t.Columns.Contains(column)) t.Columns.Add(column, pairs[i + 1].GetType());
                r[column] = pairs[i + 1];
            }
            t.Rows.Add(r);
            return this;
        }
    }

    /// <summary>The start's request in the ASP.NET application of a test site; jobs run there and hand back their results.</summary>
    public class Hosted : MarshalByRefObject
    {
        Request _Request;

        public void Start(string dataFile, string url)
        {
            _Request = new Request();
            _Request.Start(dataFile, url);
        }

        public string[] RunAll(params string[] args) { return _Request.RunAll(args); }

        /// <summary>
        /// The job runs inside the site's application domain, on the Request held there.
        /// </summary>
        public T Run<T>(Func<Request, T> job) { return job(_Request); }
    }
}
