/*
 * Models a skin: a named ISObjectBase item that points to a current and a default template set and
 * schema, and owns a list of usage conditions that tie it to profiles. Scalar keys live in
 * SkinAttributes and are resolved to objects lazily through GetPropertyValue, with Int32.MinValue
 * meaning no reference. The usage conditions collection takes part in saving: GetPropertiesState
 * reports it, and SaveAttrs writes it after the skin's own attributes. A SchemaLocked flag, set
 * through LockSchema and UnlockSchema, makes the Schema setter reject a change of schema.
 */
using System;

using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.Misc;

using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Raw fields of a skin. Every reference key starts at Int32.MinValue, and SchemaLocked starts
    /// false.
    /// </summary>
    public class SkinAttributes : ISObjectBaseAttributes
    {
        public int IDSkin = Int32.MinValue;
        public int IDTemplateSet = Int32.MinValue;
        public int IDSchema = Int32.MinValue;
        public int IDDefaultTemplateSet = Int32.MinValue;
        public int IDDefaultSchema = Int32.MinValue;
        public bool SchemaLocked = false;

        public override int GetPrimaryKey()
        {
            return IDSkin;
        }

        public override void SetPrimaryKey(int Value)
        {
            IDSkin = Value;
        }
    }

    public class Skin : ISObjectBase
    {
        TemplateSet _TemplateSet;
        Schema _Schema;
        TemplateSet _DefaultTemplateSet;
        Schema _DefaultSchema;
        SkinUsageConditionCollection _AllSkinUsageConditions;
        SkinUsageConditionCollection _SelectedSkinUsageConditions;
        SkinUsageConditionCollectionForSkin _SkinUsageConditions;
        SkinAttributes _Attributes = new SkinAttributes();

        public Skin(BusinessCore inBusinessCore, int PrimaryKey)
            : base(inBusinessCore, PrimaryKey)
        {
        }

        public Skin(BusinessCore inBusinessCore, String inExternalID, int NestID, bool InvokeErrorOnMissing) :
            base((int)EnumISObjectType.SKIN, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing)
        {
        }

        public Skin(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        {
        }

        /// <summary>
        /// Creates a new skin registered with the SKIN object type; the external-ID constructor
        /// passes the same type.
        /// </summary>
        public Skin(BusinessCore inBusinessCore)
            : base((int)EnumISObjectType.SKIN, inBusinessCore)
        {
        }

        protected override BaseAttributes Attributes
        {
            get
            {
                return _Attributes;
            }
        }

        protected override void SaveAttrs(bool CheckVersion)
        {
            base.SaveAttrs(CheckVersion);
            // The base attributes are saved before the usage conditions. The collection is saved
            // only if it was ever loaded; a collection that was never read stays null and is
            // skipped.
            if(_SkinUsageConditions != null) _SkinUsageConditions.SaveCollection(CheckVersion);
        }
       
        protected override EnumSaveState GetPropertiesState()
        {
            EnumSaveState RetValue = base.GetPropertiesState();
            // Any state other than NoChanges from the usage conditions turns the result into
            // Updated; otherwise the base state is kept. For example, a base state of NoChanges
            // plus one changed condition yields Updated.
            RetValue = WriteCollectionToSaveInfos(_SkinUsageConditions, "SkinUsageConditions") == EnumSaveState.NoChanges ? RetValue : EnumSaveState.Updated;
            return RetValue;
        }

        public int IDSkin
        {
            get
            {
                CheckAttributes("IDSkin");
                return _Attributes.IDSkin;
            }
        }

        /// <summary>
        /// The name is not kept in SkinAttributes; it is read from and written to the TextID of the
        /// underlying ISObject.
        /// </summary>
        public String Name
        {
            get
            {
                return ISObject.TextID;
            }
            set
            {
                ISObject.TextID = value;
            }
        }

        public int IDTemplateSet
        {
            get
            {
                CheckAttributes("IDTemplateSet");
                return _Attributes.IDTemplateSet;
            }
            set
            {
                _Attributes.IDTemplateSet = SetAttrribute(ref _Attributes.IDTemplateSet, value);
            }
        }

        public int IDSchema
        {
            get
            {
                CheckAttributes("IDSchema");
                return _Attributes.IDSchema;
            }
            set
            {
                _Attributes.IDSchema = SetAttrribute(ref _Attributes.IDSchema, value);
            }
        }

        public int IDDefaultTemplateSet
        {
            get
            {
                CheckAttributes("IDDefaultTemplateSet");
                return _Attributes.IDDefaultTemplateSet;
            }
            set
            {
                _Attributes.IDDefaultTemplateSet = SetAttrribute(ref _Attributes.IDDefaultTemplateSet, value);
            }
        }

        public int IDDefaultSchema
        {
            get
            {
                CheckAttributes("IDDefaultSchema");
                return _Attributes.IDDefaultSchema;
            }
            set
            {
                _Attributes.IDDefaultSchema = SetAttrribute(ref _Attributes.IDDefaultSchema, value);
            }
        }

        public bool SchemaLocked
        {
            get
            {
                CheckAttributes("SchemaLocked");
                return _Attributes.SchemaLocked;
            }
            // The setter is protected, so callers outside the class hierarchy change the flag
            // through LockSchema and UnlockSchema.
            protected set
            {
                _Attributes.SchemaLocked = SetAttrribute(ref _Attributes.SchemaLocked, value);
            }
        }


        public TemplateSet TemplateSet
        {
            get
            {
                return _TemplateSet = (TemplateSet)GetPropertyValue("TemplateSet", _TemplateSet, IDTemplateSet);
            }
            set
            {
                _TemplateSet = (TemplateSet)SetProperty(_TemplateSet, value, ref _Attributes.IDTemplateSet, value != null ? value.IDTemplateSet : Int32.MinValue);
            }
        }

        public Schema Schema
        {
            get
            {
                return _Schema = (Schema)GetPropertyValue("Schema", _Schema, IDSchema);
            }
            set
            {
                // While the schema is locked, an assignment that would change the key throws
                // EPropertyProtectionViolation before anything is written. Assigning the schema
                // that is already set passes.
                if (SchemaLocked && isChangingSchema(value)) throw new Exceptions.EPropertyProtectionViolation(this, "Schema");
                _Schema = (Schema)SetProperty(_Schema, value, ref _Attributes.IDSchema, value != null ? value.IDSchema : Int32.MinValue);
            }
        }

        /// <summary>
        /// Compares against the stored key, not the cached object. Three cases count as a change:
        /// null versus a set key, a schema versus no key, and differing IDSchema values. With a
        /// stored key of 5, a new schema with key 5 is no change, but null is a change.
        /// </summary>
        private bool isChangingSchema(Schema value)
        {
            if (value == null && _Attributes.IDSchema != Int32.MinValue) return true;
            else if (value != null && _Attributes.IDSchema == Int32.MinValue) return true;
            else if (value != null && _Attributes.IDSchema != value.IDSchema) return true;
            else return false;
        }

        public TemplateSet DefaultTemplateSet
        {
            get
            {
                return _DefaultTemplateSet = (TemplateSet)GetPropertyValue("DefaultTemplateSet", _DefaultTemplateSet, IDDefaultTemplateSet);
            }
            set
            {
                // The key is taken from the template set's IDTemplateSet, or is Int32.MinValue
                // when the value is cleared.
                _DefaultTemplateSet = (TemplateSet)SetProperty(_DefaultTemplateSet, value, ref _Attributes.IDDefaultTemplateSet, value != null ? value.IDTemplateSet : Int32.MinValue);
            }
        }

        public Schema DefaultSchema
        {
            get
            {
                return _DefaultSchema = (Schema)GetPropertyValue("DefaultSchema", _DefaultSchema, IDDefaultSchema);
            }
            set
            {
                _DefaultSchema = (Schema)SetProperty(_DefaultSchema, value, ref _Attributes.IDDefaultSchema, value != null ? value.IDSchema : Int32.MinValue);
            }
        }

        public SkinUsageConditionCollection AllSkinUsageConditions
        {
            get
            {
                // Lists the usage conditions of the BusinessCore's active profile, with no filter
                // on this skin. The collection is built once and reused.
                if (_AllSkinUsageConditions == null) _AllSkinUsageConditions = new SkinUsageConditionCollection(_BusinessCore, "SkinUsageConditionCollection", (Profile)_BusinessCore.ActiveProfile);
                return _AllSkinUsageConditions;
            }
        }

        public SkinUsageConditionCollection SelectedSkinUsageConditions
        {
            get
            {
                if (_SelectedSkinUsageConditions == null)
                {
                    _SelectedSkinUsageConditions = new SkinUsageConditionCollection(_BusinessCore, "SkinUsageConditionCollection", (Profile)_BusinessCore.ActiveProfile);
                    // Filters on the IDSkin of the BusinessCore's active skin, not on this
                    // instance. The filter value is fixed when the collection is first created,
                    // and a later change of active skin does not update it.
                    WhereFilterValue tmpWhereFilterValue = _SelectedSkinUsageConditions.DynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("SkinID"));
                    tmpWhereFilterValue.Value = ((Skin)_BusinessCore.ActiveSkin).IDSkin;
                    tmpWhereFilterValue.CompareOperator = EnumCompareOperator.Equal;
                }
                return _SelectedSkinUsageConditions;
            }
        }

        [ExchangeAttrs(true, "Skin")]
        public SkinUsageConditionCollectionForSkin SkinUsageConditions
        {
            get
            {
                if (_SkinUsageConditions == null)
                {
                    _SkinUsageConditions = new SkinUsageConditionCollectionForSkin(_BusinessCore, "SkinUsageConditionCollectionForSkin", this);
                }
                return _SkinUsageConditions;
            }
        }

        

        public bool IsInProfile(Profile profile) 
        {
            // True when any of this skin's usage conditions carries the profile's IDProfile. With
            // no conditions the result is false. A null profile raises an exception only when
            // there is a condition to compare against.
            return SkinUsageConditions.GetItems().Exists(c => ((SkinUsageCondition)c).IDProfile == profile.IDProfile);
        }

        public void LockSchema()
        {
            // Saves only if nothing was pending before the flag changed, so pending edits are not
            // written as a side effect. When other changes exist, the lock stays unsaved until the
            // caller saves.
            CheckAttributes();
            bool DoSave = ( GetTotalSaveState() == EnumSaveState.NoChanges );
            SchemaLocked = true;
            if ( DoSave ) Save();
        }

        public void UnlockSchema()
        {
            // Works like LockSchema and follows the same save rule.
            CheckAttributes();
            bool DoSave = (GetTotalSaveState() == EnumSaveState.NoChanges);
            SchemaLocked = false;
            if (DoSave) Save();
        }
    }
}
