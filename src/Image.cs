/*
 * Models layout images and the collections that look them up and group them. An Image keeps its
 * stored fields in an ImageAttributes instance and creates its usage conditions lazily. It folds
 * those conditions into its own save, cache and change-state steps after the base object has
 * handled its attributes. The usage-condition collections answer lookups by schema, language and
 * image identifier through linear scans. ImageIdentifierCollection and ImageCollection shape their
 * queries by adding, updating or removing filter values on both the DynamicSql and the ViewFilter
 * roots, so the two filter trees carry the same conditions.
 */
namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.BusinessLayer.DynSql;
    using Quaretix.InShop.MicroCore;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Plain field holder for one image row; int.MinValue and string.Empty serve as the "not set"
    /// values, matching how the Schema setter writes int.MinValue when the schema is cleared.
    /// </summary>
    public class ImageAttributes : ISObjectBaseAttributes
    {
        public int IDImage = int.MinValue;
        public string Path = string.Empty;
        public int Height = int.MinValue;
        public int Width = int.MinValue;
        public string Guid = string.Empty;
        public int IDSchema = int.MinValue;
        /// <summary>
        /// IDImage is the primary key, so both overrides read or write that field directly; until
        /// SetPrimaryKey is called the key reads as int.MinValue.
        /// </summary>
        public override int GetPrimaryKey()
        {
            return IDImage;
        }
        public override void SetPrimaryKey(int Value)
        {
            IDImage = Value;
        }
    }

    /// <summary>
    /// Image business object with a lazily created usage-condition collection and a lazily resolved
    /// Schema reference, which also exposes its picture data through the picture-source overrides.
    /// </summary>
    public class Image : ISObjectBase
    {
        /// <summary>
        /// Stays null until ImageUsages is first read; SaveAttrs and DisableRemovingFromCache test
        /// for null and skip an untouched collection instead of creating it.
        /// </summary>
        private ImageUsageConditionForImageCollection _ImageUsages;	
        /// <summary>
        /// Cached Schema object, passed together with IDSchema to GetPropertyValue each time the
        /// Schema getter runs.
        /// </summary>
        private Schema _Schema;
        private ImageAttributes _Attributes = new ImageAttributes();

        /// <summary>
        /// Konstruktor pro stabilni objekty
        /// </summary>
        /// <param name="inBusinessCore">BusinessCore pro vazbu</param>
        /// <param name="PrimaryKey">PrimaryKey objektu</param>
        public Image(BusinessCore inBusinessCore, int PrimaryKey)
            : base(inBusinessCore, PrimaryKey)
		{
		}

        /// <summary>
        /// Konstruktor pro nestabilni objekty
        /// </summary>
        /// <param name="inBusinessCore">BusinessCore pro vazbu</param>
        /// <param name="inExternalID">ExternalID</param>
        /// <param name="NestID">NestID</param>
        /// <param name="InvokeErrorOnMissing">Ma volat chybu v pripade neuspechu</param>
        public Image(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
            : base(5019, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing)
		{
		}

        /// <summary>
        /// Konstruktor pro nacteni z ObjectData
        /// </summary>
        /// <param name="inBusinessCore">BusinessCore pro vazbu</param>
        /// <param name="Data">ObjectData o objektu</param>
        /// <param name="Property">Nazev property na objektu Par</param>
        public Image(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        { 
        }

        /// <summary>
        /// Konstruktor noveho objektu
        /// </summary>
        /// <param name="inBusinessCore">BusinessCore pro vazbu</param>
        public Image(BusinessCore inBusinessCore)
            : base(5019, inBusinessCore)
		{ 
		}


        /// <summary>
        /// Hands the base class this same instance, so the typed accessors below and the base logic
        /// work on the same field values.
        /// </summary>
        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }

       

        /// <summary>
        /// Saves the image's own attributes first, then its usage conditions with the same
        /// CheckVersion flag.
        /// </summary>
        protected override void SaveAttrs(bool CheckVersion)
        {
            base.SaveAttrs(CheckVersion);
            // Null when ImageUsages was never read on this instance, in which case no collection
            // save is issued.
            if (_ImageUsages != null)
                _ImageUsages.SaveCollection(CheckVersion);
        }

        /// <summary>
        /// Extends the cache pin to the usage-condition collection once it exists; the
        /// onlyInternals flag goes only to the base call.
        /// </summary>
        public override void DisableRemovingFromCache(bool onlyInternals)
        {
            base.DisableRemovingFromCache(onlyInternals);
            if (_ImageUsages != null)
                _ImageUsages.DisableRemovingFromCache();
        }

        /// <summary>
        /// Starts from the base state and raises it to Updated when WriteCollectionToSaveInfos
        /// reports anything other than NoChanges for the usages; for example, a base NoChanges plus
        /// a changed collection gives Updated, while an unchanged collection leaves the base result
        /// as it was.
        /// </summary>
        protected override EnumSaveState GetPropertiesState()
        {
            EnumSaveState Res = base.GetPropertiesState();
            // The lazy field is passed as it stands, so a collection that was never read is handed
            // over as null.
            Res = (WriteCollectionToSaveInfos(_ImageUsages, "ImageUsages") == EnumSaveState.NoChanges ? Res : EnumSaveState.Updated);
            return Res;
        }

        #region Pruzkumnici

        /// <summary>
        /// Each getter calls CheckAttributes with its own property name before reading the field.
        /// </summary>
        public int IDImage
        {
            get
            {
                CheckAttributes("IDImage");
                return _Attributes.IDImage;
            }
        }
			
        public int Height
        {
            get
            {
                CheckAttributes("Height");
                return _Attributes.Height;
            }
            set
            {
                // SetAttrribute receives the field by reference, and its return value is written
                // back to the same field; Width, Path, Guid and IDSchema follow the same pattern.
                _Attributes.Height = SetAttrribute(ref this._Attributes.Height, value);
            }
        }
			
        public int Width
        {
            get
            {
                CheckAttributes("Width");
                return _Attributes.Width;
            }
            set
            {
                _Attributes.Width = SetAttrribute(ref this._Attributes.Width, value);
            }
        }
			
        public string Path
        {
            get
            {
                CheckAttributes("Path");
                return _Attributes.Path;
            }
            set
            {
                _Attributes.Path = SetAttrribute(ref this._Attributes.Path, value);
            }
        }
			
        /// <summary>
        /// Guid also serves as the picture identifier: GetPictureGuid returns it, and both
        /// SetPictureGuid forms write it through this setter.
        /// </summary>
        public string Guid
        {
            get
            {
                CheckAttributes("Guid");
                return _Attributes.Guid;
            }
            set
            {
                _Attributes.Guid = SetAttrribute(ref this._Attributes.Guid, value);
            }
        }
			
        /// <summary>
        /// The Schema setter writes this same field by reference, and the Schema getter passes this
        /// value to GetPropertyValue, so the key and the reference share one stored value.
        /// </summary>
        public int IDSchema
        {
            get
            {
                CheckAttributes("IDSchema");
                return _Attributes.IDSchema;
            }
            set
            {
                _Attributes.IDSchema = SetAttrribute(ref this._Attributes.IDSchema, value);
            }
        }

        #endregion

		#region Kolekce

        /// <summary>
        /// Created on first read with this image as its owner; the same instance is then reused by
        /// save, cache and state handling.
        /// </summary>
        [ExchangeAttrs(true, "Image")]
        public ImageUsageConditionForImageCollection ImageUsages
        {
            get
            {
                if (_ImageUsages == null)
                    _ImageUsages = new ImageUsageConditionForImageCollection(_BusinessCore, "ImageUsageConditionForIdentifierCollection", this);
                return _ImageUsages;
            }
        }

		#endregion

		#region Reference

		public Schema Schema
		{
            get
            {
                // Stores whatever GetPropertyValue returns back into _Schema, so later reads start
                // from that cached object.
                return _Schema = (Schema)GetPropertyValue("Schema", _Schema, IDSchema);
            }
			// Passes the new schema's IDSchema, or int.MinValue when cleared with null, so
			// SetProperty can update the key in _Attributes by reference.
			set { _Schema = (Schema)SetProperty(_Schema, value, ref this._Attributes.IDSchema, value != null ? value.IDSchema : int.MinValue); }
		}

		#endregion

        #region IPictureSource members

        /// <summary>
        /// The Property argument is ignored; an image has one picture and always reports its stored
        /// Guid.
        /// </summary>
        public override string GetPictureGuid(string Property)
        {
            return this.Guid;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously with the same value as GetPictureGuid.
        /// </summary>
        public override async Task<string> GetPictureGuidAsync(string Property)
        {
            return this.Guid;
        }

        /// <summary>
        /// Builds a one-element array describing this image; the source argument is not consulted.
        /// </summary>
        public override PictureInfo[] GetPictureInfos(EnumPictureInfoSource? source)
        {
            PictureInfo[] Res = new PictureInfo[1];
            Res[0] = new PictureInfo();
            Res[0].Path = this.Path;
            Res[0].PictureID = this.Guid;
            Res[0].Property = "Images";
            // The path ends with the schema's Directory, so a Directory of "Dark" gives
            // "Layout\Schemata\Dark"; with no schema it ends at "Layout\Schemata\". Schema is read
            // twice here, each read going through its getter.
            Res[0].ObjectDef = "Layout\\Schemata\\" + (Schema != null ? Schema.Directory : string.Empty);
            // ExternalID and IDISObjectType are taken from the base ISObject.
            Res[0].ExternalID = ISObject.ExternalID;
            Res[0].IDISObjectType = ISObject.IDISObjectType;
            return Res;
        }

        /// <summary>
        /// Level, sub-level and type are fixed values returned for every Property argument.
        /// </summary>
        public override int GetPictureLevel(string Property)
        {
            return 3;
        }

        public override int GetPictureSubLevel(string Property)
        {
            return 0;
        }

        public override int GetPictureType(string Property)
        {
            return 0;
        }

        /// <summary>
        /// Writes through the Guid setter, so the change goes through SetAttrribute like any other
        /// edit; Property is ignored.
        /// </summary>
        public override void SetPictureGuid(string Property,string guid)
        {
            Guid = guid;
        }

        /// <summary>
        /// Nastaví guid pro konkretní property.
        /// </summary>
        /// <param name="Property">Požadovaná property</param>
        /// <param name="guid">Nový guid</param>
        public override async Task SetPictureGuidAsync(string Property, string guid)
        {
            Guid = guid;
        }

        /// <summary>
        /// Thumbnails are never disabled for images.
        /// </summary>
        public override bool ThumbIsDisabled(string property)
        {
            return false;
        }

        #endregion
        #region Instance

        /// <summary>
        /// Returns the first usage condition whose schema, language and image identifier IDs all
        /// match, or null when none does; all three arguments are dereferenced, so none may be
        /// null, and the first ImageUsages access creates the collection if needed.
        /// </summary>
        internal ImageUsageCondition FindImageUsage(ImageIdentifier imageIdentifier, Schema schema, Language language)
        {
            for (int i = 0; i < ImageUsages.Count; i++)
            {
                ImageUsageCondition imageUsage = ImageUsages[i];
                if ((imageUsage.IDSchema == schema.IDSchema) 
                &&  (imageUsage.IDLanguage == language.IDLanguage)
                &&  (imageUsage.IDImageIdentifier == imageIdentifier.IDImageIdentifier))
                    return imageUsage;
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Image identifier collection whose priority ordering and Priority filter can be switched on
    /// and off by editing its DynamicSql and, for Priority, its ViewFilter.
    /// </summary>
    public class ImageIdentifierCollection : BasicCollection
    {
        /// <summary>
        /// Mirrors the last value set through OrderByPriority; the getter returns it without
        /// inspecting DynamicSql.
        /// </summary>
        private bool _OrderByPriority = false;
        /// <summary>
        /// int.MinValue means no Priority filter is applied.
        /// </summary>
        private int _Priority = int.MinValue;


        public ImageIdentifierCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }

        /// <summary>
        /// Hides the base indexer with one typed as ImageIdentifier; the cast throws
        /// InvalidCastException if an element is of another type.
        /// </summary>
        public new ImageIdentifier this[int index]
        {
            get { return (ImageIdentifier)GetObject(index); }
        }

        public ImageIdentifierCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }

        public bool OrderByPriority
        {
            get
            {
                return _OrderByPriority;
            }
            set
            {
                // Turning ordering on discards every existing ordering and leaves only the
                // configured "Ordering" constraint; turning it off removes that one entry but does
                // not restore any ordering cleared earlier.
                if (value)
                {
                    DynamicSql.Ordering.Clear();
                    DynamicSql.Ordering.Add(new Ordering(_BusinessCore.Config.GetConstraint("Ordering")));
                }
                else
                {
                    // Finds the first ordering whose constraint name equals "ordering" once
                    // lower-cased; Index stays -1 when there is none, and then nothing is removed.
                    int Index = -1;
                    for (int i = 0; i < DynamicSql.Ordering.Count; i++)
                    {
                        if (DynamicSql.Ordering[i].Constraint.Name.ToLower() == "ordering")
                        {
                            Index = i;
                            break;
                        }
                    }
                    if (Index > -1)
                        DynamicSql.Ordering.RemoveAt(Index);
                }
                _OrderByPriority = value;
            }
        }

        /// <summary>
        /// A value other than int.MinValue adds an Equal "Priority" filter to both DynamicSql and
        /// ViewFilter or updates the existing one; int.MinValue removes both. For example, setting
        /// 2 then 5 adds one filter with value 2 and changes it to 5, and setting int.MinValue
        /// afterwards removes it.
        /// </summary>
        public int Priority
        {
            get { return _Priority; }
            set
            {
                // Assigning the current value returns before either filter tree is touched.
                if (_Priority == value)
                    return;
                WhereFilterValue wfv;
                if (value != int.MinValue)
                {
                    // Reuses an existing Equal "Priority" filter when present, so each root holds
                    // one such filter; a new one is added only when none is found.
                    wfv = ((FilterBindOperator)DynamicSql.FilterRoot).IsAppliedConstr("Priority", EnumCompareOperator.Equal);
                    if (wfv == null)
                        wfv = ((FilterBindOperator)DynamicSql.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("Priority"));
                    wfv.CompareOperator = EnumCompareOperator.Equal;
                    wfv.Value = value;

                    // ViewFilter receives the same constraint, operator and value as DynamicSql.
                    wfv = ((FilterBindOperator)ViewFilter.FilterRoot).IsAppliedConstr("Priority", EnumCompareOperator.Equal);
                    if (wfv == null)
                        wfv = ((FilterBindOperator)ViewFilter.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("Priority"));
                    wfv.CompareOperator = EnumCompareOperator.Equal;
                    wfv.Value = value;
                }

                else
                {
                    // A root without an Equal "Priority" filter is left unchanged.
                    wfv = ((FilterBindOperator)DynamicSql.FilterRoot).IsAppliedConstr("Priority", EnumCompareOperator.Equal);
                    if (wfv != null)
                        ((FilterBindOperator)DynamicSql.FilterRoot).RemoveFilterValue(wfv);

                    wfv = ((FilterBindOperator)ViewFilter.FilterRoot).IsAppliedConstr("Priority", EnumCompareOperator.Equal);
                    if (wfv != null)
                        ((FilterBindOperator)ViewFilter.FilterRoot).RemoveFilterValue(wfv);
                }
                // Stored only after both filter trees are updated, so an exception in the filter
                // code leaves _Priority at its old value.
                _Priority = value;
            }
        }

    }

    public class ImageIdentifierForSchemaCollection : ImageIdentifierCollection
    {
        public ImageIdentifierForSchemaCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner)
            : base(inpBussinessCore, inpName, Owner)
        { 
        }

    }

    /// <summary>
    /// Base for the usage-condition collections; the owner-specific constructors are protected and
    /// reached through the subclasses bound to an ImageIdentifier, Image or Schema.
    /// </summary>
    public class ImageUsageConditionCollection : BasicCollection
    {
        public ImageUsageConditionCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        { 
        }

        protected ImageUsageConditionCollection(BusinessCore inpBussinessCore, string inpName, ImageIdentifier Owner)
            : base(inpBussinessCore, inpName, Owner)
        { 
        }

        protected ImageUsageConditionCollection(BusinessCore inpBussinessCore, string inpName, Image Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }

        protected ImageUsageConditionCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }

        public ImageUsageCondition this[int index]
        {
            get { return (ImageUsageCondition)GetObject(index); }
        }

        /// <summary>
        /// Matches by IDImageUsageCondition rather than by reference and removes only the first
        /// match; a null argument or an ID not in the collection does nothing.
        /// </summary>
        public void Remove(ImageUsageCondition imageusage)
        {
            if (imageusage != null)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (imageusage.IDImageUsageCondition == this[i].IDImageUsageCondition)
                    {
                        Remove(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Pro zvolenou kombinaci skin a jazyk vrac obrazek
        /// </summary>
        public Image GetImageBySchemaAndLang(Schema schema, Language language)
        {
            // Returns the Image of the first entry matching both schema and language, or null;
            // both arguments are dereferenced, so neither may be null.
            Image Res = null;
            for (int i = 0;i<Count;i++)
            {
                if (this[i].IDSchema == schema.IDSchema && this[i].IDLanguage == language.IDLanguage)
                {
                    Res = this[i].Image;
                    break;
                }
            }
            return Res;
        }
        /// <summary>
        /// Pro zvolenou kombinaci skin a jazyk vrac obrazek
        /// </summary>
        public Image GetImageBySchemaAndLang(int idschema, int idlanguage)
        {
            // Same first-match scan on raw IDs, usable without loaded Schema or Language objects.
            Image Res = null;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].IDSchema == idschema && this[i].IDLanguage == idlanguage)
                {
                    Res = this[i].Image;
                    break;
                }
            }
            return Res;
        }
        /// <summary>
        /// Pro zvolenou kombinaci skin ,jazyk a ID skupiny obrazku  
        /// </summary>
        public ImageUsageCondition GetUsageBySchemaAndLangAndImgIdent(int idschema, int idlanguage, int imgIdent)
        {
            // Unlike the Image lookups, the loop has no break, so when several entries match, the
            // last one is returned.
            ImageUsageCondition Res = null;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].IDSchema == idschema && this[i].IDLanguage == idlanguage && this[i].IDImageIdentifier == imgIdent)
                    Res = this[i];
            }
            return Res;

        }
        /// <summary>
        /// Pro zvolenou kombinaci skin a jazyk vraci podminku pouziti
        /// </summary>
        public ImageUsageCondition GetUsageBySchemaAndLang(Schema schema, Language language)
        {

            // Also scans to the end and returns the last entry matching schema and language, or
            // null; the image identifier is not compared.
            ImageUsageCondition Res = null;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].IDSchema == schema.IDSchema && this[i].IDLanguage == language.IDLanguage)
                    Res = this[i];
            }
            return Res;
        }
    }

    public class ImageUsageConditionForIdentifierCollection : ImageUsageConditionCollection
    {
        public ImageUsageConditionForIdentifierCollection(BusinessCore inpBussinessCore, string inpName, ImageIdentifier Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }

    }

    public class ImageUsageConditionNotForIdentifierCollection : ImageUsageConditionCollection
    {
        public ImageUsageConditionNotForIdentifierCollection(BusinessCore inpBussinessCore, string inpName, ImageIdentifier Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }
    }

    public class ImageUsageConditionForImageCollection : ImageUsageConditionCollection 
    {

        public ImageUsageConditionForImageCollection(BusinessCore inpBussinessCore, string inpName, Image Owner)
            : base(inpBussinessCore, inpName, Owner)
        {
        }
    }

    public class ImageUsageConditionForSchemaCollection : ImageUsageConditionCollection
    {

        public ImageUsageConditionForSchemaCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner)
            : base(inpBussinessCore, inpName, Owner)
        { 
        }
    }

    /// <summary>
    /// Image collection that, in exchange mode, selects only images whose ExchangeDisabled value is
    /// 0.
    /// </summary>
    public class ImageCollection : BasicCollection
    {

        public ImageCollection()
        {
        }

        public ImageCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
            
        }

        public ImageCollection(BusinessCore inpBussinessCore, string inpName, Schema Owner)
            : base(inpBussinessCore, inpName, Owner)
		{ 
		}

        protected ImageCollection(BusinessCore inpBussinessCore, string inpName, ImageIdentifier Owner)
            : base(inpBussinessCore, inpName, Owner)
		{ 
		}

        public Image this[int index]
        {
            get { return (Image)GetObject(index); }
        }

        /// <summary>
        /// Matches by IDImage and removes only the first match; null or an ID not present leaves
        /// the collection unchanged.
        /// </summary>
        public void Remove(Image image)
        {
            if (image != null)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (image.IDImage == this[i].IDImage)
                    {
                        Remove(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Base conditions are added first, then the exchange filter on top of them.
        /// </summary>
        protected override void AddBasicConditions()
        {
            base.AddBasicConditions();

            // Applies only when the business core runs in exchange mode; otherwise the base
            // conditions stand alone.
            if (_BusinessCore.ForExchange)
            {
                // Requires ExchangeDisabled equal to 0 in the SQL filter; the same condition
                // follows on ViewFilter so both filter trees carry it.
                WhereFilterValue wfv = ((FilterBindOperator)_DynamicSql.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("ExchangeDisabled"));
                wfv.CompareOperator = EnumCompareOperator.Equal;
                wfv.Value = 0;

                wfv = ((FilterBindOperator)ViewFilter.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("ExchangeDisabled"));
                wfv.CompareOperator = EnumCompareOperator.Equal;
                wfv.Value = 0;
            }
        }

    }

    public class ImageForIdentifierCollection : ImageCollection
    {
        public ImageForIdentifierCollection(BusinessCore inpBussinessCore, string inpName, ImageIdentifier Owner)
            : base(inpBussinessCore, inpName, Owner)
        { 
        }

    }
}
