/*
 * Defines a tag as a business object with a name, description, priority and group, plus a lazily
 * loaded collection of named tag properties that hold its values. A tag can be loaded by name: a
 * cache maps the name to a primary key, and on a miss the record is read through the MicroCore
 * layout module, after which both the key and the data are cached. The value helpers find a
 * property by name without regard to case, then read, convert or write its value, optionally per
 * language and active profile. Saving the tag also saves the property collection, but only when it
 * was loaded.
 */
namespace Quaretix.InShop.LayoutModule {
	#region Using declarations

    using System;
	using System.Reflection;
	using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.BusinessLayer.BusinessConfig;
    using Quaretix.InShop.BusinessLayer.DynSql;
    using Quaretix.InShop.Misc.General;
	using Quaretix.InShop.MicroCore;
	#endregion

    /// <summary>
    /// Attribute record for Tag with IDTag as its primary key; the integer fields start at
    /// Int32.MinValue, the same value the setters use for a missing related object.
    /// </summary>
    public class TagAttributes : BaseAttributes {

		public override int GetPrimaryKey() {
			return IDTag;
		}

		public override void SetPrimaryKey(int Value) {
			IDTag = Value;
		}

		////////////////////// BEGIN Attributes ///////////////////////

		public int IDTag = Int32.MinValue;

		public string Name = string.Empty;

		public string Description = string.Empty;

		public int IDTagGroups = Int32.MinValue;

		public int Priority = Int32.MinValue;

		////////////////////// END Attributes /////////////////////////

	}//--------------------- END TagAttributes -----------------------

    public class Tag : BaseBusinessObject
	{
        private TagGroups _TagGroups;
        /// <summary>
        /// Stays null until the TagProperties property is first read, which SaveAttrs relies on to
        /// skip saving an untouched collection.
        /// </summary>
        private TagPropertiesCollection _TagProperties;
		/// <summary>
		/// Holds the property most recently made by CreateTagProperty.
		/// </summary>
		private TagProperties _TagProperty;

		TagAttributes _Attributes= new TagAttributes();

        #region Constructors

        public Tag(BusinessCore inBusinessCore, Int32 PrimaryKey)
			:base(inBusinessCore, PrimaryKey)
		{
		}
		
		public Tag(BusinessCore inBusinessCore, ObjectData Data, string Property)
			: base(inBusinessCore, Data, Property)
		{
		}
		
