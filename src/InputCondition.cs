/*
 * Stores an input condition: a URL, start and filter conditions, a test value, URL attributes, a
 * guid and the profile it belongs to. The attribute record starts keys at Int32.MinValue and
 * strings as empty, so an unset field reads as empty text instead of null. The InputCondition
 * object exposes these through checked getters and SetAttrribute setters. The profile link is kept
 * as IDProfile plus a cached Profile object resolved on demand.
 */
using System;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	#region attributes

	public class InputConditionAttributes : Quaretix.InShop.MicroCore.BaseAttributes
	{
		/// <summary>
		/// Int32.MinValue marks a key that has not been assigned yet.
		/// </summary>
		public int IDInputCondition = System.Int32.MinValue;
		public string URL = "";
		public string StartConditions = "";
		public string FilterConditions = "";
		public short Test = 0;
		public string URLAtributes = "";
		public int IDProfile = System.Int32.MinValue;
		public string Guid = "";

		public InputConditionAttributes()
		{}
		public override int GetPrimaryKey()
		{
			return IDInputCondition;
		}
		
		public override void SetPrimaryKey(int Value)
		{
			IDInputCondition = Value;
		}
	}

	#endregion

	public class InputCondition : Quaretix.InShop.BusinessLayer.BaseBusinessObject
	{
	
		

		protected override Quaretix.InShop.MicroCore.BaseAttributes Attributes
		{
			get
			{
				return this._Attributes;
			}
		}

		
		private Profile _Profile;
		private InputConditionAttributes _Attributes = new InputConditionAttributes();

		#region Constructors

		public InputCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey)
		{
		}

		public InputCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Quaretix.InShop.MicroCore.ObjectData Data, string Property) : base(inBusinessCore, Data, Property)
		{
		}
		
		public InputCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore) : base(inBusinessCore)
		{
		}
				
		public InputCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore,System.Reflection.PropertyInfo[] propertyInfos, Quaretix.InShop.BusinessLayer.BaseBusinessObject[] KeyObjects) : base(inBusinessCore,propertyInfos,KeyObjects)
		{
		}
		#endregion

		#region Access methods
		public int IDInputCondition
		{
			get
			{
				this.CheckAttributes("IDInputCondition");
				return _Attributes.IDInputCondition;
			}
		}

		public string URL
		{
			get
			{
				this.CheckAttributes("URL");
				return _Attributes.URL;
			}
			set
			{
				_Attributes.URL = SetAttrribute(ref _Attributes.URL, value);
			}
		}

		public string StartConditions
		{
			get
			{
				this.CheckAttributes("StartConditions");
				return _Attributes.StartConditions;
			}
			set
			{
				_Attributes.StartConditions = SetAttrribute(ref _Attributes.StartConditions, value);
			}
		}

		public string FilterConditions
		{
			get
			{
				this.CheckAttributes("FilterConditions");
				return _Attributes.FilterConditions;
			}
			set
			{
				_Attributes.FilterConditions = SetAttrribute(ref _Attributes.FilterConditions, value);
			}
		}

		public short Test
		{
			get
			{
				this.CheckAttributes("Test");
				return _Attributes.Test;
			}
			set
			{
				_Attributes.Test = SetAttrribute(ref _Attributes.Test, value);
			}
		}

		public string URLAtributes
		{
			get
			{
				this.CheckAttributes("URLAtributes");
				return _Attributes.URLAtributes;
			}
			set
			{
				_Attributes.URLAtributes = SetAttrribute(ref _Attributes.URLAtributes, value);
			}
		}

		/// <summary>
		/// Has no setter; IDProfile changes only when the Profile setter writes the profile's ID
		/// into it.
		/// </summary>
		public int IDProfile
		{
			get
			{
				this.CheckAttributes("IDProfile");
				return _Attributes.IDProfile;
			}
		}

		public string Guid
		{
			get
			{
				this.CheckAttributes("Guid");
				return _Attributes.Guid;
			}
			set
			{
				_Attributes.Guid = SetAttrribute(ref _Attributes.Guid, value);
			}
		}

		

		public Profile Profile
		{
			get
			{
				// Resolves the profile from IDProfile and caches it in _Profile for later reads.
				return this._Profile = (Profile) base.GetPropertyValue("Profile", this._Profile, this.IDProfile);
			}
			set
			{
				// Assigning null sets IDProfile to Int32.MinValue, the same value used before any
				// profile is set.
				this._Profile = (Profile) base.SetProperty(this._Profile, value, ref this._Attributes.IDProfile, value != null ? value.IDProfile : System.Int32.MinValue);
			}
		}
		#endregion //Methods
	}
}
