/*
 * Business object that links one profile to one filter by holding both keys in its attribute set.
 * The key properties read and write the attribute fields. Profile and Filter resolve the linked
 * objects lazily from those keys, and their setters write the new object's key back into the same
 * fields.
 */
using System.Data.SqlClient;

using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	public class ProfileFilter : BaseBusinessObject
	{
		Profile _Profile;
		Filter _Filter;

		/// <summary>
		/// Backing store for both keys, returned by the Attributes override so the key properties
		/// and anything that reads Attributes share one instance.
		/// </summary>
		private ProfileFilterAttributes _Attributes = new ProfileFilterAttributes();

    public ProfileFilter(BusinessCore inBusinessCore, int PrimaryKey)
      : base(inBusinessCore, PrimaryKey)
			{
			}

    public ProfileFilter(BusinessCore inBusinessCore, ObjectData Data, string Property)
      : base(inBusinessCore, Data, Property)
			{
			}

    public ProfileFilter( BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects)
			:base(inBusinessCore, propertyInfos, KeyObjects)
			{
			}

    public ProfileFilter( BusinessCore inBusinessCore )
      : base(inBusinessCore)
			{
			}

		protected override BaseAttributes Attributes
		{
			get
			{
				return _Attributes;
			}
		}

		public int FiltrID
		{
			get
			{
				// CheckAttributes runs with the property name before the field is read; IDProfile
				// follows the same read pattern.
				CheckAttributes( "FiltrID" );
        return _Attributes.FiltrID;
			}
			set
			{
        // SetAttrribute receives the field by ref, and its return value is stored back into that
        // same field.
        _Attributes.FiltrID = SetAttrribute( ref _Attributes.FiltrID, value );
			}
		}

		public int IDProfile
		{
			get
			{
				CheckAttributes( "IDProfile" );
        return _Attributes.IDProfile;
			}
			set
			{
        _Attributes.IDProfile = SetAttrribute( ref _Attributes.IDProfile, value );
			}
		}

    public Profile Profile
    {
      // The previous cached object and the IDProfile key are passed in, and whatever comes back
      // replaces the _Profile cache.
      get { return _Profile = (Profile)GetPropertyValue("Profile", _Profile, this.IDProfile); }
      // Assigning null writes int.MinValue into IDProfile through the ref; otherwise the new
      // profile's own IDProfile is written there.
      set { _Profile = (Profile)SetProperty(_Profile, value, ref _Attributes.IDProfile, value != null ? value.IDProfile : int.MinValue); }
    }

    public Filter Filter
    {
      get { return _Filter = (Filter)GetPropertyValue("Filter", _Filter, this.FiltrID); }
      // Same scheme for the filter: null stores int.MinValue in FiltrID, and an object stores its
      // own FiltrID.
      set { _Filter = (Filter)SetProperty(_Filter, value, ref _Attributes.FiltrID, value != null ? value.FiltrID : int.MinValue); }
    }
	}
}
