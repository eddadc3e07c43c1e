/*
 * TemplateAttributes holds a template's stored columns: its key, path and template set ID.
 * Template wraps them, and each getter calls CheckAttributes before reading. TemplateSet is
 * resolved from IDTemplateSet on demand. The usage collection is created on first access and saved
 * together with the template. CreateCopy builds an unsaved copy, with its usages, for another
 * template set.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.MicroCore;


namespace Quaretix.InShop.LayoutModule
{
    public class TemplateAttributes : ISObjectBaseAttributes
    {
        /// <summary>
        /// Int32.MinValue marks the key and set ID as not yet assigned; the TemplateSet setter also
        /// writes it when given null.
        /// </summary>
        public Int32 IDTemplate = Int32.MinValue;
        public String Path = String.Empty;
        public Int32 IDTemplateSet  = Int32.MinValue;

        public override Int32 GetPrimaryKey()
        {
            return IDTemplate;
        }
        public override void SetPrimaryKey(Int32 Value)
        {
            IDTemplate = Value;
        }
    }
    
    public class Template : BusinessLayer.ISObjectBase
    {
        private TemplateSet _TemplateSet;
        private TemplateUsageCollection _TemplateUsages;
        private TemplateAttributes _Attributes = new TemplateAttributes();
        
        public Template(BusinessCore inBusinessCore, Int32 PrimaryKey) : base(inBusinessCore, PrimaryKey) { }
        public Template(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
            : base(5004, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing) { }
        public Template(BusinessCore inBusinessCore, ObjectData Data, String Property) : base(inBusinessCore, Data, Property) { }
        public Template(BusinessCore inBusinessCore) : base(5004, inBusinessCore) { }

        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }
        public Int32 IDTemplate
        {
            get { CheckAttributes("IDTemplate"); return _Attributes.IDTemplate; }
        }
        /// <summary>
        /// Kept outside _Attributes, so it is not among the stored columns handled through
        /// Attributes.
        /// </summary>
        public String OriginalPath { get; set; }
        public String Path
        {
            get { CheckAttributes("Path"); return _Attributes.Path; }
            set { _Attributes.Path = SetAttrribute(ref _Attributes.Path, value); }
        }

        public Int32 IDTemplateSet
        {
            get { CheckAttributes("IDTemplateSet"); return _Attributes.IDTemplateSet ; }
        }

        public TemplateSet TemplateSet
        {
            get
            {
                return _TemplateSet = (TemplateSet)GetPropertyValue("TemplateSet", _TemplateSet, IDTemplateSet);
            }
            set
            {
                // SetProperty updates the cached set and the IDTemplateSet foreign key together; a
                // null set stores Int32.MinValue.
                _TemplateSet = (TemplateSet)SetProperty(_TemplateSet, value, ref _Attributes.IDTemplateSet, value != null ? value.IDTemplateSet : Int32.MinValue);
            }
        }

        [ExchangeAttrs(true, "Template")]
        public TemplateUsageCollection TemplateUsages
        {
            get 
            {
                // Created once, on first read, with this template as owner.
                if (_TemplateUsages == null)
                    _TemplateUsages = new TemplateUsageCollectionForTemplate(_BusinessCore, "TemplateUsages", this);
                return _TemplateUsages; 
            }
        }

        protected override void SaveAttrs(bool CheckVersion)
        {
            base.SaveAttrs(CheckVersion);

            // Usages are saved only when the collection was created, so a save never loads usages
            // that were not touched.
            if (_TemplateUsages != null)
                _TemplateUsages.SaveCollection(CheckVersion); 
        }

        public Template CreateCopy(TemplateSet templateSet)
        {
            // The copy is not saved here; TemplateSet.CreateCopy saves each copied template after
            // adding it, and that saves the usages too.
            Template result = new Template(_BusinessCore); 
            
            //copy template properties
            result.Path = this.Path;
            result.TemplateSet =  templateSet;

            //copy usages
            for (int i = 0; i < TemplateUsages.Count; i++)
            {
                // Each usage is rebuilt rather than shared: it points at the new template and its
                // set, and takes only the usage type ID and page identifier from the source.
                TemplateUsage ut = TemplateUsages[i] as TemplateUsage;  
                TemplateUsage newUT = new TemplateUsage(_BusinessCore);
                newUT.Template = result;
                newUT.TemplateSet = result.TemplateSet; 
                newUT.IDTemplateUsageType = ut.IDTemplateUsageType;
                newUT.PageIdentifier = ut.PageIdentifier;
                result.TemplateUsages.Add(newUT); 
            }
            return result; 
        }


    }
}
