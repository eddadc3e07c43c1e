/*
 * Holds one template set's default value for a tag property, together with the possible values and
 * their display texts, plus two collections: one of tag property values and one of tag properties.
 * Possible values and texts are each stored as one semicolon-joined string in the attributes
 * object. They are parsed lazily into cached lists, and the linked TagProperties converts each
 * stored piece to a typed value. GetValueText pairs the two lists by index to turn a value into
 * its text. TagPropertiesCollection turns its OrderByPriority, Priority and Using settings into
 * ordering and filter entries on its DynamicSql and ViewFilter objects, not on rows it already
 * holds.
 */
namespace Quaretix.InShop.LayoutModule 
{	
	using System;
	using System.Collections.Generic;
	using System.Xml;

	using Quaretix.InShop.BusinessLayer; 	    
	using Quaretix.InShop.BusinessLayer.DynSql;
	using Quaretix.InShop.BusinessLayer.DataExchangeConfig;
	using DynSql = Quaretix.InShop.BusinessLayer.DynSql;
	
	using Quaretix.InShop.MicroCore;
	using Quaretix.InShop.Misc.Exceptions;
	
	/// <summary>Represents object stored in edb table "TagPropertiesDefValueForTemplate".</summary>
	/// <remarks>Table "TagPropertiesDefValueForTemplate" definition is as follow.
	///<code>
	///
	///   CREATE TABLE "TagPropertiesDefValueForTemplate" (
	///	"IDTagPropertiesDefValueForTemplate"	int NOT NULL IDENTITY,
	///	"IDTagProperties"	int NOT NULL,
	///	"DefaultValue"	nvarchar(1000),
	///	"IDTemplateSet"	int NOT NULL);
	///
	///</code></remarks>
	public class TagPropertiesDefValueForTemplate : BaseBusinessObject
	{
		private TagProperties _TagProperties;
		private TemplateSet _TemplateSet;
		/// <summary>
		/// Cached parse of the stored PossibleValues string; null means not yet parsed, and
		/// StrPossibleValues resets it to null so the next read parses again.
		/// </summary>
		private List<object> _PossibleValues;
		/// <summary>
		/// Cached split of the stored PossibleTexts string, kept in the same way as _PossibleValues
		/// and reset by StrPossibleTexts.
		/// </summary>
		private List<string> _PossibleTexts;

		/// <summary>
		/// Raw column values; every property below reads and writes through this one object.
		/// </summary>
		private TagPropertiesDefValueForTemplateAttributes _Attributes = new TagPropertiesDefValueForTemplateAttributes();
	
		/// <param name="PrimaryKey">Set real value (not MinValue). Select row specified by primary key or by foreign key when PrimaryKey is set to MinValue.</param>
		public TagPropertiesDefValueForTemplate(BusinessCore inBusinessCore, int PrimaryKey)
			:base(inBusinessCore, PrimaryKey)
		{}			
		
		public TagPropertiesDefValueForTemplate(BusinessCore inBusinessCore)
			:base(inBusinessCore)
		{}			
		
		/// <summary>
		/// Loads the row by the tag property and template set foreign keys rather than by the
		/// primary key.
		/// </summary>
		public TagPropertiesDefValueForTemplate(BusinessCore inBusinessCore, int IDTagProperties, int IDTemplateSet)
			:base (inBusinessCore)
		{
			// LoadByForeignKeys pairs these property names with the values below by position, so
			// both arrays must keep the same order.
			string[] PropertyNames = new string[] { "IDTagProperties", "IDTemplateSet" };
			object[] KeyObjects = new object[] { IDTagProperties, IDTemplateSet };
			
			this.LoadByForeignKeys(PropertyNames, KeyObjects);
		}			
		
		public TagPropertiesDefValueForTemplate(BusinessCore inBusinessCore, ObjectData Data, string Property)
			:base(inBusinessCore, Data, Property)
		{}
		
