/*
 * Decides whether template files belong to a protected standard template set, lists user copies of
 * standard templates, reads template-set versions from directory names, and wraps business-layer
 * objects for profiles, skins, texts, tags and images. The shared _standardTemplates dictionary
 * maps lower-cased "set/relative/path" keys to true for every file found under a set's directory.
 * It also holds a key for the set name itself, whose value is the inverse of the set's
 * customizability; that key is filled lazily by loadStandardTemplatesList the first time a set is
 * asked about. Template-path lookups go through _templatePathCache, kept in the shop cache per
 * language, and through a directory-exists cache; clearTemplatePathCache drops both. Image methods
 * combine ImageIdentifier, ImageUsageCondition and Schema objects and then save them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.IO;
using Quaretix.InShop.Misc.Cache;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.Modules;
using Quaretix.InShop.Misc.General;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Quaretix.InShop.LayoutModule
{
	public partial class LayoutModule : IInShopModule, IInShopModuleTagProcessor, IInShopModuleActionProcessor, IAsyncActionProcessor
	{
		#region private members

		/// <summary>
		/// Returns true only when the set is not customizable, the file is not 404.ascx, and
		/// "set/fileName" in lower case is a scanned standard file. For example, if set "Basic" is
		/// restricted, "Pages/Home.ascx" becomes "basic/pages/home.ascx", and a stored true
		/// restricts it. Any exception is logged and the method returns false.
		/// </summary>
		private bool isCustomTemplateRestricted(string fileName, string TemplateSetDirectory)
		{
			try
			{
				bool isTemplateSetCustomizable = this.isTemplateSetCustomizable(TemplateSetDirectory);
				if(isTemplateSetCustomizable)
					return false;

				if(isTemplateAlwaysCustomizable(fileName))
					return false;

				string tplPath = TemplateSetDirectory + "/" + fileName;
				tplPath = tplPath.ToLower();
				// The dictionary is created on first use; loadStandardTemplatesList and
				// addModifiedTemplatesToList expect it to be non-null.
				if(_standardTemplates == null)
				{
					_standardTemplates = new ConcurrentDictionary<string, bool>();
				}
				// The lower-cased set name is added as a key only after that set's files were
				// scanned, so its presence marks the set as loaded.
				if(!_standardTemplates.ContainsKey(TemplateSetDirectory.ToLower()))
					loadStandardTemplatesList(TemplateSetDirectory);

				// Paths that were not found by the scan fall through to false.
				if(_standardTemplates.ContainsKey(tplPath))
				{
					bool isStandard = _standardTemplates[tplPath];
					return isStandard; //is standard restricted
				}
			}
			catch(Exception e)
			{
				infrastructure.BaseShopManager.LogToDB(e);
			}
			return false;
		}

		/// <summary>
		/// Scans ~/layout/templates/&lt;set&gt; recursively into _standardTemplates and skips the
		/// emails subfolder. It then stores the set-name key with value true when the set is not
		/// customizable.
		/// </summary>
		private void loadStandardTemplatesList(string TemplateSetDirectory)
		{
			string sourceVirtPath = UrlPath.Combine("~/layout/templates", TemplateSetDirectory);
			string sourceRootDir = GetMapPathString(sourceVirtPath);
			// The ignore list is a ';'-separated string holding one entry. Each entry is prefixed
			// with the lower-cased set name so it matches the relative paths built in
			// appendFilesInDir, e.g. "basic/emails".
			string[] ignoredDirs = ("emails").Split(';');
			for(int i=0;i<ignoredDirs.Length;i++)
			{
				ignoredDirs[i] = TemplateSetDirectory.ToLower() + "/" + ignoredDirs[i];
			}
			appendFilesInDir(_standardTemplates,sourceRootDir,TemplateSetDirectory.ToLower(),ignoredDirs);
			// This runs after the scan. At this point the set-name key is still absent, so
			// isTemplateSetCustomizable reads the restriction setting. Storing the negation lets
			// later calls answer from the dictionary with the same result.
			_standardTemplates.GetOrAdd(TemplateSetDirectory.ToLower(),!isTemplateSetCustomizable(TemplateSetDirectory));
		}

		/// <summary>
		/// Walks rootDir depth-first. Each file is added as lower-cased "parentPath/fileName", and
		/// GetOrAdd leaves existing entries unchanged. A subdirectory whose relative path matches
		/// ignoredDirs is skipped together with everything under it.
		/// </summary>
		private static void appendFilesInDir(ConcurrentDictionary<string,bool> table,string rootDir,string parentPath,string[] ignoredDirs)
		{
			//append files
			string[] files = System.IO.Directory.GetFiles(rootDir);
			foreach(string file in files)
			{
				string fileName = Path.GetFileName(file);
				string flatDirFileName;
				if(!string.IsNullOrEmpty(parentPath))
				{
					flatDirFileName = UrlPath.Combine(parentPath,fileName).ToLower();
					// A leading slash is stripped so the keys match the "set/file" form built in
					// isCustomTemplateRestricted.
					if(flatDirFileName.Length>0 && flatDirFileName[0]== '/')
						flatDirFileName = flatDirFileName.Substring(1);
				}
				else flatDirFileName = fileName.ToLower();
				table.GetOrAdd(flatDirFileName,true);
			}

			//call recursive to subdirs
			string[] dirs = System.IO.Directory.GetDirectories(rootDir);
			foreach(string subDir in dirs)
			{
				string dirPath = subDir;

				string relDirPath = Path.GetFileName(subDir);
				relDirPath = UrlPath.Combine(parentPath,relDirPath);

				if(relDirPath.Length>0 && relDirPath[0]== '/')
					relDirPath = relDirPath.Substring(1);

				bool ignoreDir = false;
				if(ignoredDirs !=null)
				{
					// Array.IndexOf compares exact strings, so the match relies on lower-casing
					// both here and in loadStandardTemplatesList.
					int idx = Array.IndexOf(ignoredDirs,relDirPath.ToLower());
					ignoreDir = (idx != -1);
				}

				if(!ignoreDir)
					appendFilesInDir(table,dirPath,relDirPath,ignoredDirs);
			}
		}


		/// <summary>
		/// Returns array of standard-template-set pages and template which are modified
		/// </summary>
		/// <param name="TemplateSetDirectory"></param>
		/// <returns></returns>
		public List<string> GetModifiedTemplatesList(string TemplateSetDirectory)
		{
			// Makes sure the set is scanned, then searches ~/layout/pages and
			// ~/layout/templates/<set>/_USER. A file there counts as modified when the set name
			// plus its relative path is a standard entry. For example, _USER/Pages/Home.ascx is
			// looked up as "basic/pages/home.ascx" and reported as its virtual path.
			if(_standardTemplates == null) _standardTemplates = new ConcurrentDictionary<string, bool>();

			if(!_standardTemplates.ContainsKey(TemplateSetDirectory.ToLower()))
			{
				loadStandardTemplatesList(TemplateSetDirectory);
			}

			List<string> list = new List<string>();

			//**** standard pages
			string virtPath = "~/layout/pages";
			addModifiedTemplatesToList(list,virtPath,TemplateSetDirectory);

			//**** standard templates
			virtPath = UrlPath.Combine("~/layout/templates",TemplateSetDirectory,"_USER");
			addModifiedTemplatesToList(list,virtPath,TemplateSetDirectory);
			
			return list;
		}

		private void addModifiedTemplatesToList(List<string> list,string virtPath,string templateSetDirectory)
		{
			// A missing root directory adds nothing to the list.
			string rootDir = GetMapPathString(virtPath);
			if(Directory.Exists(rootDir))
				addModifiedTemplatesToList(list,virtPath,templateSetDirectory,"",rootDir);
		}

		/// <summary>
		/// Recursive step. virtPath stays the root virtual path, while parentPath collects the
		/// relative subfolder. The slash normalization below makes parentPath+dirName come out as
		/// "Pages/Sub".
		/// </summary>
		private static void addModifiedTemplatesToList(List<string> list,string virtPath,string templateSetDirectory,string parentPath,string rootDir)
		{
			//append local files
			string[] files = System.IO.Directory.GetFiles(rootDir);
			if(!virtPath.EndsWith("/")) virtPath += "/";
			if(!string.IsNullOrEmpty(parentPath) && !parentPath.EndsWith("/"))
				parentPath += "/";

			foreach(string file in files)
			{
				string fileName = Path.GetFileName(file);
				// 404.ascx is never reported as modified, matching isCustomTemplateRestricted,
				// which never restricts it.
				if(isTemplateAlwaysCustomizable(fileName))
				{
					//add only for this template to can has user modification
					continue;
				}
				string relativeFilePath = fileName;
				if(!string.IsNullOrEmpty(parentPath))
					relativeFilePath = parentPath + fileName;

				bool isStandard = false;
				string filePath = templateSetDirectory + "/" + relativeFilePath;
				filePath = filePath.ToLower();
				// Only a stored true counts; files with no entry are not standard.
				if(_standardTemplates.ContainsKey(filePath))
					isStandard = _standardTemplates[filePath];

				if(isStandard)
				{	//modified
					string modifiedVirtPath = virtPath + relativeFilePath;
					list.Add(modifiedVirtPath);
				}
			}

			//call recursive to subdirs
			string[] dirs = System.IO.Directory.GetDirectories(rootDir);
			foreach(string subDir in dirs)
			{
				string dirPath = subDir;
				string dirName = Path.GetFileName(subDir);
				addModifiedTemplatesToList(list,virtPath,templateSetDirectory,parentPath+dirName,dirPath);
			}
		}

		/// <summary>
		/// Compares only the file name, case-insensitively, so a 404.ascx in any folder matches.
		/// </summary>
		private static bool isTemplateAlwaysCustomizable(string fileName)
		{
			//currently used only for follow pages
			return (fileName.ToLower()=="404.ascx");
		}

		/// <summary>
		/// Once the set is loaded, the answer is the inverted set-name entry. Before that, the
		/// "uncustomizabletemplateset_select" restriction is split on comma, semicolon and space
		/// and compared in upper case. For example, "basic; Classic" gives ["BASIC","CLASSIC"], so
		/// "Basic" returns false. A null restriction means customizable.
		/// </summary>
		private bool isTemplateSetCustomizable(string TemplateSetDirectory)
		{
			string canonName = TemplateSetDirectory.ToLower();
			if(_standardTemplates != null && _standardTemplates.ContainsKey(canonName))
				return !_standardTemplates[canonName];

			object objRestr = infrastructure.BaseShopManager.GetRestriction("uncustomizabletemplateset_select");

			if(objRestr != null)
			{
				string sRestr = objRestr.ToString().ToUpper();
				string[] sUncustomizable = sRestr.Split(new char[]{',',';',' '}, StringSplitOptions.RemoveEmptyEntries);
				int idx = Array.IndexOf(sUncustomizable,TemplateSetDirectory.ToUpper());
				bool isUncustomizable = (idx != -1);

				if(isUncustomizable)
				{
					return false;
				}
			}
			return true;
		}

		public List<string> GetAllTemplateSetVersions(TemplateSet templateSet)
		{
			// Versions are cached in memory per IDTemplateSet. On a miss they are read from disk
			// without the "0" entry, and the list is cached even when it is empty.
			List<string> templateSetVersions = infrastructure.CacheManager.Get(
					"TemplateSetVersions"
					, templateSet.IDTemplateSet.ToString()
					, 0, 0, 0, 0, 0
				)  as List<string>;

			if(templateSetVersions == null)
			{
				templateSetVersions = ReadAllTemplateSetVersions(templateSet, false);
				this.infrastructure.CacheManager.Add(
					"TemplateSetVersions"
					, templateSet.IDTemplateSet.ToString()
					, templateSetVersions
					, 0, 0, 0, 0, 0
					, (int)CachePriority.NotRemovable
					, 48
					, CacheType.InMemory
				);
			}

			return templateSetVersions;
		}

		/// <summary>
		/// Returns the first entry, which is the newest because ReadAllTemplateSetVersions sorts
		/// descending. Returns an empty string when no versioned directory exists.
		/// </summary>
		public string GetLastTemplateSetVersion(TemplateSet templateSet)
		{
			List<string> templateSetVersions = GetAllTemplateSetVersions(templateSet);
			if(templateSetVersions != null && templateSetVersions.Count > 0)
				return templateSetVersions[0];
			return string.Empty;
		}

		/// <summary>
		/// Reads the value attribute of the &lt;shop:SetTemplateSetVersion&gt; tag in
		/// ~/layout/pages/Layout.ascx and caches the result under a fixed key in
		/// _templatePathCache. The cached result is the attribute value, "-" when the file has no
		/// such tag, or an empty string when the file is missing.
		/// </summary>
		public string GetCurrentTemplateSetVersionByCustomLayout()
		{
			this.EnsureTemplatePathCache();

			string tplSetVerKey = "Pages/Layout.ascx/TemplateSetVersion";
			string tplSetVer = null;
			if(this._templatePathCache.TryGetValue(tplSetVerKey, out tplSetVer))
				return tplSetVer;

			string tplPath = Path.Combine("~/layout/pages", "Layout.ascx");
			string mapPath = GetMapPathString(tplPath);
			if(File.Exists(mapPath))
			{
				string tplSrc = StaticFunctions.GetHtml(mapPath);
				int tplSetVerTagBegPos = tplSrc.IndexOf("<shop:SetTemplateSetVersion");
				if(tplSetVerTagBegPos >= 0)
				{
					// The search for '>' starts 24 characters into the 27-character tag name, so
					// the first '>' after the name closes the tag.
					int tplSetVerTagEndPos = tplSrc.IndexOf('>',tplSetVerTagBegPos + 24);
					string tplVerTag = tplSrc.Substring(
						tplSetVerTagBegPos
						,tplSetVerTagEndPos - tplSetVerTagBegPos + 1
						);
					tplSetVer = this.GetTagParamValue(tplVerTag,"value");
				}
				else
				{
					tplSetVer = "-";
				}
			}
			else
				tplSetVer = string.Empty;

			this._templatePathCache.TryAdd(tplSetVerKey, tplSetVer);
			return tplSetVer;
		}

		private void EnsureTemplatePathCache()
		{
			// The cache is taken from the shop cache keyed by the current language, so requests in
			// the same language share one dictionary.
			if(_templatePathCache == null)
			{
				_templatePathCache = this.Core.Cache.Get("TemplatePathCache", string.Empty, 0, this.infrastructure.BaseShopManager.ActualLanguageID, 0, 0, 0) as ConcurrentDictionary<string, string>;
			}
			if(_templatePathCache == null)
			{
				// When nothing is cached, a new dictionary is registered with a 15-minute
				// expiration.
				_templatePathCache = new ConcurrentDictionary<string,string>();
				DateTime cacheExpirationTime = DateTime.Now.AddMinutes(15);//just backup expiration
				this.Core.Cache.Add("TemplatePathCache", string.Empty, _templatePathCache, 0, this.infrastructure.BaseShopManager.ActualLanguageID, 0, 0, 0, (int)CachePriority.Normal, cacheExpirationTime, CacheType.InMemory);
			}
			if(isRefreshTemplatePathCacheRequired())
			{
				// The flag is reset before the rebuild, so a refresh requested while
				// RecreateTemplatePathCache runs stays pending for the next call.
				setRefreshTemplatePathCacheRequired(false);
				this.RecreateTemplatePathCache();
			}
		}

		private string GetTagParamValue(string tagSource, string paramName)
		{
			// Tokens are split on spaces, so attribute values are assumed to contain no spaces.
			// For example, `value="2.1"` yields 2.1 with the quotes removed. Returns null when no
			// such attribute exists.
			string[] vals = tagSource.Split(new char[]{' '},StringSplitOptions.RemoveEmptyEntries);
			for(int t=1; t<vals.Length; t++)
			{	//0th is skipped, it's the tag name
				string tagAttrib = vals[t];

				if(tagAttrib.ToLower().StartsWith(paramName.ToLower() + "="))
				{
					string attrVal = tagAttrib.Substring(paramName.Length + 1);
					if(attrVal.Length >= 2 && attrVal.StartsWith("\"") && attrVal.EndsWith("\""))
					{
						attrVal = attrVal.Substring(1,attrVal.Length-2);
					}
					return attrVal;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks for directories named "&lt;set&gt;_v&lt;version&gt;" under ~/layout/templates and
		/// parses each suffix with Version.TryParse. When two suffixes parse to the same version,
		/// the first directory seen keeps its text. The result is sorted newest first, with "0"
		/// optionally appended last. For example, Basic_v1.2, Basic_v1.10 and Basic_v1.02 give
		/// ["1.10","1.2"], because 1.02 parses equal to 1.2.
		/// </summary>
		public List<string> ReadAllTemplateSetVersions(TemplateSet templateSet, bool includingZero)
		{
			string templateSetDirName = templateSet.Directory;
			string tplSetDirMapPath = GetMapPathString("~/layout/templates");
			string tplSetDirFilter = templateSetDirName + "_v*";

			string[] tplSetDirs = System.IO.Directory.GetDirectories(tplSetDirMapPath, tplSetDirFilter);

			List<string> tplSetVersions = new List<string>();
			List<Version> versions = new List<Version>();
			Dictionary<Version,string> tplSetDirVers = new Dictionary<Version, string>();

			foreach(string tplSetVer in tplSetDirs)
			{
				string tplSetPath = Path.GetFileName(tplSetVer);
				// The name must be longer than the set name plus "_v", so a bare "Basic_v" is
				// skipped. Version.TryParse also rejects single-part suffixes such as "3".
				if(tplSetPath.Length > templateSetDirName.Length + 2)
				{
					string tplVersion = tplSetPath.Substring(templateSetDirName.Length + 2);
					Version tsVersion;
					if(Version.TryParse(tplVersion, out tsVersion))
					{
						if(!tplSetDirVers.ContainsKey(tsVersion))
						{
							tplSetDirVers.Add(tsVersion, tplVersion);
							versions.Add(tsVersion);
						}
					}
				}
			}
			versions.Sort();
			versions.Reverse();

			for(int t=0; t<versions.Count; t++)
			{
				string vers = tplSetDirVers[versions[t]];
				tplSetVersions.Add(vers);
			}

			if(includingZero)
				tplSetVersions.Add("0");

			return tplSetVersions;
		}

		/// <summary>
		/// Drops the directory-exists cache and removes the TemplatePathCache entry for the current
		/// language and for every other language. It then clears BaseShopManager's own template
		/// path cache.
		/// </summary>
		private void clearTemplatePathCache()
		{
			_templateDirExistsCache = null;
			LanguageCollection languages = Core.GetLanguages();
			Core.Cache.Remove("TemplatePathCache", string.Empty, 0, infrastructure.BaseShopManager.ActualLanguageID, 0, 0, 0);
			for(int i=0;i<languages.Count;i++)
			{
				Language language = languages[i];
				if(infrastructure.BaseShopManager.ActualLanguageID != language.IDLanguage)
					Core.Cache.Remove("TemplatePathCache", string.Empty, 0, language.IDLanguage, 0, 0, 0);
			}
			if(this.infrastructure != null)
				infrastructure.BaseShopManager.ClearTemplatePathCache();
		}

		/// <summary>
		/// Inserts "_variant" before the extension. For example, "Pages/Product.ascx" with "mobile"
		/// gives "Pages/" + "Product_mobile.ascx". A null or empty variant returns the path
		/// unchanged.
		/// </summary>
		private string addVariantToTemplateFileName(string templatePath, string variant)
		{
			if(string.IsNullOrEmpty(variant))
				return templatePath;

			string fileName = UrlPath.GetFileName(templatePath);
			string fileNameWithoutExt = UrlPath.GetFileNameWithoutExtension(templatePath);
			string dirPath = string.Empty;
			if(!string.IsNullOrEmpty(fileName) && templatePath.Length > fileName.Length)
				dirPath = templatePath.Substring(0, templatePath.Length - fileName.Length - 1);
			string extension = Path.GetExtension(fileName);
			string variantFileName = fileNameWithoutExt + "_" + variant + extension;
			string variantPath;
			if(!string.IsNullOrEmpty(dirPath))
			{
				dirPath = UrlPath.AppendSlashToPathIfNeeded(dirPath);
				variantPath = dirPath + variantFileName;
			}
			else variantPath = variantFileName;
			return variantPath;
		}

		private bool existsTemplateFile(string templateFilePath)
		{
			bool exists = existsTemplateFile(templateFilePath, false);
			return exists;
		}

		/// <summary>
		/// Whether a directory exists is cached per lower-cased physical path, so a missing
		/// directory returns false without a file check. The file itself is checked on every call.
		/// User paths also get their directory registered for change tracking.
		/// </summary>
		private bool existsTemplateFile(string templateFilePath, bool isUserPath)
		{
			string mapPath = GetMapPathString(templateFilePath);
			string dirPath = Path.GetDirectoryName(mapPath);
			if(_templateDirExistsCache == null)
			{
				_templateDirExistsCache = new ConcurrentDictionary<string, bool>();
			}
			bool dirExists = false;
			if(!_templateDirExistsCache.TryGetValue(dirPath.ToLower(), out dirExists))
			{
				dirExists = Directory.Exists(dirPath);
				// With updateBool, a concurrent insert keeps whichever value was stored first.
				_templateDirExistsCache.AddOrUpdate(dirPath.ToLower(), dirExists, updateBool);
			}
			if(!dirExists)
				return false;

			if(isUserPath)
				RegisterPagesDirChanges(dirPath);
			bool fileExists = File.Exists(mapPath);
			return fileExists;
		}

		/// <summary>
		/// Update callbacks for AddOrUpdate that keep the existing value.
		/// </summary>
		private bool updateBool(string key, bool oldValue)
		{
			return oldValue;
		}

		private string updateString(string key, string oldValue)
		{
			return oldValue;
		}

		/// <summary>
		/// Flattens a relative path into one name. For example, "Pages/Sub/Home.ascx" becomes
		/// "$$Pages-$$Sub-Home.ascx". A path without '/' or '\' is returned unchanged.
		/// </summary>
		private string getFlatDirFileName(string filePath)
		{
			if(!filePath.Contains("/") && !filePath.Contains("\\"))
				return filePath;

			string[] parts = filePath.Split('/', '\\');
			string fileName = parts[parts.Length - 1];
			string flatDir = "$$";
			for(int i=0;i<parts.Length-1;i++)
			{
				if(i > 0) flatDir += "-$$";
				flatDir += parts[i];
			}
			return flatDir + "-" + fileName;
		}

		public LayoutInfo GetDefaultLayoutInfo(InShopModuleActionProcessorResult actionResult)
		{
			// Always returns null.
			return null;
		}

		private bool EqualValues(object Val1, object Val2)
		{
			// True when both values are null, or when both are non-null and equal after unboxing
			// to int. Any other boxed type throws InvalidCastException.
			if((Val1 == null && Val2 == null) || ((Val1 != null) && (Val2 != null) && (((int)Val1) == ((int)Val2))))
				return true;
			else
				return false;
		}

		private string GetPageLayout(InShopModuleParametersTable parameters)
		{
			string layout = string.Empty;
			// Maps the active skin's selected layout to a letter code; layouts not listed give an
			// empty string.
			switch((this.infrastructure.BusinessCore.ActiveSkin as Skin).Schema.SelectedLayout)
			{
				case Layout.H_3COL_F: layout = "hlmrf"; break;
				case Layout.H_3COL: layout = "hlmr"; break;
				case Layout.H_HLAVNI_PRAVY: layout = "hmr"; break;
				case Layout.H_HLAVNI_PRAVY_F: layout = "hmrf"; break;
				case Layout.H_LEVY_HLAVNI: layout = "hlm"; break;
				case Layout.H_LEVY_HLAVNI_F: layout = "hlmf"; break;
			}
			return layout;
		}

		public Profile GetProfile(int IDProfile)
		{
			// A positive ID loads that profile; zero or a negative ID resolves the profile from
			// the current HTTP request.
			if(IDProfile > 0)
				return new Profile(this.infrastructure.BusinessCore, IDProfile);
			else
				return GetProfile(HttpContext.Current.Request);
		}
		#region Core
		public BusinessCore Core
		{
			get{ return infrastructure.BusinessCore;}
		}
		#endregion Core
		public ProfileCollection GetProfiles()
		{
			return new ProfileCollection(infrastructure.BusinessCore,"ProfileCollection");
		}

		public Profile GetDefaultProfile()
		{
			// Returns the first profile flagged as default, or else the first profile in the
			// collection.
			ProfileCollection profiles = GetProfiles();
			for(int i=0;i<profiles.Count;i++)
			{
				if((profiles[i] as Profile).IsDefault)
					return profiles[i] as Profile;
			}
			return profiles[0] as Profile;
		}

		public SkinUsageConditionCollection GetSkins(Profile profile)
		{
			return new SkinUsageConditionCollection(infrastructure.BusinessCore,"SkinUsageConditions",profile);
		}

		public SkinUsageCondition CreateSkinUsageCondition()
		{
			SkinUsageCondition skinUsage = new SkinUsageCondition(infrastructure.BusinessCore);
			// Each new condition gets a fresh GUID string.
			skinUsage.Guid = Guid.NewGuid().ToString();
			return skinUsage;
		}

		public SkinCollection GetAllSkins()
		{
			return new SkinCollection(infrastructure.BusinessCore,"SkinCollection");
		}

		public TextGroupCollection GetTextGroups()
		{
			return new TextGroupCollection(infrastructure.BusinessCore,"TextGroupCollection");		
		}
		
		public TextGroupCollection GetTopLevelTextGroups()
		{
			return new UngroupedTextGroupCollection(infrastructure.BusinessCore,"UngroupedTextGroupCollection");		
		}

		public TextGroup GetTextGroup(string ExternalID)
		{
			// Any failure to load the group returns null.
			try
			{
				return new TextGroup(infrastructure.BusinessCore,ExternalID, 2, true);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public UserText CreateUserText()
		{
			return new UserText(infrastructure.BusinessCore);
		}

		public TagGroups CreateTagGroup()
		{
			return new TagGroups(infrastructure.BusinessCore);
		}
		
		public Image CreateImage()
		{
			return new Image(infrastructure.BusinessCore);
		}

		public TagGroupsCollection GetTagGroups()
		{
			return new TagGroupsCollection(infrastructure.BusinessCore,"TagGroupsCollection");
		}

		public TagGroups GetTagGroups(string ExternalID)
		{
			TagGroups tagGroup;
			// Any exception while loading gives null.
			try
			{
				tagGroup = new TagGroups(infrastructure.BusinessCore,ExternalID, 1, true);
			}
			catch
			{
				tagGroup = null; 
			}
			return tagGroup;
		}

		public Tag GetTag(string TagName)
		{
			Tag cTag = null;
			// Exceptions are swallowed, so a missing or failing tag returns null.
			try
			{
				cTag = new Tag(infrastructure.BusinessCore,TagName);
			}
			catch
			{
			}
			return cTag;
		}

		public SchemaCollection GetSchemata()
		{
			return new SchemaCollection(infrastructure.BusinessCore,"SchemaCollection");
		}

		public TemplateSetCollection GetTemplateSets()
		{
			return new TemplateSetCollection(infrastructure.BusinessCore,"TemplateSetCollection");
		}

		public TemplateSet GetTemplateSet(string Name)
		{
			// Linear, case-insensitive search by name; returns null when nothing matches.
			TemplateSetCollection templateSets = GetTemplateSets();
			foreach(TemplateSet templateSet in templateSets)
			{
				if(templateSet.Name.ToLower() == Name.ToLower())
				{
					return templateSet;
				}
			}
			return null;
		}

		public ImageCollection GetAllImages()
		{
			return new ImageCollection(infrastructure.BusinessCore,"ImageCollection");
		}

		public ImageIdentifierCollection GetAllImageIdentifiers()
		{
			return new ImageIdentifierCollection(infrastructure.BusinessCore,"ImageIdentifierCollection");
		}

		public bool IsImageUsedByOtherIdentifier(Image Image, ImageIdentifier ImageIdentifier, Schema schema, Language language)
		{
			bool retval = false;
			try
			{
				SqlParameter[] sqlPar = new SqlParameter[4];
				sqlPar[0] = new SqlParameter("@intIDImageIdentifier",DbType.Int32);
				sqlPar[0].Value = ImageIdentifier.IDImageIdentifier;
				sqlPar[1] = new SqlParameter("@intIDImage",DbType.Int32);
				sqlPar[1].Value = Image.IDImage;
				sqlPar[2] = new SqlParameter("@intIDSchema",DbType.Int32);
				sqlPar[2].Value = schema.IDSchema;
				sqlPar[3] = new SqlParameter("@intIDLanguage",DbType.Int32);
				sqlPar[3].Value = language.IDLanguage;

				// The stored procedure returns a count, and any positive count means true. Errors
				// are passed to SetLastError and the method returns false.
				object readValue = infrastructure.DBEngine.ExecuteScalar(CommandType.StoredProcedure, "sp_read_IsImageUsedByOtherIdentifier", sqlPar);
				if (readValue != null) 
				{
					int count = Convert.ToInt32(readValue);
					if (count > 0) 
						retval = true;
				}
			} 
			catch (Exception ex)
			{
				this.infrastructure.SetLastError(ex);
			}
			return retval;
		}

		public void AssignImageFileToSchema(string fileName, string imageIdent, Schema schema, bool saveSchema)
		{
			AssignImageFileToSchema(fileName, imageIdent, schema, false, saveSchema);
		}

		public void AssignImageFileToSchema(string fileName, string imageIdent, Schema schema, bool asServerObject, bool saveSchema)
		{
			// Any existing usage of the identifier is removed first, and a built-in object that
			// cannot be deleted is left in place. A new image is then created with the given file
			// path.
			try
			{
				RemoveImageFromSchema(schema,imageIdent,saveSchema);
			}
			catch (EDeleteBuiltInObject) 
			{
			}
			ImageIdentifier identifier = new ImageIdentifier(Core,imageIdent);
			identifier.CreateImage(schema);
			identifier.SelectedImage.Path = fileName;
			if(asServerObject)
				identifier.SelectedImage.ISObject.ExchangeDisabled = true;
			if(this.infrastructure != null && infrastructure.BusinessCore.ServerMode)
				identifier.SelectedImage.DisableRemovingFromCache(false);
			identifier.SelectedImage.Save();
		}

		/// <summary>
		/// Reuses an unassigned image with the same file name, adding a usage for the schema and
		/// active language if none exists. Otherwise it creates a new image. The identifier is
		/// saved before the image, and ExchangeDisabled is set between the two saves.
		/// </summary>
		public void AssociateImageFileWithSchema(string fileName, string imageIdent, Schema schema, bool asServerObject)
		{
			ImageIdentifier identifier = new ImageIdentifier(Core, imageIdent);
			Image img = identifier.FindUnassignedImage(fileName);
			if(img == null)
			{
				identifier.CreateImage(schema);
				identifier.SelectedImage.Path = fileName;
				identifier.SelectedImage.Schema = null; // zrusi nastavenou default schemu
			}
			else
			{
				ImageUsageCondition usage = img.FindImageUsage(identifier, schema, infrastructure.BusinessCore.ActiveLanguage);
				if(usage == null)
				{
					usage = new ImageUsageCondition(infrastructure.BusinessCore);
					usage.ImageIdentifier = identifier;
					usage.Schema = schema;
					usage.Image = img;
					usage.Language = infrastructure.BusinessCore.ActiveLanguage;
					img.ImageUsages.Add(usage);
				}
				identifier.SelectedImage = img;
			}
			if(this.infrastructure != null && infrastructure.BusinessCore.ServerMode)
				identifier.DisableRemovingFromCache(false);
			identifier.Save();
			if(asServerObject)
				identifier.SelectedImage.ISObject.ExchangeDisabled = true;
			if(this.infrastructure != null && infrastructure.BusinessCore.ServerMode)
				identifier.SelectedImage.DisableRemovingFromCache(false);
			identifier.SelectedImage.Save();
		}

		public void RemoveImageFromSchema(Schema schema, string imageIdent, bool saveSchema)
		{
			// PrepareForUpdate runs only when the schema will be saved at the end.
			if(saveSchema)
				schema.PrepareForUpdate();
			schema.ImageUsages.Refresh();
			for(int t=0;t < schema.ImageUsages.Count;t++)
			{
				ImageUsageCondition usage = schema.ImageUsages[t];
				// Only the first usage matching the identifier name and the active language is
				// handled, because of the break below.
				if(usage.ImageIdentifier.Name == imageIdent && usage.IDLanguage == Core.ActiveLanguage.IDLanguage)
				{
					Image img = usage.Image;
					if(img != null)
					{
						// The image is marked deleted only when no other identifier uses it in
						// this schema and language.
						if(!IsImageUsedByOtherIdentifier(img, usage.ImageIdentifier, schema, Core.ActiveLanguage))
						{
							img.PrepareForUpdate();
							img.SignedAsDeleted(false);
							if(this.infrastructure != null && infrastructure.BusinessCore.ServerMode)
								img.DisableRemovingFromCache(false);
							img.Save();
						}
					}
					// The usage is removed from the collection in memory; it reaches storage only
					// through schema.Save when saveSchema is true.
					schema.ImageUsages.Remove(usage);
					break;
				}
			}
			if(saveSchema)
			{
				if(this.infrastructure != null && infrastructure.BusinessCore.ServerMode)
					schema.DisableRemovingFromCache(false);
				schema.Save();
			}
		}

		public Image GetImage(int ImageID)
		{
			return new Image(infrastructure.BusinessCore, ImageID);
		}

		public Image GetImage(string ExternalID)
		{
			try
			{
				return new Image(infrastructure.BusinessCore,ExternalID, 1, true);
			}
			catch (EdbItmNotExists)
			{
				return null;
			}
		}

		public void AddActiveUsageCondition(Image img, string strImgIdent)
		{
			ImageUsageCondition imageUsage = null;
			ImageIdentifier imgIdent = new ImageIdentifier(Core, strImgIdent);				
			Skin skin = Core.ActiveSkin as Skin;
			// Uses the active skin, or the default skin when there is none. A usage is added only
			// if none exists for that schema, language and identifier. The image is not saved
			// here.
			Skin defSkin = GetDefaultSkin(infrastructure.BusinessCore.ActiveProfile as Profile);
			skin = skin == null ? defSkin : skin;
			if(skin != null)
			{
				imageUsage = img.ImageUsages.GetUsageBySchemaAndLangAndImgIdent(skin.IDSchema, Core.ActiveLanguage.IDLanguage, imgIdent.IDImageIdentifier);
				if(imageUsage == null)
				{
					imageUsage = new ImageUsageCondition(Core);
					imageUsage.Schema = skin.Schema;
					imageUsage.Image = img;
					imageUsage.ImageIdentifier = imgIdent;
					imageUsage.Language = Core.ActiveLanguage;
					img.ImageUsages.Add(imageUsage);
				}
			}
		}

		/// <summary>
		/// Tries four lookups in order: the given schema with the active language, the given schema
		/// with the default language, then the default skin's schema with each of those languages.
		/// Returns null when none match.
		/// </summary>
		public Image GetImage(string ImageIdentifier, Schema Schema)
		{
			Image retval = null;
			
			ImageUsageCondition imageUsage = GetImageUsageCondition(ImageIdentifier, Schema, infrastructure.BusinessCore.ActiveLanguage);

			if(imageUsage == null)
			{
				imageUsage = GetImageUsageCondition(ImageIdentifier, Schema, infrastructure.BusinessCore.GetDefaultLanguage());
				if(imageUsage == null)
				{
					Skin skin = GetDefaultSkin(infrastructure.BusinessCore.ActiveProfile as Profile);
					if(skin != null)
					{
						imageUsage = GetImageUsageCondition(ImageIdentifier, skin.Schema, infrastructure.BusinessCore.ActiveLanguage);
						if(imageUsage == null)
							imageUsage = GetImageUsageCondition(ImageIdentifier, skin.Schema, infrastructure.BusinessCore.GetDefaultLanguage());
					}
				}
			}

			if(imageUsage != null)
				retval = imageUsage.Image;
			
			return retval;
		}

		public bool IsUserTextInDB(string UserTextIdent)
		{
			bool retval = false;
			UserText usertext = null;
			try
			{
				// True when loading succeeds. A missing record (EdbItmNotExists) gives false, and
				// other exceptions are rethrown.
				usertext = new UserText(infrastructure.BusinessCore, UserTextIdent);
				if(usertext != null)
					retval = true;
			}
			catch (EdbItmNotExists)
			{
			}
			catch (Exception)
			{
				throw;
			}
			return retval;
		}

		public bool IsUserTextInDB(string UserTextIdent, int IDUserText)
		{
			bool retval = false;
			UserText usertext = null;
			try
			{
				usertext = new UserText(infrastructure.BusinessCore, UserTextIdent);
				// True only when a text with this identifier exists under a different ID, so the
				// identifier is already taken by another record.
				if(usertext != null && usertext.IDUserText != IDUserText)
					retval = true;
			}
			catch (EdbItmNotExists)
			{
			}
			catch (Exception)
			{
				throw;
			}
			return retval;
		}

		/// <summary>
		/// The cache is looked up by the hash of a key built from the profile and language IDs. On
		/// a miss, texts are loaded by stored procedure, or built from the text collection when
		/// that fails, and then stored. The page cache for the key is removed even on a cache hit.
		/// Errors go to SetLastError.
		/// </summary>
		public void SaveTextsToCache(Profile profile, Language language, int priority)
		{
			try
			{
				// For example, profile 3 and language 1 give "ProfileID_3_&_LanguageID_1".
				string hashKey = string.Format("ProfileID_{0}_&_LanguageID_{1}",profile.IDProfile.ToString(),language.IDLanguage.ToString());
				InShopTextsTable textsCache = null;
				textsCache = (InShopTextsTable)infrastructure.BaseShopManager.LoadDataFromCache(
					typeof(InShopTextsTable), hashKey.GetHashCode()
					);

				if (textsCache == null)
				{
					textsCache = this.LoadTextsFromDB(profile, language, priority);
					if(textsCache == null)
					{
						UserTextCollectionForProfile userTexts = GetSelectedLanguageTexts(profile, priority);
						textsCache = new InShopTextsTable ();
					
						for(int t=0;t<userTexts.Count;t++)
						{
							UserText usertext = (UserText)userTexts[t];
							string userTextName = usertext.UserTextIdentifier.ToLower();
							string userTextValue = usertext.GetTextValue();
							// Identifiers are lower-cased, and the first value found for a
							// duplicate identifier is kept.
							if(!textsCache.Contains(userTextName))
								textsCache.Add(userTextName, userTextValue);
						}
					}
					infrastructure.BaseShopManager.SaveDataToCache(hashKey.GetHashCode(), textsCache);
				}
				infrastructure.BaseShopManager.RemovePageCache(hashKey.ToLower());
			}
			catch(Exception ex)
			{
				this.infrastructure.SetLastError(ex);
			}
		}

		/// <summary>
		/// Column 0 is the lower-cased name and column 1 is the value, with NULL stored as an empty
		/// string. A later row overwrites an earlier one with the same name. Any exception returns
		/// null, which makes SaveTextsToCache fall back to the collection.
		/// </summary>
		public InShopTextsTable LoadTextsFromDB(Profile profile, Language language, int priority)
		{
			InShopTextsTable table = null;

			SqlParameter[] sqlPars = new SqlParameter[4];
			sqlPars[0] = new SqlParameter("@intIDProfile",profile.PrimaryKey);
			sqlPars[1] = new SqlParameter("@intIDLanguage",language.PrimaryKey);
			sqlPars[2] = new SqlParameter("@intIDDefLanguage",infrastructure.BusinessCore.GetDefaultLanguageID());
			sqlPars[3] = new SqlParameter("@intPriority",priority);

			try
			{
				System.Data.Common.DbDataReader dr = infrastructure.DBEngine.ExecuteReader(CommandType.StoredProcedure, "spLoadTexts", sqlPars);
				try
				{
					table = new InShopTextsTable();
					while(dr.Read())
					{
						if(dr.IsDBNull(1))
							table[dr.GetString(0).ToLower()] = string.Empty;
						else
							table[dr.GetString(0).ToLower()] = dr.GetString(1);
					}
				}
				finally
				{
					// The reader is closed in finally, even when reading a row fails.
					dr.Close();
				}
			}
			catch(Exception)
			{
				table = null;
			}
			return table;
		}

		/// <summary>
		/// Limits the profile's texts to the current language and to text groups whose
		/// TextGroupPriority is at most the given priority. On error the failure is recorded, and
		/// the returned value may be null or only partly filtered.
		/// </summary>
		private UserTextCollectionForProfile GetSelectedLanguageTexts(Profile profile, int priority)
		{
			UserTextCollectionForProfile collection = null;

			try
			{
				collection = new UserTextCollectionForProfile(infrastructure.BusinessCore,"UserLanguageTextByPriorityCollection",profile);
				collection.DynamicSql.ForCurrentLang = true;
				WhereFilterValue whereFilterValue = collection.DynamicSql.FilterRoot.AddFilterValue(infrastructure.BusinessCore.Config.GetConstraint("TextGroupPriority"));
				whereFilterValue.Value = priority;
				whereFilterValue.CompareOperator = EnumCompareOperator.LessOrEqual;
			}
			catch(Exception ex)
			{
				infrastructure.SetLastError(ex);
			}

			return collection;
		}
		#endregion
	}
}