		public Tag(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
			: base(inBusinessCore, propertyInfos, KeyObjects)
		{
		}
		
		public Tag(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, object[] KeyObjects)
			: base(inBusinessCore, propertyInfos, KeyObjects)
		{
		}
		
		public Tag(BusinessCore inBusinessCore)
			: base(inBusinessCore)
		{
		}

		/// <summary>
		/// No base constructor with arguments is used here, so _BusinessCore must be assigned
		/// before LoadByTagName, which needs it for the cache and the data layer.
		/// </summary>
		public Tag(BusinessCore inBusinessCore, string TagName)
		{
			this._BusinessCore = inBusinessCore;
			LoadByTagName(TagName);
		}
		#endregion

		protected override BaseAttributes Attributes {
			get {
				return _Attributes;
			}
		}

		/// <summary>
		/// Base attributes are saved first and the tag properties afterwards, and the properties
		/// only when the collection has been loaded.
		/// </summary>
		protected override void SaveAttrs(bool CheckVersion) {
			base.SaveAttrs(CheckVersion);
			if (_TagProperties != null)
				_TagProperties.SaveCollection(CheckVersion);
		}

		protected void LoadByTagName(string TagName) {
			// Int32.MinValue means the name was not found in the cache or the cache held something
			// other than an int.
			int primaryKey = this.LoadPrimaryKeyForTagNameFromCache(TagName);
			if (primaryKey == Int32.MinValue) {
				BaseData bd = AssignDataToMicroCore();

				MicroCore.LayoutModule layout = new MicroCore.LayoutModule(this._BusinessCore.MicroCore);
				// The procedure registered under "TagName" supplies both the SQL name for the read
				// and the table mapping applied after it succeeds.
				SimpleProcedure simpleProcedure = GetProcedure("TagName");
				RESULT_STATE result = layout.ReadTagByName(TagName, ref bd, simpleProcedure.SqlName);
				if (result == RESULT_STATE.OK) {
					bd.Data.Tables = simpleProcedure.MappedTables;
					this._Prefix = GetDataPrefix(bd);
					// SetPrimaryKey must run before SavePrimaryKeyForTagNameToCache, because that
					// method reads the key back from the attributes.
					SetPrimaryKey(bd.Data);
					this.SavePrimaryKeyForTagNameToCache(TagName);
					SaveDataToCache(bd.Data);
				}
				else {
					// Any result other than OK becomes the exception the business core maps it to,
					// with the requested name added to its Data dictionary.
					Exception ex = _BusinessCore.GetExceptionByResult(result);
					ex.Data.Add("TagName",TagName);
					throw ex;
				}
			}
			else LoadByPrimaryKey(primaryKey);
		}

		/// <summary>
		/// Links the new property to this tag, adds it to the collection (loading the collection if
		/// needed) and keeps it in _TagProperty.
		/// </summary>
		public TagProperties CreateTagProperty() {
			this._TagProperty = new TagProperties(this._BusinessCore);
			this._TagProperty.Tag = this;
			this.TagProperties.Add(_TagProperty);
			return this._TagProperty;
		}

		/// <summary>
		/// With serverVersionAtFirst, a property named "srv_" plus the name wins if it exists; for
		/// "Color" the lookup tries "srv_Color" first and falls back to "Color".
		/// </summary>
		public TagProperties GetTagProperty(string tagPropertyName, bool serverVersionAtFirst) {
			if (serverVersionAtFirst) {
				TagProperties tp = this.GetTagProperty("srv_" + tagPropertyName);
				if (tp != null)
					return tp;
			}
			return this.GetTagProperty(tagPropertyName);
		}

		/// <summary>
		/// Linear, case-insensitive scan that returns the first match or null; reading
		/// TagProperties here loads the collection on first use.
		/// </summary>
		public TagProperties GetTagProperty(string tagPropertyName) {
			TagProperties tp = null;
			for (int i = 0; i < this.TagProperties.Count; i++) {
				if (string.Compare(TagProperties[i].Name, tagPropertyName, true) == 0) {
					tp = TagProperties[i];
					break;
				}
			}
			return tp;
		}

		/// <summary>
		/// Same case-insensitive scan as GetTagProperty, reporting only whether a match exists.
		/// </summary>
		public bool HasProperty(string tagPropertyName) {
			bool result = false;
			for (int i = 0; i < this.TagProperties.Count; i++) {
				if (string.Compare(TagProperties[i].Name, tagPropertyName, true) == 0) {
					result = true;
					break;
				}
			}
			return result;
		}

		protected void SavePrimaryKeyForTagNameToCache(string TagName) {
			// The cache category is built from the runtime type name in upper case, so a subclass
			// keeps its own name-to-key entries, while the tag name is the lookup key.
			string Datatype = this.GetType().ToString().ToUpper();
			Datatype = String.Format("$$__{0}_ByTagName_&_", Datatype);
			// The key is stored with an expiry 20 minutes after the current local time.
			this._BusinessCore.Cache.Add(Datatype, TagName, this.Attributes.GetPrimaryKey(), 0, 0, 0, 0, 0,
				3, DateTime.Now.AddMinutes(20));
		}

		protected int LoadPrimaryKeyForTagNameFromCache(string TagName) {
			string Datatype = GetType().ToString().ToUpper();
			Datatype = String.Format("$$__{0}_ByTagName_&_", Datatype);
			object cachedObject = this._BusinessCore.Cache.Get(Datatype, TagName, 0, 0, 0, 0, 0);
			if ((cachedObject != null) && (cachedObject is int))
				return ((int) cachedObject);
			else
				return int.MinValue;
		}

        #region Properties
		public int IDTag {
			get
			{
				CheckAttributes("IDTag");
				return _Attributes.IDTag;
			}
		}

        /// <summary>
        /// Reports Updated when the tag properties collection has changes, even if the base state
        /// does not; otherwise the base state stands.
        /// </summary>
        protected override EnumSaveState GetPropertiesState()
        {
            EnumSaveState result = base.GetPropertiesState();

            result = (WriteCollectionToSaveInfos(_TagProperties, "TagProperties") == EnumSaveState.NoChanges) ? 
                result : EnumSaveState.Updated;

            return result;
        }

		public int Priority {
			get
			{
				CheckAttributes("Priority");
				return _Attributes.Priority;
			}
			set { _Attributes.Priority = SetAttrribute(ref _Attributes.Priority, value); }
		}

		public string Name {
			get
			{
				CheckAttributes("Name");
				return _Attributes.Name;
			}
			set { _Attributes.Name = SetAttrribute(ref _Attributes.Name, value); }
		}

		public string Description {
			get
			{
				CheckAttributes("Description");
				return _Attributes.Description;
			}
			set { _Attributes.Description = SetAttrribute(ref _Attributes.Description, value); }
		}

		public int IDTagGroups {
			get
			{
				CheckAttributes("IDTagGroups");
				return _Attributes.IDTagGroups;
			}
			set { _Attributes.IDTagGroups = SetAttrribute(ref _Attributes.IDTagGroups, value); }
		}

        public TagGroups TagGroups
        {
            get
            {
                return _TagGroups = (TagGroups)base.GetPropertyValue("TagGroups", _TagGroups, IDTagGroups);
            }
            set
            {
                _TagGroups = (TagGroups)base.SetProperty(_TagGroups, value, ref _Attributes.IDTagGroups, (value != null) ? value.IDTagGroups : Int32.MinValue);
            }
        }

        [ExchangeAttrs(true, "TagItem")]
        public TagPropertiesCollection TagProperties
        {
            get
            {
                if (_TagProperties == null)
                {
                    _TagProperties = new TagPropertiesCollection(_BusinessCore, "TagPropertiesCollection", this);
					// In exchange mode the collection is limited to ExchangeDisabled = 0, except
					// when importing in server mode outside built-import mode while the master
					// exchange mode is Client; only in that case is the filter left off.
					if(_BusinessCore.ForExchange) {
						bool addFilter = false;
						if(_BusinessCore.IsImport && _BusinessCore.ServerMode && !_BusinessCore.BuiltImportMode) 
							addFilter = _BusinessCore.IsMasterExchangeMode(BusinessCore.EnumMasterMode.Client);
						if(!addFilter){
							WhereFilterValue wfValue = ((FilterBindOperator)_TagProperties.DynamicSql.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("ExchangeDisabled"));
							wfValue.Value = 0;
							wfValue.CompareOperator = EnumCompareOperator.Equal;
						}
					}
                }
                return _TagProperties;
            }
        }

		#endregion

        #region Methods

        /// <summary>
        /// Returns null when no property matches; otherwise whatever GetTagPropertyValue yields.
        /// </summary>
        public Object GetTagValue(String property) {
			Object returnValue = null;

			TagProperties tp = GetTagProperty(property);
			
			if (tp != null) {
				return tp.GetTagPropertyValue();
			}

			return returnValue;
		}

        public Object GetTagValue2(String property)
        {
            Object returnValue = null;

            TagProperties tp = GetTagProperty(property);

            if (tp != null)
            {
                return tp.GetTagPropertyValue2();
            }

            return returnValue;
        }

		/// <summary>
		/// Falls back to defValue when the property is missing, its value is null or
		/// Convert.ToInt32 throws; "12" gives 12, while "abc" gives defValue.
		/// </summary>
		public Int32 GetIntTagValue(String property, Int32 defValue)
		{
			TagProperties tp = GetTagProperty(property);
			
			if (tp != null)
			{
				Object val = tp.GetTagPropertyValue();
                
				if(val == null)
					return defValue; 
				try
				{
					return Convert.ToInt32(val);
				}
				catch
				{
					return defValue;
				}
			}

			return defValue;
		}

		/// <summary>
		/// Same fallback rules; Convert.ToBoolean accepts "true" or "False" and numbers (1 gives
		/// true), but the string "1" throws and yields defValue.
		/// </summary>
		public Boolean GetBoolTagValue(String property, Boolean defValue)
		{
			TagProperties tp = GetTagProperty(property);
			
			if (tp != null)
			{
				Object val = tp.GetTagPropertyValue();
				if(val == null)
					return defValue; 
				try
				{
					return Convert.ToBoolean(val);
				}
				catch
				{
					return defValue;
				}
			}

			return defValue;
		}

		/// <summary>
		/// Returns an empty string instead of null when the property or its value is missing.
		/// </summary>
		public String GetStrTagValue(String property)
		{
			TagProperties tp = GetTagProperty(property);
			
			if (tp != null)
			{
				Object val = tp.GetTagPropertyValue();
				if(val == null)
					return String.Empty; 
				try
				{
					return val.ToString();
				}
				catch
				{
					return String.Empty;
				}
			}

			return String.Empty;
		}

        /// <summary>
        /// The value is looked up by language and by the active profile's primary key; returns null
        /// when no property matches.
        /// </summary>
        public Object GetTagLangValue(String property, Int32 IDLanguage) {
            Object returnValue = null;

            TagProperties tp = GetTagProperty(property);

            if (tp != null)
            {
                returnValue = tp.GetTagPropertyLangValue(IDLanguage, this._BusinessCore.ActiveProfile.PrimaryKey);
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the value for the active profile when the property exists; the return value is
        /// null in every case.
        /// </summary>
        public Object SetTagLangValue(String property, Int32 IDLanguage, Object value)
        {
            Object returnValue = null;

            TagProperties tp = GetTagProperty(property);

            if (tp != null)
            {
                tp.SetTagPropertyLangValue(IDLanguage, this._BusinessCore.ActiveProfile.PrimaryKey, value);
            }

            return returnValue;
        }

        public void ResetLangValue(String property, Int32 IDLanguage)
        {
            TagProperties tp = GetTagProperty(property);

            if (tp != null)
            {
                tp.ResetTagPropertyLangValue(IDLanguage, this._BusinessCore.ActiveProfile.PrimaryKey);
            }
          
        }

        /// <summary>
        /// This method and GetTagPropDescription both return the property's Description.
        /// </summary>
        public String GetTagPropLabel(String property) {
			String returnValue = null;

			TagProperties tp = GetTagProperty(property);
			
			if (tp != null) {
				 return tp.Description;
			}

			return returnValue;
		}

        public String GetTagPropDescription(String property)
        {
			String returnValue = null;

			TagProperties tp = GetTagProperty(property);
			
			if (tp != null)
			{
				 return tp.Description;
			}

			return returnValue;
		}

		public Object SetTagValue(String property, Object value) {
			return this.SetTagValue(property, value, false);
		}

		/// <summary>
		/// When createMissingProperty is set and nothing matches, a new property is added whose
		/// Type comes from the value's runtime type, or string for null. The value is then
		/// converted to the property's Type, creating the value holder first if there is none.
		/// Returns null in every case.
		/// </summary>
		public Object SetTagValue(String property, Object value, bool createMissingProperty) {
			Object returnValue = null;

			TagProperties tp = GetTagProperty(property);
			
			if ((tp == null) && createMissingProperty) {
				tp = new TagProperties(_BusinessCore);
				tp.Name = property;
				tp.Tag = this;
				if(value != null)
					tp.Type = value.GetType ();
				else
					tp.Type = typeof(string);
				this.TagProperties.Add(tp);
			}

			if (tp != null) {
				if (tp.TagValue != null)
					tp.TagValue.Value = Quaretix.InShop.Misc.General.StaticFunctions.ConvertToSystemType(value, tp.Type);
				else {
					tp.CreateTagPropertiesValue();
					tp.TagValue.Value = Quaretix.InShop.Misc.General.StaticFunctions.ConvertToSystemType(value, tp.Type);
				}
			}
			return returnValue;
		}
        #region CommonLoadMethods
        /// <summary>
        /// Replaces all language values of the active profile with the dictionary, which maps
        /// language ID to text: listed languages are set and the profile's other values are
        /// removed. With existing languages 1 and 2 and a dictionary holding only 1, language 1 is
        /// updated and 2 is deleted; a null dictionary deletes them all.
        /// </summary>
        public object SetTagValue2( string property, System.Collections.Generic.Dictionary<int,string> value, bool createMissingProperty)
        {
            Object returnValue = null;
            int idProfile = this._BusinessCore.ActiveProfile.PrimaryKey;

            TagProperties tp = GetTagProperty(property);

            if ((tp == null) && createMissingProperty)
            {
                tp = new TagProperties(_BusinessCore);
                tp.Name = property;
                tp.Tag = this;
                if (value != null)
                    tp.Type = value.GetType();
                else
                    tp.Type = typeof(string);
                // A newly created property is marked language dependent and, for a non-null
                // dictionary, takes the dictionary type as its Type.
                tp.LangDependant = true;
                this.TagProperties.Add(tp);
            }

            if (tp != null)
            {
                // Starts as every value belonging to this profile; each language written below is
                // taken out, leaving exactly the values to delete.
                System.Collections.Generic.List<BaseBusinessObject> bos = tp.TagPropertyLangValues.GetItems().FindAll((item)=> ((TagPropertyLangValue)item).IDProfile == idProfile );
                
                if (value != null)
                foreach (int idlanguage in value.Keys) {
                    TagPropertyLangValue tplv = tp.TagPropertyLangValues.GetByProfileAndLanguage(idProfile, idlanguage);
                    if (tplv != null)
                    {
                        bos.Remove(tplv);
                    }
                    tp.SetTagPropertyLangValue(idlanguage, idProfile, value[idlanguage]);
                }
                tp.TagPropertyLangValues.Remove(bos);
            }
            return returnValue;
        }

        #endregion
        #endregion

    }//---------------------- END Tag ------------------------

}//---------------------- END  -------------------
