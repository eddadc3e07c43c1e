/*
 * Keeps the string values of a tag property, one per profile and language pair, and reads and
 * writes them as typed values. Writes go through StaticFunctions.ConvertToSystemType and ToString;
 * reads go through TagProperties.GetOverTypedValue. Lookups, removals and setters all find an
 * entry by scanning for the pair. Clone makes a separate copy of the entries, and UpdateBy merges
 * an edited collection back into this one.
 */
using System;
using System.Collections.Generic;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.Misc.General;

namespace Quaretix.InShop.LayoutModule
{
    public class TagPropertyLangValueCollection : BasicCollection
    {
        public TagPropertyLangValueCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName) { }

        public TagPropertyLangValueCollection(BusinessCore inpBussinessCore, string inpName, TagProperties Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }

        public TagPropertyLangValueCollection(BasicCollection ParentCollection) : base(ParentCollection) { }

        public TagPropertyLangValue this[int index]
        {
            get { return (TagPropertyLangValue)GetObject(index); }
        }

        public void RemoveProfileAndLanguage(int IDProfile, int IDLanguage)
        {
            // The scan keeps going after a match, so when a pair occurs more than once only the
            // last entry is removed.
            int removeIndex = -1;
            for (int i = 0; i < this.Count; i++)
            {
                if ((this[i].IDProfile == IDProfile) && (this[i].IDLanguage == IDLanguage))
                    removeIndex = i;
            }

            if (removeIndex > -1)
                this.Remove(removeIndex);
        }

        public TagPropertyLangValue GetByProfileAndLanguage(int IDProfile, int IDLanguage)
        {
            // Returns the last entry matching the pair, or null when there is none; the removal
            // methods target this same entry.
            TagPropertyLangValue result = null;
            for (int i = 0; i < this.Count; i++)
            {
                if ((this[i].IDProfile == IDProfile) && (this[i].IDLanguage == IDLanguage))
                    result = this[i];
            }

            return result;
        }

        /// <summary>
        /// Returns null when no entry exists for the pair, whatever type is requested.
        /// </summary>
        public Object GetValue(int IDProfile, int IDLanguage, Type type)
        {
            Object result = null;
            TagPropertyLangValue val = GetByProfileAndLanguage(IDProfile, IDLanguage);
            if (val != null)
            {
                result = TagProperties.GetOverTypedValue(val.strValue, type);
            }
            return result;
        }

        public void SetTagPropertyLangValue(int IDTagProperties, int IDLanguage, int IDProfile, Object Value, Type type)
        {
            TagPropertyLangValue val = GetByProfileAndLanguage(IDProfile, IDLanguage);
            // A missing entry is created only for a non-null Value; a null Value on an existing
            // entry keeps the entry but sets its strValue to null.
            if (val == null)
            {
                if (Value == null)
                    return;
                val = new TagPropertyLangValue(_BusinessCore, IDTagProperties, IDProfile, IDLanguage, true);
                this.Add(val);
            }
            object convValue = StaticFunctions.ConvertToSystemType(Value, type);
            val.strValue = (convValue != null ? convValue.ToString() : null); 
        }

        public void SetTagPropertyLangValueUrlRef(int IDLanguage, int IDProfile, URLReference urlReference)
        {
            TagPropertyLangValue val = GetByProfileAndLanguage(IDProfile, IDLanguage);
            // Does nothing when no entry exists; unlike the value setter, it never creates one.
            if (val != null)
            {
                val.UrlReference = urlReference;
            }            
        }

        public void RemoveValueForLanguage(int IDLanguage, int IDProfile)
        {
            // Walking from the end and stopping at the first hit removes the last matching entry.
            for (int cnt = this.Count - 1; cnt >= 0; cnt--)
            {
                TagPropertyLangValue item = this[cnt];
                if ((item.IDLanguage == IDLanguage) && (item.IDProfile == IDProfile))
                {
                    this.Remove(cnt);
                    return;
                }
            }
        }

        public TagPropertyLangValueCollection Clone()
        {
            TagPropertyLangValueCollection coll = new TagPropertyLangValueCollection(this._BusinessCore, "LangValues");
            // The items are new TagPropertyLangValue objects filled by CopyTo, not the entries of
            // this collection.
            coll.ManuallyFilled = true;
            for (int i = 0; i < this.Count; i++)
            {
                TagPropertyLangValue item = new TagPropertyLangValue(this._BusinessCore);
                this[i].CopyTo(item);
                coll.Add(item);
            }

            return coll; 
        }

        public void UpdateBy(TagPropertyLangValueCollection source)
        {
            // Starts as every current entry; whatever is still in it after the loop had no
            // counterpart in source and is removed. Example: this holds A and B, and source holds
            // an updated A and a new C. A's content is copied over, C is appended and B is
            // removed.
            BaseBusinessObjectList itemsToRemove = this.GetItems();
            for (int i = 0; i < source.Count; i++)
            {
                TagPropertyLangValue sourceLangValue = source[i];
                int idx = itemsToRemove.IndexOf(sourceLangValue);
                if (idx > -1)
                {
                    // changed
                    if (sourceLangValue.GetTotalSaveState() == EnumSaveState.Updated)
                    {
                        TagPropertyLangValue currentValue = itemsToRemove[idx] as TagPropertyLangValue;

                        // update content
                        sourceLangValue.CopyTo(currentValue);
                    }

                    // remove from removeList, so the will stay
                    itemsToRemove.Remove(sourceLangValue);

                }
                else
                {
                    // append to destination
                    this.Add(sourceLangValue);
                }
            }

            // delete languages that does not appeared in source collection
            this.Remove(itemsToRemove); 
        }
    }
}
