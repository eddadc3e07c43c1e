/*
 * Business object for one user text in one profile and language. It holds a default text, a user
 * override and a flag choosing between them. It can be loaded by primary key or by the profile,
 * language and user text ids together. Profile, UserText and Language are resolved from their
 * stored ids when read. The per-template default texts are a child collection created on first
 * access with this object as owner.
 */
using System;
using Quaretix.InShop.Misc;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Attribute record: RowID is the primary key, ids start at int.MinValue, texts start empty and
    /// UseUserText starts false.
    /// </summary>
    public class UserLanguageTextAttributes : BaseAttributes
    {
        public int RowID = int.MinValue;
        public string DefaultText = string.Empty;
        public string Text = string.Empty;
        public bool UseUserText = false;        
        public int IDProfile = int.MinValue;
        public int IDLanguage = int.MinValue;
        public int IDUserText = int.MinValue;

        public override int GetPrimaryKey() { return RowID; }
        public override void SetPrimaryKey(int Value) { RowID = Value; }
    }

    public class UserLanguageText : BaseBusinessObject
    {        
        private Profile _Profile;
        private UserText _UserText;
        private Language _Language;
        private UserLanguageDefTextForTemplateCollection _UserLanguageDefTextForTemplates;
        
        private UserLanguageTextAttributes _Attributes = new UserLanguageTextAttributes();        

        public UserLanguageText(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey) { }

        /// <summary>
        /// Loads the row matching all three foreign keys. The key names carry an int prefix and are
        /// paired by position with the values.
        /// </summary>
        public UserLanguageText(BusinessCore inBusinessCore, int IDProfile, int IDLanguage, int IDUserText)
            : base(inBusinessCore)
        {
            String[] cNames = new string[3] { "intIDProfile", "intIDLanguage", "intIDUserText" };
            object[] cKeyObjs = new object[3] { IDProfile, IDLanguage,IDUserText };
            LoadByForeignKeys(cNames, cKeyObjs);
        }       
        
        public UserLanguageText(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) { }

        public UserLanguageText(BusinessCore inBusinessCore) : base(inBusinessCore) { }

        public UserLanguageText(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects)
        { }

        public UserLanguageText(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects)
        { }
        
        #region Properties

        protected override BaseAttributes Attributes { get { return _Attributes; } }

        /// <summary>
        /// Unlike the other ids here, RowID also has a setter.
        /// </summary>
        public int RowID
        {
            get { CheckAttributes("RowID"); return _Attributes.RowID; }
            set { _Attributes.RowID = SetAttrribute(ref _Attributes.RowID, value); }
        }

        [WriteLimitationAttribute(Limitation = EnumPropertyWriteLimitation.PropertyWriteLimitationNone)]
        public string DefaultText
        {
            get { CheckAttributes("DefaultText"); return _Attributes.DefaultText; }
            set { _Attributes.DefaultText = SetAttrribute(ref _Attributes.DefaultText, value); }
        }

        public string Text
        {
            get { CheckAttributes("Text"); return _Attributes.Text; }
            set { _Attributes.Text = SetAttrribute(ref _Attributes.Text, value); }
        }

        public bool UseUserText
        {
            get { CheckAttributes("UseUserText"); return _Attributes.UseUserText; }
            set { _Attributes.UseUserText = SetAttrribute(ref _Attributes.UseUserText, value); }
        }

        /// <summary>
        /// IDProfile, IDLanguage and IDUserText are read-only; they change only through the
        /// Profile, Language and UserText setters.
        /// </summary>
        public int IDProfile
        {
            get { CheckAttributes("IDProfile"); return _Attributes.IDProfile; }            
        }

        public int IDLanguage
        {
            get { CheckAttributes("IDLanguage"); return _Attributes.IDLanguage; }            
        }

        public int IDUserText
        {
            get { CheckAttributes("IDUserText"); return _Attributes.IDUserText; }            
        }
        #endregion


        /// <summary>
        /// Returns Text only when UseUserText is true; otherwise DefaultText, even if Text is
        /// filled. Example: UseUserText false, Text "Hi", DefaultText "Hello" gives "Hello".
        /// </summary>
        public string GetText()
        {
            if (UseUserText)
                return Text;
            else
            {
                return DefaultText;
            }
        }

        public Profile Profile
        {
            get { return _Profile = (Profile)GetPropertyValue("Profile", _Profile, IDProfile); }
            // Writes the assigned profile's IDProfile, or int.MinValue for null, into the
            // attributes.
            set { _Profile = (Profile)SetProperty(_Profile, value, ref _Attributes.IDProfile, (value != null) ? value.IDProfile : int.MinValue); }
        }

        public UserText UserText
        {
            get { return _UserText = (UserText)GetPropertyValue("UserText", _UserText, IDUserText); }
            set { _UserText = (UserText)SetProperty(_UserText, value, ref _Attributes.IDUserText, (value != null) ? value.IDUserText : int.MinValue); }
        }

        public Language Language
        {
            get { return _Language = (Language)GetPropertyValue("Language", _Language, IDLanguage); }
            set { _Language = (Language)SetProperty(_Language, value, ref _Attributes.IDLanguage, (value != null) ? value.IDLanguage : int.MinValue); }
        }

        /// <summary>
        /// Held only on this instance, not in the attribute record.
        /// </summary>
        public string OriginalText { get; set; }

        /// <summary>
        /// Created on first read with this text as owner, and kept for later reads.
        /// </summary>
        public UserLanguageDefTextForTemplateCollection UserLanguageDefTextForTemplates
        {
            get {
                if (_UserLanguageDefTextForTemplates == null)
                    _UserLanguageDefTextForTemplates = new UserLanguageDefTextForTemplateCollection(_BusinessCore, "UserLanguageDefTextForTemplateCollection", this);
                return _UserLanguageDefTextForTemplates;
            }
        }
    }
}
