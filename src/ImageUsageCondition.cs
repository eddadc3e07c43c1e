/*
 * Links one image identifier, schema and language to the image to use for them. The attribute
 * record stores the four foreign keys as integers, and each navigation property converts between
 * an ID and its object through the base class. A getter resolves the object from the stored ID and
 * caches it. A setter stores the object and writes its ID, or Int32.MinValue for null, into the
 * matching attribute field. ImageIdentifier builds these conditions when it creates or replaces an
 * image.
 */
using System;

namespace Quaretix.InShop.LayoutModule
{
	#region attribites

	public class ImageUsageAttributes : Quaretix.InShop.MicroCore.BaseAttributes
	{
		/// <summary>
		/// No initialisers, so the IDs start at 0 until loaded or set.
		/// </summary>
		public int IDImageUsageCondition;
		public int IDSchema;
		public int IDLanguage;
		public int IDImageIdentifier;
		public int IDImage;

		public ImageUsageAttributes()
		{}
		
		public override int GetPrimaryKey()
		{
			return IDImageUsageCondition;
		}
		
		public override void SetPrimaryKey(int Value)
		{
			IDImageUsageCondition = Value;
		}
	}

	#endregion

	public class ImageUsageCondition : Quaretix.InShop.BusinessLayer.BaseBusinessObject
	{
		protected override Quaretix.InShop.MicroCore.BaseAttributes Attributes
		{
			get
			{
				return this._Attributes;
			}
		}

		
		private Image _Image;
		private Schema _Schema;
		private Quaretix.InShop.BusinessLayer.Language _Language;
		private ImageIdentifier _ImageIdentifier;
		private ImageUsageAttributes _Attributes = new ImageUsageAttributes();

		#region Constructors

		public ImageUsageCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey)
		{
		}

		
		#region LoadByForeignKeys
		/// <summary>
		/// Loads ImageUsageCondition object using its foreign keys
		/// </summary>
		/// <param name="inBusinessCore"></param>
		/// <param name="IDSchema"></param>
		/// <param name="IDLanguage"></param>
		/// <param name="IDImageIdentifier"></param>
		public ImageUsageCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, int IDSchema, int IDLanguage, int IDImageIdentifier) : base(inBusinessCore)
		{
			// Column names and values pair up by position, so the order here must match the values
			// below: schema, language, identifier.
			string[] fk = new string[]{"intIDSchema","intIDLanguage","intIDImageIdentifier"};
			object[] vals = new object[]{IDSchema,IDLanguage,IDImageIdentifier};
			base.LoadByForeignKeys(fk,vals);
		}
		#endregion

		public ImageUsageCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Quaretix.InShop.MicroCore.ObjectData Data, string Property) : base(inBusinessCore, Data, Property)
		{
		}
		
		public ImageUsageCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore) : base(inBusinessCore)
		{
		}
				
		public ImageUsageCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore,System.Reflection.PropertyInfo[] propertyInfos, Quaretix.InShop.BusinessLayer.BaseBusinessObject[] KeyObjects) : base(inBusinessCore,propertyInfos,KeyObjects)
		{
		}
		
		
		public ImageUsageCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore,System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects) : base(inBusinessCore,propertyInfos,KeyObjects)
		{
		}
		#endregion

		#region Access methods
		public int IDImageUsageCondition
		{
			get
			{
				this.CheckAttributes("IDImageUsageCondition");
				return _Attributes.IDImageUsageCondition;
			}
		}

		public int IDSchema
		{
			get
			{
				this.CheckAttributes("IDSchema");
				return _Attributes.IDSchema;
			}
			set
			{
				_Attributes.IDSchema = SetAttrribute(ref _Attributes.IDSchema, value);
			}
		}

		public int IDLanguage
		{
			get
			{
				this.CheckAttributes("IDLanguage");
				return _Attributes.IDLanguage;
			}
			set
			{
				_Attributes.IDLanguage = SetAttrribute(ref _Attributes.IDLanguage, value);
			}
		}

		public int IDImageIdentifier
		{
			get
			{
				this.CheckAttributes("IDImageIdentifier");
				return _Attributes.IDImageIdentifier;
			}
			set
			{
				_Attributes.IDImageIdentifier = SetAttrribute(ref _Attributes.IDImageIdentifier, value);
			}
		}

		public int IDImage
		{
			get
			{
				this.CheckAttributes("IDImage");
				return _Attributes.IDImage;
			}
			set
			{
				_Attributes.IDImage = SetAttrribute(ref _Attributes.IDImage, value);
			}
		}

		

		public Image Image
		{
			get
			{
				// Stores whatever the base returns in _Image, so the resolved object is reused on
				// later reads.
				return this._Image = (Image) base.GetPropertyValue("Image", this._Image, this.IDImage);
			}
			set
			{
				// Writes value.IDImage into the attribute field by reference; assigning null
				// stores Int32.MinValue there.
				this._Image = (Image) base.SetProperty(this._Image, value, ref this._Attributes.IDImage, value != null ? value.IDImage : System.Int32.MinValue);
			}
		}



		public Schema Schema
		{
			get
			{
				return this._Schema = (Schema) base.GetPropertyValue("Schema", this._Schema, this.IDSchema);
			}
			set
			{
				// Keeps the object and IDSchema together; passing null leaves IDSchema as
				// Int32.MinValue.
				this._Schema = (Schema) base.SetProperty(this._Schema, value, ref this._Attributes.IDSchema, value != null ? value.IDSchema : System.Int32.MinValue);
			}
		}



		public Quaretix.InShop.BusinessLayer.Language Language
		{
			get
			{
				return this._Language = (Quaretix.InShop.BusinessLayer.Language) base.GetPropertyValue("Language", this._Language, this.IDLanguage);
			}
			set
			{
				this._Language = (Quaretix.InShop.BusinessLayer.Language) base.SetProperty(this._Language, value, ref this._Attributes.IDLanguage, value != null ? value.IDLanguage : System.Int32.MinValue);
			}
		}



		public  ImageIdentifier ImageIdentifier
		{
			get
			{
				return this._ImageIdentifier = (ImageIdentifier) base.GetPropertyValue("ImageIdentifier", this._ImageIdentifier, this.IDImageIdentifier);
			}
			set
			{
				// Reading value.IDImageIdentifier goes through that identifier's attribute check
				// before its ID is copied here.
				this._ImageIdentifier = (ImageIdentifier) base.SetProperty(this._ImageIdentifier, value, ref this._Attributes.IDImageIdentifier, value != null ? value.IDImageIdentifier : System.Int32.MinValue);
			}
		}
		#endregion //Methods

	}
}
