/*
 * Stores a layout language's own ID, external language ID and built-in flag, with keys defaulting
 * to Int32.MinValue. The constructors that create a language or load one by external ID pass the
 * constant 11 to the base class. The profile-language and user-text collections are exposed as
 * plain getters over their fields.
 */
using System;

namespace Quaretix.InShop.LayoutModule
{
	#region attributes

	public class LayLanguageAttributes : Quaretix.InShop.MicroCore.ISObjectBaseAttributes
	{
		public int IDLanguage = System.Int32.MinValue;
		/// <summary>
		/// Defaults to Int32.MinValue like the primary key, marking it as not yet assigned.
		/// </summary>
		public int LanguageExternalID = System.Int32.MinValue;
		public short BuiltIn = 0;

		public LayLanguageAttributes()
		{}
		
		public override int GetPrimaryKey()
		{
			return IDLanguage;
		}
		
		public override void SetPrimaryKey(int Value)
		{
			IDLanguage = Value;
		}
	
	}

	#endregion

	public class LayLanguage : Quaretix.InShop.BusinessLayer.ISObjectBase
	{
		protected override Quaretix.InShop.MicroCore.BaseAttributes Attributes
		{
			get
			{
				return this._Attributes;
			}
		}

		
		private ProfileLanguageCollection _ProfileLanguages;
		
		private UserLanguageTextCollection _UserLanguageTexts;
		private LayLanguageAttributes _Attributes = new LayLanguageAttributes();

		#region Constructors

		public LayLanguage(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey)
		{
		}

		public LayLanguage(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing) : base(11, inBusinessCore,  inExternalID,  NestID, InvokeErrorOnMissing)
		{
		}

		public LayLanguage(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Quaretix.InShop.MicroCore.ObjectData Data, string Property) : base(inBusinessCore, Data, Property)
		{
		}
		
		public LayLanguage(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore) : base(11, inBusinessCore)
		{
		}
		
		#endregion

		#region Access methods
		/// <summary>
		/// Read-only; the key is set only through the attribute record's SetPrimaryKey.
		/// </summary>
		public int IDLanguage
		{
			get
			{
				this.CheckAttributes("IDLanguage");
				return _Attributes.IDLanguage;
			}
		}

		public int LanguageExternalID
		{
			get
			{
				this.CheckAttributes("LanguageExternalID");
				return _Attributes.LanguageExternalID;
			}
			set
			{
				_Attributes.LanguageExternalID = SetAttrribute(ref _Attributes.LanguageExternalID, value);
			}
		}

		public short BuiltIn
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



		public ProfileLanguageCollection ProfileLanguages
		{
			get
			{
				return this._ProfileLanguages;
			}
		}



		public UserLanguageTextCollection UserLanguageTexts
		{
			get
			{
				return this._UserLanguageTexts;
			}
		}

		#endregion //Methods

	
		
	}
}
