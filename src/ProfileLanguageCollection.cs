/*
 * Holds a profile's language rows and finds them by default flag or by language ID. Items come
 * back typed through the indexer. The search and removal methods scan in index order and act on
 * the first match.
 */
using Quaretix.InShop.BusinessLayer;

namespace Quaretix.InShop.LayoutModule
{
	/// <summary>
	/// Kolekce jazyků profilu.
	/// </summary>
	public class ProfileLanguageCollection: BasicCollection
	{
    public ProfileLanguageCollection(BusinessCore inpBussinessCore, string inpName)
      : base(inpBussinessCore, inpName)
		{	}

    public ProfileLanguageCollection(BusinessCore inpBussinessCore, string inpName, Profile Owner)
      : base(inpBussinessCore, inpName, Owner)
		{
		}

    public ProfileLanguageCollection(BasicCollection parentCollection)
      : base(parentCollection)
    { }

    /// <summary>
    /// Hides the base indexer; a stored item that is not a ProfileLanguage makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public new ProfileLanguage this[int index]
		{
			get
			{ 
				return (ProfileLanguage)GetObject(index);
			}
		}

    /// <summary>
    /// Vyhledá jazyk pøirazený profilu jako implicitní
    /// </summary>
    public ProfileLanguage FindDefaultInProfile()
    {
      // Returns the first item marked as default; an empty collection or one with no default gives
      // null.
      for (int i = 0; i < this.Count; i++)
        if (this[i].IsDefault)
          return this[i];

      return null;
    }

    /// <summary>
    /// vyhledá polo¾ku podle id jazyka
    /// </summary>
    public ProfileLanguage FindBylanguage( int idlang)
    {
        for (int i = 0; i < this.Count; i++)
        {
            // A set key is compared directly; an unset key (int.MinValue) is compared through the
            // loaded Language object instead.
            if( this[i].IDLanguage != int.MinValue )
            {
                if (this[i].IDLanguage == idlang)
                    return this[i];
            }
            else
            {
                if (this[i].Language.IDLanguage == idlang)
                    return this[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Odstraní z kolekce první položku shodnou se zadanou jazykovou mutací
    /// </summary>
    /// <param name="profileLang">Odstraňovaná jazyková mutace</param>
    public void Remove( ProfileLanguage profileLang)
    {
        // Null input is ignored, and only the first item for which Compare returns true is
        // removed.
        if (profileLang != null)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (profileLang.Compare(this[i]))
                {
                    Remove(i);
                    // Stopping here also keeps the loop from skipping the item that shifts down
                    // into index i.
                    break;
                }
            }
        }
    }

    public override bool CanBeCached()
    {
      // In XML feed mode the collection counts as cacheable; otherwise the base rule decides.
      if (_BusinessCore.XmlFeedMode == true) 
        return true;

      return base.CanBeCached();
    }
      
	}
}