		public TagPropertiesDefValueForTemplate(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
			:base(inBusinessCore, propertyInfos, KeyObjects)
		{}
	
		public TagPropertiesDefValueForTemplate(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects)				
			:base(inBusinessCore,propertyInfos, KeyObjects)
		{}
	
		/// <summary>
		/// Hands the base class this object's attributes, through which it reads and writes the
		/// columns.
		/// </summary>
		protected override BaseAttributes Attributes
		{
			get	{ return _Attributes; }
		}	
		
		public override void LoadFromXml(XmlElement element, bool IsBind, ExchConfigItem exchConfigItem)
		{
			// Adds nothing to the base XML loading.
			base.LoadFromXml(element, IsBind, exchConfigItem);
		}
		
		/// <summary>Primary db table key</summary>	
		public int IDTagPropertiesDefValueForTemplate 
		{	
			get { CheckAttributes("IDTagPropertiesDefValueForTemplate"); return _Attributes.IDTagPropertiesDefValueForTemplate; }
		}	
		
		/// <summary>Foregin key to table 'TagProperties'</summary>	
		public int IDTagProperties
		{	
			get { CheckAttributes("IDTagProperties"); return _Attributes.IDTagProperties; }
			set { _Attributes.IDTagProperties = SetAttrribute(ref _Attributes.IDTagProperties, value); }
		}		
	
		/// <summary>Foregin key to table 'TemplateSet'</summary>	
		public int IDTemplateSet
		{	
			get { CheckAttributes("IDTemplateSet"); return _Attributes.IDTemplateSet; }
			set { _Attributes.IDTemplateSet = SetAttrribute(ref _Attributes.IDTemplateSet, value); }
		}		
			
		/// <summary>Data type: Nvarchar; MaxLength: 1000; Default value:</summary>	
		public string strDefaultValue
		{	
			get { CheckAttributes("DefaultValue");  return _Attributes.DefaultValue; }
			set { _Attributes.DefaultValue = SetAttrribute(ref _Attributes.DefaultValue, value); }
		}
		
		/// <summary>Data type: Nvarchar; MaxLength: 1000; Default value:</summary>	
		public object DefaultValue
		{	
			// Same column as strDefaultValue, but the text is converted by the linked
			// TagProperties, so reading it resolves that object through the TagProperties
			// property.
			get { CheckAttributes("DefaultValue");  return TagProperties.GetOverTypedValue(_Attributes.DefaultValue); }
			set
			{
				// Null is stored as an empty string; other values go in through ToString, so 5 is
				// stored as "5".
				string sValue = value != null ? value.ToString() : string.Empty;
				_Attributes.DefaultValue = SetAttrribute(ref _Attributes.DefaultValue, sValue);
			}
		}
		
		/// <summary>Data type: Nvarchar; MaxLength: 10; Default value:false</summary>		
		public bool IsSupported
		{
			get { CheckAttributes("IsSupported"); return _Attributes.IsSupported; }
			set { _Attributes.IsSupported = SetAttrribute(ref _Attributes.IsSupported, value); }
		}	
		
		/// <summary>Lsit of possible values</summary>
		public List<object> PossibleValues
		{
			get
			{	
				// Parses only once; later calls return the cached list as is.
				if (this._PossibleValues == null)	
				{
					// Any exception raised in this block is swallowed, and the getter returns
					// whatever was cached by then: null or a partly filled list.
					try
					{
						CheckAttributes("PossibleValues");
						// An empty or null stored string returns null without caching anything, so
						// each later call checks the string again.
						if (_Attributes.PossibleValues == string.Empty || _Attributes.PossibleValues == null)
							return null;
						_PossibleValues = new List<object>();
						// Each semicolon-separated piece becomes one typed item, so "1;2;3" gives
						// three entries in that order.
						string[] strings = TagProperties.SplitBySemiColon(this._Attributes.PossibleValues);
						
						foreach (string s in strings)
							_PossibleValues.Add(this.TagProperties.GetOverTypedValue(s));
					}
					catch 
					{
					}
				}
				return this._PossibleValues;
			}
			set
			{
				// Assigning null changes nothing; the stored string and the cache are kept.
				if (value == null)
					return;
				// The given list itself becomes the cache, so later edits to it show up in the
				// getter but reach the stored string only when the list is assigned again.
				_PossibleValues= value;
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Joins the items by ToString with ';' between them, so [1, 2, 3] gives "1;2;3"
				// and an empty list stores an empty string.
				for(int i = 0; i < _PossibleValues.Count; i++)
				{
					sb.Append(_PossibleValues[i].ToString());
					if(i < _PossibleValues.Count - 1)
						sb.Append(";");
				}
				_Attributes.PossibleValues = SetAttrribute(ref _Attributes.PossibleValues, sb.ToString());
			}
		}		
		
		/// <summary>Lsit of possible texts</summary>
		public List<string> PossibleTexts
		{
			get
			{	
				if (this._PossibleTexts == null)	
				{
					try
					{
						CheckAttributes("PossibleTexts");
						// As with PossibleValues, an empty or null string yields null and leaves
						// the cache unset.
						if (_Attributes.PossibleTexts == string.Empty || _Attributes.PossibleTexts == null)
							return null;
						_PossibleTexts = new List<string>();
						// Pieces are kept as plain strings, whereas PossibleValues converts each
						// one to a typed value.
						string[] strings = TagProperties.SplitBySemiColon(this._Attributes.PossibleTexts);
						foreach (string s in strings)
							_PossibleTexts.Add(s);
					}
					catch 
					{
					}
				}
				return this._PossibleTexts;
			}
			set
			{
				if (value == null)
					return;
				_PossibleTexts= value;
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Same joining as PossibleValues, so ["Yes", "No"] gives "Yes;No".
				for(int i = 0; i < _PossibleTexts.Count; i++)
				{
					sb.Append(_PossibleTexts[i].ToString());
					if(i < _PossibleTexts.Count - 1)
						sb.Append(";");
				}
				_Attributes.PossibleTexts = SetAttrribute(ref _Attributes.PossibleTexts, sb.ToString());
			}
		}		

		
		
		
		/// <summary>Lsit of possible value.</summary>		
		public string StrPossibleValues
		{
			get { CheckAttributes("PossibleValues"); return _Attributes.PossibleValues; }
			// Clearing the cache makes the next PossibleValues read parse the new string.
			set { _Attributes.PossibleValues = SetAttrribute(ref _Attributes.PossibleValues, value); _PossibleValues = null; }	
		}

		/// <summary>Lsit of possible value.</summary>		
		public string StrPossibleTexts
		{
			get { CheckAttributes("PossibleTexts"); return _Attributes.PossibleTexts; }
			// Clearing the cache makes the next PossibleTexts read split the new string.
			set { _Attributes.PossibleTexts = SetAttrribute(ref _Attributes.PossibleTexts, value); _PossibleTexts = null; }	
		}
		
		
		/// <summary>Navigate to object 'TagProperties'</summary>	
		public TagProperties	TagProperties
		{	
			// Passes the held object and the current key to GetPropertyValue and keeps what it
			// returns in _TagProperties for later calls.
			get { return _TagProperties = (TagProperties)GetPropertyValue("TagProperties", _TagProperties, IDTagProperties); }
			// Also writes the foreign key field: the new object's IDTagProperties, or int.MinValue
			// when null is assigned.
			set { _TagProperties = (TagProperties)SetProperty(_TagProperties, value, ref _Attributes.IDTagProperties, (value != null ? value.IDTagProperties : int.MinValue)); }
		}
		
		/// <summary>Navigate to object 'TemplateSet'</summary>	
		public TemplateSet	TemplateSet
		{	
			get { return _TemplateSet = (TemplateSet)GetPropertyValue("TemplateSet", _TemplateSet, IDTemplateSet); }
			// Same pattern as TagProperties, keeping IDTemplateSet in step with the assigned
			// object.
			set { _TemplateSet = (TemplateSet)SetProperty(_TemplateSet, value, ref _Attributes.IDTemplateSet, (value != null ? value.IDTemplateSet : int.MinValue)); }
		}
		
		/// <summary>
		/// Returns the display text paired with a value, or the value's own text when no pairing
		/// applies.
		/// </summary>
		public string GetValueText(object value)
		{
			// Null always yields an empty string.
			if (value != null)
			{
				// Texts are used only when both lists exist, are non-empty and have equal counts,
				// because they are matched by index.
				if (this.PossibleValues != null && this.PossibleTexts != null 
					&& PossibleTexts.Count > 0 && PossibleValues.Count == PossibleTexts.Count)
				{
					// Compares string forms, so value 2 matches a stored item 2 or "2". With
					// values "1;2" and texts "Yes;No", 2 is at index 1 and yields "No".
					int index = PossibleValues.FindIndex(v => Convert.ToString(v) == value.ToString());
					if (index != -1)
						return this.PossibleTexts[index];
				}
				// No usable pairing or no match falls back to ToString.
				return value.ToString();
			}
			else
				return string.Empty;
		}
		
	}//class TagPropertiesDefValueForTemplate
	
