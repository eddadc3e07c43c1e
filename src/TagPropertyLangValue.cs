/*
 * Maps one row of the TagPropertyLangValue table, a tag property's value for a given profile and
 * language, onto a business object with an extra URL reference field.
 * TagPropertyLangValueAttributes holds the raw fields, and TagPropertyLangValue exposes them,
 * converting the stored text through the linked TagProperties. One constructor loads the row for a
 * tag property, profile and language, or on request starts a new object with those keys when no
 * row exists. UrlReference builds a URLReference on demand from the stored UrlRef and the tag's
 * groups, and writes UrlRef back when assigned.
 */
namespace Quaretix.InShop.LayoutModule 
{	
	using System;
	
	using Quaretix.InShop.BusinessLayer; 	    
	using Quaretix.InShop.BusinessLayer.DataExchangeConfig;
	
	using Quaretix.InShop.MicroCore;
	using Quaretix.InShop.Misc.Exceptions;

	
	/// <summary>Represents object stored in edb table "TagPropertyLangValue".</summary>
	/// <remarks>Table "TagPropertyLangValue" definition is as follow.
	///<code>
	///
	///   CREATE TABLE "TagPropertyLangValue" (
	///	"IDRow"	int NOT NULL IDENTITY,
	///	"IDTagProperties"	int NOT NULL,
	///	"IDLanguage"	int NOT NULL,
	///	"IDProfile"	int NOT NULL,
	///	"Value"	NVarChar(1000),
	///	 PRIMARY KEY ("IDRow"));
	///
	///</code></remarks>
	public class TagPropertyLangValueAttributes : BaseAttributes
	{
		/// <summary>PrimaryKey</summary>
		public override int GetPrimaryKey() { return IDRow; } 

		/// <summary>PrimaryKey</summary>		
		public override void SetPrimaryKey(int Value) { IDRow = Value; }

		/// <summary>
		/// int.MinValue marks an unset key.
		/// </summary>
		public int IDRow = int.MinValue;
		public int IDTagProperties = int.MinValue;
		public int IDLanguage = int.MinValue;
		public int IDProfile = int.MinValue;
		public string Value = string.Empty;
		/// <summary>
		/// Holds the Guid of the linked URLReference, or an empty string for none.
		/// </summary>
		public string UrlRef = string.Empty;

		public TagPropertyLangValueAttributes():base()
		{}
	}
	
	
	public class TagPropertyLangValue : BaseBusinessObject 
	{
		private TagProperties _TagProperties;	
		private Profile _Profile;	
		private Language _Language;

		/// <summary>
		/// Cached URLReference built from UrlRef; the UrlReference property fills it and clears it.
		/// </summary>
		private URLReference _URLReference;
		
		private TagPropertyLangValueAttributes _Attributes = new TagPropertyLangValueAttributes();
	
		/// <param name="PrimaryKey">Set real value (not MinValue). Select row specified by primary key or by foreign key when PrimaryKey is set to MinValue.</param>
		public TagPropertyLangValue(BusinessCore inBusinessCore, int PrimaryKey)
			:base(inBusinessCore, PrimaryKey)
		{}			
		
		public TagPropertyLangValue(BusinessCore inBusinessCore)
			:base(inBusinessCore)
		{}
		
		/// <summary>
		/// Passes false, so a missing row raises EdbItmNotExists instead of producing a new object.
		/// </summary>
		public TagPropertyLangValue(BusinessCore inBusinessCore, int IDTagProperties, int IDProfile, int IDLanguage)
			: this(inBusinessCore, IDTagProperties, IDProfile, IDLanguage, false)
		{}

		public TagPropertyLangValue(BusinessCore inBusinessCore, int IDTagProperties, int IDProfile, int IDLanguage, bool CreateNewIfNotExists)
			:base (inBusinessCore)
		{
			// Looks up the row by these property names, paired with the key values by position.
			string[] PropertyNames = new string[] { "intIDTagProperties", "intIDProfile", "intIDLanguage" };
			object[] KeyObjects = new object[] { IDTagProperties, IDProfile, IDLanguage };
			try
			{
				this.LoadByForeignKeys(PropertyNames, KeyObjects);
			}
			catch (EdbItmNotExists e)
			{
				// When asked to create, fills the three keys directly instead of going through the
				// setters and marks the object New, so it starts as an unsaved row. Otherwise the
				// exception is rethrown, and other exception types are not caught here.
				if(CreateNewIfNotExists)
				{
					this._Attributes.IDLanguage = IDLanguage;
					this._Attributes.IDProfile = IDProfile;
					this._Attributes.IDTagProperties = IDTagProperties;
					this._SaveState = EnumSaveState.New;
				}
				else
					throw e;
			}	
		}			
		
		public TagPropertyLangValue(BusinessCore inBusinessCore, ObjectData Data, string Property)
			:base(inBusinessCore, Data, Property)
		{}
		
