/*
 * Business object holding the default value of a user language text for one template set, keyed by
 * its own RowID. It can be loaded by primary key or by the pair of user language text id and
 * template set id. Its reference properties resolve UserLanguageText and TemplateSet from the
 * stored ids and cache them. Their setters write the assigned object's id back into the
 * attributes, so id and object stay in step.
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
    /// Attribute record: RowID is the primary key, ids start at int.MinValue as unset, and
    /// DefaultValue starts empty.
    /// </summary>
    public class UserLanguageDefTextForTemplateAttributes : BaseAttributes
    {
        public int RowID = int.MinValue;
        public int IDUserLanguageText = int.MinValue;
        public int IDTemplateSet = int.MinValue;
        public string DefaultValue = string.Empty;

        public override int GetPrimaryKey() { return RowID; }
        public override void SetPrimaryKey(int Value) { RowID = Value; }
           }

    public class UserLanguageDefTextForTemplate : BaseBusinessObject
    {
        private UserLanguageText _UserLanguageText;
        private TemplateSet _TemplateSet;
        
        private UserLanguageDefTextForTemplateAttributes _Attributes = new UserLanguageDefTextForTemplateAttributes();

        public UserLanguageDefTextForTemplate(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey) { }

        public UserLanguageDefTextForTemplate(BusinessCore inBusinessCore) : base(inBusinessCore) { }

        /// <summary>
        /// Loads the row matching both foreign keys; the name and value arrays are paired by
        /// position.
        /// </summary>
        public UserLanguageDefTextForTemplate(BusinessCore inBusinessCore, int IDUserLanguageText, int IDTemplateSet)
            : base(inBusinessCore)
        {
            String[] cNames = new string[2] { "IDUserLanguageText", "IDTemplateSet" };
            object[] cKeyObjs = new object[2] { IDUserLanguageText, IDTemplateSet };
            LoadByForeignKeys(cNames, cKeyObjs);
        }       

        public UserLanguageDefTextForTemplate(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) { }

        public UserLanguageDefTextForTemplate(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects) { }

        public UserLanguageDefTextForTemplate(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, object[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects) { }        

        #region Properties

        protected override BaseAttributes Attributes { get { return _Attributes; } }

        public int RowID
        {
            get { CheckAttributes("RowID"); return _Attributes.RowID; }
        }

        /// <summary>
        /// Read-only here; the id changes only through the UserLanguageText setter.
        /// </summary>
        public int IDUserLanguageText
        {
            get { CheckAttributes("IDUserLanguageText"); return _Attributes.IDUserLanguageText; }            
        }

        /// <summary>
        /// Unlike IDUserLanguageText, this id can be set directly as well as through the
        /// TemplateSet property.
        /// </summary>
        public int IDTemplateSet
        {
            get { CheckAttributes("IDTemplateSet"); return _Attributes.IDTemplateSet; }
            set { _Attributes.IDTemplateSet = SetAttrribute(ref _Attributes.IDTemplateSet, value); }
        }

        public string DefaultValue
        {
            get { CheckAttributes("DefaultValue"); return _Attributes.DefaultValue; }
            set { _Attributes.DefaultValue = SetAttrribute(ref _Attributes.DefaultValue, value); }
        }

        public UserLanguageText UserLanguageText
        {
            // Resolves the text from IDUserLanguageText and keeps it in _UserLanguageText.
            get { return _UserLanguageText = (UserLanguageText)GetPropertyValue("UserLanguageText", _UserLanguageText, IDUserLanguageText); }
            // The stored foreign key is the assigned object's RowID, its primary key, or
            // int.MinValue for null.
            set { _UserLanguageText = (UserLanguageText)SetProperty(_UserLanguageText, value, ref _Attributes.IDUserLanguageText, (value != null) ? value.RowID : int.MinValue); }
        }        

        public TemplateSet TemplateSet
        {
            get { return _TemplateSet = (TemplateSet)GetPropertyValue("TemplateSet", _TemplateSet, IDTemplateSet); }
            // Stores the assigned set's IDTemplateSet, or int.MinValue when cleared.
            set { _TemplateSet = (TemplateSet)SetProperty(_TemplateSet, value, ref _Attributes.IDTemplateSet, (value != null) ? value.IDTemplateSet : int.MinValue); }
        }

        #endregion        
    }
}
