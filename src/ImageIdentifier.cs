/*
 * Resolves which image to show for a named identifier under the active skin's schema and the
 * active or default language. Loading by name goes through a per-type cache of primary keys before
 * it reads the database. SelectedImage and DefaultImage are resolved lazily, either from data
 * already loaded under this object's property path or from the identifier's usage conditions.
 * CreateImage, UpdateImage and DeleteImage edit the usage condition for the active schema,
 * language and this identifier, and they keep AllImages and the cached selection in step. Only
 * UpdateImage and DeleteImage save anything, and they save only the image that loses its link.
 */
using System;
namespace Quaretix.InShop.LayoutModule
{
	public class ImageIdentifier : Quaretix.InShop.BusinessLayer.BaseBusinessObject
	{
		/// <summary>
		/// Set by LogStartAction and read by LogFinishAction, so the two must be called in that
		/// order on the same instance for the finish to match its start.
		/// </summary>
		private Quaretix.InShop.Misc.Logging.LogObject logObject;
		private Guid lastMessageID;
		protected override Quaretix.InShop.MicroCore.BaseAttributes Attributes
		{
			get
			{
				return this._Attributes;
			}
		}

		
		/// <summary>
		/// Created on first access by AllImages and then reused, so every change to the list goes
		/// to the same collection instance.
		/// </summary>
		private ImageForIdentifierCollection _AllImages;
		
		private ImageUsageConditionForIdentifierCollection _ImageUsages;
		private ImageIdentifierAttributes _Attributes = new ImageIdentifierAttributes();

		public ImageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey)
		{
		}

