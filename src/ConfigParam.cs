/*
 * Wraps one configuration parameter record: its typed properties read and write fields of a
 * private ConfigParamAttributes instance, and the base class reaches that same instance through
 * the overridden Attributes property. Each getter calls CheckAttributes with the property's name
 * before returning the field. Each setter passes the field by reference to SetAttrribute and
 * stores the result back in that field. IDConfigParam has no setter; the key lives in the
 * attributes object.
 */
using System;
using System.Data.SqlClient;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;
namespace Quaretix.InShop.LayoutModule
{
	public class ConfigParam : ISObjectBase 
	{	
		public int IDConfigParam     {get {CheckAttributes("IDConfigParam"); return _Attributes.IDConfigParam;}}
		public string PossibleValues     
		{
			get {CheckAttributes("PossibleValues"); return _Attributes.PossibleValues;}
			// All setters here follow one pattern: the field goes to SetAttrribute by ref, and the
			// returned value is written back to the same field.
			set {_Attributes.PossibleValues = SetAttrribute(ref _Attributes.PossibleValues, value);}
		}
		public int TypeValue     
		{
			get {CheckAttributes("TypeValue"); return _Attributes.TypeValue;}
			set {_Attributes.TypeValue = SetAttrribute(ref _Attributes.TypeValue, value);}
		}
		public string DefaultStringValue     
		{
			get {CheckAttributes("DefaultStringValue"); return _Attributes.DefaultStringValue;}
			set {_Attributes.DefaultStringValue = SetAttrribute(ref _Attributes.DefaultStringValue, value);}
		}
		public double DefaultNumValue     
		{
			get {CheckAttributes("DefaultNumValue"); return _Attributes.DefaultNumValue;}
			set {_Attributes.DefaultNumValue = SetAttrribute(ref _Attributes.DefaultNumValue, value);}
		}
		public short DefaultLogValue     
		{
			get {CheckAttributes("DefaultLogValue"); return _Attributes.DefaultLogValue;}
			set {_Attributes.DefaultLogValue = SetAttrribute(ref _Attributes.DefaultLogValue, value);}
		}
		public DateTime DefaultDateValue     
		{
			get {CheckAttributes("DefaultDateValue"); return _Attributes.DefaultDateValue;}
			set {_Attributes.DefaultDateValue = SetAttrribute(ref _Attributes.DefaultDateValue, value);}
		}
		public int IDConfigParamGroup     
		{
			get {CheckAttributes("IDConfigParamGroup"); return _Attributes.IDConfigParamGroup;}
			set {_Attributes.IDConfigParamGroup = SetAttrribute(ref _Attributes.IDConfigParamGroup, value);}
		}

		
		/// <summary>
		/// Holds every persisted value of this object; it is created with the instance and not
		/// replaced in this class.
		/// </summary>
		private ConfigParamAttributes _Attributes = new ConfigParamAttributes();

		ConfigParamValueCollection _ConfigParamValues; 
		private ConfigParamValueCollection ConfigParamValues
		{ 
			get { return _ConfigParamValues; }
		}
	
		#region Constructors

		/// <summary>
		/// The constructors only forward to the base: by key, by external ID with a nest ID and a
		/// missing-record flag, from ObjectData, or blank. The external-ID and blank forms pass the
		/// number 113 as their first base argument.
		/// </summary>
		public ConfigParam(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey){}
		public ConfigParam(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing) : base(113, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing){}
		public ConfigParam(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) {}
		public ConfigParam(BusinessCore inBusinessCore) : base(113, inBusinessCore){}

		#endregion //Constructors

		#region  Overrriden parts of base
		
		protected override BaseAttributes Attributes {get { return _Attributes; }}

		#endregion //Overrriden parts of base

	}
}
