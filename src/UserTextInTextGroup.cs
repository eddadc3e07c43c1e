/*
 * Models the link row between a user text and a text group, plus the collections that list such
 * rows. UserTextInTextGroupAttributes holds the three integer keys, and int.MinValue marks a key
 * as unset. UserTextInTextGroup exposes those keys through checked getters and fetches the linked
 * UserText and TextGroup from them. BuiltUserTextInTextGroupCollection limits loading to rows with
 * BuiltIn equal to 1. When an added link points to a text that is not yet built-in, that
 * collection makes the text built-in instead of storing the link.
 */
using System.Reflection;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Atributy UserTextInTextGroup - misto pro vazebni tabulku
    /// </summary>
    public class UserTextInTextGroupAttributes : BaseAttributes
    {
        /// <summary>
        /// Only the link row's own identifier is returned as the primary key; IDUserText and
        /// IDTextGroup are not part of it.
        /// </summary>
        public override int GetPrimaryKey()
        {
            return this.IDUserTextInTextGroup;
        }
        public override void SetPrimaryKey(int Value)
        {
            this.IDUserTextInTextGroup = Value;
        }

        public UserTextInTextGroupAttributes() : base()
        { }

        /// <summary>
        /// int.MinValue is the unset value for all three keys. The relation setters below write it
        /// back when null is assigned.
        /// </summary>
        public int IDUserTextInTextGroup = int.MinValue;
        public int IDUserText = int.MinValue;
        public int IDTextGroup = int.MinValue;
    }

    /// <summary>
    /// Vlastni vazebni tabulka UserText<-->TextGroup
    /// </summary>
    public class UserTextInTextGroup : BaseBusinessObject
    {
        private UserText _UserText;
        private TextGroup _TextGroup;

        /// <summary>
        /// Atributy 
        /// </summary>
        private UserTextInTextGroupAttributes _Attributes = new UserTextInTextGroupAttributes();
        /// <summary>
        /// Hands the base class the single attributes instance created together with this object.
        /// </summary>
        protected override BaseAttributes Attributes
        {
            get
            {
                return _Attributes;
            }
        }

        #region Public vlastnosti
          #region IDentifikator
            public int IDUserText
            {
                get
                {
                    // CheckAttributes is called with the property name before each key is read.
                    // The two foreign keys have no setters and change only through the UserText
                    // and TextGroup properties.
                    CheckAttributes("IDUserText");
                    return _Attributes.IDUserText;
                }
            }
            public int IDTextGroup
            {
                get
                {
                    CheckAttributes("IDTextGroup");
                    return _Attributes.IDTextGroup;
                }
            }
            public int IDUserTextInTextGroup
            {
                get
                {
                    CheckAttributes("IDUserTextInTextGroup");
                    return _Attributes.IDUserTextInTextGroup;
                }
                set
                {
                    // The field is passed to SetAttrribute by reference, and its return value is
                    // assigned back to that same field.
                    _Attributes.IDUserTextInTextGroup = SetAttrribute(ref _Attributes.IDUserTextInTextGroup, value);
                }
            }
          #endregion

          #region Referovane tabunky
            /// <summary>
            /// Provazana uzivatelska Sablona UserText, bez urceni typu!!!!
            /// </summary>
             public UserText UserText
            {
                get
                {
                    // Passes the cached object and the current IDUserText to GetPropertyValue;
                    // whatever it returns replaces the cache on every read.
                    return _UserText = (UserText)GetPropertyValue("UserText", _UserText, IDUserText);
                }

                set
                {
                    // SetProperty receives the IDUserText field by reference together with the new
                    // key. That key is the assigned text's IDUserText, or int.MinValue for null,
                    // so the foreign key follows the assigned object.
                    _UserText = (UserText)SetProperty(_UserText, value, ref _Attributes.IDUserText, value != null ? value.IDUserText : int.MinValue);
                }
            }

            /// <summary>
            /// Skupina textu, ve které je text z této tabulky   
            /// </summary>
            public TextGroup TextGroup
            {
                get
                {
                    // Same pattern as UserText, keyed by IDTextGroup.
                    return _TextGroup = (TextGroup)GetPropertyValue("TextGroup", _TextGroup, IDTextGroup);
                }
                set
                {
                    // Assigning null stores int.MinValue in IDTextGroup.
                    _TextGroup = (TextGroup)SetProperty(_TextGroup, value, ref _Attributes.IDTextGroup, value != null ? value.IDTextGroup : int.MinValue);
                }
            }
          #endregion
        #endregion

        #region Konstruktory
            public UserTextInTextGroup(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey)
            { }

            public UserTextInTextGroup(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property)
            { }
            
            public UserTextInTextGroup(BusinessCore inBusinessCore) : base(inBusinessCore)
            { }

            /// <summary>
            /// Two overloads take property descriptors with key values: one takes the keys as
            /// business objects, the other as plain objects.
            /// </summary>
            public UserTextInTextGroup(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects) : base(inBusinessCore, propertyInfos, KeyObjects)
            { }
            public UserTextInTextGroup(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, object[] KeyObjects) : base(inBusinessCore, propertyInfos, KeyObjects)
            { }
        #endregion 
    }

    /// <summary>
    /// Kolekce UserTextInTextGroup
    /// </summary>
    public class UserTextInTextGroupCollection : BasicCollection
    {
        public UserTextInTextGroupCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName)
        { }

        public UserTextInTextGroupCollection(BusinessCore inpBussinessCore, string inpName, TextGroup Owner) : base(inpBussinessCore, inpName, Owner)
        { }

        public UserTextInTextGroupCollection(BasicCollection ParentCollection) : base(ParentCollection)
        { }

        /// <summary>
        /// Protected, so a collection owned by one UserText is built only through a subclass such
        /// as UserTextInTextGroupForUserTextCollection.
        /// </summary>
        protected UserTextInTextGroupCollection(BusinessCore inpBussinessCore, string inpName, UserText Owner) : base(inpBussinessCore, inpName, Owner)
        { }

        /// <summary>
        /// Hides the base indexer with a typed one. The cast throws if the object stored at that
        /// index is not a UserTextInTextGroup.
        /// </summary>
        public new UserTextInTextGroup this[int index]
        {
            get { return (UserTextInTextGroup)GetObject(index); }
        }
    }

    /// <summary>
    /// Kolekce UserTextInTextGroup pro jeden text
    /// </summary>
    public class UserTextInTextGroupForUserTextCollection : UserTextInTextGroupCollection
    {
        public UserTextInTextGroupForUserTextCollection(BusinessCore inpBussinessCore, string inpName, UserText Owner) : base(inpBussinessCore, inpName, Owner)
        {

        }
    }

    /// <summary>
    /// Kolekce UserTextInTextGroup pro jednu skupinu
    /// </summary>
    public class BuiltUserTextInTextGroupCollection : UserTextInTextGroupCollection
    {
        public BuiltUserTextInTextGroupCollection(BusinessCore inpBussinessCore, string inpName, TextGroup Owner) : base(inpBussinessCore, inpName, Owner)
        { }

        /// <summary>
        /// Runs the base conditions first, then appends a filter so that only rows whose BuiltIn
        /// value equals 1 are loaded.
        /// </summary>
        protected override void AddBasicConditions()
        {
            base.AddBasicConditions();
            WhereFilterValue where = ((FilterBindOperator)DynamicSql.FilterRoot).AddFilterValue(_BusinessCore.Config.GetConstraint("BuiltIn"));
            where.Value = 1;
            where.CompareOperator = EnumCompareOperator.Equal;
        }

        /// <summary>
        /// Null objects and objects of any other type fall through both branches and are ignored
        /// without error.
        /// </summary>
        public override void Add(BaseBusinessObject businessObject, bool checkValidity)
        {
            // tvorba textu-----------------------
            if (businessObject != null && businessObject is UserTextInTextGroup)
            {
                // Reading item.UserText resolves the linked text from IDUserText through the lazy
                // getter above.
                UserTextInTextGroup item = businessObject as UserTextInTextGroup;
                // When the linked text is not built-in, AssignAsBultInAndSave is called on it and
                // this item is not passed to base.Add. Only items whose text is already built-in
                // reach the base collection.
                if (!item.UserText.ISObject.BuiltIn) 
                {
                    // vytvorim kopii textu v doupravenou vsestrannym parametrem
                    item.UserText.ISObject.AssignAsBultInAndSave();
                }
                else
                    base.Add(businessObject, checkValidity);
            }
        }
    }



}
