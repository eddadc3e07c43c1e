/*
 * Holds template usage records and changes how one column is read during XML exchange import. When
 * the column is idpageidentifier, the key is not taken from the element as written. It is looked
 * up from the text of the element's strPageIdentifier child through PageIdentifier. The
 * template-specific subclass only adds a constructor that requires an owning Template.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.Misc.General;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc;
using System.Xml;

namespace Quaretix.InShop.LayoutModule
{   
    public class TemplateUsageCollection : BasicCollection
    {
        public TemplateUsageCollection ( BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName,null)
        { }

        public TemplateUsageCollection(BusinessCore inpBussinessCore, string inpName,Template Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }

        public TemplateUsageCollection(BasicCollection inpParentCollection)
            : base(inpParentCollection)
        { }

        /// <summary>
        /// Returns true only when name is idpageidentifier, compared case-insensitively, and then
        /// Value receives the resolved key. For any other name it returns false and leaves Value
        /// unchanged.
        /// </summary>
        protected override bool IsSpecialUniqueIDForExchange(String name, XmlNode element,ref object Value)
        {
            bool Special = false;

            if (name.ToLower() == "idpageidentifier")
            {
                Special = true;
                XmlNode pageIdentifierNode = StaticFunctions.GetNode(element, "strPageIdentifier");
                if (pageIdentifierNode == null) throw new EExchangeItemMissing("strPageIdentifier Not found in Xml: strPageIdentifier!");
                try
                {
                    PageIdentifier xPi = new PageIdentifier(_BusinessCore, pageIdentifierNode.InnerText);
                    Value = xPi.PrimaryKey;
                }
                catch (EdbItmNotExists)
                {
                    // A page identifier that cannot be found is not an error here: Value becomes
                    // int.MinValue, the unset-key marker. Any other failure is rethrown as
                    // EExchangeItemMissing.
                    Value = int.MinValue;
                }
                catch (Exception e)
                {
                    throw new EExchangeItemMissing("strPageIdentifier Not found in Xml: " + element.Name + "!", e);
                }
            }

            return Special;
        }
    }

    public class TemplateUsageCollectionForTemplate:TemplateUsageCollection
    {
        public TemplateUsageCollectionForTemplate(BusinessCore inpBussinessCore, string inpName, Template Owner):base(inpBussinessCore,inpName,Owner)
        {}
    }
}
