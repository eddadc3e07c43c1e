/*
 * Models one variant of a schema: a name, a usage stored as a short and cast to
 * SchemaVariantUsage, a key to its Schema, and three lazily created child collections. The helper
 * methods treat SchemaAttributes as the main store, finding entries by usage, name and selector,
 * adding entries, reading typed values, and comparing or copying variants. GetCssDefinitions and
 * GetCssVariables build fresh, manually filled collections from SchemaAttributes by usage. Saving
 * writes the variant's own fields first, then each child collection that has been created.
 */
using System;
using System.Reflection;
using System.Data.SqlClient;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;
namespace Quaretix.InShop.LayoutModule
{
	public class SchemaVariant : BaseBusinessObject 
	{	
		private SchemaVariantAttributes _Attributes = new SchemaVariantAttributes();

		private Schema _Schema = null;
		#region Properties
		public int IDSchemaVariant     
		{
			get {return _Attributes.IDSchemaVariant;}
		}
		[ExchangeAttrs(true)]
		public string Name     
		{
			get {CheckAttributes("Name"); return _Attributes.Name; }
			set {_Attributes.Name = SetAttrribute(ref _Attributes.Name, value);}
		}
		[ExchangeAttrs(true)]
		public SchemaVariantUsage Usage     
		{
			get {CheckAttributes("Usage"); return (SchemaVariantUsage) _Attributes.Usage; }		

			set {_Attributes.Usage = SetAttrribute(ref _Attributes.Usage, (short)value);}
		}
		#endregion

		#region Foreign properties
		public int IDSchema     
		{
			get {CheckAttributes("IDSchema"); return _Attributes.IDSchema;}
		}
		public Schema Schema
		{ 
			get { return _Schema = (Schema) GetPropertyValue("Schema", _Schema, IDSchema); }
			set { _Schema = (Schema) SetProperty(_Schema, value, ref _Attributes.IDSchema, value != null ? value.IDSchema : int.MinValue); }
		}
		#endregion
		
		#region Constructors

		public SchemaVariant(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey){}
		public SchemaVariant(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) {}

		internal SchemaVariant(BusinessCore inBusinessCore) : base(inBusinessCore) {}

		public SchemaVariant(BusinessCore inBusinessCore, Schema Schema) : base(inBusinessCore) 
		{
			// Sets the reference through the property and also writes the key field directly;
			// Schema.IDSchema is read, so the Schema passed in must not be null.
			this.Schema = Schema;
			this._Attributes.IDSchema = Schema.IDSchema;
		}

		public SchemaVariant(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects) :  base(inBusinessCore, propertyInfos, KeyObjects){}
		public SchemaVariant(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects) :  base(inBusinessCore, propertyInfos, KeyObjects){}
		#endregion //Constructors

		#region  Overrriden parts of base
		
		protected override BaseAttributes Attributes {get { return _Attributes; }}

		[ExchangeAttrs(true, "SchemaVariant")]
		public SchemaAttributeCollection SchemaAttributes
		{ 
			// Each child collection is created on first read with this variant as owner and then
			// reused. Until then its field stays null, and SaveAttrs and DisableRemovingFromCache
			// skip it.
			get { if (_SchemaAttributes == null) _SchemaAttributes = new SchemaAttributeCollection(_BusinessCore, "SchemaAttributes", this); return _SchemaAttributes; }
		}


		[ExchangeAttrs(true, "SchemaVariant")]
		public SchemaCssVariableCollection CssVariables
		{ 
			get { if (_CssVariables == null) _CssVariables = new SchemaCssVariableCollection(_BusinessCore, "CssVariables", this); return _CssVariables; }
		}

		[ExchangeAttrs(true, "SchemaVariant")]
		public SchemaCssDefinitionCollection CssDefinitions
		{ 
			get { if (_CssDefinitions == null) _CssDefinitions = new SchemaCssDefinitionCollection(_BusinessCore, "CssDefinitions", this); return _CssDefinitions; }
		}

		protected override void SaveAttrs(bool CheckVersion)
		{
			// The variant's own fields are saved before its children, and a collection that was
			// never read is skipped. Only SchemaAttributes receives the cache-removal setting
			// before it is saved.
			base.SaveAttrs(CheckVersion);

			if (_SchemaAttributes != null)
			{
				if (_removeFromCacheDisabled) _SchemaAttributes.DisableRemovingFromCache();
				_SchemaAttributes.SaveCollection(CheckVersion);
			}
			if (_CssVariables != null)
			{
				_CssVariables.SaveCollection(CheckVersion);
			}
			if (_CssDefinitions != null)
			{
				_CssDefinitions.SaveCollection(CheckVersion);
			}
		}


		public override void DisableRemovingFromCache(bool onlyInternals)
		{
			base.DisableRemovingFromCache(onlyInternals);

			if (_SchemaAttributes != null)
			{
				_SchemaAttributes.DisableRemovingFromCache();
			}
			if (_CssVariables != null)
			{
				_CssVariables.DisableRemovingFromCache();
			}
			if (_CssDefinitions != null)
			{
				_CssDefinitions.DisableRemovingFromCache();
			}
		}

