/*
 * Holds the per-template-set default overrides owned by one TagProperties, and defines the
 * attribute record of a single override: its keys, raw default, semicolon-separated possible
 * values and texts, and the IsSupported flag. Lookups are linear scans that match the property id
 * and the template set id. GetByTemplateSet uses the owning TagProperties as the property key.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;
namespace Quaretix.InShop.LayoutModule
{


    public class TagPropertiesDefValueForTemplateCollection : BasicCollection
    {
        public TagPropertiesDefValueForTemplateCollection(BusinessCore inpBussinessCore, String inpName)
           : base(inpBussinessCore, inpName)
        {
        }

        public TagPropertiesDefValueForTemplateCollection(BusinessCore inpBussinessCore, String inpName, TagProperties Owner)
           : base(inpBussinessCore, inpName, Owner)
        {
        }



        public TagPropertiesDefValueForTemplateCollection(BasicCollection ParentCollection)
           : base(ParentCollection)
        {
        }

        /// <summary>
        /// Casts the base item to the override type; this hides the base indexer.
        /// </summary>
        public new TagPropertiesDefValueForTemplate this[int index]
        {
            get { return (TagPropertiesDefValueForTemplate)GetObject(index); }
        }

        /// <summary>
        /// The first entry that matches both ids wins. Both arguments are dereferenced on each
        /// pass, so they must not be null when the collection has items.
        /// </summary>
        public TagPropertiesDefValueForTemplate GetByKeys(TagProperties tagProperties, TemplateSet templateSet)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].IDTagProperties == tagProperties.IDTagProperties && this[i].IDTemplateSet == templateSet.IDTemplateSet)
                {
                    return this[i];
                }
            }
            return null;
        }

        public TagPropertiesDefValueForTemplate GetByTemplateSet(TemplateSet templateSet)
        {
            // The assert runs only in debug builds. Elsewhere, a parent of another type becomes
            // null through "as", and GetByKeys then throws on the first item.
            System.Diagnostics.Debug.Assert(this.ParentObject != null && this.ParentObject is TagProperties); 

            return GetByKeys(this.ParentObject as TagProperties, templateSet);

        }

    }


   public class TagPropertiesDefValueForTemplateAttributes : BaseAttributes
    {
        public override int GetPrimaryKey()
        {
            return IDTagPropertiesDefValueForTemplate;
        }

       /// <summary>
       /// The primary key is IDTagPropertiesDefValueForTemplate in both directions.
       /// </summary>
       public override void SetPrimaryKey(int Value)
        {
           IDTagPropertiesDefValueForTemplate = Value;
        }

       /// <summary>
       /// Ids start at Int32.MinValue, the same value the TagProperties.Tag setter writes for a
       /// null reference.
       /// </summary>
       public int IDTagPropertiesDefValueForTemplate = Int32.MinValue;
        public int IDTagProperties = Int32.MinValue;
        public int IDTemplateSet = Int32.MinValue;
        public string DefaultValue = string.Empty;
       public string PossibleValues = string.Empty;
       public string PossibleTexts = string.Empty;
       public bool IsSupported = false;
        public TagPropertiesDefValueForTemplateAttributes() { }
    }

}