	/// <summary>Business collection of TagPropertiesValues</summary>
	public class TagPropertiesValuesCollection : BasicCollection
	{
		public TagPropertiesValuesCollection(BusinessCore inpBussinessCore, string inpName)		
			: base(inpBussinessCore, inpName)
		{}			
	
		public TagPropertiesValuesCollection(BusinessCore inpBussinessCore, string inpName, TagProperties Owner)
			: base(inpBussinessCore, inpName, Owner)
		{}

		/// <summary>Initialize collection by passed data that has come from SQL command.</summary>
		/// <remarks>Please initialize object DynamicSql (DynSql.DynamicSql) and ViewFilter (DynSql.DynamicSql) before you call this method.
		/// Ussualy you enumerate BasicCollection derived objects by method LBegin() and LNext().</remarks>
		public TagPropertiesValuesCollection(BasicCollection ParentCollection)
			: base(ParentCollection)
		{}
		
		/// <summary>
		/// Casts each stored object to TagPropertiesValues.
		/// </summary>
		public TagPropertiesValues this[int index] 
		{
			get { return (TagPropertiesValues)GetObject(index); }
		}			

		/// <summary>Filters for profile</summary>
		public TagPropertiesValues GetByProfile(Profile profile)
		{
			// Scans every item and keeps the last one whose IDProfile equals the profile's, so
			// among duplicates the later item wins. It returns null when none match, and profile
			// must not be null.
			TagPropertiesValues result = null;
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].IDProfile == profile.IDProfile)
					result = this[i];
			}
			return result;
		}
		
	}
	
	/// <summary>Business collection of TagProperties</summary>
	public class TagPropertiesCollection : BasicCollection
	{
		bool _OrderByPriority = false;
		/// <summary>
		/// int.MinValue in _Priority and _Using means that no filter of that kind is applied.
		/// </summary>
		int _Priority = int.MinValue;
		int _Using = int.MinValue;

		public TagPropertiesCollection(BusinessCore inpBussinessCore, string inpName)		
			: base(inpBussinessCore, inpName)
		{}			
	
		public TagPropertiesCollection(BusinessCore inpBussinessCore, string inpName, Tag Owner)
			: base(inpBussinessCore, inpName, Owner)
		{}

		/// <summary>Initialize collection by passed data that has come from SQL command.</summary>
		/// <remarks>Please initialize object DynamicSql (DynSql.DynamicSql) and ViewFilter (DynSql.DynamicSql) before you call this method.
		/// Ussualy you enumerate BasicCollection derived objects by method LBegin() and LNext().</remarks>
		public TagPropertiesCollection(BasicCollection ParentCollection)
			: base(ParentCollection)
		{}
		
		public TagProperties this[int index] 
		{
			get { return (TagProperties)GetObject(index); }
		}			

		
		public bool OrderByPriority
		{
			get
			{
				return _OrderByPriority;
			}
			set
			{
				// True replaces every existing ordering with the single one built from the
				// configured "Ordering" constraint.
				if (value == true)
				{
					this.DynamicSql.Ordering.Clear();
					this.DynamicSql.Ordering.Add(new DynSql.Ordering(this._BusinessCore.Config.GetConstraint("Ordering")));
				}
				else
				{
					// False removes only the first ordering whose constraint is named "ordering"
					// in any letter case; other orderings stay.
					int ix = -1;
					for (int i = 0; i < this.DynamicSql.Ordering.Count; i++)
					{
						if (this.DynamicSql.Ordering[i].Constraint.Name.ToLower() == "ordering")
						{
							ix = i;
							break;
						}
					}
					if (ix > -1)
						this.DynamicSql.Ordering.RemoveAt(ix);
				}
				_OrderByPriority = value;
			}
		}
		
		/// <summary>Priority to load TagProperties.</summary>
		public int Priority
		{
			  get
			  {
				return _Priority;
			  }

			  set
			  {
				// Only a changed value touches the filters, so setting the same value twice does
				// nothing.
				if (_Priority != value)
				{
					DynSql.WhereFilterValue myFilterValue;

					if (value != int.MinValue)
					{
						// Reuses an existing Equal filter on the "Hidden" constraint or adds one,
						// then sets its value. DynamicSql and ViewFilter get the same edit so that
						// both stay in step.
						if ((myFilterValue = ((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).IsAppliedConstr("Hidden", DynSql.EnumCompareOperator.Equal)) == null)
							myFilterValue = ((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).AddFilterValue(this._BusinessCore.Config.GetConstraint("Hidden"));
						myFilterValue.CompareOperator = DynSql.EnumCompareOperator.Equal;
						myFilterValue.Value = value;

						if ((myFilterValue = ((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).IsAppliedConstr("Hidden", DynSql.EnumCompareOperator.Equal)) == null)
							myFilterValue = ((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).AddFilterValue(this._BusinessCore.Config.GetConstraint("Hidden"));
						myFilterValue.CompareOperator = DynSql.EnumCompareOperator.Equal;
						myFilterValue.Value = value;
					}

					else
					{
						// int.MinValue removes the Equal filter on "Hidden" from both filter trees
						// where present.
						if ((myFilterValue = ((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).IsAppliedConstr("Hidden", DynSql.EnumCompareOperator.Equal)) != null)
							((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).RemoveFilterValue(myFilterValue);

						if ((myFilterValue = ((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).IsAppliedConstr("Hidden", DynSql.EnumCompareOperator.Equal)) != null)
							((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).RemoveFilterValue(myFilterValue);
					}

					// Stored only after the filters are updated, so the getter reports what was
					// applied.
					_Priority = value;
				}
			  }
		}
		
		/// <summary>Property is used on template creation. If it is TRUE, it applies filtr to not add disabled (not used) property to template.</summary>
		public int Using
		{
		  get
		  {
			return _Using;
		  }

		  set
		  {
			// Same pattern as Priority but on the "Using" constraint: a value adds or updates the
			// Equal filter in both DynamicSql and ViewFilter, and int.MinValue removes it.
			if (_Using != value)
			{
				DynSql.WhereFilterValue myFilterValue;

				if (value != int.MinValue) 
				{
					if ((myFilterValue = ((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).IsAppliedConstr("Using", DynSql.EnumCompareOperator.Equal)) == null)
						myFilterValue = ((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).AddFilterValue(this._BusinessCore.Config.GetConstraint("Using"));
					myFilterValue.CompareOperator = DynSql.EnumCompareOperator.Equal;
					myFilterValue.Value = value;

					if ((myFilterValue = ((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).IsAppliedConstr("Using", DynSql.EnumCompareOperator.Equal)) == null)
						myFilterValue = ((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).AddFilterValue(this._BusinessCore.Config.GetConstraint("Using"));
					myFilterValue.CompareOperator = DynSql.EnumCompareOperator.Equal;
					myFilterValue.Value = value;
				}

				else 
				{
					if ((myFilterValue = ((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).IsAppliedConstr("Using", DynSql.EnumCompareOperator.Equal)) != null)
						((DynSql.FilterBindOperator)this.DynamicSql.FilterRoot).RemoveFilterValue(myFilterValue);
		
					if ((myFilterValue = ((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).IsAppliedConstr("Using", DynSql.EnumCompareOperator.Equal)) != null)
						((DynSql.FilterBindOperator)this.ViewFilter.FilterRoot).RemoveFilterValue(myFilterValue);
				}
				_Using = value;
			}
		  }
		}
		
		/// <summary>Finds tag property by its name (case insensitive).</summary>
		public TagProperties FindByName(string name)
		{
			// Compares lower-cased names and returns the first match, or null when none match or
			// the collection is empty.
			for (int i = 0; i < this.Count; i++)
			{
				TagProperties temp = this[i];
				if (temp.Name.ToLower() == name.ToLower())
					return temp;
			}
			return null;
		}
	}
}
