/*
 * Business object for a filter: its flags and its foreign keys for name, description, select
 * condition node and filter group live in a private FilterAttributes. The related objects are
 * loaded on demand by key through GetPropertyValue. Order conditions and profile filters are child
 * collections created on first access, with this filter as owner. Saving writes the select
 * condition node first and copies its key into the filter before the base saves the filter's own
 * fields. The save-state check likewise reports Updated when that node has changes, even if the
 * filter's own fields do not.
 */
using System.Data.SqlClient;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;
namespace Quaretix.InShop.LayoutModule
{
	public class Filter : ISObjectBase {	
		public int FiltrID {get {CheckAttributes("FiltrID"); return _Attributes.FiltrID;}}
		public bool IsFullTimeFilter     
		{
			get {CheckAttributes("IsFullTimeFilter"); return _Attributes.IsFullTimeFilter;}
			set {_Attributes.IsFullTimeFilter = SetAttrribute(ref _Attributes.IsFullTimeFilter, value);}
		}
		public bool IsEnabled     
		{
			get {CheckAttributes("IsEnabled"); return _Attributes.IsEnabled;}
			set {_Attributes.IsEnabled = SetAttrribute(ref _Attributes.IsEnabled, value);}
		}
		public int IDName {get {CheckAttributes("IDName"); return _Attributes.IDName;}}
		public int IDDescription {get {CheckAttributes("IDDescription"); return _Attributes.IDDescription;}}
		public int IDSelectConditionNode {get {CheckAttributes("IDSelectConditonNode"); return _Attributes.IDSelectConditionNode;}}
		public int IDFilterGroup {get {CheckAttributes("IDFilterGroup"); return _Attributes.IDFilterGroup;}}

		private FilterAttributes _Attributes = new FilterAttributes();

		/// <summary>
		/// Goes through the Name getter, which loads the UserText by IDName, and returns that
		/// object's UserTextIdentifier.
		/// </summary>
		public string strName  { get { return Name.UserTextIdentifier; } }
		
		private UserText _Name;
		public UserText Name
		{ 
			// The getter loads the text by IDName and caches it in _Name. The setter writes the
			// new object's IDUserText into IDName, or int.MinValue for null; int.MinValue is also
			// the attributes' default.
			get { return _Name = (UserText) GetPropertyValue("Name", _Name, IDName);}
			set { _Name = (UserText) SetProperty(_Name, value, ref _Attributes.IDName, value != null ? value.IDUserText : int.MinValue);}
		}
		
		private UserText _Description;
		public UserText Description
		{ 
			get { return _Description = (UserText) GetPropertyValue("Description", _Description, IDDescription);}
			set { _Description = (UserText) SetProperty(_Description, value, ref _Attributes.IDDescription, value != null ? value.IDUserText : int.MinValue);}
		}
		
		private LaySelectConditionNode _SelectConditionNode;
		public LaySelectConditionNode SelectConditionNode
		{ 
			get { return _SelectConditionNode = (LaySelectConditionNode) GetPropertyValue("SelectConditionNode", _SelectConditionNode, IDSelectConditionNode);}
			set { _SelectConditionNode = (LaySelectConditionNode) SetProperty(_SelectConditionNode, value, ref _Attributes.IDSelectConditionNode, value != null ? value.IDSelectConditionNode : int.MinValue);}
		}
		
		private FilterGroup _FilterGroup;
		public FilterGroup FilterGroup
		{ 
			get { return _FilterGroup = (FilterGroup) GetPropertyValue("FilterGroup", _FilterGroup, IDFilterGroup);}
			set { _FilterGroup = (FilterGroup) SetProperty(_FilterGroup, value, ref _Attributes.IDFilterGroup, value != null ? value.IDFilterGroup : int.MinValue);}
		}

		
		#region Constructors

		public Filter(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey){}
		public Filter(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing) : base(5012, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing){}
		public Filter(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) {}
		public Filter(BusinessCore inBusinessCore) : base(5012, inBusinessCore){}

		#endregion //Constructors

		#region  Overrriden parts of base

		protected override BaseAttributes Attributes { get { return _Attributes; } }

		public OrderConditionForFilterCollection OrderConditions
		{
			// Created lazily and kept in the field, so repeated reads return the same collection,
			// owned by this filter.
			get { if (_OrderConditions == null) _OrderConditions = new OrderConditionForFilterCollection(_BusinessCore, "OrderConditionForFilterCollection", this); return _OrderConditions;}
		}
		OrderConditionForFilterCollection _OrderConditions;

		public ProfileFilterForFilterCollection ProfileFilters
		{
			get { if (_ProfileFilters == null) _ProfileFilters = new ProfileFilterForFilterCollection(_BusinessCore, "ProfileFilterForFilterCollection", this); return _ProfileFilters;}
		}
		ProfileFilterForFilterCollection _ProfileFilters;

		protected override void SaveAttrs(bool CheckVersion)
		{
			// The node is saved before the filter so that its key, which may be set during that
			// save, can be copied into IDSelectConditionNode before base.SaveAttrs writes the
			// filter's fields.
			if (SelectConditionNode != null)
			{
							SelectConditionNode.Save(CheckVersion);
				_Attributes.IDSelectConditionNode = SetAttrribute(ref _Attributes.IDSelectConditionNode,SelectConditionNode.IDSelectConditionNode);
							}
			base.SaveAttrs(CheckVersion);
		}			
		
		protected override EnumSaveState GetPropertiesState()
		{
			EnumSaveState state = base.GetPropertiesState();
			// Any change recorded for the node raises the state to Updated; otherwise the base
			// state stands. For example, NoChanges from the base plus a changed node gives
			// Updated.
			state = WriteSinglePropertyToSaveInfos(_SelectConditionNode, "SelectConditionNode") == EnumSaveState.NoChanges ? state : EnumSaveState.Updated;
			return state;
		}
		
		#endregion //Overrriden parts of base	
	}
}
