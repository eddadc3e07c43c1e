/*
 * Generates a static 503 page by fetching the shop's own rendered error or 503 template over HTTP.
 * It also resolves which templates the viewtemplate action shows, and picks the input condition,
 * profile, default language, default level and skin for a request. A profile comes from matching
 * the request host and query string against configured input conditions, whose start and filter
 * strings are parsed and pushed into the page cache. The default level is found by a depth-first
 * walk for the first visible level of the wanted type. The skin is chosen by matching a
 * dash-joined key of profile, level, product, language and manufacturer IDs against a lazily
 * built, shared table of regex keys from skin usage conditions, then parent levels, then the
 * profile default, then an optional suffixed variant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Quaretix.InShop.BusinessLayer;
using System.Collections.Specialized;
using Quaretix.InShop.Modules;
using System.Net;
using System.Text;
using Quaretix.InShop.Misc;
using System.IO;
using HtmlParser = Quaretix.InShop.Modules.HtmlParser;

namespace Quaretix.InShop.LayoutModule
{
  public partial class LayoutModule
  {
    #region CreatePage503
    /// <summary>
    /// Metoda nacte a vyhodnoti soubor 503.ascx z $LAYOUT/Pages na zaklade ulozeneho $SkinPathST a $VarianceST ..
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns></returns>
    private InShopModuleActionProcessorResult CreatePage503(InShopModuleParametersTable parameters)
    {
      // The result starts with its defaults; every path below fills SystemMessage and Result or
      // Error, and the catch attaches the exception instead.
      InShopModuleActionProcessorResult result = new InShopModuleActionProcessorResult();

      try
      {
        infrastructure.BaseShopManager.LogToDB("START CreatePage503");
        // Overwrite defaults to true, so the page is regenerated unless the caller explicitly
        // passes false.
        bool overwrite =
          (bool)parameters.GetValue("overwrite", typeof(bool), true);

        // Virtual path of the generated page; it is mapped to a physical file name that is both
        // tested here and written at the end.
        string url503 = "/inshop/~503.htm";

        string filename = infrastructure.BaseShopManager.GetMapPathString(url503);

        // A missing file is always generated whatever overwrite says; an existing one is rebuilt
        // only when overwrite is true.
        if (!File.Exists(filename)
          || overwrite)
        {
          // Resolves 503.ascx in the main template position of the active template set directory
          // and variant.
          string path503 = GetTemplatePath("503.ascx", GlobalConstants.TemplatePosition.Main,
            infrastructure.BaseShopManager.ActualTemplateSetDirectory,
            infrastructure.BaseShopManager.ActualTemplateSetVariant);


          // Both values are out results of GetPhysTemplatePath; only isCustomTemplate is used
          // later, to pick the URL and to decide whether the downloaded HTML is rewritten.
          bool isCustomTemplate = false;
          DateTime timeStamp = DateTime.Now;
          //Je nactene 503.ascx nebo error.ascx?
          //error.ascx slouzi jako diag stranka, ale v shop.aspx->showbox se pouziva jako chybova stranka
          string absTemplatePath = infrastructure.BaseShopManager.GetPhysTemplatePath(path503, out isCustomTemplate, out timeStamp);
          string domain = infrastructure.BaseShopManager.getCurrentDomain();
          
          // The page is rendered by requesting the shop's own script on the current host, so the
          // application must be able to reach itself; the standard showerror action is used unless
          // a custom 503 template exists, which viewtemplate with path=503 renders directly.
          string url = UrlPath.GetAbsoluteUrl("/inshop/scripts/shop.aspx?action=showerror&503", domain);
          if (isCustomTemplate) url = UrlPath.GetAbsoluteUrl("/inshop/scripts/shop.aspx?action=viewtemplate&path=503", domain);


          // Czech HTML comment prepended to the saved page, telling editors the file is
          // regenerated and where a custom page or template can be placed.
          string text = "<!-- \r\n"+
            "  Tento soubor neupravujte, denně se automaticky generuje podle šablony 503.ascx. \r\n"+
            "  (Pokud šablona 503.ascx neexistuje, použije se error.ascx). \r\n"+
            "  Vlastní statickou HTML stránku pro chybu 503 si můžete uložit do souboru /inshop/503.htm, "+
            "nebo je možné upravit šablonu 503.ascx a umístit ji do /inshop/Layout/Pages -->\r\n";

          string source;
          // UTF-8 decoding keeps diacritics intact; a failed download throws into the catch below,
          // so the existing file is left untouched.
          using (WebClient client = new WebClient())
          {
            client.Encoding = System.Text.Encoding.UTF8;
            source = client.DownloadString(url);
          }
          // Only the standard error page is rewritten; output of a custom template is saved as-is
          // after the header comment.
          if (!isCustomTemplate)
          {
            var parser = new Modules.HtmlParser.Parser.HtmlParser();
            HtmlParser.HtmlDoc.HtmlDocument doc = parser.parse(source);

            // The standard error layout must contain a div with id ErrorLayout, whose content is
            // replaced by the 503 message; without it nothing is saved and the result carries an
            // error.
            HtmlParser.HtmlDoc.HtmlTag targetDiv = doc.SelectSingleTag("div[@id='ErrorLayout']");
            if (targetDiv != null)
            {
              targetDiv.ChildNodes.Clear();

              HtmlParser.HtmlDoc.HtmlTag messageDiv = new HtmlParser.HtmlDoc.HtmlTag("div", HtmlParser.HtmlDoc.HtmlTagTypeEnum.HTML);
              string info = infrastructure.BaseShopManager.GetTextValue("Error503");
              string btnReload = infrastructure.BaseShopManager.GetTextValue("Error503Button");

              // A localized Error503 text wins; otherwise a built-in text is picked by active
              // language code, with Czech kept for any code not listed, e.g. "PL" gets the Czech
              // sentence.
              if (string.IsNullOrEmpty(info))
              {
                info = "Chvíli strpení, aplikace se právě spouští, prosím, zkuste to za chvíli znovu.";
                switch (infrastructure.BusinessCore.ActiveLanguage.Code)
                {
                  case "EN":
                    info = "Please be patient, application is launching, please try again later. "; break;
                  case  "DE":
                    info = "Bitte haben Sie etwas Geduld, die Anwendung wird gestartet. Bitte versuchen Sie es später erneut. "; break;
                  case  "SK":
                    info = "Chvíľu strpenia, aplikácia sa práve spúšťa, prosím, skúste to za chvíľu znova. "; break;
                }
              }
              // Same lookup for the button caption, localized key Error503Button first, then
              // built-in text by language code with Czech as the default.
              if (string.IsNullOrEmpty(btnReload))
              {
                btnReload = "Načíst znovu";
                switch (infrastructure.BusinessCore.ActiveLanguage.Code)
                {
                  case "EN":
                    btnReload = "Reload"; break;
                  case "DE":
                    btnReload = "Neu laden"; break;
                  case "SK":
                    btnReload = "Znova načítať "; break;
                }
              }

              // The button reloads the current page, so a visitor can retry by hand as well as
              // through the automatic refresh.
              messageDiv.outerHtml =
                  "<div class=\"errormessage\"><p>" + 
                  info + 
                  " <button onclick=\"window.location.reload();\">" + btnReload + "</button></div>";

              targetDiv.AddChildTag(messageDiv);

              //pridat refresh kazdych 15 sekund do headeru
              HtmlParser.HtmlDoc.HtmlTag head = doc.SelectSingleTag("/html/head");
              if (head != null)
              {
                HtmlParser.HtmlDoc.HtmlTag newMeta =
                    new HtmlParser.HtmlDoc.HtmlTag("meta", HtmlParser.HtmlDoc.HtmlTagTypeEnum.VoidTag);
                newMeta.outerHtml = "<meta http-equiv=\"refresh\" content=\"15\" />";
                head.AddChildTag(newMeta);
              }
             

              source = doc.getSource(false);

              source = text + source;

              // The header comment is prepended only after serialization, so the parser never sees
              // it.
              SaveTextFile(filename, source, overwrite);
              result.Result = true;
              // Result is set to true only after the file was written; an exception in
              // SaveTextFile skips this and lands in the catch.
              result.SystemMessage = "Error page /inshop/~503.htm was created by standard error template";
            }
            else
            {
              // Nothing is written in this case and Result keeps its default value.
              result.SystemMessage = "Target div[@id='ErrorLayout'] was not found in html source";
              result.Error = result.SystemMessage.ToString();
            }
          }
          else
          {
            source = text + source;
            SaveTextFile(filename, source, overwrite);
            result.SystemMessage = "Page ~503.htm created by custom 503.ascx template";
            result.Result = true;
          }
        }
        else
        {
          // An existing file with overwrite false counts as success, not as an error.
          result.SystemMessage = "Page ~503.htm already exists and overwrite=false";
          result.Result = true;
        }
        // The outcome message is logged for every path that did not throw, including the
        // missing-div case.
        infrastructure.BaseShopManager.LogToDB(result.SystemMessage);
      }
      catch (Exception err)
      {
        // An exception is stored as the action error and as the infrastructure's last error,
        // logged to the database, and its message copied to Error; Result keeps its default.
        result.ActionError = new Error(err, null, null);
        infrastructure.SetLastError(result.ActionError);
        infrastructure.BaseShopManager.LogToDB(err);
        result.Error = err.Message;
      }

      return result;
    }
    #endregion

    #region SaveTextFile  - zmena kodovani v SaveTextFile
    /// <summary>
    /// Povinne je pouzito kodovani pro diakritiku
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="text"></param>
    /// <param name="overwrite"></param>
    private static void SaveTextFile(string fileName, string text, bool overwrite)
    {
      // With overwrite the old file is deleted first; the writer below opens with append false, so
      // any existing content is replaced either way.
      if (overwrite && File.Exists(fileName))
        File.Delete(fileName);

      // Encoding.UTF8 is required for diacritics; StreamWriter with this encoding writes a UTF-8
      // byte order mark at the start of the file.
      using (StreamWriter sw = new StreamWriter(fileName, false
        , Encoding.UTF8
        ))
      {
        sw.Write(text);
      }
    }
    #endregion

    #region ViewTemplate - podpora multidomainu
    /// <summary>
    /// view template - zobrazeni stranky
    /// </summary>
    /// <param name="parameters">RequestParameters</param>
    /// <returns>ActionProcessResult</returns>
    private InShopModuleActionProcessorResult ViewTemplate
      (InShopModuleParametersTable parameters)
    {
      // A positive langid switches the active language before templates are resolved, so localized
      // lookups below use it; 0 or a missing value leaves the language unchanged.
      int langId = (int)(parameters.GetValue("langid", typeof(int), 0));
      if (langId > 0)
        infrastructure.BaseShopManager.SetActiveLanguageToBusinessCore(langId);

      InShopModuleActionProcessorResult result = null;
      List<Template> templates = null;
      List<string> positions = new List<string>();
      string oldSkinPath = string.Empty;
      

      // newCache maps position names to template paths and becomes the data of the staticpage
      // result.
      Hashtable newCache = null;

      // Defaults to true and is used only when templates are loaded by Path.
      bool UserTemplateEnabled = (bool)(parameters.GetValue("UserTemplateEnabled", typeof(bool), true));

      try
      {
        // rewrite URL:
        //   http://server/domain/shop.aspx?action=viewtemplate
        //   Priorita parametru
        //     &PageIdentifier=cart,header,footer napr.
        if (parameters.IsDefined("PageIdentifier", string.Empty))          
        {
          if (newCache == null)
            newCache = new Hashtable();

          LayoutInfo layoutInfo = new LayoutInfo();
          PageIdentifier identifier = null;
          TemplateSet templateSet = ((Skin)infrastructure.BusinessCore.ActiveSkin).TemplateSet;

          // Semicolon-separated identifiers, each trimmed; entries of later identifiers overwrite
          // earlier ones with the same position key in newCache.
          string[] taghirarchies = (((Hashtable)parameters)["PageIdentifier"]).ToString().Split(';');
          string templatepath = (string)(parameters.GetValue("templatepath", typeof(string), string.Empty));
          foreach (var taghirarchy in taghirarchies)
          {
            //Parametry template pro dany pageidentifier.
            identifier = GetPageIdentifier(taghirarchy.Trim());
            GetLayoutInfo(ref layoutInfo, templateSet, identifier);
            if (layoutInfo.TemplatesPath != null)
            {
              string templatefile;
              foreach (DictionaryEntry entry in layoutInfo.TemplatesPath)
              {
                //vzhled
                templatefile = entry.Value.ToString();
                // For the email position the templatepath parameter, when given, replaces the
                // resolved file, and the MailFormat setting decides whether a text variant is
                // used.
                if (entry.Key.ToString().ToLower() == "email")
                {
                  if (!string.IsNullOrEmpty(templatepath))
                    templatefile = templatepath;
                  //vstupni emaily budou html nebo txt podle parametru v <Tag Identifier="MailBasic">

                  List<object> sources = new List<object>();
                  Tag tagPI = this.GetTag(taghirarchy.Trim());
                  if (tagPI != null) sources.Add(tagPI);
                  Tag tagMail = this.GetTag("MailBasic");
                  if (tagMail != null) sources.Add(tagMail);

                  // Both the tag of the current identifier and the MailBasic tag, when found, are
                  // passed as configuration sources in that order.
                  string mtype = (string)infrastructure.BaseShopManager.GetConfigValue(sources, "MailFormat");
                  // For text mail, a file name without "_text." gets "_text" before its last
                  // extension, e.g. "mail/order.ascx" becomes "mail/order_text.ascx"; the
                  // lookahead only matches a dot with no further dot or slash after it, so
                  // "a.b/mail" stays unchanged.
                  if (mtype.ToLower().CompareTo("text") == 0 && templatefile.IndexOf("_text.") < 0)
                    //vychozi aktivni skin nemusi mit nastavenou sablonu zprav pro formaty text
                    templatefile = System.Text.RegularExpressions.Regex.Replace(templatefile, @"\.(?=[^./\\]*$)", "_text.");                      
                }

                newCache[entry.Key] = templatefile;
              }
            }
          }

          // The identifier branch always reports success with whatever positions were collected,
          // possibly none.
          return new InShopModuleActionProcessorResult(true, "staticpage", newCache);
        }
        //Podpora pro rewrite ??
        else if (parameters.IsDefined("TemplateID", string.Empty))
        {
          //organizacni jednotka
          templates = new List<Template>();
          int templateID;
          // Semicolon-separated template IDs; entries that are not integers are skipped, e.g.
          // "12;;x;15" loads two templates.
          foreach (string tid in (((Hashtable)parameters)["TemplateID"]).ToString().Split(';'))
          {
            if (int.TryParse(tid, out templateID))
              templates.Add(GetTemplate(templateID));
          }
        }
        else if (parameters.IsDefined("Path", string.Empty))
        {
          //jakykoliv template, i mimo adresar organizacni jednotky
          templates = new List<Template>();
          // Each Path entry is passed to GetTemplate as it is; empty entries are not removed.
          foreach (string path in (((Hashtable)parameters)["Path"]).ToString().Split(';'))
          {
            templates.Add(GetTemplate(path, UserTemplateEnabled));
          }
        }

        // Positions are lower-cased; without the parameter the single position mainbar is used.
        if (parameters.IsDefined("Position", string.Empty))
        {
          foreach (string position in (((Hashtable)parameters)["Position"]).ToString().Split(';'))          
            positions.Add(position.ToLower());
        }
        else
          positions.Add("mainbar");

        if (templates != null)
        {
          if (newCache == null)
            newCache = new Hashtable();
          
          for (int i = 0; i < templates.Count; i++)
          {
            // Templates are placed by index, and any surplus ones fall to the last position and
            // overwrite each other, e.g. three templates with "left;mainbar" put template 0 at
            // left, then 1 and 2 at mainbar, leaving template 2 there.
            var targetPosition = (i < positions.Count-1) ? i : positions.Count - 1;
            newCache[positions[targetPosition]] = templates[i].Path;
            // Positions are already lower-case, so this matches "mainbar", which also stores the
            // template's OriginalPath under MAINBAR_ORIG.
            if (positions[targetPosition].ToUpper() == "MAINBAR")
              newCache["MAINBAR_ORIG"] = templates[i].OriginalPath;
          }

          //ulozi vysledek metody
          result = new InShopModuleActionProcessorResult(true, "staticpage",
              newCache);

          
          // The layout is dropped only when LayoutNotIncluded is present and reads as true.
          if (parameters.IsDefined("LayoutNotIncluded", string.Empty)
            && (bool)(parameters.GetValue("LayoutNotIncluded", typeof(bool), true)))
            result.LayoutIncluded = false;
        }
        //v pripade neuziti parametru je akce zpracovana jinym modulem
        else
          result = new InShopModuleActionProcessorResult(true, infrastructure.BaseShopManager.ActualPageIdentifier);

        //V pripade, ze je definovan parametr msg a lokalizacni text, vypise se tato hodnota do templatu box
        string msg = (string)(parameters.GetValue("msg", typeof(string), string.Empty));
        string strMsg = infrastructure.BaseShopManager.GetTextValue(msg);
        if (!string.IsNullOrEmpty(strMsg))
          result.SystemMessage = msg;
        
      }
      catch (Exception err)
      {
        // Any exception, in any branch, yields a failed result aimed at the error page and is kept
        // as the last error.
        infrastructure.SetLastError(err);
        result = new InShopModuleActionProcessorResult(false, "error");
      }

      return result;
    }
    #endregion

    #region GetLayoutInfoWithoutTemplates
    /// <summary>
    /// vrati LayoutInfo bez templatu
    /// </summary>
    /// <returns>LayoutInfo</returns>
    public LayoutInfo GetLayoutInfoWithoutTemplates()
    {
      // Only the schema path of the active skin is set; no templates are loaded.
      LayoutInfo layoutInfo = new LayoutInfo();
      SetSchemaPath(((Skin)infrastructure.BusinessCore.ActiveSkin), layoutInfo);
      return layoutInfo;
    }
    #endregion

    #region GetLayoutInfo
    /// <summary>
    /// nacte layout info      
    /// </summary>     
    public LayoutInfo GetLayoutInfo(InShopModuleActionProcessorResult actionResult, System.Web.HttpRequest request)
    {
      // Delegates to GetTemplates with the active skin and the action result.
      return GetTemplates(((Skin)infrastructure.BusinessCore.ActiveSkin), actionResult);
    }
    #endregion    

    #region GetParametersFromQueryString
    /// <summary>
    /// prevede QueryString na kolekci InShopModuleParametersTable
    /// hodnoty s klici /inshop/ .. nehledane
    /// </summary>
    /// <param name="querystring"></param>
    /// <returns></returns>
    public InShopModuleParametersTable GetParametersFromQueryString(string querystring)
    {
      InShopModuleParametersTable conditions = new InShopModuleParametersTable();

      // Pairs are split on "&" and then on "=", with empty pieces dropped, so "a" and "a=" map to
      // "1" and "a=b=c" keeps only "b"; e.g. "x=1&&flag&y= 2" gives x=1, flag=1, y=2, with no URL
      // decoding.
      string[] pranges = querystring.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string range in pranges)
      {
        string[] pval = range.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

        if (pval.Length == 1)
          conditions.Add(pval[0].Trim(), "1");
        else if (pval.Length > 1)
          conditions.Add(pval[0].Trim(), pval[1].Trim());
      }

      return conditions;
    }
    #endregion

    #region GetProfile - uprava shopci podpora domen
    /// <summary>
    /// vrati profil      
    /// </summary>     
    public Profile GetProfile(System.Web.HttpRequest request)
    {
      // Timing starts here and is stopped in finally, so it stays paired even when an exception is
      // thrown.
      infrastructure.BaseShopManager.TimeLogStart("LayoutModule.GetProfile");
      Profile profile = null;
      try
      {
        int hashcode = 0;
        if (request != null)
          hashcode = request.GetHashCode();

        #region nacteni profilu z cache startpage z WSShopSrv
        object o = null;
        int profileid = (o != null && o is int) ? (int)o : 0;
        if (profileid > 0)
        {
          try
          {
            profile = GetProfile(profileid);
          }
          catch { }
        }       
        #endregion

        // Without a cached profile, the input condition matching the request host and query string
        // supplies it.
        if (profile == null)
        {
          InputCondition condition = null;
          if (request != null)
            condition = SelectInputConditionByDomain(request);

          if (condition != null)
          {
            profile = condition.Profile;
                        
            // StartConditions and FilterConditions are query-string style text, parsed and stored
            // in the page cache under startconditions and filterconditions for later lookups.
            InShopModuleParametersTable startupConditions = GetParametersFromQueryString(condition.StartConditions);
            infrastructure.BaseShopManager.UpdatePageCache("startconditions", startupConditions);

            InShopModuleParametersTable filterConditions = GetParametersFromQueryString(condition.FilterConditions);            
            infrastructure.BaseShopManager.UpdatePageCache("filterconditions", filterConditions);
          }
          else
          {
            // No matching condition gives a new Profile built on the business core; the miss is
            // logged only when DebugLayoutByDomain is on.
            profile = new Profile(infrastructure.BusinessCore, true);
            if (infrastructure != null && infrastructure.BaseShopManager != null)
            {
              if (infrastructure.BaseShopManager.DebugLayoutByDomain)
              {
                string domain = getCurrentDomain();
                infrastructure.BaseShopManager.LogToDB("GetProfile: No input condition selected for domain: " + domain);
              }
            }
          }
        }
      }
      catch (Exception err)
      {
        // Errors are not rethrown: they become the last error and the profile found so far,
        // possibly null, is returned.
        infrastructure.SetLastError(err);
      }
      finally
      {
        infrastructure.BaseShopManager.TimeLogStop("LayoutModule.GetProfile");
      }
      return profile;
    }
    #endregion

    #region GetStartupConditions
    /// <summary>
    /// Vraci hodnotu parametru StartupConditions pro dany domain
    /// volano z webserveru pri generovani stranek do EXPORTu
    /// </summary>
    /// <param name="domainName"></param>
    /// <returns></returns>
    public InShopModuleParametersTable GetStartupConditionByDomain(string domainName)
    {
      // With a null attribute collection only conditions that list no URL attributes can match the
      // domain; null is returned when none does.
      InputCondition condition = SelectInputConditionByDomain(domainName, null);

      if (condition != null)
      {
        InShopModuleParametersTable startupConditions = GetParametersFromQueryString(condition.StartConditions);

        return startupConditions;
      }

      return null;
    }
    #endregion

    #region HttpContext.Current.Request.Url.Host
    /// <summary>
    /// Vraci domenu
    /// </summary>
    /// <returns></returns>
    private string getCurrentDomain()
    {
      try
      {
        // Returns the host of the current HTTP request, or null outside a request context.
        if (System.Web.HttpContext.Current != null
            && System.Web.HttpContext.Current.Request != null)
        {        
          return System.Web.HttpContext.Current.Request.Url.Host;
        }

        return null;
      }
      finally
      { }
    }
    #endregion

    #region SelectInputConditionByDomain

    /// <summary>
    /// Overload pro pripad volani s HTTP requestem
    /// pokud request neni null, vraci QueryString parametr z poslaneho requestu
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private InputCondition SelectInputConditionByDomain(System.Web.HttpRequest request)
    {
      // The host is lower-cased and the request query string serves as the attribute collection.
      return SelectInputConditionByDomain(request.Url.Host.ToLower(), request.QueryString);
    }

    /// <summary>
    /// vrati prvni vyhovujici vstup podle URL
    /// pokud je nastavena vice-domenová podpora:
    /// - je možné v QueryString zadat následovně: test.example;type=licensni;licensekey=987654;languageid=1
    /// - nebo na webkonfiguraci pro danou domenu pouzit atribut "Seznam parametru" pro vstup s danou domenou pouzit format AtributX=hodnotaX
    /// </summary>
    /// <param name="domain">domena stranek (shodny s vyhledavanou domena v atributu URL vstupu)</param>
    /// <param name="collAttributes">kolekce url parametru pripojenych v url</param>
    /// <returns></returns>
    private InputCondition SelectInputConditionByDomain(string domain, NameValueCollection collAttributes)
    {      
        // All input conditions are loaded on each call and scanned in collection order.
        InputConditionCollection vstupy =
          new InputConditionCollection(infrastructure.BusinessCore, "InputConditionCollection");

        InputCondition res = null;
        InputCondition input = null;

        string attrName, attrValue;
        
        for (int i = 0; i < vstupy.Count; i++)
        {
          input = (InputCondition)vstupy[i];
          bool findInput = false;

          // Exact, case-insensitive comparison of the condition's URL with the domain.
          if (input.URL.ToLower().CompareTo(domain.ToLower()) == 0)
          {
            // URLAtributes is a semicolon-separated list of name=value pairs; empty entries are
            // dropped.
            string[] pranges = input.URLAtributes.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (pranges.Length == 1 && pranges[0].Length == 0 && collAttributes.Count == 0)
            {
              //implicitni vstup ne konkretni domenu
              findInput = true;
            }
            else if (pranges.Length >= 1 && collAttributes != null && collAttributes.Count > 0)
            {
              // One pair equal in name and value to any query parameter is enough, compared
              // case-sensitively, e.g. "type=a;lang=1" matches a request carrying only ?lang=1;
              // entries without "=" are ignored.
              for (int j = 0; j < pranges.Length; j++)
              {
                int pos = pranges[j].IndexOf('=');
                if (pos > -1)
                {
                  attrName = pranges[j].Substring(0, pos).Trim();
                  attrValue = pranges[j].Substring(pos + 1).Trim();

                  for (int idx = 0; idx < collAttributes.Count; idx++)
                  {
                    if (attrName.CompareTo(collAttributes.Keys[idx]) == 0)
                      if (attrValue.CompareTo(collAttributes[idx]) == 0)
                        findInput = true;
                  }
                }
                if (findInput)
                  break;
              }
            }
            else if (pranges.Length >= 1 && (collAttributes == null || collAttributes.Count == 0))
            {
              //pokud je v nastavenem vstupu podminka ve strance, a v aktualni strance atributy chybi, vstup nenastavi !!
              findInput = false;
            }
            else
            { 
              //pokud v pripade jednoho parametru vstupu (domena) a v konfiguraci je uvedena jedna domena, je akceptovan                            
              res = input;
              findInput = false;
            }

            // The first condition matched by attribute ends the scan.
            if (findInput)
            {
              res = input;
              break;
            }
          }
        }        

        return res;      
    }
    #endregion

    #region GetDefaultLanguageForProfile
    /// <summary>
    /// vrati defaultni jazyk pro profil      
    /// </summary>     
    /// <returns>nacteny jazyk</returns>
    /// <param name="profile">profil, podle ktereho se jazyky povoli</param>
    public Language GetDefaultLanguageForProfile(Profile profile)
    {
      // Returns the language of the first profile language flagged as default, in collection
      // order, or null if none is flagged.
      ProfileLanguageCollection profileLanguages =
          new ProfileLanguageCollection(infrastructure.BusinessCore, "ProfileLanguageCollection", profile);

      ProfileLanguage profileLanguage;
      int i = 0;
      while (i < profileLanguages.Count)
      {
        profileLanguage = profileLanguages[i];
        if (profileLanguage.IsDefault)
          return profileLanguage.Language;
        i++;
      }
      return null;
    }
    #endregion

    #region GetDefaultLevel - multidomain support
    /// <summary>
    /// vrati defaultni uroven pro profil
    /// </summary>
    /// <param name="profile">profil, podle ktereho se defaultni uroven nacita</param>
    /// <returns>nacteni uroven</returns>
    public Level GetDefaultLevel(Profile profile)
    {
      // Timing is paired with the stop in finally, which also runs on the early return.
      infrastructure.BaseShopManager.TimeLogStart("LayoutModule.GetDefaultLevel");

      try
      {
        BusinessLayer.Level level = null;
        // Int32.MinValue marks an unset default level.
        if (profile.DefaultLevelID != Int32.MinValue)
        {
          try
          {
            level = infrastructure.BusinessCore.GetLevel(profile.DefaultLevelID, true);
            // The configured level must pass CheckLevelParent; a failure, like any error from
            // GetLevel, is recorded with a user message and the tree search below is used instead.
            if (!level.CheckLevelParent())
            {
              level = null;
              throw new Exceptions.ELevelHasNotDepartment();
            }
          }
          catch(Exception err)
          {
            Error error = new Error();
            error.LastException = err;
            error.UserMessage = "Default Level is not valid for profile ";
            infrastructure.BaseShopManager.SetLastError(error);
          }
        }

        if (level != null)
        {
          return level;
        }

        // Fallback: the first visible department found depth-first from the root.
        Level rootLevel = infrastructure.BusinessCore.GetLevelRoot();
        // Diagnostic logging only, gated by DebugLayoutByDomain and the listed hosts; it does not
        // change the result.
        if (rootLevel.IDLevel != 1 && DebugLayoutByDomain && this.isDomain("shop-one.example|www.shop-one.example"))
        {
          infrastructure.BusinessCore.LogToDB("shop-one.example: INVALID ROOT LEVEL: "
            + rootLevel.IDLevel.ToString() 
            , null);
        }

        try
        {
          level = GetFirstLevelByTypeRek(rootLevel, 0, EnumLevelType.Department);
        }
        catch (Exceptions.EInvalidItemInCollection)
        {
          level = null;
        }

        if (level!=null && level.IDLevel != 200 && DebugLayoutByDomain && this.isDomain("shop-one.example|www.shop-one.example"))
        {
          infrastructure.BusinessCore.LogToDB("shop-one.example: INVALID DEFAULT LEVEL: "
            + level.IDLevel.ToString()
            , "RootID: " + rootLevel.IDLevel.ToString() 
            + ", Root.ChildLevels.UsedQuery: " + rootLevel.ChildLevels.UsedQuery
            );
        }

        // A found department is used only when it has SelectedLevelLangAttrs; otherwise the root
        // level is returned.
        if (level != null && level.SelectedLevelLangAttrs != null)
          return level;
        return rootLevel;
      }
      finally
      {
        infrastructure.BaseShopManager.TimeLogStop("LayoutModule.GetDefaultLevel");
      }
    }

    public bool isDomain(string domains)
    {
      // Compares the current host case-insensitively with a list split on "|" or ";"; returns
      // false outside a request context.
      if (System.Web.HttpContext.Current != null
            && System.Web.HttpContext.Current.Request != null)
      {
        string host = System.Web.HttpContext.Current.Request.Url.Host.ToLower();
        string[] hosts = domains.ToLower().Split(new char[] { '|', ';' }, StringSplitOptions.RemoveEmptyEntries);
        
        foreach (string h in hosts)
        {
          if (h == host)
            return true;
        }
      }
      return false;
    }


    /// <summary>
    /// метод используется для определения скина в слчае если для профиля не задан уровень по умолчанию ..
    /// вернуть первый уровень заданного типа
    /// </summary>
    /// <param name="RootLevel">root level с которого начинается рекурсивный поиск</param>
    /// <param name="LevelType">тип уровня</param>
    /// <returns>нужный уровень, если такой есть (Указанный тип), или null если нет</returns>
    private Level GetFirstLevelByType(Level RootLevel, EnumLevelType LevelType)
    {
      // Follows only the first-child chain while the level type is above the wanted type; returns
      // null once the type falls below it or a level has no children.
      if (RootLevel.Type == (byte)LevelType)
        return RootLevel;
      else if (RootLevel.Type > (byte)LevelType && RootLevel.ChildLevels.Count > 0)
        return GetFirstLevelByType(RootLevel.ChildLevels[0], LevelType);
      else
        return null;
    }


    /// <summary>
    /// Like the search below but tracks siblings through ParentLevel: hidden matches and childless
    /// higher levels move on to the next sibling at index + 1.
    /// </summary>
    private Level GetFirstLevelByTypeRekI(Level CurrentLevel, int index, EnumLevelType LevelType)
    {
      if (CurrentLevel.Type == (byte)LevelType)
      {
        if (CurrentLevel.Hidden)
        {
          if (CurrentLevel.ParentLevel != null && CurrentLevel.ParentLevel.ChildLevels.Count > index + 1)
          {
            int nextIndex = index + 1;
            return GetFirstLevelByTypeRek(CurrentLevel.ParentLevel.ChildLevels[nextIndex], nextIndex, LevelType);
          }
          else
            return null;
        }
        return CurrentLevel;
      }
      else if (CurrentLevel.Type > (byte)LevelType)
      {
        if (CurrentLevel.ChildLevels.Count > 0)
          return GetFirstLevelByTypeRek(CurrentLevel.ChildLevels[0], 0, LevelType);
        else if (CurrentLevel.ParentLevel != null && CurrentLevel.ParentLevel.ChildLevels.Count > index + 1)
        {
          int nextIndex = index + 1;
          return GetFirstLevelByTypeRek(CurrentLevel.ParentLevel.ChildLevels[nextIndex], nextIndex, LevelType);
        }
        else
          return null;
      }
      else
        return null;
    }


    /// <summary>
    /// метод используется для определения уровня по умолчанию в случае если для профиля не задан уровень по умолчанию ..
    /// рекурсия по дочерним уровням RootLevel
    /// дочерние отдела ранжируются по порядку: index
    /// </summary>
    /// <param name="TopLevel">root level с которого начинается рекурсивный поиск</param>
    /// <param name="LevelType">тип уровня</param>
    /// <returns>нужный уровень, если такой есть (Указанный тип), или null если нет</returns>
    private Level GetFirstLevelByTypeRek(Level TopLevel, int index, EnumLevelType LevelType)
    {
      //1. если посещается level то возвращается он
      //2. если посещается level с близким типом(!) то переходим к следующему в списке его parent детей.
      //3. если перешли к последнему дочернему элементу - возвращается null.
      return GetFirstLevelByTypeRek(null, TopLevel, index, LevelType);
    }

    /// <summary>
    /// i is the index of the next sibling; visible matches are returned, hidden ones move to that
    /// sibling, and a visible higher level with children is searched first, then its next sibling.
    /// E.g. a root with children [hidden department A, department B] returns B.
    /// </summary>
    private Level GetFirstLevelByTypeRek(Level ParentLevel, Level CurrentLevel, int index, EnumLevelType LevelType)
    {
      int i = index + 1;

      // A hidden match that has no next sibling falls through to the final null.
      if (CurrentLevel.Type == (byte)LevelType)
      {
        if (!CurrentLevel.Hidden)
          return CurrentLevel;
        else if (ParentLevel != null && ParentLevel.ChildLevels.Count > i)
          return GetFirstLevelByTypeRek(ParentLevel, ParentLevel.ChildLevels[i], i, LevelType);
      }
      else if (CurrentLevel.Type > (byte)LevelType)
      {
        int childCount = CurrentLevel.ChildLevels.Count;
        if (childCount > 0 && !CurrentLevel.Hidden)
        {
          if (DebugLayoutByDomain && CurrentLevel.Type == 3 && CurrentLevel.IDLevel != 5 && this.isDomain("shop-one.example|www.shop-one.example"))
          {
            infrastructure.BusinessCore.LogToDB("shop-one.example: INVALID DEFAULT LEVEL: selecting invalid department. CurrentLevel.IDLevel=" + CurrentLevel.IDLevel.ToString() 
              , "childCount="+childCount.ToString()
              +", Hidden:" + CurrentLevel.Hidden.ToString()
              +", Index=" + index.ToString()
              + ", ParentLevel.ChildLevels.UsedQuery: " + ParentLevel.ChildLevels.UsedQuery
              + ", \n--CurrentLevel.ChildLevels.UsedQuery: " + CurrentLevel.ChildLevels.UsedQuery
              );
          }
          // The subtree result is kept when found, or when there is no parent or no next sibling
          // to try.
          Level found = GetFirstLevelByTypeRek(CurrentLevel, CurrentLevel.ChildLevels[0], 0, LevelType);
          if (found != null || ParentLevel == null || ParentLevel.ChildLevels.Count <= i)
            return found;
          return GetFirstLevelByTypeRek(ParentLevel, ParentLevel.ChildLevels[i], i, LevelType);
        }
        else if (ParentLevel != null && ParentLevel.ChildLevels.Count > i)
        {
          // Diagnostic logging only, gated by debug mode and host.
          if (DebugLayoutByDomain && CurrentLevel.IDLevel == 5 && this.isDomain("shop-one.example|www.shop-one.example"))
          {
            infrastructure.BusinessCore.LogToDB("shop-one.example: INVALID DEFAULT LEVEL: selecting next department. CurrentLevel.IDLevel=" + CurrentLevel.IDLevel.ToString()
              , "childCount=" + childCount.ToString()
              + ", Hidden:" + CurrentLevel.Hidden.ToString()
              + ", ParentLevel.ChildLevels.UsedQuery: " + ParentLevel.ChildLevels.UsedQuery
              + ", \n--CurrentLevel.ChildLevels.UsedQuery: " + CurrentLevel.ChildLevels.UsedQuery
              );
          }
          return GetFirstLevelByTypeRek(ParentLevel, ParentLevel.ChildLevels[i], i, LevelType);
        }
      }
      return null;

    }
    #endregion

    #region GetSkinKey
    /// <summary>
    /// Vraci klic podle ktereho se hleda skin.
    /// </summary>
    /// <param name="skinKey">aktualni klic k vyhledavani skinu</param>
    /// <param name="SkinsTable">tabulka skinu, podle ktere se urcuje skin</param>
    /// <returns>klic, ktery je v SkinsTable a podle ktereho je vyhledan skin</returns>
    private string GetSkinKey(string skinKey, System.Collections.Hashtable SkinsTable)
    {
      // Each table key is used as an anchored, case-insensitive regex, so every successful match
      // spans the whole skinKey and the first matching key in Hashtable enumeration order wins;
      // empty string when none matches.
      string res = string.Empty;
      int shodnychZnaku = 0;
      System.Text.RegularExpressions.Regex regex = null;
      foreach (string key in SkinsTable.Keys)
      {
        regex = new System.Text.RegularExpressions.Regex("^" + key + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        System.Text.RegularExpressions.Match m = regex.Match(skinKey);
        if (m.Success)
        {
          if (m.Length > shodnychZnaku)
          {
            res = key;
            shodnychZnaku = m.Length;
          }
        }        
      }

      return res;
    }
    #endregion

    #region GetSkin
    public Skin GetSkin(Profile profile)
    {
      int SkinID = GetSkinID(profile);
      return GetSkin(SkinID);
    }

    private int GetSkinID(Profile profile)
    {
      int SkinID = default(int);
      // Key format is profile-level-product-language-manufacturer, e.g. "3-120-45-1-7".
      string skinKey = profile.IDProfile.ToString() + "-"
          + infrastructure.BaseShopManager.ActualLevelID.ToString() + "-"
          + infrastructure.BaseShopManager.ActualProductID.ToString() + "-"
          + infrastructure.BaseShopManager.ActualLanguageID.ToString() + "-"
          + infrastructure.BaseShopManager.ActualManufacturerID.ToString();

      // The table lives on BaseShopManager and is built once from the profile's skin usage
      // conditions, then reused while BaseShopManager keeps it.
      System.Collections.Hashtable skinsTable = infrastructure.BaseShopManager.SkinsTable;

      if (skinsTable == null)
      {
        SkinUsageCondition suc = null;
        string skey = string.Empty;
        try
        {
          skinsTable = new System.Collections.Hashtable();

          SkinUsageConditionCollection skinUsageConditions = profile.AllSkinUsageConditions;
          for (int i = 0; i < skinUsageConditions.Count; i++)
          {
            suc = (SkinUsageCondition)skinUsageConditions[i];

            // Unset IDs (Int32.MinValue) become ".*" wildcards, e.g. profile 3 limited to level
            // 120 gives "3-120-.*-.*-.*", which matches "3-120-45-1-7".
            if (suc.IsDefault == false)
              skey = ((suc.IDProfile == Int32.MinValue) ? ".*" : suc.IDProfile.ToString()) + "-"
                  + ((suc.IDLevel == Int32.MinValue) ? ".*" : suc.IDLevel.ToString()) + "-"
                  + ((suc.IDProduct == Int32.MinValue) ? ".*" : suc.IDProduct.ToString()) + "-"
                  + ((suc.IDLanguage == Int32.MinValue) ? ".*" : suc.IDLanguage.ToString()) + "-"
                  + ((suc.IDManufacturer == Int32.MinValue) ? ".*" : suc.IDManufacturer.ToString());

            // The first condition producing a key wins; later duplicates are ignored.
            if (!skinsTable.ContainsKey(skey))
              skinsTable.Add(skey, suc.Skin.IDSkin);

            // The default condition sets ActualSkinID on the shop manager.
            if (suc.IsDefault)
              infrastructure.BaseShopManager.ActualSkinID = suc.Skin.IDSkin;

          }

          infrastructure.BaseShopManager.SkinsTable = skinsTable;
        }
        catch (Exception err)
        {
          // Adds the failing skin ID and key to the exception; the table is not stored then, so
          // the next call rebuilds it, while this call continues with the partial table.
          if (suc != null && suc.Skin != null)
            err.Data.Add("SkinErrorDetail", "Skin not found; SkinID: " +
                Convert.ToString(suc.Skin.IDSkin)
                + "; SkinKey(Profile|Level|Product|Language|Manufacturer)> " + skey);
          infrastructure.SetLastError(err);
        }
      }

      string key = GetSkinKey(skinKey, skinsTable);

      if (key == string.Empty)
      {
        // Fallback tries each parent of the selected level in ParentLevels order in place of the
        // actual level ID; the first match wins.
        for (int i = 0; i < infrastructure.BaseShopManager.SelectedLevel.ParentLevels.Count; i++)
        {
          string skinKey2 = profile.IDProfile.ToString() + "-"
              + ((infrastructure.BaseShopManager.SelectedLevel.ParentLevels[i].IDLevel == Int32.MinValue) ? "*" : infrastructure.BaseShopManager.SelectedLevel.ParentLevels[i].IDLevel.ToString()) + "-"
              + infrastructure.BaseShopManager.ActualProductID.ToString() + "-"
              + infrastructure.BaseShopManager.ActualLanguageID.ToString() + "-"
              + infrastructure.BaseShopManager.ActualManufacturerID.ToString();
          key = GetSkinKey(skinKey2, skinsTable);
          if (key != string.Empty)
          {
            break;
          }
        }
      }

      if (key != string.Empty)
      {
        // Table values are skin IDs.
        SkinID = (int)skinsTable[key];
        if (DebugLayoutByDomain)
        {
          string currentDomainName = System.Web.HttpContext.Current.Request.Url.Host;
          infrastructure.BaseShopManager.LogToDB("SKIN selected by usage conditions: " + key + ", domain: " + currentDomainName + ", selectedLevelID: " + infrastructure.BaseShopManager.SelectedLevel.IDLevel.ToString() + ", IDSkin: " + SkinID);
        }
      }
      else
      {
        // No usage condition matched, so the profile's default skin is used.
        SkinID = GetDefaultSkinID(profile);
        
      }

      bool fallbackYear = false;
      // A suffix exists only for IS5_RESPONSIVE_SKIN with webconfig.skin lite_fallback set; then a
      // skin with UniqueID plus "_" plus that value, e.g. suffix "N" gives
      // "IS5_RESPONSIVE_SKIN_N", replaces it when found, otherwise the original ID stays.
      string sfbyear = getSkinFallbackYear(SkinID);
      //LEGACY: vetsina skinu z <= akceleratoru nema definovany SKIN, a proto ho nema ani na strankach
      //fallback na v2021 pro verzi 2023
      fallbackYear = !string.IsNullOrEmpty(sfbyear);
      if (fallbackYear)
      {
        Skin origSkin = GetSkin(SkinID);

        string newuid = origSkin.UniqueID + "_" + sfbyear;
        Skin foundSkin = GetSkin(newuid);
        if (foundSkin != null)
          SkinID = foundSkin.IDSkin;
      }

      return SkinID;
    }

    private string getSkinFallbackYear(int IDSkin)
    {
      // Loads the skin by ID and delegates to the Skin overload.
      Skin skin = GetSkin(IDSkin);
      string fbyear = getSkinFallbackYear(skin);

      return fbyear;
    }

    /// <summary>
    /// fallback year se pouziva pouze u IS5_RESPONSIVE_SKIN
    /// </summary>
    /// <param name="skin"></param>
    /// <returns></returns>
    private string getSkinFallbackYear(Skin skin)
    {
      // A null skin or any other UniqueID yields null, as does a missing config value; otherwise
      // the value is returned as text.
      if (skin != null)
      {
        if (skin.UniqueID == "IS5_RESPONSIVE_SKIN")
        {
          object value = GetConfigValue("webconfig.skin",
            "lite_fallback");
          if (value != null)
          {
            return value.ToString();
          }
        }
      }

      return null;
    }
    #endregion
  }
}
