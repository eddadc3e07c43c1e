/*
 * Represents one stored value of a configuration parameter for a profile, with separate string,
 * number, date and short logical fields plus a ValueType number. Public getters check the
 * attribute first and then read from a private ConfigParamValueAttributes. IDProfile and
 * IDConfigParam are read-only; they change only through the private Profile and ConfigParam
 * properties, which resolve and assign the related objects by those keys.
 */
using System;
using System.Reflection;
using System.Data.SqlClient;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;
namespace Quaretix.InShop.LayoutModule
{
	public class ConfigParamValue : BaseBusinessObject 
	{	
		public int ValueType     
		{
			get {CheckAttributes("ValueType"); return _Attributes.ValueType;}
			set {_Attributes.ValueType = SetAttrribute(ref _Attributes.ValueType, value);}
		}
		public string StringValue     
		{
			get {CheckAttributes("StringValue"); return _Attributes.StringValue;}
			set {_Attributes.StringValue = SetAttrribute(ref _Attributes.StringValue, value);}
		}
		public double NumberValue     
		{
			get {CheckAttributes("NumberValue"); return _Attributes.NumberValue;}
			set {_Attributes.NumberValue = SetAttrribute(ref _Attributes.NumberValue, value);}
		}
		public DateTime DateValue     
		{
			get {CheckAttributes("DateValue"); return _Attributes.DateValue;}
			set {_Attributes.DateValue = SetAttrribute(ref _Attributes.DateValue, value);}
		}
		public short LogicalValue     
		{
			get {CheckAttributes("LogicalValue"); return _Attributes.LogicalValue;}
			set {_Attributes.LogicalValue = SetAttrribute(ref _Attributes.LogicalValue, value);}
		}
		public int IDProfile     
		{
			get {CheckAttributes("IDProfile"); return _Attributes.IDProfile;}
		}

		public int IDConfigParam     
		{
			get {CheckAttributes("IDConfigParam"); return _Attributes.IDConfigParam;}
		}
		
		/// <summary>
		/// The key this holder returns to the base is IDProfile (see ConfigParamValueAttributes),
		/// so the profile reference also serves as this object's primary key.
		/// </summary>
		private ConfigParamValueAttributes _Attributes = new ConfigParamValueAttributes();
		private Profile _Profile;
		private Profile Profile
		{ 
			// The getter resolves the Profile through GetPropertyValue from the cached field and
			// IDProfile, then caches the result. The setter hands SetProperty the new object's
			// IDProfile, or int.MinValue for null, to write into the key field.
			get { return _Profile = (Profile) GetPropertyValue("Profile", _Profile, IDProfile);}
			set { _Profile = (Profile) SetProperty(_Profile, value, ref _Attributes.IDProfile, value != null ? value.IDProfile : int.MinValue);}
		}

		
		private ConfigParam _ConfigParam;
		private ConfigParam ConfigParam
		{ 
			get { return _ConfigParam = (ConfigParam) GetPropertyValue("ConfigParam", _ConfigParam, IDConfigParam);}
			set { _ConfigParam = (ConfigParam) SetProperty(_ConfigParam, value, ref _Attributes.IDConfigParam, value != null ? value.IDConfigParam : int.MinValue);}
		}

		
		#region Constructors

		public ConfigParamValue(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey){}
		public ConfigParamValue(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) {}
		public ConfigParamValue(BusinessCore inBusinessCore) : base(inBusinessCore){}
		/// <summary>
		/// Builds the object from reflected property infos and key objects, which are passed
		/// unchanged to the base.
		/// </summary>
		public ConfigParamValue(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects) :  base(inBusinessCore, propertyInfos, KeyObjects){}
		#endregion //Constructors

		#region  Overrriden parts of base
		
		protected override BaseAttributes Attributes {get { return _Attributes; }}

		#endregion //Overrriden parts of base

	}
}
