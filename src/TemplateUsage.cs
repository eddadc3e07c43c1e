/*
 * TemplateUsageAttributes holds the stored IDs of a usage record, which ties a template to a
 * template set, a usage type and an optional page identifier. TemplateUsage wraps them. Each ID
 * property calls CheckAttributes before reading and records changes through SetAttrribute. Each
 * object property is resolved from its ID through GetPropertyValue and, when set, updates the
 * cached object and the ID together through SetProperty. One constructor loads an existing record
 * by its set, usage type and page identifier IDs.
 */
using System;
using System.Reflection;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    public class TemplateUsageAttributes : BaseAttributes
    {
        public Int32 IDTemplateUsage;
        public Int32 IDTemplateSet;
        public Int32 IDTemplateUsageType;
        /// <summary>
        /// Only the page identifier starts at Int32.MinValue; the other IDs start at the C# default
        /// of 0.
        /// </summary>
        public Int32 IDPageIdentifier = Int32.MinValue;
        public Int32 IDTemplate;

        public override Int32 GetPrimaryKey()
        {
            return IDTemplateUsage;
        }
        public override void SetPrimaryKey(Int32 Value)
        {
            IDTemplateUsage = Value;
        }
    }

    public class TemplateUsage : BaseBusinessObject
    {
        private Template _Template;
        private TemplateUsageType _TemplateUsageType;
        private PageIdentifier _PageIdentifier;
        private TemplateSet _TemplateSet;
        private TemplateUsageAttributes _Attributes = new TemplateUsageAttributes();
        private string _StrPageIdentifier = null;
        
        public TemplateUsage(BusinessCore inBusinessCore, Int32 PrimaryKey) : base(inBusinessCore, PrimaryKey) { }

        public TemplateUsage(BusinessCore inBusinessCore, ObjectData Data, String Property) : base(inBusinessCore, Data, Property) { }

        public TemplateUsage(BusinessCore inBusinessCore) : base(inBusinessCore) { }

        public TemplateUsage(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects) { }

        public TemplateUsage(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, object[] KeyObjects) : base(inBusinessCore, propertyInfos, KeyObjects) { }

        public TemplateUsage(BusinessCore inBusinessCore,   Int32 IDTemplateSet, Int32 IDTemplateUsageType, Int32 IDPageIdentifier) : base(inBusinessCore)
        {
            // Column names and values are paired by position, so both arrays must keep the same
            // order.
            string[] columns = {"intIDTemplateSet", "intIDTemplateUsageType", "intIDPageIdentifier" };
            object[] values = { IDTemplateSet, IDTemplateUsageType, IDPageIdentifier};
            LoadByForeignKeys(columns, values);
        }

        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }
        public Int32 IDTemplateUsage
        {
            get { CheckAttributes("IDTemplateUsage"); return _Attributes.IDTemplateUsage; }
        }
        public Int32 IDTemplateSet
        {
            get { CheckAttributes("IDTemplateSet"); return _Attributes.IDTemplateSet; }
            set { _Attributes.IDTemplateSet = SetAttrribute(ref _Attributes.IDTemplateSet, value); }
        }
        public Int32 IDTemplateUsageType
        {
            get { CheckAttributes("IDTemplateUsageType"); return _Attributes.IDTemplateUsageType; }
            set { _Attributes.IDTemplateUsageType = SetAttrribute(ref _Attributes.IDTemplateUsageType, value); }
        }
        public Int32 IDPageIdentifier
        {
            get { CheckAttributes("IDPageIdentifier"); return _Attributes.IDPageIdentifier; }
            set { _Attributes.IDPageIdentifier = SetAttrribute(ref _Attributes.IDPageIdentifier, value); }
        }
        
        
        public String StrPageIdentifier
        {
            // Returns the page identifier's Name, or an empty string when none is linked.
            get { if( PageIdentifier != null)                 
                return PageIdentifier.Name; 
                else
                return string.Empty; 
            }
            set
            {
                PageIdentifier pi = null; 
                
                // pi starts as null, so this condition is always true and pi.Name is never read.
                // Each assignment replaces the link with a PageIdentifier built from the name, or
                // clears it to null when the string is null or empty.
                if (pi == null || pi.Name.ToLower() != value.ToLower())
                {
                    if (value != null && value != String.Empty)
                        pi = new PageIdentifier(_BusinessCore, value);

                    PageIdentifier = pi;
                }
            }
        }

        public Int32 IDTemplate
        {
            get { CheckAttributes("IDTemplate"); return _Attributes.IDTemplate; }
            set { _Attributes.IDTemplate = SetAttrribute(ref _Attributes.IDTemplate, value); }
        }

        public Template Template
        {
            get
            {
                // The getter stores the resolved object back into _Template, so later reads reuse
                // it.
                return _Template = (Template) GetPropertyValue("Template",_Template,IDTemplate); 
            }
            set
            {
                // A null template stores Int32.MinValue in IDTemplate; TemplateUsageType,
                // PageIdentifier and TemplateSet below follow the same pattern with their own IDs.
                _Template = (Template)SetProperty(_Template, value, ref _Attributes.IDTemplate, value!=null ?  value.IDTemplate :Int32.MinValue );
            }
        }
        public TemplateUsageType TemplateUsageType
        {
            get
            {
                return _TemplateUsageType = (TemplateUsageType) GetPropertyValue("TemplateUsageType",_TemplateUsageType,IDTemplateUsageType); 
            }
            set
            {
                _TemplateUsageType = (TemplateUsageType)SetProperty(_TemplateUsageType, value, ref _Attributes.IDTemplateUsageType, value!=null ?  value.IDTemplateUsageType :Int32.MinValue );
            }
        }
        public PageIdentifier PageIdentifier
        {
            get
            {
                return _PageIdentifier = (PageIdentifier) GetPropertyValue("PageIdentifier",_PageIdentifier,IDPageIdentifier); 
            }
            set
            {
                // Clearing the page identifier puts IDPageIdentifier back to its Int32.MinValue
                // starting value.
                _PageIdentifier = (PageIdentifier)SetProperty(_PageIdentifier, value, ref _Attributes.IDPageIdentifier, value!=null ?  value.IDPageIdentifier :Int32.MinValue );
            }
        }
        public TemplateSet TemplateSet
        {
            get
            {
                return _TemplateSet = (TemplateSet) GetPropertyValue("TemplateSet",_TemplateSet,IDTemplateSet); 
            }
            set
            {
                _TemplateSet = (TemplateSet)SetProperty(_TemplateSet, value, ref _Attributes.IDTemplateSet, value!=null ?  value.IDTemplateSet :Int32.MinValue );
            }
        }
    }
}
