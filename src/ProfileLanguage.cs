/*
 * Links a profile to a language and stores a default flag and a flag image name.
 * ProfileLanguageAttributes holds the row data, with int.MinValue marking each integer key not yet
 * set. ProfileLanguage exposes this data through properties that call CheckAttributes before each
 * read. The foreign keys are read-only here and change only through the Profile and Language
 * setters, which also cache the linked objects. One constructor loads an existing row by its
 * profile and language pair.
 */
using System;
using System.Data.SqlClient;

using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	public class ProfileLanguageAttributes : BaseAttributes
	{
    /// <summary>
    /// RowID acts as the primary key, so getting and setting the key both go through it.
    /// </summary>
    public override int GetPrimaryKey()
    {
      return this.RowID;
    }
    public override void SetPrimaryKey(int Value)
    {
      this.RowID = Value;
    }

    /// <summary>
    /// int.MinValue on this and the other integer fields means no value has been assigned.
    /// </summary>
    public int RowID = int.MinValue ;
    public bool IsDefault = false;
    public int IDProfile = int.MinValue; 
    public int IDLanguage = int.MinValue; 
    public int IDFlagImage = int.MinValue; 
    public string FlagImage = String.Empty;    
	}
	
	public class ProfileLanguage: BaseBusinessObject
	{
		Profile _Profile;
    Language _Language;
    Image _FlagImage;
    private ProfileLanguageAttributes _Attributes = new ProfileLanguageAttributes();

    public ProfileLanguage(BusinessCore inBusinessCore, int PrimaryKey)
      : base(inBusinessCore, PrimaryKey)
		{
		}

    public ProfileLanguage(BusinessCore inBusinessCore, ObjectData Data, string Property)
      : base(inBusinessCore, Data, Property)
		{
		}

    public ProfileLanguage(BusinessCore inBusinessCore)
      : base(inBusinessCore)
		{
		}

    public ProfileLanguage(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
			:base(inBusinessCore, propertyInfos, KeyObjects)
		{
		}

    public ProfileLanguage(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects)
      : base(inBusinessCore, propertyInfos, KeyObjects)
    {
    }

    /// <summary>
    /// Finds the row by its profile and language pair instead of by RowID.
    /// </summary>
    public ProfileLanguage(BusinessCore inBusinessCore, int IDProfile, int IDLanguage)
      : base(inBusinessCore)
    {
      // Names and values pair by position, so both arrays must keep the same order. For example,
      // IDProfile 3 and IDLanguage 5 look up intIDProfile = 3 and intIDLanguage = 5.
      string[] columnNames = { "intIDProfile", "intIDLanguage" };
      object[] values = { IDProfile, IDLanguage };
      LoadByForeignKeys(columnNames, values);
    }

		protected override BaseAttributes Attributes
		{
			get
			{
				return _Attributes;
			}
		}

		public int RowID
		{
			get
			{
				CheckAttributes( "RowID" );
        return _Attributes.RowID;
			}
			set
			{
        _Attributes.RowID = SetAttrribute(ref _Attributes.RowID, value);
			}
		}

    public bool IsDefault
    {
      get
      {
        CheckAttributes("IsDefault");
        return _Attributes.IsDefault;
      }
      set
      {
        _Attributes.IsDefault = SetAttrribute(ref _Attributes.IsDefault, value);
      }
    }

    public string FlagImage
    {
      get
      {
        CheckAttributes("FlagImage");
        return _Attributes.FlagImage;
      }
      set
      {
        _Attributes.FlagImage = SetAttrribute(ref _Attributes.FlagImage, value);
      }
    }

		/// <summary>
		/// No setter: this key is written only by the Profile setter through its ref argument.
		/// </summary>
		public int IDProfile
		{
			get
			{
				CheckAttributes( "IDProfile" );
        return _Attributes.IDProfile;
			}
		}

    public int IDLanguage
    {
      get
      {
        CheckAttributes("IDLanguage");
        return _Attributes.IDLanguage;
      }
    }

    public int IDFlagImage
    {
      get
      {
        CheckAttributes("IDFlagImage");
        return _Attributes.IDFlagImage;
      }
    }

    public Profile Profile
    {
      get { return _Profile = (Profile)GetPropertyValue("Profile", _Profile, this.IDProfile); }
      // Null writes int.MinValue into IDProfile and clears the key; a profile writes its own
      // IDProfile.
      set { _Profile = (Profile)SetProperty(_Profile, value, ref _Attributes.IDProfile, value != null ? value.IDProfile : int.MinValue); }
    }

    public Language Language
    {
      get { return _Language = (Language)GetPropertyValue("Language", _Language, this.IDLanguage); }
      // Same pattern for the language key. FindBylanguage in the collection falls back to this
      // property while IDLanguage is still int.MinValue.
      set { _Language = (Language)SetProperty(_Language, value, ref _Attributes.IDLanguage, value != null ? value.IDLanguage : int.MinValue); }
    }
	}
	  
}
