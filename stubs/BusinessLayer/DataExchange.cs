// Stand-in for the InShop engine: its import of exchanged data (layout data), in its plainest form.
// Each element is a new item of the collection: the item reads the element (LoadFromXml), the collection
// gives the values of the special unique ids (IsSpecialUniqueIDForExchange), the owner gives its key, and it is saved.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Quaretix.InShop.BusinessLayer.DataExchangeConfig;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.BusinessLayer
{
    public static class DataExchange
    {
        static readonly PropertyInfo AttributesOf = typeof(BaseBusinessObject).GetProperty("Attributes", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo SpecialUniqueID = typeof(BasicCollection).GetMethod("IsSpecialUniqueIDForExchange", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Imports the child elements of an element into a collection; returns the saved items.</summary>
        public static List<BaseBusinessObject> Import(BasicCollection collection, XmlElement parent)
        {
            List<BaseBusinessObject> items = new List<BaseBusinessObject>();
            foreach (XmlElement element in parent.ChildNodes.OfType<XmlElement>())
            {
                BaseBusinessObject item = (BaseBusinessObject)System.Activator.CreateInstance(collection.ItemType,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { collection.BusinessCore }, null);
                item.LoadFromXml(element, false, new ExchConfigItem { Name = element.Name });
                BaseAttributes attributes = (BaseAttributes)AttributesOf.GetValue(item, null);
                FieldInfo pk = BaseBusinessObject.PkField(attributes);
                foreach (FieldInfo field in BaseBusinessObject.Fields(attributes).Where(f => f != pk))
                {
                    object[] args = { field.Name, element, null };
                    try
                    {
                        if ((bool)SpecialUniqueID.Invoke(collection, args)) field.SetValue(attributes, DBEngine.ToType(args[2], field.FieldType));
                    }
                    catch (TargetInvocationException e) { throw e.InnerException; }
                }
                if (collection.ParentObject is BaseBusinessObject) item.SetForeignKey((BaseBusinessObject)collection.ParentObject);
                item.Save();
                items.Add(item);
            }
            collection.Refresh();
            return items;
        }
    }
}
