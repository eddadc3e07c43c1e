/*
 * Holds an image set's name, description, directory and built-in flag in an attribute record, and
 * the ImageSet object reads and writes them through checked accessors. The primary key maps to
 * IDImageSet. The constructors that create a new set or load one by external ID pass the constant
 * 5018 to the base class, while the others load by primary key or from existing object data.
 */
namespace Quaretix.InShop.LayoutModule
{
	#region attributes

	public class ImageSetAttributes : Quaretix.InShop.MicroCore.ISObjectBaseAttributes
	{
		public int IDImageSet;
		public string Name;
		public string Description;
		public string Directory;
		public bool BuiltIn;

		public ImageSetAttributes()
		{}
		
		/// <summary>
		/// Lets the base class read and write the key without knowing its field name.
		/// </summary>
		public override int GetPrimaryKey()
		{
			return IDImageSet;
		}
		
		public override void SetPrimaryKey(int Value)
		{
			IDImageSet = Value;
		}
	}
	#endregion


	public class ImageSet : Quaretix.InShop.BusinessLayer.ISObjectBase
	{
		protected override Quaretix.InShop.MicroCore.BaseAttributes Attributes
		{
			get
			{
				return this._Attributes;
			}
		}

		
		private ImageCollection _Images;
		private ImageSetAttributes _Attributes = new ImageSetAttributes();

		#region constructors

		public ImageSet(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey)
		{
		}

		/// <summary>
		/// Forwards the external ID, nest ID and missing-object flag to the base, together with the
		/// same constant used by the constructor that creates a new set.
		/// </summary>
		public ImageSet(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing) : base(5018, inBusinessCore,  inExternalID,  NestID, InvokeErrorOnMissing)
		{
		}

		public ImageSet(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Quaretix.InShop.MicroCore.ObjectData Data, string Property) : base(inBusinessCore, Data, Property)
		{
		}
		
		public ImageSet(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore) : base(5018, inBusinessCore)
		{
		}
		
		
		#endregion
		#region Access methods

		/// <summary>
		/// Read-only here; the key changes only through SetPrimaryKey on the attribute record.
		/// </summary>
		public int IDImageSet
		{
			get
			{
				this.CheckAttributes("IDImageSet");
				return _Attributes.IDImageSet;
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



		public string Directory
		{
			get
			{
				this.CheckAttributes("Directory");
				return _Attributes.Directory;
			}
			set
			{
				_Attributes.Directory = SetAttrribute(ref _Attributes.Directory, value);
			}
		}



		public bool BuiltIn
		{
			get
			{
				this.CheckAttributes("BuiltIn");
				return _Attributes.BuiltIn;
			}
			set
			{
				_Attributes.BuiltIn = SetAttrribute(ref _Attributes.BuiltIn, value);
			}
		}

		#endregion //Methods


		
	}
}