		SchemaAttributeCollection _SchemaAttributes;

		SchemaCssVariableCollection _CssVariables;

		SchemaCssDefinitionCollection _CssDefinitions;

		protected override EnumSaveState GetPropertiesState()
		{
			EnumSaveState state = base.GetPropertiesState();
			// Any collection whose save infos report changes turns the result into Updated,
			// whatever the base state was.
			state = WriteCollectionToSaveInfos(_SchemaAttributes, "SchemaAttributes") == EnumSaveState.NoChanges ? state : EnumSaveState.Updated;
			state = WriteCollectionToSaveInfos(_CssVariables, "CssVariables") == EnumSaveState.NoChanges ? state : EnumSaveState.Updated;
			state = WriteCollectionToSaveInfos(_CssDefinitions, "CssDefinitions") == EnumSaveState.NoChanges ? state : EnumSaveState.Updated;
			return state;
		}

		public override void CopyTo(BaseBusinessObject target)
		{
			if (target is SchemaVariant)
			{
				SchemaVariant schemaVariant = target as SchemaVariant;

				// Copy Attributtes with synchronization of deleted items.
				System.Collections.Generic.List<int> notFoundSV = new System.Collections.Generic.List<int>();

				// Collects the row IDs of the target's attributes before anything is added, so
				// only rows that existed on entry can be deleted; a target of another type is left
				// untouched.
				for (int i = 0; i < schemaVariant.SchemaAttributes.Count; i++)
				{
					SchemaAttribute sav = schemaVariant.SchemaAttributes[i];
					notFoundSV.Add(sav.IDRow);
				}

				for (int i = 0; i < this.SchemaAttributes.Count; i++)
				{
					SchemaAttribute sa = this.SchemaAttributes[i];

					// The two-argument lookup passes an empty selector, so only target attributes
					// with an empty selector can match. An unmatched source attribute is added
					// with its selector, default value and flags. A matched one keeps its own
					// flags, and only its Value is overwritten.
					SchemaAttribute savTarget = schemaVariant.GetSchemaAttribute(sa.Usage, sa.Name);
					if (savTarget == null)
					{
						savTarget = schemaVariant.AddSchemaAttribute(sa.Usage, sa.Name, sa.Selector, sa.DefaultValue);
						savTarget.ValueIsMixin = sa.ValueIsMixin;
						savTarget.IncludeName = sa.IncludeName;
                    }
					else
					{
						notFoundSV.Remove(savTarget.IDRow);
					}
					savTarget.Value = sa.Value;
				}
				// Example: the target holds rows 7 and 9, and only row 9 matches a source
				// attribute. The list ends as [7], so row 7 is removed, while a row added above is
				// never in the list.
				foreach (int idSaRow in notFoundSV)
				{
					int index = schemaVariant.SchemaAttributes.IndexOf(idSaRow);
					schemaVariant.SchemaAttributes.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Creates an attribute owned by this variant, fills its usage, name, selector and default
		/// value, appends it to SchemaAttributes and returns it.
		/// </summary>
		public SchemaAttribute AddSchemaAttribute(SchemaAttributeUsage usage, string name, string selector, string defaultValue)
		{
			SchemaAttribute sa = new SchemaAttribute(_BusinessCore, this);
			sa.Usage = usage;
			sa.Name = name;
			sa.Selector = selector;
			sa.DefaultValue = defaultValue;

			this.SchemaAttributes.Add(sa);

			return sa;
		}

		public SchemaAttribute GetSchemaAttribute(SchemaAttributeUsage usage, string name)
		{
			return GetSchemaAttribute(usage, name, string.Empty);
		}

		/// <summary>
		/// A missing attribute and an unparsable value both yield defValue: "12" gives 12, "abc"
		/// gives defValue. The explicit return is needed because a failed TryParse resets val to 0.
		/// </summary>
		public int GetIntSchemaAttribute(SchemaAttributeUsage usage, string name, int defValue)
		{
			SchemaAttribute sa = GetSchemaAttribute(usage, name);
			if(sa == null) return defValue;
			string strVal = sa.Value;
			int val = defValue;
			if (int.TryParse(strVal, out val)) return val;
			return defValue;
		}

		public string GetStrSchemaAttribute(SchemaAttributeUsage usage, string name)
		{
			SchemaAttribute sa = GetSchemaAttribute(usage, name);
			if (sa == null) return string.Empty;
			return sa.Value;
		}

		public SchemaAttribute GetSchemaAttribute(SchemaAttributeUsage usage, string name, string selector)
		{
			for (int i = 0; i < this.SchemaAttributes.Count; i++)
			{
				SchemaAttribute sa = this.SchemaAttributes[i];
				// Usage must match exactly; name and selector are compared after ToLower, so
				// "Color" matches "color". The first match in collection order wins.
				if (sa.Usage == usage && sa.Name.ToLower() == name.ToLower() && sa.Selector.ToLower() == selector.ToLower()) return sa;
			}
			return null;
		}

		public void SetSchemaAttributeValue(SchemaAttributeUsage usage, string name, string value, bool createNew)
		{
			// This overload uses an empty selector and sets includeName and valueIsMixin to false,
			// also on an existing attribute.
			SetSchemaAttributeValue(usage, name, string.Empty, value, false, false, createNew);
		}

		public void SetSchemaAttributeValue(SchemaAttributeUsage usage, string name, string selector, string value, bool includeName, bool valueIsMixin, bool createNew)
		{
			SchemaAttribute sa = this.GetSchemaAttribute(usage, name, selector);
			if (sa == null)
			{
				// With createNew false, a missing attribute throws ArgumentException naming it.
				// With true, it is added with an empty default value before its Value and flags
				// are set.
				if (createNew) sa = this.AddSchemaAttribute(usage, name, selector, string.Empty);
				else throw new ArgumentException(string.Format("schema attribute '{0}' not found.", name));
			}
			sa.Value = value;
			sa.IncludeName = includeName;
			sa.ValueIsMixin = valueIsMixin;
		}
		public bool EqualsTo(SchemaVariant target)
		{
			// Equality requires equal counts and, for each attribute here, a target attribute with
			// the same usage, name and selector and an identical Value; defaults and flags are not
			// compared.
			if (target == null) return false;

			if (this.SchemaAttributes.Count != target.SchemaAttributes.Count) return false;
			for (int i = 0; i < this.SchemaAttributes.Count; i ++)
			{
				SchemaAttribute sa = this.SchemaAttributes[i];
				SchemaAttribute saTarget = target.GetSchemaAttribute(sa.Usage, sa.Name, sa.Selector);
				if (saTarget == null) return false;

				if (sa.Value != saTarget.Value) return false;
			}

			return true;
		}

		public SchemaCssDefinitionCollection GetCssDefinitions(string selector)
		{
			// The result is built without an owner, is marked manually filled, and holds the same
			// SchemaAttribute objects taken from SchemaAttributes. A null or empty selector
			// returns every CSSDEFINITION attribute; otherwise only those whose selector matches
			// case-insensitively are returned.
			SchemaCssDefinitionCollection retSchemaDefinitions = new SchemaCssDefinitionCollection(_BusinessCore, "CssDefinitions");
			retSchemaDefinitions.ManuallyFilled = true;
			for (int i = 0; i < this.SchemaAttributes.Count; i++)
			{
				SchemaAttribute sa = this.SchemaAttributes[i];
				if (sa.Usage == SchemaAttributeUsage.CSSDEFINITION)
				{
					if (string.IsNullOrEmpty(selector) || sa.Selector.ToLower() == selector.ToLower())
						retSchemaDefinitions.Add(sa);
				}
			}
			return retSchemaDefinitions;
		}

		public SchemaCssVariableCollection GetCssVariables()
		{
			// The parameterless form selects CSSVARIABLE usage; the overload accepts any usage and
			// fills a new ownerless collection with the matching attributes.
			return GetCssVariables(SchemaAttributeUsage.CSSVARIABLE);
		}

		public SchemaCssVariableCollection GetCssVariables(SchemaAttributeUsage varUsage)
		{
			SchemaCssVariableCollection retSchemaVariables = new SchemaCssVariableCollection(_BusinessCore, "CssVariables");
			retSchemaVariables.ManuallyFilled = true;
			for (int i = 0; i < this.SchemaAttributes.Count; i++)
			{
				SchemaAttribute sa = this.SchemaAttributes[i];
				if (sa.Usage == varUsage)
				{
					retSchemaVariables.Add(sa);
				}
			}
			return retSchemaVariables;
		}

		public void CloneSchemaAttributes(SchemaVariant target)
		{
			// Unlike CopyTo, this replaces the target's list: it is cleared, then a new attribute
			// owned by the target is created for each source entry, with name, default, flags,
			// selector, Value and usage copied.
			target.SchemaAttributes.ClearItems();
			for (int i = 0; i < this.SchemaAttributes.Count; i ++)
			{
				SchemaAttribute sa = this.SchemaAttributes[i];
				SchemaAttribute saClone = new SchemaAttribute(_BusinessCore, target);
				saClone.Name = sa.Name;
				saClone.DefaultValue = sa.DefaultValue;
				saClone.IncludeName = sa.IncludeName;
				saClone.Selector = sa.Selector;
				saClone.Value = sa.Value;
				saClone.ValueIsMixin = sa.ValueIsMixin;
				saClone.Usage = sa.Usage;
				target.SchemaAttributes.Add(saClone);
			}
		}

		public void Clear()
		{
			this.SchemaAttributes.ClearItems();
		}

		#endregion //Overrriden parts of base
	
	}
}
