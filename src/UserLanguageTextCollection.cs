/*
 * Holds the language-specific text variants of a text item and looks them up by the pair of
 * profile ID and language ID, using linear scans. GetByProfileAndLang returns the first matching
 * entry or null. RemoveByProfileAndLang removes only the first match. CopyTo builds a manually
 * filled sub-collection of fresh copies and hands it to a target text item, replacing that item's
 * collection.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.BusinessConfig;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.Misc.Exceptions;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Language collection
    /// </summary>
    public class UserLanguageTextCollection : BasicCollection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inpBussinessCore">Instance of BusinessCore</param>
        /// <param name="inpName">Collection name</param>
        public UserLanguageTextCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        {

        }


        /// <summary>
        /// UserText creates its lazily built AllUserLanguageTexts collection through this overload
        /// and passes itself as the owner.
        /// </summary>
        public UserLanguageTextCollection(BusinessCore inpBussinessCore, string inpName, UserText Owner)
            : base(inpBussinessCore, inpName, Owner)
        {

        }


        /// <summary>
        /// Creates sub-collection
        /// </summary>
        /// <param name="ParentCollection"></param>
        public UserLanguageTextCollection(BasicCollection ParentCollection)
            : base(ParentCollection)
        {
        }

        /// <summary>
        /// Indexer.
        /// </summary>
        public new UserLanguageText this[int index]
        {
            get
            {
                // The cast assumes every stored object is a UserLanguageText; an object of another
                // type would throw InvalidCastException.
                return (UserLanguageText)GetObject(index);
            }
        }

        public void RemoveByProfileAndLang(int IDProfile, int IDLanguage)
        {
            // The value -1 means no match was found. The loop stops at the first match, so if a
            // profile and language pair appears twice, only the earlier entry is removed.
            int idx = -1;
            for (int i = 0; i < Count; i++)
            {
                UserLanguageText item = this[i];
                if (item.IDProfile == IDProfile && item.IDLanguage == IDLanguage)
                {
                    idx = i;
                    break;
                }
            }

            if (idx > -1)
                Remove(idx);
        }


        public UserLanguageText GetByProfileAndLang(Profile profile, Language language)
        {
            // Both arguments are dereferenced here, so a null profile or a null language throws
            // NullReferenceException.
            return GetByProfileAndLang(profile.IDProfile, language.IDLanguage);
        }


        public UserLanguageText GetByProfileAndLang(int IDProfile, int IDLanguage)
        {
            // The result stays null when nothing matches, for example a lookup for IDProfile 3 and
            // IDLanguage 2 with no such entry. AddLanguageText treats that null as the signal to
            // create a new entry.
            UserLanguageText retItem = null;
            for (int i = 0; i < Count; i++)
            {
                UserLanguageText item = this[i];
                if (item.IDProfile == IDProfile && item.IDLanguage == IDLanguage)
                {
                    retItem = item;
                    break;
                }
            }

            return retItem;
        }


        public void CopyTo(UserText targetText)
        {
            UserLanguageTextCollection newUserTextCollection = new UserLanguageTextCollection(this);
            // The sub-collection is derived from this one and marked ManuallyFilled before any
            // items are added to it.
            newUserTextCollection.ManuallyFilled = true;

            for (int i = 0; i < Count; i++)
            {
                // Each copy is a new object that takes its fields from the source entry and has
                // its UserText pointed at the target, so the source and target text items never
                // share entries.
                UserLanguageText item = new UserLanguageText(_BusinessCore);
                this[i].CopyTo(item);
                item.UserText = targetText;
                newUserTextCollection.Add(item);
            }

            // This assignment goes through the internal setter and replaces whatever collection
            // the target had already loaded.
            targetText.AllUserLanguageTexts = newUserTextCollection;
        }
    }
}
