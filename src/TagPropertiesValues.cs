/*
 * Maps one row of the TagPropertiesValues table, a tag property's value for one profile, onto a
 * business object. TagPropertiesValuesAttributes holds the raw column fields, and
 * TagPropertiesValues reads and writes them through CheckAttributes and SetAttrribute from its
 * base class. Values are kept as text: the Value setter flattens arrays and dates into one string,
 * and the getter turns the text back into a typed value through the linked TagProperties.
 */
namespace Quaretix.InShop.LayoutModule 
{	
	using System;
	using System.Globalization;
	
	using Quaretix.InShop.BusinessLayer; 	    
	using Quaretix.InShop.BusinessLayer.DataExchangeConfig;
	
	using Quaretix.InShop.MicroCore;
	using Quaretix.InShop.Misc.Exceptions;

	
	/// <summary>Represents object stored in edb table "TagPropertiesValues".</summary>
	/// <remarks>Table "TagPropertiesValues" definition is as follow.
	///<code>
	///
	///   CREATE TABLE "TagPropertiesValues" (
	///	"IDTagPropertiesValues"	int NOT NULL,
	///	"IDTagProperties"	int NOT NULL,
	///	"IDProfile"	int NOT NULL,
	///	"Value"	nvarchar(1000),
	///	 PRIMARY KEY ("IDTagPropertiesValues"));
	///
	///</code></remarks>
	public class TagPropertiesValuesAttributes : BaseAttributes
	{
		/// <summary>PrimaryKey</summary>
		public override int GetPrimaryKey() { return IDTagPropertiesValues; } 

		/// <summary>PrimaryKey</summary>		
		public override void SetPrimaryKey(int Value) { IDTagPropertiesValues = Value; }

		/// <summary>
		/// int.MinValue marks an unset key, the same value the navigation setters write when null
		/// is assigned.
		/// </summary>
		public int IDTagPropertiesValues = int.MinValue;
		public int IDTagProperties = int.MinValue;
		public int IDProfile = int.MinValue;
		public string Value = string.Empty;
	
		public TagPropertiesValuesAttributes():base()
		{}	
	}
	
	
	public class TagPropertiesValues : BaseBusinessObject 
	{
		private TagProperties _TagProperties;	
		private Profile _Profile;	
		
		/// <summary>
		/// The single attributes instance that the Attributes override hands to the base class.
		/// </summary>
		private TagPropertiesValuesAttributes _Attributes = new TagPropertiesValuesAttributes();
	
		/// <param name="PrimaryKey">Set real value (not MinValue). Select row specified by primary key or by foreign key when PrimaryKey is set to MinValue.</param>
		public TagPropertiesValues(BusinessCore inBusinessCore, int PrimaryKey)
			:base(inBusinessCore, PrimaryKey)
		{}			
		
		public TagPropertiesValues(BusinessCore inBusinessCore)
			:base(inBusinessCore)
		{}			
		
		/// <summary>
		/// Loads by the tag property and profile foreign keys instead of the primary key; names and
		/// values are paired by position.
		/// </summary>
		public TagPropertiesValues(BusinessCore inBusinessCore, int IDTagProperties, int IDProfile)
			:base (inBusinessCore)
		{
			string[] PropertyNames = new string[] { "IDTagProperties", "IDProfile" };
			object[] KeyObjects = new object[] { IDTagProperties, IDProfile };
			
			this.LoadByForeignKeys(PropertyNames, KeyObjects);
		}			
		
		public TagPropertiesValues(BusinessCore inBusinessCore, ObjectData Data, string Property)
			:base(inBusinessCore, Data, Property)
		{}
		
		public TagPropertiesValues(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
			:base(inBusinessCore, propertyInfos, KeyObjects)
		{}
	
		public TagPropertiesValues(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects)					
			:base(inBusinessCore,propertyInfos, KeyObjects)
		{}
	
		protected override BaseAttributes Attributes
		{
			get	{ return _Attributes; }
		}	
		
		protected override void Delete(bool ForceDelete)
		{
			base.Delete (ForceDelete);		
		}
	
		/// <summary>Primary key</summary>	
		public int IDTagPropertiesValues 
		{	
			get { CheckAttributes("IDTagPropertiesValues"); return _Attributes.IDTagPropertiesValues; }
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
			
		/// <summary>Data type: Nvarchar; MaxLength: 1000; Default value:</summary>	
		public string strValue
		{	
			get { CheckAttributes("Value"); return _Attributes.Value; }
			set { _Attributes.Value = SetAttrribute(ref _Attributes.Value, value); }
		}

		/// <summary>Data type: Nvarchar; MaxLength: 1000; Default value:</summary>	
		public object Value
		{	
			// Resolves the linked TagProperties, loading it if not yet held, to convert the stored
			// text.
			get { CheckAttributes("Value"); return TagProperties.GetOverTypedValue(_Attributes.Value); }
			set
			{
				// Starts empty, so a null value is stored as an empty string.
				string sValue = string.Empty;
				// string[] and object[] are joined with ';', so {"a", "b"} becomes "a;b".
				if(value is string[])
					sValue = string.Join(";", (string[])value);
				else if (value is object[])
				{
					sValue = string.Join(";", (object[])value);
				}
				else if(value is DateTime)
					sValue = ( (DateTime)value ).ToString(new CultureInfo("en-US"));
				else if (value != null)
					sValue = value.ToString();
				
				_Attributes.Value = SetAttrribute(ref _Attributes.Value, sValue);
			}
		}
		
		/// <summary>Navigate to object 'TagProperties'</summary>	
		public TagProperties	TagProperties
		{	
			// Keeps the result of GetPropertyValue in _TagProperties for later calls.
			get { return _TagProperties = (TagProperties)GetPropertyValue("TagProperties", _TagProperties, IDTagProperties); }
			// Also sets IDTagProperties to the object's key, or to int.MinValue when cleared.
			set { _TagProperties = (TagProperties)SetProperty(_TagProperties, value, ref _Attributes.IDTagProperties, (value != null ? value.IDTagProperties : int.MinValue)); }
		}
		
		/// <summary>Navigate to object 'Profile'</summary>	
		public Profile	Profile
		{	
			// Same pattern as TagProperties, keeping IDProfile in step with the assigned object.
			get { return _Profile = (Profile)GetPropertyValue("Profile", _Profile, IDProfile); }
			set { _Profile = (Profile)SetProperty(_Profile, value, ref _Attributes.IDProfile, (value != null ? value.IDProfile : int.MinValue)); }
		}
	}
}
