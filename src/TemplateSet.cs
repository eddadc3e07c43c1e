/*
 * TemplateSetAttributes holds a template set's stored columns, and TemplateSet wraps them. The
 * stored SelectedVariant column packs two values as "[version];variant". SelectedVariant and
 * SelectedVersion split it once into cached fields and rebuild the packed form on every
 * assignment, so changing one keeps the other. Templates and Schemata are created on first access
 * with this set as owner. CreateCopy saves a new set, then copies and saves each of its templates.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateSetAttributes : ISObjectBaseAttributes
    {
        public Int32 IDTemplateSet = Int32.MinValue;
        public String Name = String.Empty;
        public String Directory = String.Empty;
        public String SelectedVariant = String.Empty;
        public Boolean BuiltIn = false;

        public override Int32 GetPrimaryKey()
        {
            return IDTemplateSet;
        }
        public override void SetPrimaryKey(Int32 Value)
        {
            IDTemplateSet = Value;
        }
    }

    public class TemplateSet : BusinessLayer.ISObjectBase
    {
        private SkinCollection _Skins;
        private TemplateCollection _Templates;
        private SchemaForTemplateSetCollection _Schemata;
        private string _variant;
        private string _version; 
        private TemplateSetAttributes _Attributes = new TemplateSetAttributes();
        /// <summary>
        /// Set after the first split and not cleared here, so later reads use the cached _variant
        /// and _version.
        /// </summary>
        private bool _variantVersionSplitted = false; 

        public TemplateSet(BusinessCore inBusinessCore, Int32 PrimaryKey)
            : base(inBusinessCore, PrimaryKey) { }
        public TemplateSet(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
            : base(5015, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing) { }
        public TemplateSet(BusinessCore inBusinessCore, ObjectData Data, String Property)
            : base(inBusinessCore, Data, Property)
        { }
        public TemplateSet(BusinessCore inBusinessCore) : base(5015, inBusinessCore) { }

        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }
        public Int32 IDTemplateSet
        {
            get { CheckAttributes("IDTemplateSet"); return _Attributes.IDTemplateSet; }
        }
        public String Name
        {
            get { CheckAttributes("Name"); return _Attributes.Name; }
            set { _Attributes.Name = SetAttrribute(ref _Attributes.Name, value); }
        }
        public String Directory
        {
            get { CheckAttributes("Directory"); return _Attributes.Directory; }
            set { _Attributes.Directory = SetAttrribute(ref _Attributes.Directory, value); }
        }

        private void SplitVersionVariant()
        {
            String sva = _Attributes.SelectedVariant;
            // Only a value that starts with "[" and contains ";" carries a version. "[2];dark"
            // gives version "2" and variant "dark", and "[2];" gives version "2" and an empty
            // variant. Anything else, such as "dark" or "[2", is taken whole as the variant, with
            // an empty version.
            if ((!String.IsNullOrEmpty(sva)) && (sva.StartsWith("[")) && (sva.Contains(";")))
            {
                Int32 removefrom = sva.IndexOf(';');
                _version = sva.Substring(0, removefrom);

                // The brackets are stripped only when both surround the part before the first ";",
                // so "[2;x" keeps "[2" as the version.
                if (_version.StartsWith("[") && _version.EndsWith("]"))
                    _version = _version.Substring(1, _version.Length - 2);

                if (sva.Length > removefrom + 1)
                    _variant = sva.Substring(removefrom + 1);
                else
                    _variant = String.Empty; 
            }
            else
            {
                _variant = sva;
                _version = String.Empty; 
            }
            _variantVersionSplitted = true; 
        }

        private string MergeVersionVariant(string version, string variant)
        {
            // Inverse of SplitVersionVariant: version "2" and variant "dark" give "[2];dark", an
            // empty version gives just the variant, and both empty give an empty string.
            string result = string.Empty; 
            if (!String.IsNullOrEmpty(version))
                result = "[" + version + "];";

            if (!String.IsNullOrEmpty(variant))
                result += variant;

            return result; 
        }
        
        public String SelectedVariant
        {
            get
            { 
                CheckAttributes("SelectedVariant");
                if (!_variantVersionSplitted)
                    SplitVersionVariant(); 

                return _variant; 
            }
            set
            {
                // The split runs before merging so the stored version survives: with "[2];dark"
                // stored, assigning "light" stores "[2];light".
                CheckAttributes();
                if (!_variantVersionSplitted)
                    SplitVersionVariant(); 
                String newValue = MergeVersionVariant(_version, value); 
                _variant = value;
                _Attributes.SelectedVariant = SetAttrribute(ref _Attributes.SelectedVariant, newValue);
            }
        }

        public String SelectedVersion
        {
            get
            {
                CheckAttributes("SelectedVariant");
                if (!_variantVersionSplitted)
                    SplitVersionVariant();

                return _version;
            }
            set
            {
                CheckAttributes();
                if (!_variantVersionSplitted)
                    SplitVersionVariant();
                
                // Assigning "3" to "[2];dark" stores "[3];dark", and assigning an empty version
                // stores just "dark".
                _version = value;
                String newValue = MergeVersionVariant(value, _variant); 
                _Attributes.SelectedVariant = SetAttrribute(ref _Attributes.SelectedVariant, newValue);
            }
        }

        public Boolean BuiltIn
        {
            get { CheckAttributes("BuiltIn"); return _Attributes.BuiltIn; }
            set { _Attributes.BuiltIn = SetAttrribute(ref _Attributes.BuiltIn, value); }
        }

        public SkinCollection Skins
        {
            get { return _Skins; }
        }

        public TemplateCollection Templates
        {
            get { 
                if( _Templates == null)
                    _Templates = new TemplateCollection(_BusinessCore, "TemplateCollection",this);
                return _Templates; 
            }
        }

        public SchemaForTemplateSetCollection Schemata
        {
            get
            {
                if (_Schemata == null)
                    _Schemata = new SchemaForTemplateSetCollection(_BusinessCore, "SchemaForTemplateSetCollection", this);
                return _Schemata; 
            }
        }

        public TemplateSet CreateCopy(string Directory, string Name)
        {
            TemplateSet result = new TemplateSet(_BusinessCore);
            this.CloneItem(result);
            result.Directory = Directory;
            result.Name = Name;
            // This setter replaces only the variant part; the version kept is whatever the copy's
            // own stored value holds after CloneItem.
            result.SelectedVariant = this.SelectedVariant; 
            // The set is saved before its templates are copied, so the IDTemplateSet that
            // Template.CreateCopy records in each template and usage is read after this save.
            result.Save();

            // copy templates
            for (int i = 0; i < Templates.Count; i++)
            {
                Template t = Templates[i] as Template;
                Template newT = t.CreateCopy(result);
                result.Templates.Add(newT); 
            }

            // Each template is saved in a separate loop after all copies are added; saving a
            // template also saves its copied usages.
            for (int i = 0; i < result.Templates.Count; i++)
            {
                Template t = result.Templates[i] as Template;
                t.Save(); 
            }
            
            return result; 
        }
    }
}
