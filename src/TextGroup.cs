/*
 * Text groups form a tree through a parent reference and a child group collection. Each group
 * holds user texts through UserTextInTextGroup link objects. Every collection on a group is
 * created on first access with the group as owner. Add and Remove keep the link collection,
 * AllUserTexts and SelectedUserTexts in step. SelectedUserTexts is rebuilt, filtered on IDProfile
 * and IDLanguage, whenever the business core's active profile or language differs from the one it
 * was built for. TextGroupCollection can switch its query ordering to the Ordering constraint.
 */
using System;
using System.Collections.Generic;
using Quaretix.InShop.Misc;
using Quaretix.InShop.Misc.Exceptions;
using Quaretix.InShop.MicroCore;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Attribute record for a text group, with IDTextGroup as primary key. int.MinValue means not
    /// set.
    /// </summary>
    public class TextGroupAttributes : ISObjectBaseAttributes
    {
        public int IDTextGroup = int.MinValue;
        public int IDParentTextGroup = int.MinValue;
        public int Priority = int.MinValue;
        public int OrderPriority = int.MinValue;
        public int Mark1 = int.MinValue;
        public int Mark2 = int.MinValue;

        public override int GetPrimaryKey() { return IDTextGroup; }
        public override void SetPrimaryKey(int Value) { IDTextGroup = Value; }
    }

    public class TextGroup : ISObjectBase
    {
        /// <summary>
        /// The four collection fields stay null until their property is first read.
        /// </summary>
        private UserTextInTextGroupCollection _UserTextInTextGroups;
        private BuiltUserTextInTextGroupCollection _BuiltUserTextInTextGroups;
        private AllUserTextForGroupCollection _AllUserTexts;
        private UserTextForGroupCollection _SelectedUserTexts;

        
        private TextGroup _ParentTextGroup;
        private TextGroupCollectionForGroup _ChildGroups;
        private TextGroupAttributes _Attributes = new TextGroupAttributes();

        /// <summary>
        /// Profile and language ids SelectedUserTexts was last built for. The int.MinValue start
        /// values make the first read build it.
        /// </summary>
        int LastIDProfileForTextGroup = int.MinValue;
        int LastIDLanguageForTextGroup = int.MinValue;
                
        public TextGroup(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey) { }

        public TextGroup(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
            : base((int)BusinessClasses.TEXT_GROUP, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing)
        { }

        public TextGroup(BusinessCore inBusinessCore, ObjectData Data, string Property) : base(inBusinessCore, Data, Property) { }

        public TextGroup(BusinessCore inBusinessCore) : base((int)BusinessClasses.TEXT_GROUP, inBusinessCore) { }

        #region Properties

        protected override BaseAttributes Attributes { get { return _Attributes; } }

        #endregion        

        /// <summary>
        /// Base attributes are saved first, then the two link collections. A collection never
        /// accessed is still null and is skipped, so saving does not load it.
        /// </summary>
        protected override void SaveAttrs(bool CheckVersion)
        {
            base.SaveAttrs(CheckVersion);

            if (_UserTextInTextGroups != null) _UserTextInTextGroups.SaveCollection(CheckVersion);
            if (_BuiltUserTextInTextGroups != null) _BuiltUserTextInTextGroups.SaveCollection(CheckVersion);
        }

        /// <summary>
        /// Keeps the base state unless either link collection reports something other than
        /// NoChanges; in that case the result becomes Updated.
        /// </summary>
        protected override EnumSaveState GetPropertiesState()
        {
            EnumSaveState SaveState = base.GetPropertiesState();

            SaveState = (WriteCollectionToSaveInfos(_UserTextInTextGroups, "UserTextInTextGroups") == EnumSaveState.NoChanges) ? SaveState : EnumSaveState.Updated;
            SaveState = (WriteCollectionToSaveInfos(_BuiltUserTextInTextGroups, "BuiltUserTextInTextGroups") == EnumSaveState.NoChanges) ? SaveState : EnumSaveState.Updated;
                      
            return SaveState;
        }
                
        /// <summary>
        /// Creates the link object pointing at txt and at this group, and queues it in
        /// UserTextInTextGroups. The text is also appended to both views so they match without a
        /// reload. Reading SelectedUserTexts may first rebuild it if the profile or language
        /// changed.
        /// </summary>
        public void Add(UserText txt)
        {
            UserTextInTextGroup xItg = new UserTextInTextGroup(_BusinessCore);
            xItg.UserText = txt;
            xItg.TextGroup = this;
            UserTextInTextGroups.Add(xItg);     
            
            //Doplnime Texty do AllUserTexts a SelectedUserTexts - Hrozi EXception u SelectedUserTexts pri zmene jazyka a Profilu

            AllUserTexts.Add(txt);
            SelectedUserTexts.Add(txt);        
        }

        /// <summary>
        /// Matches by IDUserText and removes at most the first match from each of the three
        /// collections. A text missing from one collection leaves that collection unchanged.
        /// </summary>
        public void Remove(UserText txt)
        {
            //nejdirve odmazem text s AlUserTextCollection a SelectedUserTextCollection
            for (int i = 0; i < AllUserTexts.Count; i++)
            {
                if (AllUserTexts[i].IDUserText == txt.IDUserText) { AllUserTexts.Remove(i); break; }
            }

            for (int i = 0; i < SelectedUserTexts.Count; i++)
            {
                if (SelectedUserTexts[i].IDUserText == txt.IDUserText) { SelectedUserTexts.Remove(i); break; }
            }

            //ted vlastni UserTextInTextGroup - Vazba
            for (int i = 0; i < UserTextInTextGroups.Count; i++)
            {
                // The comparison goes through each link's UserText reference, resolving it for
                // every link visited.
                if (UserTextInTextGroups[i].UserText.IDUserText == txt.IDUserText)
                {
                    UserTextInTextGroups.Remove(i);
                    break;
                }
            }

        }

        #region ISObject implementation

        public int IDTextGroup
        {
            get
            {
                CheckAttributes("IDTextGroup");
                return _Attributes.IDTextGroup;
            }
        }

        public int IDParentTextGroup
        {
            get
            {
                CheckAttributes("IDParentTextGroup");
                return _Attributes.IDParentTextGroup;
            }
        }

        /// <summary>
        /// The getter resolves the parent from IDParentTextGroup and keeps the result in
        /// _ParentTextGroup. The setter stores both the object and its id, or int.MinValue for
        /// null.
        /// </summary>
        public TextGroup ParentTextGroup
        {
            get
            {
                return _ParentTextGroup = (TextGroup)GetPropertyValue("ParentTextGroup", _ParentTextGroup, IDParentTextGroup);
            }
            set
            {
                _ParentTextGroup = (TextGroup)SetProperty(_ParentTextGroup, value, ref _Attributes.IDParentTextGroup, (value != null) ? value.IDTextGroup : int.MinValue);
            }
        }

        /// <summary>
        /// Read-only, unlike OrderPriority.
        /// </summary>
        public int Priority
        {
            get {
                CheckAttributes("Priority");
                return _Attributes.Priority; }            
        }

        public int OrderPriority
        {
            get { CheckAttributes("OrderPriority"); return _Attributes.OrderPriority; }
            set{_Attributes.OrderPriority = SetAttrribute(ref _Attributes.OrderPriority, value);}            
        }

        /// <summary>
        /// Delegates to the underlying ISObject.
        /// </summary>
        public string TextID
        {
            get { return ISObject.TextID; }
            set { ISObject.TextID = value; }
        }

        public int Mark1
        {
            get { CheckAttributes("Mark1"); return _Attributes.Mark1; }            
        }

        public int Mark2
        {
            get { CheckAttributes("Mark2"); return _Attributes.Mark2; }        
        }

        /// <summary>
        /// Marked with ExchangeAttrs so the links take part in exchange under the TextGroup name.
        /// </summary>
        [ExchangeAttrs(true, "TextGroup")] public UserTextInTextGroupCollection UserTextInTextGroups
        {
            get 
            { 
                if (_UserTextInTextGroups == null)
                    _UserTextInTextGroups = new UserTextInTextGroupCollection(_BusinessCore, "UserTextInTextGroupCollection", this); 
                return _UserTextInTextGroups; 
            }
        }

        [ExchangeAttrs(true, "TextGroup")]
        public BuiltUserTextInTextGroupCollection BuiltUserTextInTextGroups
        {
            get
            {
                if (_BuiltUserTextInTextGroups == null)
                    _BuiltUserTextInTextGroups = new BuiltUserTextInTextGroupCollection(_BusinessCore, "BuiltUserTextInTextGroupCollection", this);
                return _BuiltUserTextInTextGroups;
            }
        }        

        public AllUserTextForGroupCollection AllUserTexts
        {
            get
            {
                if (_AllUserTexts == null) 
                    _AllUserTexts = new AllUserTextForGroupCollection(_BusinessCore, "AllUserTextForGroupCollection", this);
                return _AllUserTexts;
            }
        }

        public TextGroupCollectionForGroup ChildGroups
        {
            get
            {
                if (_ChildGroups == null)
                    _ChildGroups = new TextGroupCollectionForGroup(_BusinessCore, "ChildTextGroups", this);                
                return _ChildGroups;
            }
        }

        /// <summary>
        /// Reading this creates, and may load, the ChildGroups collection.
        /// </summary>
        public bool HasChildGroups { get { return ChildGroups.Count > 0; } }

        public UserTextForGroupCollection SelectedUserTexts
        {
            get
            {                                
                    
                // Rebuild when never built, or when the active profile or language no longer
                // matches the stored ids. ActiveProfile must be a Profile, or the cast throws.
                if ((_SelectedUserTexts == null) || (LastIDProfileForTextGroup != ((Profile)_BusinessCore.ActiveProfile).IDProfile) ||(LastIDLanguageForTextGroup != _BusinessCore.ActiveLanguage.IDLanguage))
                {
                    //Z bezpecnych duvodu jdu natvrdo pres kolekci, u obycejnych atributei to takto bude vypadat mozna bude lepsi ulozit si ty veci do dict.
                    LastIDProfileForTextGroup = ((Profile)_BusinessCore.ActiveProfile).IDProfile;
                    LastIDLanguageForTextGroup = _BusinessCore.ActiveLanguage.IDLanguage;
                    // Replaces the previous instance, so texts appended to it through Add are not
                    // carried over.
                    _SelectedUserTexts = new UserTextForGroupCollection(_BusinessCore,"UserTextForGroupCollection",this);
                    // Two equality filters restrict the query to the active profile id and the
                    // active language id.
                    WhereFilterValue wf = _SelectedUserTexts.DynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("IDProfile"));
                    wf.Value = ((Profile)_BusinessCore.ActiveProfile).IDProfile;
                    wf.CompareOperator = EnumCompareOperator.Equal;
                    wf = _SelectedUserTexts.DynamicSql.FilterRoot.AddFilterValue(_BusinessCore.Config.GetConstraint("IDLanguage"));
                    wf.Value = _BusinessCore.ActiveLanguage.IDLanguage;
                    wf.CompareOperator = EnumCompareOperator.Equal;
                }

                return _SelectedUserTexts;
            }
        }

        /// <summary>
        /// Searches AllUserTexts, not the profile- and language-filtered view.
        /// </summary>
        public UserText GetUserText(string TextIdentifier)
        {
            return AllUserTexts.GetUserText(TextIdentifier);           
        }

        #endregion
    }

    public class TextGroupCollection : BasicCollection
    {
        private bool _OrderByPriority = false;

        public TextGroupCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        { }

        /// <summary>
        /// Protected owner constructor, exposed by TextGroupCollectionForGroup for a group's child
        /// groups.
        /// </summary>
        protected TextGroupCollection(BusinessCore inpBussinessCore, string inpName, TextGroup Owner)
            : base(inpBussinessCore, inpName, Owner)
        { }

        public TextGroupCollection(BasicCollection ParentCollection)
            : base(ParentCollection)
        { }

        /// <summary>
        /// True clears every ordering and adds one on the Ordering constraint. False removes only
        /// the first ordering whose constraint name is "ordering", ignoring case, and keeps the
        /// rest. Example: orderings Name, Ordering set to false become Name; any list set to true
        /// becomes Ordering alone.
        /// </summary>
        public bool OrderByPriority
        {
            get { return _OrderByPriority; }
            set {
                _OrderByPriority = value;
                // Zapina v pripade ze mam nastaveny OrderPriority
                if (value)
                {
                    DynamicSql.Ordering.Clear();
                    DynamicSql.Ordering.Add(new Ordering(_BusinessCore.Config.GetConstraint("Ordering")));
                }
                else 
                {
                    //Nezapinam tak treba smazat pripadnou existujici ve s takovym Constraintem nastavenou vazbu na OrdringConstraint
                    int index = -1;
                    for (int i = 0; i < DynamicSql.Ordering.Count; i++)
                    {
                        if (DynamicSql.Ordering[i].Constraint.Name.ToLower() == "ordering")
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index > -1) DynamicSql.Ordering.RemoveAt(index);
                 }
             }
        }
    }

    /// <summary>
    /// Adds nothing beyond the constructors of TextGroupCollection.
    /// </summary>
    public class UngroupedTextGroupCollection : TextGroupCollection
    {        
        public UngroupedTextGroupCollection(BusinessCore inpBussinessCore, string inpName)
            : base(inpBussinessCore, inpName)
        { }


        public UngroupedTextGroupCollection(BasicCollection ParentCollection)
            : base(ParentCollection)
        { }

    }

    /// <summary>
    /// Collection type used by TextGroup.ChildGroups, built with the parent group as owner.
    /// </summary>
    public class TextGroupCollectionForGroup : TextGroupCollection
    {
        public TextGroupCollectionForGroup(BasicCollection ParentCollection) : base(ParentCollection) { }
        public TextGroupCollectionForGroup(BusinessCore inpBussinessCore, string inpName, TextGroup Owner) : base(inpBussinessCore, inpName, Owner) { }
    }
}