		public TagPropertyLangValue(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
			:base(inBusinessCore, propertyInfos, KeyObjects)
		{}
	
		public TagPropertyLangValue(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects)					
			:base(inBusinessCore,propertyInfos, KeyObjects)
		{}
	
		protected override BaseAttributes Attributes
		{
			get	{ return _Attributes; }
		}	

	
		/// <summary>Primary key</summary>	
		public int IDRow 
		{	
			get { CheckAttributes("IDRow"); return _Attributes.IDRow; }
		}		
		
		/// <summary>Foregin key to table 'TagProperties'</summary>	
		public int IDTagProperties
		{	
			get { CheckAttributes("IDTagProperties"); return _Attributes.IDTagProperties; }
			set { _Attributes.IDTagProperties = SetAttrribute(ref _Attributes.IDTagProperties, value); }
		}		
	
		/// <summary>Foregin key to table 'Profile'</summary>	
		public int IDProfile
		{	
			get { CheckAttributes("IDProfile"); return _Attributes.IDProfile; }
			set { _Attributes.IDProfile = SetAttrribute(ref _Attributes.IDProfile, value); }
		}		
	
		/// <summary>Foregin key to table 'Language'</summary>	
		public int IDLanguage
		{	
			get { CheckAttributes("IDLanguage"); return _Attributes.IDLanguage; }
			set { _Attributes.IDLanguage = SetAttrribute(ref _Attributes.IDLanguage, value); }
		}		
			
		/// <summary>Data type: NVarChar; MaxLength: 1000; Default value:</summary>	
		public string strValue
		{	
			get { CheckAttributes("Value"); return _Attributes.Value; }
			set { _Attributes.Value = SetAttrribute(ref _Attributes.Value, value); }
		}

		/// <summary>Data type: string; MaxLength: 150</summary>	
		public string UrlRef
		{	
			get { CheckAttributes("UrlRef"); return _Attributes.UrlRef; }
			set { _Attributes.UrlRef = SetAttrribute(ref _Attributes.UrlRef, value); }
		}
		
		/// <summary>Data type: NVarChar; MaxLength: 1000; Default value:</summary>	
		public object Value
		{	
			// Reads the same column as strValue, converted to a typed value by the linked
			// TagProperties.
			get { CheckAttributes("Value"); return TagProperties.GetOverTypedValue(_Attributes.Value); }
			set
			{
				// Null becomes an empty string; other values go in through ToString.
				string sValue = value != null ? value.ToString() : string.Empty;
				_Attributes.Value = SetAttrribute(ref _Attributes.Value, sValue);
			}
		}
		
		/// <summary>Navigate to object 'TagProperties'</summary>	
		public TagProperties	TagProperties
		{	
			// Unlike the TagPropertiesValues class, this getter does not keep its result in
			// _TagProperties; Profile and Language below behave the same way.
			get { return (TagProperties)GetPropertyValue("TagProperties", _TagProperties, IDTagProperties); }
			set { _TagProperties = (TagProperties)SetProperty(_TagProperties, value, ref _Attributes.IDTagProperties, (value != null ? value.IDTagProperties : int.MinValue)); }
		}
		
		/// <summary>Navigate to object 'Profile'</summary>	
		public Profile	Profile
		{	
			get { return (Profile)GetPropertyValue("Profile", _Profile, IDProfile); }
			set { _Profile = (Profile)SetProperty(_Profile, value, ref _Attributes.IDProfile, (value != null ? value.IDProfile : int.MinValue)); }
		}
		
		/// <summary>Navigate to object 'Language'</summary>	
		public Language	Language
		{	
			get { return (Language)GetPropertyValue("Language", _Language, IDLanguage); }
			set { _Language = (Language)SetProperty(_Language, value, ref _Attributes.IDLanguage, (value != null ? value.IDLanguage : int.MinValue)); }
		}

		public URLReference UrlReference
		{
			get 
			{
				// A cached object is returned first, and assigning UrlRef directly does not clear
				// this cache.
				if (_URLReference != null)
					return _URLReference;
				else if (!string.IsNullOrEmpty(this.UrlRef))
				{
					TagGroups tgs = new TagGroups(this._BusinessCore, "C47FB6FB-5DBD-453D-BAE4-F9ABD8D23D71", 1, true);
					// Built from the tag's groups and the stored UrlRef, then cached, so
					// TagProperties and its Tag must resolve.
					_URLReference = new URLReference(this._BusinessCore, this.TagProperties.Tag.TagGroups, this.UrlRef);
					return _URLReference;
				}
				else
					return null;
			}
			set
			{
				// Null clears both the cache and UrlRef.
				if (value == null)
				{
					this._URLReference = null;
					this.UrlRef = string.Empty;
				}
				else if (value != this._URLReference)
				{
					// A different object replaces the cache and writes its Guid into UrlRef;
					// assigning the cached instance again changes nothing.
					this._URLReference = value;
					this.UrlRef = this._URLReference.Guid;
				}
			}
		}

		/// <summary>
		/// Not held in _Attributes and not set through SetAttrribute, so it lives only on this
		/// instance.
		/// </summary>
		public bool IsDefault { get; set; }

	}
}
