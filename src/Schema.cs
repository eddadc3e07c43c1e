/*
 * Stores a page-layout schema as a persisted business object and gives access to its variants,
 * per-layout CSS files and the pictures linked to those files. Flat attributes hold the raw data.
 * Three of them are semicolon-separated lists (PossibleSchemata, LayoutIdentifiers, InsertedCss)
 * whose entries pair up by position, and each is parsed on first read into a cached list. The
 * variant collection holds four fixed-usage variants (MAIN, MAINSLIDER, WORKING, WORKINGSLIDER)
 * that are found or created on demand. A working variant starts as a copy of its main one and can
 * later be copied back. Picture lookups map a layout name to a position, hash the directory plus
 * file name, and query the file table by that hash. SchemaAttribute rows belong to a variant, and
 * SchemaCssVariableCollection narrows them to CSS variables.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Drawing;
using System.Text;
using System.Data;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc.General;
using System.Collections.Generic;
using Quaretix.InShop.SharedUtils;
using System.Threading.Tasks;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Raw values live in _Attributes; the parsed lists and variant references below are caches
    /// filled on first read. The Str* setters write the raw string without resetting those caches,
    /// so a list already read keeps its old contents until its typed setter replaces it.
    /// </summary>
    public class Schema : ISObjectBase
    {
        /// <summary>
        /// These four variant caches are set by MainVariant, MainSliderVariant, WorkingVariant and
        /// WorkingSliderVariant on first access. Each holds either an existing variant of that
        /// usage or a newly added one.
        /// </summary>
        private SchemaVariant _MainVariant;
        private SchemaVariant _MainSliderVariant;
        private SchemaVariant _WorkingVariant;
        private SchemaVariant _WorkingSliderVariant;
        private SkinCollection _Skins;
        private TemplateSetForSchemaCollection _TemplateSets;
        private ImageCollection _AllImages;
        private ImageCollection _SelectedImages;
        private Layout _SelectedLayout;
        /// <summary>
        /// Parsed form of the PossibleSchemata attribute. It stays null until first read, and entry
        /// i is the file belonging to _LayoutIdentifiers[i].
        /// </summary>
        private List<String> _PossibleSchemata;
        /// <summary>
        /// Parsed form of the LayoutIdentifiers attribute. It stays null until first read, and
        /// picture and CSS lookups match a layout here to find its position.
        /// </summary>
        private List<Layout> _LayoutIdentifiers;
        private ImageUsageConditionForSchemaCollection _ImageUsages;
        private SchemaAttributeCollection _SchemaAttributes;
        private SchemaCssVariableCollection _CssVariables;
        private SchemaCssDefinitionCollection _CssDefinitions;
        private SchemaVariantCollection _SchemaVariants;

        private SchemaAttributes _Attributes = new SchemaAttributes();
        /// <summary>
        /// Cache for OriginalSchema, resolved through GetPropertyValue from IDOriginalSchema.
        /// </summary>
        private Schema _OriginalSchema = null;

        /// <summary>
        /// Flags parsed from InsertedCss; entry i is read for the layout at position i of
        /// LayoutIdentifiers.
        /// </summary>
        private List<Boolean> _InsertedCssEnabled = null;

        #region Contructors
        public Schema(BusinessCore inBusinessCore, int PrimaryKey)
            : base(inBusinessCore, PrimaryKey) { }
        public Schema(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
            : base(5017, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing) { }
        public Schema(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property) { }
        /// <summary>
        /// Creates a new, not yet stored schema; Clone builds its copy through this constructor.
        /// </summary>
        public Schema(BusinessCore inBusinessCore)
            : base(5017, inBusinessCore) { }
        #endregion

        #region BaseAttributes
        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }
        #endregion

        #region Custom Functions

        /// <summary>
        /// Builds and saves a copy that takes FilesPath and the three layout strings, with
        /// Directory and TextID set to the given directory. Variants are copied in full. Image
        /// usages are recreated as new conditions that point to the same Image objects, so no image
        /// data is duplicated.
        /// </summary>
        public Schema Clone(string directory)
        {
            Schema newSchema = null;
            try
            {
                newSchema = new Schema(_BusinessCore);
                newSchema.FilesPath = FilesPath;
                newSchema.Directory = directory;
                newSchema.StrSelectedLayout = StrSelectedLayout;
                newSchema.StrPossibleSchemata = StrPossibleSchemata;
                newSchema.StrLayoutIdentifiers = StrLayoutIdentifiers;
                newSchema.ISObject.TextID = directory;

                // The link always points to the root of a clone chain. Cloning A gives
                // B.OriginalSchema = A, and cloning B then gives C.OriginalSchema = A as well,
                // because B already has an original.
                if (OriginalSchema == null) newSchema.OriginalSchema = this;
                else newSchema.OriginalSchema = OriginalSchema;

                Image image = null;

                // Copies the raw flag string, not the parsed list, through the internal setter.
                newSchema.InsertedCss = InsertedCss;

                if (SchemaVariants != null)
                {
                    for (int i = 0; i < SchemaVariants.Count; i++)
                    {
                        SchemaVariant origVariant = SchemaVariants[i];
                        // Fixed usages match by usage alone and other usages by usage and name. A
                        // variant already present under that key is skipped, so at most one copy
                        // is made per key.
                        SchemaVariant newVariant = newSchema.GetSchemaVariant(origVariant.Usage, origVariant.Name);
                        if (newVariant == null)
                        {
                            newVariant = new SchemaVariant(_BusinessCore, newSchema);
                            newVariant.Usage = origVariant.Usage;
                            newVariant.Name = origVariant.Name;
                            // Usage and Name are set before CopyTo so the new variant carries the
                            // original's key along with its copied content.
                            origVariant.CopyTo(newVariant);
                            newSchema.SchemaVariants.Add(newVariant);

                        }
                    }
                }
                // Save runs SaveAttrs, which also stores the loaded variant collection, so the
                // copied variants are written together with the schema row.
                newSchema.Save();

                if (ImageUsages != null)
                {
                    //shallow
                    for (int i = 0; i < ImageUsages.Count; i++)
                    {
                        // Each original condition yields a new condition with the same language
                        // and identifier, bound to newSchema and to the same image.
                        image = ImageUsages[i].Image;
                        ImageUsageCondition condition = new ImageUsageCondition(_BusinessCore);
                        condition.Schema = newSchema;
                        condition.Language = ImageUsages[i].Language;
                        condition.ImageIdentifier = ImageUsages[i].ImageIdentifier;
                        condition.Image = image;
                        // The condition is added to the image's list and the schema's list, so
                        // both sides see it before it is stored.
                        image.ImageUsages.Add(condition);
                        newSchema.ImageUsages.Add(condition);
                        // do not save the schema becasue this causes to overwrite all page images.
                        image.PrepareForUpdate();
                        image.Save();
                    }
                }
            }
            catch
            {
                throw;
            }
            return newSchema;
        }

        /// <summary>
        /// For MAIN, WORKING, WORKINGSLIDER and MAINSLIDER the name is ignored:
        /// GetSchemaVariant(MAIN, "x") returns the first MAIN variant whatever its name. Every
        /// other usage needs an exact, case-sensitive name match, and null comes back when nothing
        /// matches.
        /// </summary>
        public SchemaVariant GetSchemaVariant(SchemaVariantUsage usage, string name)
        {
            switch (usage)
            {
                case SchemaVariantUsage.MAIN:
                case SchemaVariantUsage.WORKING:
                case SchemaVariantUsage.WORKINGSLIDER:
                case SchemaVariantUsage.MAINSLIDER:
                    return findVariantByUsage(usage);
                default:
                    return findVariantByUsage(usage, name);
            }
        }

        /// <summary>
        /// After the base attributes, the variant collection is saved and then the image usages.
        /// Only collections whose backing fields are already set are saved, so a collection never
        /// read is not created or loaded here.
        /// </summary>
        protected override void SaveAttrs(bool CheckVersion)
        {
            base.SaveAttrs(CheckVersion);

            if (_SchemaVariants != null)
            {
                // The inherited cache-removal flag is passed on to the variants before they are
                // saved.
                if (_removeFromCacheDisabled)
                    _SchemaVariants.DisableRemovingFromCache();
                _SchemaVariants.SaveCollection(CheckVersion);
            }
            if (_ImageUsages != null)
                _ImageUsages.SaveCollection(CheckVersion);
        }

        /// <summary>
        /// Passes the setting on to the variant collection if it is loaded; image usages are not
        /// included.
        /// </summary>
        public override void DisableRemovingFromCache(bool onlyInternals)
        {
            base.DisableRemovingFromCache(onlyInternals);

            if (_SchemaVariants != null)
                _SchemaVariants.DisableRemovingFromCache();
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Reports Updated when the variant collection has changes, even if every base property is
        /// unchanged.
        /// </summary>
        protected override EnumSaveState GetPropertiesState()
        {
            EnumSaveState returnValue = base.GetPropertiesState();

            returnValue = ((base.WriteCollectionToSaveInfos(_SchemaVariants, "SchemaVariants") == EnumSaveState.NoChanges) ? returnValue : EnumSaveState.Updated);

            return returnValue;
        }

        /// <summary>
        /// Read-only key. The OriginalSchema setter on another schema stores this value in its
        /// IDOriginalSchema.
        /// </summary>
        public int IDSchema
        {
            get
            {
                base.CheckAttributes("IDSchema");

                return _Attributes.IDSchema;
            }
        }

        public string FilesPath
        {
            get
            {
                base.CheckAttributes("FilesPath");

                return _Attributes.FilesPath;
            }
            set
            {
                _Attributes.FilesPath = base.SetAttrribute(ref _Attributes.FilesPath, value);
            }
        }

        public string Directory
        {
            get
            {
                base.CheckAttributes("Directory");

                return _Attributes.Directory;
            }
            set
            {
                _Attributes.Directory = base.SetAttrribute(ref _Attributes.Directory, value);
            }
        }

        /// <summary>
        /// Raw name of the selected layout. It shares the SelectedLayout attribute with the typed
        /// SelectedLayout property.
        /// </summary>
        public string StrSelectedLayout
        {
            get
            {
                base.CheckAttributes("SelectedLayout");

                return _Attributes.SelectedLayout;
            }
            set
            {
                _Attributes.SelectedLayout = base.SetAttrribute(ref _Attributes.SelectedLayout, value);
            }
        }

        public string StrPossibleSchemata
        {
            get
            {
                base.CheckAttributes("PossibleSchemata");

                return _Attributes.PossibleSchemata;
            }
            set
            {
                _Attributes.PossibleSchemata = base.SetAttrribute(ref _Attributes.PossibleSchemata, value);
            }
        }

        public string StrLayoutIdentifiers
        {
            get
            {
                base.CheckAttributes("LayoutIdentifiers");

                return _Attributes.LayoutIdentifiers;
            }
            set
            {
                _Attributes.LayoutIdentifiers = base.SetAttrribute(ref _Attributes.LayoutIdentifiers, value);
            }
        }

        /// <summary>
        /// A null or empty attribute yields Layout.H_3COL_F. Otherwise the stored text goes to
        /// Enum.Parse, which is case-sensitive and throws ArgumentException for a name the enum
        /// does not define.
        /// </summary>
        public Layout SelectedLayout
        {
            get
            {
                base.CheckAttributes("SelectedLayout");

                if (_Attributes.SelectedLayout != null && _Attributes.SelectedLayout != string.Empty)
                    return (Layout)Enum.Parse(typeof(Layout), _Attributes.SelectedLayout);
                else
                    return Layout.H_3COL_F;
            }
            set
            {
                // Stores the enum member name, the form the getter parses back.
                _Attributes.SelectedLayout = base.SetAttrribute(ref _Attributes.SelectedLayout, value.ToString());
            }
        }

        /// <summary>
        /// Parses the attribute once: "a.css;b.css" gives ["a.css", "b.css"], and an empty
        /// attribute gives an empty list. The cached list itself is returned, so adding to it does
        /// not change the attribute; assign through the setter for the change to be stored.
        /// </summary>
        public List<string> PossibleSchemata
        {
            get
            {
                if (_PossibleSchemata == null)
                {
                    // An exception while loading or parsing is discarded. The getter then returns
                    // whatever was built, possibly null, and tries again on the next read if the
                    // cache is still null.
                    try
                    {
                        base.CheckAttributes("PossibleSchemata");

                        if (_Attributes.PossibleSchemata != null && _Attributes.PossibleSchemata != string.Empty)
                        {
                            _PossibleSchemata = new List<string>();

                            // Semicolons inside double quotes do not split, and the quotes
                            // themselves are removed.
                            string[] possibleSchemataAssoc = SplitBySemiColon(_Attributes.PossibleSchemata);

                            foreach (String possibleSchemaAssoc in possibleSchemataAssoc)
                                _PossibleSchemata.Add(possibleSchemaAssoc);
                        }
                        else
                            _PossibleSchemata = new List<string>();
                    }
                    catch
                    {
                    }
                }

                return _PossibleSchemata;
            }
            // A null value is ignored. Otherwise the list becomes the cache and is joined with ';'
            // and no trailing separator, so ["a.css", "b.css", "c.css"] is stored as
            // "a.css;b.css;c.css".
            set
            {
                if (value != null)
                {
                    _PossibleSchemata = value;

                    StringBuilder stb = new StringBuilder();

                    for (int i = 0; i < _PossibleSchemata.Count; i++)
                    {
                        stb.Append(_PossibleSchemata[i].ToString());
                        if (i < _PossibleSchemata.Count - 1) //Dont add semi colon to last element
                            stb.Append(";");
                    }

                    _Attributes.PossibleSchemata = base.SetAttrribute(ref _Attributes.PossibleSchemata, stb.ToString());
                }
            }
        }

        /// <summary>
        /// Parses each semicolon-separated entry with Enum.Parse. An empty attribute gives an empty
        /// list, and an entry that is not a Layout name throws.
        /// </summary>
        public List<Layout> LayoutIdentifiers
        {
            get
            {
                if (_LayoutIdentifiers == null)
                {
                    try
                    {
                        base.CheckAttributes("LayoutIdentifiers");

                        if (_Attributes.LayoutIdentifiers != null && _Attributes.LayoutIdentifiers != string.Empty)
                        {
                            _LayoutIdentifiers = new List<Layout>();

                            string[] arLayoutIdentifiers = SplitBySemiColon(_Attributes.LayoutIdentifiers);

                            foreach (String identifiers in arLayoutIdentifiers)
                                _LayoutIdentifiers.Add((Layout)Enum.Parse(typeof(Layout), identifiers));
                        }
                        else
                            _LayoutIdentifiers = new List<Layout>();
                    }
                    catch
                    {
                        // The cache is reset before rethrowing, so a half-filled list is never
                        // kept and the next read parses again.
                        _LayoutIdentifiers = null;
                        throw;
                    }
                }

                return _LayoutIdentifiers;
            }
            // Same join rule as PossibleSchemata; each entry is written as its enum member name.
            set
            {
                if (value != null)
                {
                    _LayoutIdentifiers = value;

                    StringBuilder stb = new StringBuilder();

                    for (int i = 0; i < _LayoutIdentifiers.Count; i++)
                    {
                        stb.Append(_LayoutIdentifiers[i].ToString());
                        if (i < _LayoutIdentifiers.Count - 1) //Dont add semi colon to last element
                            stb.Append(";");
                    }

                    _Attributes.LayoutIdentifiers = base.SetAttrribute(ref _Attributes.LayoutIdentifiers, stb.ToString());
                }
            }
        }

        #region associated objects

        public SkinCollection Skins
        {
            get { return _Skins; }
        }

        /// <summary>
        /// Name is the object's TextID; Clone sets it to the new directory.
        /// </summary>
        public string Name
        {
            get { return ISObject.TextID; }
            set { ISObject.TextID = value; }
        }

        /// <summary>
        /// Created on first access with this schema as owner.
        /// </summary>
        public TemplateSetForSchemaCollection TemplateSets
        {
            get
            {
                if (_TemplateSets == null)
                    _TemplateSets = new TemplateSetForSchemaCollection(_BusinessCore, "TemplateSetForSchemaCollection", this);
                return _TemplateSets;
            }
        }

        [ExchangeAttrs(true, "Schema")]
        public ImageUsageConditionForSchemaCollection ImageUsages
        {
            get
            {
                if (_ImageUsages == null)
                    _ImageUsages = new ImageUsageConditionForSchemaCollection(_BusinessCore, "ImageUsageConditionForSchemaCollection", this);
                return _ImageUsages;
            }
        }

        /// <summary>
        /// Created on first access with this schema as owner. The variant properties and lookups
        /// below all read through this property, so any of them may trigger the first load.
        /// </summary>
        public SchemaVariantCollection SchemaVariants
        {
            get
            {
                if (_SchemaVariants == null)
                    _SchemaVariants = new SchemaVariantCollection(_BusinessCore, "SchemaVariants", this);
                return _SchemaVariants;
            }
        }

        /// <summary>
        /// Returns the first MAIN variant. If there is none, a new one is added to the collection;
        /// it is stored only when the schema is saved.
        /// </summary>
        public SchemaVariant MainVariant
        {
            get
            {
                if (_MainVariant == null)
                {
                    _MainVariant = findVariantByUsage(SchemaVariantUsage.MAIN);

                    if (_MainVariant == null)
                    {
                        _MainVariant = new SchemaVariant(_BusinessCore, this);
                        _MainVariant.Usage = SchemaVariantUsage.MAIN;
                        SchemaVariants.Add(_MainVariant);
                    }
                }

                return _MainVariant;
            }
        }

        /// <summary>
        /// Same pattern as MainVariant, for the MAINSLIDER usage.
        /// </summary>
        public SchemaVariant MainSliderVariant
        {
            get
            {
                if (_MainSliderVariant == null)
                {
                    _MainSliderVariant = findVariantByUsage(SchemaVariantUsage.MAINSLIDER);

                    if (_MainSliderVariant == null)
                    {
                        _MainSliderVariant = new SchemaVariant(_BusinessCore, this);
                        _MainSliderVariant.Usage = SchemaVariantUsage.MAINSLIDER;
                        SchemaVariants.Add(_MainSliderVariant);
                    }
                }

                return _MainSliderVariant;
            }
        }

        /// <summary>
        /// When no WORKING variant exists, the new one is filled from MainVariant. If that is also
        /// missing, it is created first, so on an empty collection one read adds a MAIN variant and
        /// then a WORKING variant.
        /// </summary>
        public SchemaVariant WorkingVariant
        {
            get
            {
                if (_WorkingVariant == null)
                {
                    _WorkingVariant = findVariantByUsage(SchemaVariantUsage.WORKING);

                    if (_WorkingVariant == null)
                    {
                        _WorkingVariant = new SchemaVariant(_BusinessCore, this);
                        _WorkingVariant.Usage = SchemaVariantUsage.WORKING;
                        // The copy makes a new working variant start identical to main, so
                        // IsChangedWorkingSchemaVariant returns false until it is edited.
                        MainVariant.CopyTo(_WorkingVariant);
                        SchemaVariants.Add(_WorkingVariant);
                    }
                }

                return _WorkingVariant;
            }
        }

        /// <summary>
        /// Same pattern as WorkingVariant: a missing WORKINGSLIDER variant is filled from
        /// MainSliderVariant, which is created first if needed.
        /// </summary>
        public SchemaVariant WorkingSliderVariant
        {
            get
            {
                if (_WorkingSliderVariant == null)
                {
                    _WorkingSliderVariant = findVariantByUsage(SchemaVariantUsage.WORKINGSLIDER);

                    if (_WorkingSliderVariant == null)
                    {
                        _WorkingSliderVariant = new SchemaVariant(_BusinessCore, this);
                        _WorkingSliderVariant.Usage = SchemaVariantUsage.WORKINGSLIDER;
                        MainSliderVariant.CopyTo(_WorkingSliderVariant);
                        SchemaVariants.Add(_WorkingSliderVariant);
                    }
                }

                return _WorkingSliderVariant;
            }
        }

        /// <summary>
        /// Linear search that returns the first variant with the given usage, or null.
        /// </summary>
        private SchemaVariant findVariantByUsage(SchemaVariantUsage usage)
        {
            for (int i = 0; i < SchemaVariants.Count; i++)
            {
                SchemaVariant item = SchemaVariants[i];
                if (item.Usage == usage)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Matches usage and name together; names are compared with ==, which is ordinal and
        /// case-sensitive.
        /// </summary>
        private SchemaVariant findVariantByUsage(SchemaVariantUsage usage, string name)
        {
            for (int i = 0; i < SchemaVariants.Count; i++)
            {
                SchemaVariant item = SchemaVariants[i];
                if (item.Usage == usage && item.Name == name)
                    return item;
            }

            return null;
        }

        #endregion

        #region Other private methods

        //here string will be separated , but the substring in "" wont be separated
        private string[] SplitBySemiColon(string str)
        {
            // Each quote character flips the inside-quotes state and is dropped. For example,
            // a;"b;c";d gives ["a", "b;c", "d"].
            ArrayList returnAL = new ArrayList();
            ArrayList subAL = new ArrayList();

            char[] strChars = str.ToCharArray();
            bool isInsideDblQt = false;

            foreach (char chr in strChars)
            {
                if (chr.CompareTo('"') == 0)
                {
                    isInsideDblQt = (isInsideDblQt ? false : true);
                }
                else if (chr.CompareTo(';') == 0 && isInsideDblQt == false)
                {
                    // A separator outside quotes closes the current entry, so "a;;b" gives ["a",
                    // "", "b"] with an empty middle entry.
                    returnAL.Add(ArrayListToString(subAL));
                    subAL.Clear();
                }
                else
                {
                    subAL.Add(chr);
                }
            }

            // Only a non-empty last piece is added: "a;" gives ["a"], and an empty input gives an
            // empty array.
            if (subAL.Count > 0) returnAL.Add(ArrayListToString(subAL));

            return (string[])returnAL.ToArray(typeof(string));
        }

        /// <summary>
        /// Joins the collected characters back into one string.
        /// </summary>
        private string ArrayListToString(ArrayList arrObj)
        {
            StringBuilder stb = new StringBuilder();
            for (int i = 0; i < arrObj.Count; i++)
                stb.Append(arrObj[i].ToString());

            return stb.ToString();
        }

        #endregion

        #region Images

        /// <summary>
        /// Finds the first layout whose name equals Property, ignoring case, and uses its position
        /// to pick a file from PossibleSchemata. For example, with LayoutIdentifiers [H_3COL_F] and
        /// PossibleSchemata ["a.css"], Property "h_3col_f" gives index 0 and the GUID stored for
        /// Directory + "/a.css". No match, or a position beyond the file list, returns an empty
        /// string.
        /// </summary>
        public override string GetPictureGuid(string Property)
        {
            int possibleIndex = -1;
            for (int i = 0; i < LayoutIdentifiers.Count; i++)
            {
                if (LayoutIdentifiers[i].ToString().ToLower() == Property.ToLower())
                {
                    possibleIndex = i;
                    break;
                }
            }

            if (possibleIndex > -1 && possibleIndex < PossibleSchemata.Count)
            {
                return ReadGuidFromDB(possibleIndex);
            }

            return String.Empty;
        }

        /// <summary>
        /// Same lookup as GetPictureGuid, with the database read awaited.
        /// </summary>
        public override async Task<string> GetPictureGuidAsync(string Property)
        {
            int possibleIndex = -1;
            for (int i = 0; i < LayoutIdentifiers.Count; i++)
            {
                if (LayoutIdentifiers[i].ToString().ToLower() == Property.ToLower())
                {
                    possibleIndex = i;
                    break;
                }
            }

            if (possibleIndex > -1 && possibleIndex < PossibleSchemata.Count)
            {
                return await ReadGuidFromDBAsync(possibleIndex);
            }

            return String.Empty;
        }

        /// <summary>
        /// The file row is keyed by intLevelID 4, the value GetPictureLevel returns, and by the
        /// invariant hash of Directory + "/" + file name, the value GetPictureSubLevel computes.
        /// All three must build the key the same way. A DBNull result becomes an empty string.
        /// </summary>
        private string ReadGuidFromDB(int index)
        {
            int hash = StringUtils.GetHashCodeInvariant(Directory + "/" + PossibleSchemata[index]);

            Object oValue = _BusinessCore.DBEngineMod.ExecuteScalar(CommandType.Text, string.Format("SELECT guidID FROM DSG_SQLFS_File where intSubLevelID ={0} AND intLevelID = 4", hash));
            return oValue == DBNull.Value ? String.Empty : Convert.ToString(oValue);
        }

        private async Task<string> ReadGuidFromDBAsync(int index)
        {
            // Same key as ReadGuidFromDB.
            int hash = StringUtils.GetHashCodeInvariant(Directory + "/" + PossibleSchemata[index]);

            Object oValue = await _BusinessCore.DBEngineMod.ExecuteScalarAsync(CommandType.Text, string.Format("SELECT guidID FROM DSG_SQLFS_File where intSubLevelID ={0} AND intLevelID = 4", hash));
            return oValue == DBNull.Value ? String.Empty : Convert.ToString(oValue);
        }

        /// <summary>
        /// Builds one entry per possible schema file and runs one database query for each. The
        /// source argument is not used. Entry i reads LayoutIdentifiers[i], so that list needs at
        /// least as many entries as PossibleSchemata.
        /// </summary>
        public override PictureInfo[] GetPictureInfos(EnumPictureInfoSource? source)
        {
            PictureInfo[] values = new PictureInfo[PossibleSchemata.Count];
            for (int i = 0; i < PossibleSchemata.Count; i++)
            {
                values[i] = new PictureInfo();
                values[i].Path = PossibleSchemata[i];
                values[i].PictureID = ReadGuidFromDB(i);
                values[i].Property = LayoutIdentifiers[i].ToString();
                values[i].ObjectDef = "Layout\\Schemata\\" + Directory;
                values[i].ExternalID = ISObject.ExternalID;
                values[i].IDISObjectType = ISObject.IDISObjectType;
                values[i].PropertyInPath = false;
            }

            return values;
        }

        /// <summary>
        /// Constant level; it matches intLevelID = 4 in the file-table query.
        /// </summary>
        public override int GetPictureLevel(string Property)
        {
            return 4;
        }

        /// <summary>
        /// Returns the same hash ReadGuidFromDB queries with. When Property matches no layout, or
        /// the match has no paired file, it returns Int32.MinValue.
        /// </summary>
        public override int GetPictureSubLevel(string Property)
        {
            int value = Int32.MinValue;

            int index = -1;
            for (int i = 0; i < LayoutIdentifiers.Count; i++)
            {
                if (LayoutIdentifiers[i].ToString().ToLower() == Property.ToLower())
                {
                    index = i;
                    break;
                }
            }

            if (index > -1)
            {
                if (index < PossibleSchemata.Count)
                    value = StringUtils.GetHashCodeInvariant(Directory + "/" + PossibleSchemata[index]);
            }

            return value;
        }

        /// <summary>
        /// Constant picture type for every property.
        /// </summary>
        public override int GetPictureType(string Property)
        {
            return 0;
        }

        /// <summary>
        /// Thumbnails are turned off for every property of a schema.
        /// </summary>
        public override bool ThumbIsDisabled(string property)
        {
            return true;
        }
        #endregion


        #endregion Public Properties

        /// <summary>
        /// Stored key of the original schema. Its setter is internal; outside this assembly it
        /// changes only through OriginalSchema.
        /// </summary>
        public int IDOriginalSchema
        {
            get
            {
                base.CheckAttributes("IDOriginalSchema");

                return _Attributes.IDOriginalSchema;
            }
            internal set
            {
                _Attributes.IDOriginalSchema = base.SetAttrribute(ref _Attributes.IDOriginalSchema, value);
            }
        }

        /// <summary>
        /// The getter resolves the schema from IDOriginalSchema and caches it. The setter stores
        /// value.IDSchema, or Int32.MinValue for null.
        /// </summary>
        public Schema OriginalSchema
        {
            get { return _OriginalSchema = (Schema)GetPropertyValue("OriginalSchema", _OriginalSchema, IDOriginalSchema); }
            set
            {
                _OriginalSchema = (Schema)SetProperty(_OriginalSchema, value, ref _Attributes.IDOriginalSchema, value == null ? Int32.MinValue : value.IDSchema);
            }
        }

        public string InsertedCss
        {
            get
            {
                base.CheckAttributes("InsertedCss");

                return _Attributes.InsertedCss;
            }
            internal set
            {
                _Attributes.InsertedCss = base.SetAttrribute(ref _Attributes.InsertedCss, value);
            }
        }

        /// <summary>
        /// Each semicolon-separated entry of InsertedCss is parsed with XmlFormatter.BoolParse.
        /// When InsertedCss is empty, or parsing throws, the list instead holds one false per
        /// layout: with three layouts it is [false, false, false]. A parsed list is not padded and
        /// can differ in length from LayoutIdentifiers.
        /// </summary>
        public List<Boolean> InsertedCssEnabled
        {
            get
            {
                if (_InsertedCssEnabled == null)
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(InsertedCss))
                        {
                            _InsertedCssEnabled = new List<bool>();
                            bool bResult;
                            string[] flags = SplitBySemiColon(InsertedCss);
                            foreach (string flag in flags)
                            {
                                bResult = XmlFormatter.BoolParse(flag);
                                _InsertedCssEnabled.Add(bResult);
                            }
                        }
                        else
                        {
                            _InsertedCssEnabled = new List<bool>();
                            // A new bool array is all false, so this adds LayoutIdentifiers.Count
                            // false entries.
                            _InsertedCssEnabled.AddRange(new bool[LayoutIdentifiers.Count]);
                        }
                    }
                    catch 
                    {
                        _InsertedCssEnabled = new List<bool>();
                        _InsertedCssEnabled.AddRange(new bool[LayoutIdentifiers.Count]);
                    }
                }

                return _InsertedCssEnabled;
            }
            // A null value is ignored. Otherwise each flag is written with XmlFormatter.Format and
            // joined with ';', the form the getter parses.
            set
            {
                if (value != null)
                {
                    _InsertedCssEnabled = value;

                    StringBuilder stb = new StringBuilder();

                    for (int i = 0; i < _InsertedCssEnabled.Count; i++)
                    {
                        stb.Append(XmlFormatter.Format(_InsertedCssEnabled[i]));
                        if (i < _InsertedCssEnabled.Count - 1) //Dont add semi colon to last element
                            stb.Append(";");
                    }

                    // Goes through the InsertedCss setter so the raw attribute is updated along
                    // with the cache.
                    InsertedCss = stb.ToString();
                }
            }
        }

        /// <summary>
        /// A built-in schema always returns true. Otherwise the layout's position selects a flag.
        /// If the layout is not listed, or its position lies beyond the flags, the result is false.
        /// </summary>
        public bool IsInsertedLayoutCss(Layout l)
        {
            //Predefined returns allways true
            if (base.ISObject.BuiltIn)
                return true;

            int intPos = LayoutIdentifiers.IndexOf(l);
            if (intPos < InsertedCssEnabled.Count && intPos > -1)
            {
                return InsertedCssEnabled[intPos];
            }

            // BuiltIn was found false above, so this returns false.
            return base.ISObject.BuiltIn;
        }

        /// <summary>
        /// With no original set, a schema is loaded by a fixed external ID in nest 1, raising an
        /// error if it is missing, and stored as OriginalSchema. That also writes its key into
        /// IDOriginalSchema. The result is the original's directory plus its file for the layout,
        /// for example "d/a.css", or an empty string when the original does not list that layout.
        /// </summary>
        public String GetOriginalCssFile(Layout l)
        {
            if (OriginalSchema == null)
                OriginalSchema = new Schema(_BusinessCore, "c6fe416f3d7548819df1451cb4f93db8", 1, true);

            int intPos = OriginalSchema.LayoutIdentifiers.IndexOf(l);
            if (intPos < OriginalSchema.PossibleSchemata.Count && intPos > -1)
            {
                return OriginalSchema.Directory + "/" + OriginalSchema.PossibleSchemata[intPos];
            }

            return String.Empty;
        }

        /// <summary>
        /// Picture GUIDs are read from the file table rather than stored on the schema, so this
        /// does nothing.
        /// </summary>
        public override void SetPictureGuid(string Property, string guid)
        {
        }

        /// <summary>
        /// Main's attributes are cleared, the working variant is copied into main, and the schema
        /// is saved; SaveAttrs then stores the loaded variants. Reading WorkingVariant here creates
        /// it from main if it does not exist yet.
        /// </summary>
        public void UseWorkingVariantAsMain()
        {
            MainVariant.SchemaAttributes.ClearItems();
            WorkingVariant.CopyTo(MainVariant);
            Save();
        }

        /// <summary>
        /// Same sequence as UseWorkingVariantAsMain, for the slider pair.
        /// </summary>
        public void UseWorkingSliderAsMain()
        {
            MainSliderVariant.SchemaAttributes.ClearItems();
            WorkingSliderVariant.CopyTo(MainSliderVariant);
            Save();
        }

        /// <summary>
        /// True when the working variant differs from main according to EqualsTo. The first call
        /// may create either variant.
        /// </summary>
        public bool IsChangedWorkingSchemaVariant()
        {
            return !WorkingVariant.EqualsTo(MainVariant);
        }

        /// <summary>
        /// True when the working slider differs from the main slider according to EqualsTo. The
        /// first call may create either variant.
        /// </summary>
        public bool IsChangedWorkingSlider()
        {
            return !WorkingSliderVariant.EqualsTo(MainSliderVariant);
        }
    }

    /// <summary>
    /// Row data for one schema attribute. Int32.MinValue marks a key that is not set, and Usage is
    /// stored as Int16 and cast to SchemaAttributeUsage by SchemaAttribute.
    /// </summary>
    public class SchemaAttributeAttributes : BaseAttributes
    {
        public override int GetPrimaryKey()
        {
            return IDRow;
        }

        public override void SetPrimaryKey(int Value)
        {
            IDRow = Value;
        }

        public int IDRow = Int32.MinValue;
        public int IDSchemaVariant = Int32.MinValue;

        public Int16 Usage = 0;

        public string Name = string.Empty;
        public string Selector = string.Empty;
        public string DefaultValue = string.Empty;
        public string Value = string.Empty;

        public bool IncludeName = false;
        public bool ValueIsMixin = false;
    }

    /// <summary>
    /// One stored value of a schema variant. Each property reads and writes a field of _Attributes,
    /// and the row is tied to its variant through IDSchemaVariant.
    /// </summary>
    public class SchemaAttribute : BaseBusinessObject
    {
        #region BaseObject members
        private SchemaAttributeAttributes _Attributes = new SchemaAttributeAttributes();

        public int IDRow
        {
            get { return _Attributes.IDRow; }
        }

        [ExchangeAttrs(true)]
        public string Name
        {
            get
            {
                base.CheckAttributes("Name");

                return _Attributes.Name;
            }
            set
            {
                _Attributes.Name = base.SetAttrribute(ref _Attributes.Name, value);
            }
        }

        [ExchangeAttrs(true)]
        public string Selector
        {
            get
            {
                base.CheckAttributes("Selector");

                return _Attributes.Selector;
            }
            set
            {
                _Attributes.Selector = base.SetAttrribute(ref _Attributes.Selector, value);
            }
        }

        [ExchangeAttrs(true)]
        public string DefaultValue
        {
            get
            {
                base.CheckAttributes("DefaultValue");

                return _Attributes.DefaultValue;
            }
            set
            {
                _Attributes.DefaultValue = base.SetAttrribute(ref _Attributes.DefaultValue, value);
            }
        }

        [ExchangeAttrs(true)]
        public string Value
        {
            get
            {
                base.CheckAttributes("Value");

                return _Attributes.Value;
            }
            set
            {
                _Attributes.Value = base.SetAttrribute(ref _Attributes.Value, value);
            }
        }

        public bool IncludeName
        {
            get
            {
                base.CheckAttributes();

                return _Attributes.IncludeName;
            }
            set
            {
                _Attributes.IncludeName = base.SetAttrribute(ref _Attributes.IncludeName, value);
            }
        }

        public bool ValueIsMixin
        {
            get
            {
                base.CheckAttributes();

                return _Attributes.ValueIsMixin;
            }
            set
            {
                _Attributes.ValueIsMixin = base.SetAttrribute(ref _Attributes.ValueIsMixin, value);
            }
        }

        public int IDSchemaVariant
        {
            get
            {
                base.CheckAttributes("IDSchemaVariant");

                return _Attributes.IDSchemaVariant;
            }
        }

        [ExchangeAttrs(true)]
        public SchemaAttributeUsage Usage
        {
            get
            {
                base.CheckAttributes("Usage");

                return (SchemaAttributeUsage)_Attributes.Usage;
            }
            set
            {
                _Attributes.Usage = base.SetAttrribute(ref _Attributes.Usage, (Int16)value);
            }
        }

        private SchemaVariant _SchemaVariant = null;
        /// <summary>
        /// The getter resolves the variant from IDSchemaVariant and caches it. The setter stores
        /// value.IDSchemaVariant, or Int32.MinValue for null.
        /// </summary>
        public SchemaVariant SchemaVariant
        {
            get { return _SchemaVariant = (SchemaVariant)GetPropertyValue("SchemaVariant", _SchemaVariant, IDSchemaVariant); }
            set
            {
                _SchemaVariant = (SchemaVariant)SetProperty(_SchemaVariant, value, ref _Attributes.IDSchemaVariant, value == null ? Int32.MinValue : value.IDSchemaVariant);
            }
        }

        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }

        protected override void SaveAttrs(bool CheckVersion)
        {
            base.SaveAttrs(CheckVersion);
        }

        #endregion


        #region Contructors
        public SchemaAttribute(BusinessCore inBusinessCore, int PrimaryKey)
            : base(inBusinessCore, PrimaryKey) { }
        public SchemaAttribute(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property) { }

        internal SchemaAttribute(BusinessCore inBusinessCore)
            : base(inBusinessCore) { }

        /// <summary>
        /// Binds the new row to its owner through SetProperty and also writes the owner's key
        /// straight into the attributes.
        /// </summary>
        internal SchemaAttribute(BusinessCore inBusinessCore, SchemaVariant SchemaVariant)
            : base(inBusinessCore)
        {
            this.SchemaVariant = SchemaVariant;
            _Attributes.IDSchemaVariant = SchemaVariant.IDSchemaVariant;
        }

        // for trait
        public SchemaAttribute(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects) { }
        public SchemaAttribute(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, object[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects) { }
        #endregion
    }

    /// <summary>
    /// Typed indexer over the base collection; each entry is cast to SchemaAttribute.
    /// </summary>
    public class SchemaAttributeCollection : BasicCollection
    {
        public SchemaAttributeCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName) { }

        public SchemaAttributeCollection(BusinessCore inpBussinessCore, string inpName, SchemaVariant Owner)
            : base(inpBussinessCore, inpName, Owner) { }

        public SchemaAttributeCollection(BasicCollection ParentCollection)
            : base(ParentCollection) { }

        public SchemaAttribute this[int index]
        {
            get { return (SchemaAttribute)GetObject(index); }
        }
    }

    /// <summary>
    /// Holds only rows whose Usage is CSSVARIABLE.
    /// </summary>
    public class SchemaCssVariableCollection : SchemaAttributeCollection
    {
        public SchemaCssVariableCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName) { }

        public SchemaCssVariableCollection(BusinessCore inpBussinessCore, string inpName, SchemaVariant Owner)
            : base(inpBussinessCore, inpName, Owner) { }

        public SchemaCssVariableCollection(BasicCollection ParentCollection)
            : base(ParentCollection) { }

        /// <summary>
        /// The same Usage == CSSVARIABLE condition is added to both the query filter and the view
        /// filter, so loading and viewing yield the same rows.
        /// </summary>
        protected override void AddBasicConditions()
        {
            base.AddBasicConditions();

            //only variables
            WhereFilterValue filterValue = ((FilterBindOperator)this.DynamicSql.FilterRoot).AddFilterValue(BusinessCore.Config.GetConstraint("Usage"));
            filterValue.CompareOperator = EnumCompareOperator.Equal;
            filterValue.Value = (Int16)SchemaAttributeUsage.CSSVARIABLE;

            filterValue = ((FilterBindOperator)this.ViewFilter.FilterRoot).AddFilterValue(BusinessCore.Config.GetConstraint("Usage"));
            filterValue.CompareOperator = EnumCompareOperator.Equal;
            filterValue.Value = (Int16)SchemaAttributeUsage.CSSVARIABLE;
        }
        /// <summary>
        /// For exchange, these names are compared case-insensitively: "selector" is given an empty
        /// value and "usage" the value CSSVARIABLE. Every other name goes to the base rule.
        /// </summary>
        protected override bool IsSpecialUniqueIDForExchange(string name, XmlNode node, ref object Value)
        {
            if (name.ToLower() == "selector")
            {
                Value = string.Empty;
                return true;
            }
            else if (name.ToLower() == "usage")
            {
                Value = SchemaAttributeUsage.CSSVARIABLE;
                return true;
            }

            return base.IsSpecialUniqueIDForExchange(name, node, ref Value);
        }
    }
}
