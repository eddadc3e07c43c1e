/*
 * Links a Schema to a TemplateSet through a row that holds both foreign keys and its own primary
 * key, IDSchemaUsage. SchemaUsageAttributes stores the raw keys and uses Int32.MinValue when none
 * is set. SchemaUsage exposes them through getters that call CheckAttributes first and setters
 * that go through SetAttrribute. The Schema and TemplateSet properties resolve the keys to objects
 * through GetPropertyValue and cache them, and their setters change key and cached object
 * together. SchemaUsageCollection is a plain named collection of these rows.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using System.Reflection;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.MicroCore;


namespace Quaretix.InShop.LayoutModule
{
    public class SchemaUsageAttributes : BaseAttributes
    {
        public int IDSchemaUsage = Int32.MinValue;
        public int IDSchema = Int32.MinValue;
        public int IDTemplateSet = Int32.MinValue;

        public override int GetPrimaryKey()
        {
            return IDSchemaUsage;
        }

        public override void SetPrimaryKey(int Value)
        {
            IDSchemaUsage = Value;
        }
    }

    public class SchemaUsage : BaseBusinessObject
    {
        Schema _Schema;
        TemplateSet _TemplateSet;
        SchemaUsageAttributes _Attributes = new SchemaUsageAttributes();

        public SchemaUsage(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey)
        {
        }

        public SchemaUsage(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        {
        }

        public SchemaUsage(BusinessCore inBusinessCore)
            : base(inBusinessCore)
        {
        }

        /// <summary>
        /// Forwards the property infos and key objects unchanged to the base constructor.
        /// </summary>
        public SchemaUsage(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects)
        { }


        protected override BaseAttributes Attributes
        {
            get
            {
                return _Attributes;
            }
        }

        /// <summary>
        /// Has no setter here. SetPrimaryKey on the attributes writes the same field.
        /// </summary>
        public int IDSchemaUsage
        {
            get
            {
                CheckAttributes("IDSchemaUsage");
                return _Attributes.IDSchemaUsage;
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

        public Schema Schema
        {
            get
            {
                return _Schema = (Schema)GetPropertyValue("Schema", _Schema, IDSchema);
            }
            set
            {
                // Clearing with null writes Int32.MinValue as the key; otherwise the key is taken
                // from the schema's IDSchema.
                _Schema = (Schema)SetProperty(_Schema, value, ref _Attributes.IDSchema, value != null ? value.IDSchema : Int32.MinValue);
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
                // Works the same as Schema: the key comes from the template set's IDTemplateSet,
                // or is Int32.MinValue for null.
                _TemplateSet = (TemplateSet)SetProperty(_TemplateSet, value, ref _Attributes.IDTemplateSet, value != null ? value.IDTemplateSet : Int32.MinValue);
            }
        }
    }

    public class SchemaUsageCollection : BasicCollection
    {
        public SchemaUsageCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {
        }
    }
}
