/*
 * Represents one skin usage condition as a business object: a record tying a skin and a profile to
 * optional language, level, manufacturer and product keys, plus a default flag and a Guid string.
 * Scalar values live in a SkinUsageConditionAttributes instance that the base class reaches
 * through the Attributes override. Each getter calls CheckAttributes with its property name before
 * reading, and each setter stores whatever SetAttrribute returns. Navigation properties pair a
 * cached related object with its ID field, so setting an object rewrites the ID and reading passes
 * the current ID to the base lookup.
 */
namespace Quaretix.InShop.LayoutModule
{
    #region Using declarations

    using System;
    using System.Reflection;

    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.BusinessLayer.BusinessConfig;
    using Quaretix.InShop.MicroCore;
	#endregion

    public class SkinUsageCondition : BaseBusinessObject
    {
        /// <summary>
        /// Cached related objects, one per navigation property; each is overwritten by the result
        /// of GetPropertyValue on every read and by the result of SetProperty on every write.
        /// </summary>
        private Profile _Profile;
        private Skin _Skin;
        private Language _Language;
        private Level _Level;
        private Manufacturer _Manufacturer;
        private Product _Product;

        /// <summary>
        /// Holds every scalar value of this record; it is created with the object, so the ref
        /// arguments used by the setters below point into this instance from the start.
        /// </summary>
        private SkinUsageConditionAttributes _Attributes = new SkinUsageConditionAttributes();

        /// <summary>
        /// Each constructor passes its arguments unchanged to the matching BaseBusinessObject
        /// constructor and adds nothing of its own.
        /// </summary>
        public SkinUsageCondition(BusinessCore inBusinessCore, Int32 PrimaryKey)
            : base(inBusinessCore, PrimaryKey)
        {
        }

        public SkinUsageCondition(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        {
        }

        public SkinUsageCondition(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects)
        {
        }

        public SkinUsageCondition(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, object[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects)
        {
        }

        public SkinUsageCondition(BusinessCore inBusinessCore)
            : base(inBusinessCore)
        {
        }


        /// <summary>
        /// Hands the concrete attribute record to the base class under the BaseAttributes type that
        /// the override requires.
        /// </summary>
        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }

        public int RowID
        {
            get
            {
                // Pattern for every scalar property below: CheckAttributes receives the property
                // name first, and only then is the field read from _Attributes.
                CheckAttributes("RowID");
                return _Attributes.RowID;
            }
            // The field is passed by ref and the returned value is also assigned back, so the
            // field ends up holding whatever SetAttrribute returns.
            set { _Attributes.RowID = SetAttrribute(ref _Attributes.RowID, value); }
        }
        public int IDLevel
        {
            get
            {
                CheckAttributes("IDLevel");
                return _Attributes.IDLevel;
            }
            set { _Attributes.IDLevel = SetAttrribute(ref _Attributes.IDLevel, value); }
        }
        public int IDProduct
        {
            get
            {
                CheckAttributes("IDProduct");
                return _Attributes.IDProduct;
            }
            set { _Attributes.IDProduct = SetAttrribute(ref _Attributes.IDProduct, value); }
        }
        public int IDManufacturer
        {
            get
            {
                CheckAttributes("IDManufacturer");
                return _Attributes.IDManufacturer;
            }
            set { _Attributes.IDManufacturer = SetAttrribute(ref _Attributes.IDManufacturer, value); }
        }
        public int IDLanguage
        {
            get
            {
                CheckAttributes("IDLanguage");
                return _Attributes.IDLanguage;
            }
            set { _Attributes.IDLanguage = SetAttrribute(ref _Attributes.IDLanguage, value); }
        }
        /// <summary>
        /// IDSkin has no setter; it changes only when the Skin property is set, which passes
        /// _Attributes.IDSkin by ref to SetProperty.
        /// </summary>
        public int IDSkin
        {
            get
            {
                CheckAttributes("IDSkin");
                return _Attributes.IDSkin;
            }
        }
        /// <summary>
        /// Likewise IDProfile is read-only here and is written only through the Profile setter.
        /// </summary>
        public int IDProfile
        {
            get
            {
                CheckAttributes("IDProfile");
                return _Attributes.IDProfile;
            }
        }
        public bool IsDefault
        {
            get
            {
                CheckAttributes("IsDefault");
                return _Attributes.IsDefault;
            }
            set { _Attributes.IsDefault = SetAttrribute(ref _Attributes.IsDefault, value); }
        }
        public String Guid
        {
            get
            {
                CheckAttributes("Guid");
                return _Attributes.Guid;
            }
            set { _Attributes.Guid = SetAttrribute(ref _Attributes.Guid, value); }
        }

        public Profile Profile
        {
            get
            {
                // The result of GetPropertyValue is stored back into _Profile, so the object
                // returned for the current IDProfile becomes the cached one for the next read.
                return _Profile = (Profile)base.GetPropertyValue("Profile", _Profile, IDProfile);
            }
            set
            {
                // A null profile passes Int32.MinValue as the new key for IDProfile; otherwise the
                // assigned profile's own IDProfile is used.
                _Profile = (Profile)base.SetProperty(_Profile, value, ref _Attributes.IDProfile, (value != null) ? value.IDProfile : Int32.MinValue);
            }
        }

        public Skin Skin
        {
            get
            {
                return _Skin = (Skin)base.GetPropertyValue("Skin", _Skin, IDSkin);
            }
            set
            {
                _Skin = (Skin)base.SetProperty(_Skin, value, ref _Attributes.IDSkin, (value != null) ? value.IDSkin : Int32.MinValue);
            }
        }

        /// <summary>
        /// Language, Level, Manufacturer and Product follow the same get and set pairing, but
        /// unlike IDSkin and IDProfile their ID fields also have public setters of their own.
        /// </summary>
        public Language Language
        {
            get
            {
                return _Language = (Language)base.GetPropertyValue("Language", _Language, IDLanguage);
            }
            set
            {
                _Language = (Language)base.SetProperty(_Language, value, ref _Attributes.IDLanguage, (value != null) ? value.IDLanguage : Int32.MinValue);
            }
        }

        public Level Level
        {
            get
            {
                return _Level = (Level)base.GetPropertyValue("Level", _Level, IDLevel);
            }
            set
            {
                _Level = (Level)base.SetProperty(_Level, value, ref _Attributes.IDLevel, (value != null) ? value.IDLevel : Int32.MinValue);
            }
        }

        public Manufacturer Manufacturer
        {
            get
            {
                return _Manufacturer = (Manufacturer)base.GetPropertyValue("Manufacturer", _Manufacturer, IDManufacturer);
            }
            set
            {
                _Manufacturer = (Manufacturer)base.SetProperty(_Manufacturer, value, ref _Attributes.IDManufacturer, (value != null) ? value.IDManufacturer : Int32.MinValue);
            }
        }

        public Product Product
        {
            get
            {
                return _Product = (Product)base.GetPropertyValue("Product", _Product, IDProduct);
            }
            set
            {
                _Product = (Product)base.SetProperty(_Product, value, ref _Attributes.IDProduct, (value != null) ? value.IDProduct : Int32.MinValue);
            }
        }

    }//------------------------ END SkinUsageCondition ---------------------

}//------------------------------ END ----------------------------