		public ImageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Quaretix.InShop.MicroCore.ObjectData Data, string Property) : base(inBusinessCore, Data, Property)
		{
		}
		
		public ImageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore) : base(inBusinessCore)
		{
		}
				
		public ImageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore,System.Reflection.PropertyInfo[] propertyInfos, Quaretix.InShop.BusinessLayer.BaseBusinessObject[] KeyObjects) : base(inBusinessCore,propertyInfos,KeyObjects)
		{
		}
		
		/// <summary>
		/// Assigns the business core directly instead of chaining to a base constructor that takes
		/// it, then loads by name, so construction throws if the name is unknown.
		/// </summary>
		public ImageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, string ImageIdentName)
		{
			this._BusinessCore = inBusinessCore;
			this.LoadByImageIdentName(ImageIdentName);
		}

		
		/// <summary>
		/// Written by both the lazy getter and the setter; the setter does not touch
		/// SelectedImageLoaded.
		/// </summary>
		private Image _SelectedImage = null;
		private Image _DefaultImage = null;
		/// <summary>
		/// Keeps a lookup that found no image from running again: once the getter has run, a null
		/// _SelectedImage stays null until the setter assigns one.
		/// </summary>
		private bool SelectedImageLoaded = false;
		#region Attributes methods
		protected override void SaveAttrs(bool CheckVersion)
		{
			base.SaveAttrs(CheckVersion);
		}
		#endregion

		#region methods

		/// <summary>
		/// Uses the schema of the active skin, which must be a Skin for the cast to succeed.
		/// </summary>
		public void CreateImage()
		{
			Schema schema = ((Skin)_BusinessCore.ActiveSkin).Schema;
			this.CreateImage(schema);
		}
		
		/// <summary>
		/// Builds a new image and one usage condition that ties it to this identifier, the active
		/// language and the given schema, then registers the condition on the image and the image
		/// in AllImages; nothing is saved here.
		/// </summary>
		public void CreateImage(Schema schema)
		{
			// Replaces the current selection without detaching the usage condition of the image
			// that was selected before.
			this.SelectedImage = new Image(this._BusinessCore);

			ImageUsageCondition iuc = new ImageUsageCondition(_BusinessCore);
			iuc.Image = this.SelectedImage;
			iuc.ImageIdentifier = this;
			iuc.Language = this._BusinessCore.ActiveLanguage;
			iuc.Schema = schema;
			
			this.SelectedImage.ImageUsages.Add(iuc);
			this.AllImages.Add(this.SelectedImage);
			// An image that already has a schema keeps it; only a schema-less image takes the one
			// passed in.
			if (this.SelectedImage.Schema == null)
				this.SelectedImage.Schema = schema;
		}

		public void UpdateImage(Image newImage)
		{
			// Reading SelectedImage here may run the lazy lookup first, so the image that gets
			// unlinked is the one the getter resolves.
			if (this.SelectedImage != null)
			{
				ImageUsageCondition iuc = this.SelectedImage.ImageUsages.GetUsageBySchemaAndLangAndImgIdent(((Skin)_BusinessCore.ActiveSkin).IDSchema, this._BusinessCore.ActiveLanguage.IDLanguage, this.IDImageIdentifier);
				if (iuc != null)
				{
					this.SelectedImage.ImageUsages.Remove(iuc);
					// The old image is saved at once so it loses its link to this identifier,
					// while the new link made below waits for a later save.
					this.SelectedImage.Save();
				}
			}


			ImageUsageCondition newIuc = new ImageUsageCondition(_BusinessCore);
			newIuc.ImageIdentifier = this;
			newIuc.Language = this._BusinessCore.ActiveLanguage;
			newIuc.Schema = ((Skin)_BusinessCore.ActiveSkin).Schema;
			newIuc.Image = newImage;

			newImage.ImageUsages.Add(newIuc);
			// Swaps the old selection for the new image in AllImages, so the collection reflects
			// the replacement before the selection changes.
			this.AllImages.Remove(this.SelectedImage);
			this.AllImages.Add(newImage);
			this.SelectedImage = newImage;
		}

		/// <summary>
		/// Detaches the current image from this identifier for the active schema and language and
		/// saves that image; the image object itself is kept, only its usage condition goes.
		/// </summary>
		public void DeleteImage()
		{
			if (this.SelectedImage != null)
			{
				ImageUsageCondition iuc = this.SelectedImage.ImageUsages.GetUsageBySchemaAndLangAndImgIdent(((Skin)_BusinessCore.ActiveSkin).IDSchema, this._BusinessCore.ActiveLanguage.IDLanguage, this.IDImageIdentifier);
				if (iuc != null)
				{
					this.SelectedImage.ImageUsages.Remove(iuc);
					this.SelectedImage.PrepareForUpdate();
					this.SelectedImage.Save();
				}
			}
			// The getter call at the top already set SelectedImageLoaded, so after this the getter
			// returns null without looking the image up again.
			this.SelectedImage = null;
		}
		#endregion //methods
		#region protected metods
		/// <summary>
		/// The cache gives three cases: -1 means the name was already found missing and throws at
		/// once, int.MinValue means no entry and triggers a database read, and any other value is a
		/// primary key to load. For example, a cached 42 loads key 42, and a first miss on an
		/// unknown name stores -1.
		/// </summary>
		protected void LoadByImageIdentName(string ImageIdentName)
		{
			LogStartAction(this.GetType().Name, ImageIdentName, "");

			int PK = LoadPrimaryKeyForImageIdentNameFromCache(ImageIdentName);
			if (PK == -1) throw this._BusinessCore.GetExceptionByResult(Quaretix.InShop.MicroCore.RESULT_STATE.OBJECT_NOT_FOUND);

			Quaretix.InShop.MicroCore.RESULT_STATE resultState;
			if (PK == int.MinValue)
			{
				Quaretix.InShop.MicroCore.BaseData data = this.AssignDataToMicroCore();
				Quaretix.InShop.MicroCore.LayoutModule lm = new Quaretix.InShop.MicroCore.LayoutModule(this._BusinessCore.MicroCore);
				
				Quaretix.InShop.BusinessLayer.BusinessConfig.SimpleProcedure proc = base.GetProcedure("ImageIdentName");
				
				resultState = lm.ReadImageIdentByName(ImageIdentName, ref data, proc.SqlName);
				if (resultState == Quaretix.InShop.MicroCore.RESULT_STATE.OK)
				{
					// The tables are mapped from the procedure configuration before the prefix and
					// primary key are read from the data.
					data.Data.Tables = proc.MappedTables;
				
					this._Prefix = Quaretix.InShop.BusinessLayer.BaseBusinessObject.GetDataPrefix(data);
					// Must come before the cache write below, because that overload takes the key
					// from the attributes this call fills in.
					base.SetPrimaryKey(data.Data);
					SavePrimaryKeyForImageIdentNameToCache(ImageIdentName);
					this.SaveDataToCache(data.Data);
				}
				else
				{
					if (resultState == Quaretix.InShop.MicroCore.RESULT_STATE.OBJECT_NOT_FOUND)
					{
						// Caches the miss as -1 so later lookups of the same name throw without
						// going back to the database until the entry expires.
						SavePrimaryKeyForImageIdentNameToCache(ImageIdentName, -1);
					}
					throw this._BusinessCore.GetExceptionByResult(resultState);
				}
			}
			else
			{
				base.LoadByPrimaryKey(PK);
			}
			LogFinishAction();

		}
		
		protected void SavePrimaryKeyForImageIdentNameToCache(string ImageIdentName, int id)
		{
			// The cache region is named after the runtime type, upper-cased, so derived types keep
			// separate entries; the identifier name is the item key, and each entry expires 20
			// minutes after it is written.
			string key = this.GetType().ToString().ToUpper();
			key = string.Format("$$__{0}_ByImageIdentName_&_", key);
			this._BusinessCore.Cache.Add(key, ImageIdentName, id,
										 0, 0, 0, 0, 0,
										 Quaretix.InShop.CacheManager.Common.CacheItemPriority.Default,
										 DateTime.Now.AddMinutes(20));
		}
		
		protected void SavePrimaryKeyForImageIdentNameToCache(string ImageIdentName)
		{
			this.SavePrimaryKeyForImageIdentNameToCache(ImageIdentName, this.Attributes.GetPrimaryKey());
		}
		
		/// <summary>
		/// Returns int.MinValue when nothing usable is cached, either no entry or a value that is
		/// not an int; a stored -1 comes back unchanged as the not-found marker.
		/// </summary>
		protected int LoadPrimaryKeyForImageIdentNameFromCache(string ImageIdentName)
		{
			string key = this.GetType().ToString().ToUpper();
			key = string.Format("$$__{0}_ByImageIdentName_&_", key);
			object cached = this._BusinessCore.Cache.Get(key, ImageIdentName,
									   0, 0, 0, 0, 0);
			if (cached != null && cached is int)
				return (int)cached;
			return int.MinValue;
		}

		/// <summary>
		/// Logs only when the core has a log module, and keeps the returned message ID for
		/// LogFinishAction.
		/// </summary>
		private void LogStartAction(string message, string parameters, string sqlquery) {
			logObject = _BusinessCore.LogModule;
			if (logObject != null)
				lastMessageID = logObject.StartAction(new Quaretix.InShop.Misc.Logging.SQLActionLogRequest(Quaretix.InShop.Misc.Logging.LogFileIdentifier.BusinessLayer,
					8, sqlquery, string.Empty, string.Empty, message, parameters));
		}

		private void LogFinishAction() {
			if (logObject != null)
				logObject.FinishAction(lastMessageID);
		}
		
		#endregion //protected
		#region Access methods

		public int IDImageIdentifier
		{
			get
			{
				this.CheckAttributes("IDImageIdentifier");
				return _Attributes.IDImageIdentifier;
			}
		}



		public string Name
		{
			get
			{
				this.CheckAttributes("Name");
				return _Attributes.Name;
			}
			set
			{
				// SetAttrribute receives the field by reference and its result is assigned back to
				// that field.
				_Attributes.Name = SetAttrribute(ref _Attributes.Name, value);
			}
		}



		public string Description
		{
			get
			{
				this.CheckAttributes("Description");
				return _Attributes.Description;
			}
			set
			{
				_Attributes.Description = SetAttrribute(ref _Attributes.Description, value);
			}
		}



		public int Priority
		{
			get
			{
				this.CheckAttributes("Priority");
				return _Attributes.Priority;
			}
			set
			{
				_Attributes.Priority = SetAttrribute(ref _Attributes.Priority, value);
			}
		}



		/// <summary>
		/// Created on first access with this identifier as owner; SelectedImage and DefaultImage
		/// search it when no preloaded data exists.
		/// </summary>
		public ImageUsageConditionForIdentifierCollection ImageUsages
		{
			get
			{
				if (this._ImageUsages == null)
					this._ImageUsages = new ImageUsageConditionForIdentifierCollection(this._BusinessCore, "ImageUsageConditionForIdentifierCollection", this);
				return this._ImageUsages;
			}
		}



		public ImageForIdentifierCollection AllImages
		{
			get
			{
				if (this._AllImages == null)
					this._AllImages = new ImageForIdentifierCollection(this._BusinessCore, "ImageForIdentifierCollection", this);
				return this._AllImages;
			}
		}

		/// <summary>
		/// Runs the lookup at most once while no image is set; a value assigned through the setter
		/// is returned as it is.
		/// </summary>
		public Image SelectedImage {
			get { 
				if (_SelectedImage == null && !SelectedImageLoaded) {
					SetSelectedImage(this._BusinessCore.ActiveLanguage);
					this.SelectedImageLoaded = true;
				}
				return _SelectedImage;
			}
			set { _SelectedImage = value; }
		}

		/// <summary>
		/// Looks first for image data preloaded under this object's property path, e.g.
		/// "Identifier.SelectedImage" when the path is "Identifier", or "SelectedImage" when it is
		/// empty. Without such data it queries the usage conditions for the active schema and
		/// active language, and not-inserted or not-existing errors give null. It throws when no
		/// active language is set.
		/// </summary>
		private void SetSelectedImage(Quaretix.InShop.BusinessLayer.Language language)
		{
			if (this._BusinessCore.ActiveLanguage != null)
			{
				if (this._SelectedImage == null)
				{
					string propertyName = this.GetThisPropertyName();
					propertyName = (propertyName == string.Empty) ? "SelectedImage" : propertyName + ".SelectedImage";
					if ( this.IsExistsPropertyObjectData( propertyName ) )
					{
						if (Quaretix.InShop.BusinessLayer.BaseBusinessObject.BusinessObjectIsNotNull(this._ObjectData, typeof(Image), this._BusinessCore, propertyName))
							this._SelectedImage = new Image(this._BusinessCore, this._ObjectData, propertyName);
						else
							this._SelectedImage = null;
					}
					else
					{
						try
						{
							this._SelectedImage = this.ImageUsages.GetImageBySchemaAndLang(((Skin)_BusinessCore.ActiveSkin).Schema, this._BusinessCore.ActiveLanguage);
						}
						catch ( Quaretix.InShop.Misc.Exceptions.EObjectNotInserted ) 
						{
							this._SelectedImage = null;
						}
						catch ( Quaretix.InShop.Misc.Exceptions.EdbItmNotExists ) 
						{
							this._SelectedImage = null;
						}
					}
				}
			}
			else
			{
				throw new Quaretix.InShop.Misc.Exceptions.EActiveLanguageNotSet();
			}
		}

		/// <summary>
		/// Has no loaded flag, so when the lookup gives null it runs again on every read.
		/// </summary>
		public Image DefaultImage {
			get { 
				if (_DefaultImage == null)
					SetDefaultImage(this._BusinessCore.GetDefaultLanguage());
				return _DefaultImage;
			}
		}

		/// <summary>
		/// Mirrors SetSelectedImage for the default language and the "DefaultImage" path, and
		/// throws EActiveLanguageNotSet when the core has no default language.
		/// </summary>
		private void SetDefaultImage(Quaretix.InShop.BusinessLayer.Language language)
		{
			if (this._BusinessCore.GetDefaultLanguage() != null)
			{
				if (this._DefaultImage == null)
				{
					string propertyName = this.GetThisPropertyName();
					propertyName = (propertyName == string.Empty) ? "DefaultImage" : propertyName + ".DefaultImage";
					if ( this.IsExistsPropertyObjectData( propertyName ) )
					{
						if (Quaretix.InShop.BusinessLayer.BaseBusinessObject.BusinessObjectIsNotNull(this._ObjectData, typeof(Image), this._BusinessCore, propertyName))
							this._DefaultImage = new Image(this._BusinessCore, this._ObjectData, propertyName);
						else
							this._DefaultImage = null;
					}
					else
					{
						try
						{
							this._DefaultImage = this.ImageUsages.GetImageBySchemaAndLang(((Skin)_BusinessCore.ActiveSkin).Schema, this._BusinessCore.GetDefaultLanguage());
						}
						catch ( Quaretix.InShop.Misc.Exceptions.EObjectNotInserted ) 
						{
							this._DefaultImage = null;
						}
						catch ( Quaretix.InShop.Misc.Exceptions.EdbItmNotExists ) 
						{
							this._DefaultImage = null;
						}
					}
				}
			}
			else
			{
				throw new Quaretix.InShop.Misc.Exceptions.EActiveLanguageNotSet();
			}
		}

		#endregion //Methods
		#region Internal Methods

		/// <summary>
		/// Scans the usage conditions in order and returns the first image whose path equals
		/// fileName ignoring case and whose schema is null. For example, "Logo.GIF" matches a
		/// schema-less "logo.gif", but not one that has a schema. Returns null when nothing
		/// matches.
		/// </summary>
		internal Image FindUnassignedImage(string fileName)
		{
			for (int i = 0; i < this.ImageUsages.Count; i++)
			{
				ImageUsageCondition puc = this.ImageUsages[i];
				if (puc.Image.Path.ToLower() == fileName.ToLower() && puc.Image.Schema == null)
				{
					return puc.Image;
				}
			}
			return null;
		
		}

		#endregion //Internal Methods
	}
}
