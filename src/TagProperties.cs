/*
 * Describes one configurable property of a tag: its stored type name, raw default,
 * semicolon-separated possible values and texts, per-profile values, per-language values and
 * per-template-set overrides. Raw values are kept as stored and are converted into the property's
 * Type only when read, through GetOverTypedValue. A read goes from a language value for the active
 * profile and language, to the active profile's plain value, and then to the default. The three
 * child collections are created lazily on first access. SaveAttrs saves the owner's attributes
 * before any created collection, and GetPropertiesState reports Updated as soon as any collection
 * has changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;
using System.Text;
using System.Collections;

namespace Quaretix.InShop.LayoutModule
{
   public class TagProperties : BaseBusinessObject
   {
      /// <summary>
      /// Cached Tag, built from IDTag on the first read of the Tag property.
      /// </summary>
      private Tag _Tag;
      private TagPropertiesValuesCollection _TagPropertiesValues;
      private TagPropertyLangValueCollection _TagPropertyLangValues;
      private TagPropertiesValues _TagValue = null;
      /// <summary>
      /// Type resolved from the stored type name on the first read of Type; the Type setter writes
      /// both this field and the attribute.
      /// </summary>
      private Type _Type;
      /// <summary>
      /// Converted default value, cached by the DefaultValue getter. A null result is not cached,
      /// so the next read converts again.
      /// </summary>
      private object _DefaultValue;
      private TagPropertiesAttributes _Attributes = new TagPropertiesAttributes();
      // PossibleValues a PossibleTexts kolekce
      private List<object> _PossibleValues;
      /// <summary>
      /// Parsed from the raw texts attribute on the first read of PossibleTexts; stays null while
      /// that attribute is null or empty.
      /// </summary>
      private List<string> _PossibleTexts;
      /// <summary>
      /// Null until DefaultValuesForTemplates is read, so SaveAttrs skips it for objects that never
      /// touched their template overrides.
      /// </summary>
      private TagPropertiesDefValueForTemplateCollection _DefaultValuesForTemplates;
      /// <summary>
      /// Filled only by AddDependent; stays null until the first call, so DependentProperties can
      /// return null.
      /// </summary>
      private List<TagProperties> _dependentProperties = null;

      /// <summary>
      /// Each constructor only passes its arguments on to the matching BaseBusinessObject
      /// constructor.
      /// </summary>
      public TagProperties(BusinessCore inBusinessCore, int PrimaryKey)
         : base(inBusinessCore, PrimaryKey)
      {
      }

      public TagProperties(BusinessCore inBusinessCore, ObjectData Data, string Property)
         : base(inBusinessCore, Data, Property)
      {
      }

      public TagProperties(BusinessCore inBusinessCore)
         : base(inBusinessCore)
      {
      }
      
      public TagProperties(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
         : base(inBusinessCore, propertyInfos, KeyObjects)
      {
      }
      
      public TagProperties(BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, object[] KeyObjects)
         : base(inBusinessCore, propertyInfos, KeyObjects)
      {
      }

      /// <summary>
      /// Hands the base class the same attribute record that every property getter and setter in
      /// this class reads and writes.
      /// </summary>
      protected override BaseAttributes Attributes
      {
         get { return _Attributes; }
      }

      /// <summary>
      /// The owner's attributes are saved first, then each child collection that has been created.
      /// A collection that was never accessed is still null and is skipped.
      /// </summary>
      protected override void SaveAttrs(bool CheckVersion)
      {
         base.SaveAttrs(CheckVersion);
         if (_TagPropertiesValues != null)
            _TagPropertiesValues.SaveCollection(CheckVersion);
         if (_TagPropertyLangValues != null)
            _TagPropertyLangValues.SaveCollection(CheckVersion);
         if(_DefaultValuesForTemplates!=null)
            _DefaultValuesForTemplates.SaveCollection(CheckVersion);
      }

      /// <summary>
      /// Adds a new value row for the active profile to TagPropertiesValues, creating that
      /// collection if needed. After this, TagValue finds the row through GetByProfile.
      /// </summary>
      public void CreateTagPropertiesValue()
      {
         _TagValue = new TagPropertiesValues(_BusinessCore);
         _TagValue.TagProperties = this;
         _TagValue.Profile = (Profile)_BusinessCore.ActiveProfile;
         TagPropertiesValues.Add(_TagValue);
      }

      /// <summary>
      /// Converts using this property's Type, which is resolved from the stored type name.
      /// </summary>
      public Object GetOverTypedValue(Object strValue)
      {
          return GetOverTypedValue(strValue, Type);
      }

      /// <summary>
      /// Null, DBNull and empty text give the target type's empty value: false, 0,
      /// DateTime.MinValue or string.Empty. Enums are the exception and give null. Apart from
      /// enums, conversion errors are caught, so a value that fails to parse makes the method
      /// return null instead of throwing.
      /// </summary>
      public static Object GetOverTypedValue(Object strValue, Type typeProperty)
      {
         Object ObjValue = null;
         if (typeProperty.IsSubclassOf(typeof(Enum)))
         {
            // Enum.Parse is not inside a try, so an unknown name throws to the caller. It also
            // accepts numeric text such as "2".
            if (strValue != null && (strValue != DBNull.Value) && (strValue.ToString() != string.Empty))
               ObjValue = Enum.Parse(typeProperty, strValue.ToString());
         }
         else
         {
             if (typeProperty == typeof(string[]))
             {
                 // A string[] property never yields null: null becomes an empty array, and an
                 // existing array is returned as it is.
                 if (strValue == null)
                 {
                     return new string[0];
                 }
                 if (strValue is string[])
                     return (string[])strValue;
                 // This is a plain Split with no quote handling, unlike SplitBySemiColon. For
                 // example, "a;b" gives {"a","b"}, and an empty string gives one empty element.
                 string s = strValue.ToString();
                 string[] arrS = s.Split(';');
                 return arrS;
             }


            switch (Type.GetTypeCode(typeProperty))
            {
               case TypeCode.Boolean:
                  try
                  {
                     // Only "true" in any case, "1" or lowercase "on" give true. "On", "yes" and
                     // every other non-empty text give false rather than null.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = (strValue.ToString().ToLower().CompareTo("true") == 0 || strValue.ToString().CompareTo("1") == 0 || strValue.ToString().CompareTo("on") == 0);
                     else
                        ObjValue = false;
                  }
                  catch
                  {
                  }
                  break;
               case TypeCode.Byte:
                  try
                  {
                     // An out-of-range value such as "300" overflows Byte; the exception is caught
                     // and the result stays null.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = Convert.ToByte(strValue, new System.Globalization.CultureInfo("en-US"));
                     else
                        ObjValue = (byte)0;
                  }
                  catch
                  {
                  }
                  break;
               case TypeCode.DateTime:
                  try
                  {
                     // Parsed with en-US conventions whatever the current culture is, so
                     // month-first text is expected.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = Convert.ToDateTime(strValue, new System.Globalization.CultureInfo("en-US"));
                     else
                        ObjValue = DateTime.MinValue;
                  }
                  catch
                  {
                  }
                  break;
               case TypeCode.Double:
                  try
                  {
                     // en-US makes '.' the decimal separator, so "1.5" gives 1.5 on any machine.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = Convert.ToDouble(strValue, new System.Globalization.CultureInfo("en-US"));
                     else
                        ObjValue = 0.0;
                  }
                  catch
                  {
                  }
                  break;
               case TypeCode.Int32:
                  try
                  {
                     // Int32 is parsed with the current culture, unlike the other branches. Text
                     // such as "1.0" or "abc" throws, the exception is caught, and the result is
                     // null.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = Int32.Parse(strValue.ToString());
                     else
                        ObjValue = 0;
                  }
                  catch
                  {
                  }
                  break;
               case TypeCode.String:
                  try
                  {
                     // String values go through Convert.ToString. Null, DBNull and empty text
                     // become string.Empty.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = Convert.ToString(strValue, new System.Globalization.CultureInfo("en-US"));
                     else
                        ObjValue = string.Empty;
                  }
                  catch
                  {
                  }
                  break;
               case TypeCode.UInt32:
                  try
                  {
                     // Negative text such as "-1" overflows UInt32 and ends as null.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = Convert.ToUInt32(strValue, new System.Globalization.CultureInfo("en-US"));
                     else
                        ObjValue = 0u;
                  }
                  catch
                  {
                  }
                  break;
               default:
                  try
                  {
                     // Other IConvertible targets, such as Int64 or Decimal, go through
                     // ChangeType. For empty input, a value type gets its default instance, and
                     // any reference type gets string.Empty even when the type is not string.
                     if (strValue != null && strValue != DBNull.Value && (strValue.ToString() != string.Empty))
                        ObjValue = Convert.ChangeType(strValue, typeProperty, new System.Globalization.CultureInfo("en-US"));
                     else
                        ObjValue = typeProperty.IsValueType ? Activator.CreateInstance(typeProperty) : string.Empty;
                  }
                  catch
                  {
                  }
                  break;
            }
         }
         return ObjValue;
      }

      /// <summary>
      /// Uses the active profile's value row when one exists, otherwise the default. If the row
      /// exists but holds null, the result is the type's empty value, not the default.
      /// </summary>
      private object GetTagPropertyNonLangValue()
      {
         Object ObjValue = null;
         if (this.TagValue != null)
            ObjValue = GetOverTypedValue(this.TagValue.Value);
         else
            ObjValue = GetOverTypedValue(this.DefaultValue);

         return ObjValue;
      }
      /// <summary>
      /// For a language-dependent property, the active profile and language are looked up first; if
      /// there is no entry, it falls back to the plain value and then to the default.
      /// </summary>
      public Object GetTagPropertyValue()
      {
         Object ObjValue;
         if (this.LangDependant)
         {
            TagPropertyLangValue val = TagPropertyLangValues.GetByProfileAndLanguage(_BusinessCore.ActiveProfile.PrimaryKey, _BusinessCore.ActiveLanguage.IDLanguage);
            if (val == null)
            {
               ObjValue = GetTagPropertyNonLangValue();
            }
            else
            {
               ObjValue = GetOverTypedValue(val.Value);
            }
         }
         else
            ObjValue = GetTagPropertyNonLangValue();
         return ObjValue;
      }

      /// <summary>
      /// For a language-dependent property, returns every active-profile language value keyed by
      /// IDLanguage. String properties get Dictionary&lt;int,string&gt;, others
      /// Dictionary&lt;int,object&gt;. There is no fallback to the default, so the result can be an
      /// empty dictionary. Two entries with the same profile and language make Add throw.
      /// </summary>
      public Object GetTagPropertyValue2()
      {
          Object ObjValue;
          if (this.LangDependant)
          {
              if (Type == typeof(string))
              {
                  Dictionary<int, string> result = new Dictionary<int, string>();
                  for (int i = 0; i < TagPropertyLangValues.Count;i++ )
                  {  
                    TagPropertyLangValue val = TagPropertyLangValues[i];
                    if(val.IDProfile==_BusinessCore.ActiveProfile.PrimaryKey)
                       result.Add(val.IDLanguage, GetOverTypedValue(val.Value) as string);
                  }
                  ObjValue = result;
              }
              else
              {
                  Dictionary<int, Object> result = new Dictionary<int, Object>();
                  for (int i = 0; i < TagPropertyLangValues.Count; i++)
                  {
                      TagPropertyLangValue val = TagPropertyLangValues[i];
                      if (val.IDProfile == _BusinessCore.ActiveProfile.PrimaryKey)
                          result.Add(val.IDLanguage, GetOverTypedValue((val.Value)));
                  }
                  ObjValue = result;
              }

          }
          else
              ObjValue = GetTagPropertyNonLangValue();
          return ObjValue;
      }


      /// <summary>
      /// For a property that is not language dependent, this converts null and so returns the
      /// type's empty value, not the profile value or the default.
      /// </summary>
      public Object GetTagPropertyLangValue(Int32 IDLanguage, Int32 IDProfile)
      {
         Object ObjValue = null;
         if (this.LangDependant)
         {
            ObjValue = TagPropertyLangValues.GetValue(IDProfile, IDLanguage, Type);
         }
         ObjValue = GetOverTypedValue(ObjValue);
         return ObjValue;
      }

      /// <summary>
      /// Ignored when the property is not language dependent; the property's id and Type are passed
      /// on to the collection.
      /// </summary>
      public void SetTagPropertyLangValue(Int32 IDLanguage, Int32 IDProfile, Object Value)
      {
         if (this.LangDependant)
         {
            TagPropertyLangValues.SetTagPropertyLangValue(IDTagProperties, IDLanguage, IDProfile, Value, this.Type);
         }
      }

      /// <summary>
      /// Does nothing for a property that is not language dependent.
      /// </summary>
      public void ResetTagPropertyLangValue(Int32 IDLanguage, Int32 IDProfile)
      {
          if (this.LangDependant)
          {
              TagPropertyLangValues.RemoveProfileAndLanguage(IDProfile, IDLanguage);
          }
      }

      /// <summary>
      /// Each attribute getter below calls CheckAttributes with the attribute's name before reading
      /// the field. Each setter stores the value that SetAttrribute returns. IDTagProperties has no
      /// setter.
      /// </summary>
      public Int32 IDTagProperties
      {
         get
         {
            this.CheckAttributes("IDTagProperties");
            return _Attributes.IDTagProperties;
         }
      }

      public Int32 Using
      {
         get
         {
            this.CheckAttributes("Using");
            return _Attributes.Using;
         }
         set
         {
            _Attributes.Using = this.SetAttrribute(ref _Attributes.Using, value);
         }
      }

      public Int32 Priority
      {
         get
         {
            this.CheckAttributes("Priority");
            return _Attributes.Priority;
         }
         set
         {
            _Attributes.Priority = this.SetAttrribute(ref _Attributes.Priority, value);
         }
      }

      public Int32 Hidden
      {
         get
         {
            this.CheckAttributes("Hidden");
            return _Attributes.Hidden;
         }
         set
         {
            _Attributes.Hidden = this.SetAttrribute(ref _Attributes.Hidden, value);
         }
      }

      public String Name
      {
         get
         {
            this.CheckAttributes("Name");
            return _Attributes.Name;
         }
         set
         {
            _Attributes.Name = this.SetAttrribute(ref _Attributes.Name, value);
         }
      }


      public Boolean LangDependant
      {
         get
         {
            this.CheckAttributes("LangDependant");
            return _Attributes.LangDependant;
         }
         set
         {
            _Attributes.LangDependant = this.SetAttrribute(ref _Attributes.LangDependant, value);
         }
      }

      public Boolean ManagerHidden
      {
         get
         {
            this.CheckAttributes("ManagerHidden");
            return _Attributes.ManagerHidden;
         }
         set
         {
            _Attributes.ManagerHidden = this.SetAttrribute(ref _Attributes.ManagerHidden, value);
         }
      }

      public String TextID
      {
         get
         {
            this.CheckAttributes("TextID");
            return _Attributes.TextID;
         }
         set
         {
            _Attributes.TextID = this.SetAttrribute(ref _Attributes.TextID, value);
         }
      }

      public String Description
      {
         get
         {
            this.CheckAttributes("Description");
            return _Attributes.Description;
         }
         set
         {
            _Attributes.Description = this.SetAttrribute(ref _Attributes.Description, value);
         }
      }


      /// <summary>
      /// The Tag getter reads this id only while _Tag is still null.
      /// </summary>
      public Int32 IDTag
      {
         get
         {
            this.CheckAttributes("IDTag");
            return _Attributes.IDTag;
         }
         set
         {
            _Attributes.IDTag = this.SetAttrribute(ref _Attributes.IDTag, value);
         }
      }
      
      
      public Type Type
      {
         get
         {
            // When resolution fails, the result is null and is retried on the next read.
            // Type.GetType only finds types by a name that is not assembly-qualified in the core
            // library or the calling assembly.
            if (_Type == null)
            {
                this.CheckAttributes("Type");
               _Type = Type.GetType(_Attributes.Type);
               if (_Type == null)
               {
                   // Only the part before the first '/' is retried, so "System.String/extra"
                   // resolves to System.String.
                   if (_Attributes.Type.Contains("/"))
                   {
                       string typeName = _Attributes.Type;
                       int inx = typeName.IndexOf('/');
                       typeName = typeName.Substring(0, inx);
                       _Type = Type.GetType(typeName);
                   }
               }
            }
            return _Type;
         }
         set
         {
            // A null assignment is ignored. Only FullName is stored, so it must be resolvable by
            // Type.GetType when read back.
            if (value != null)
            {
               _Type = value;
               _Attributes.Type = this.SetAttrribute(ref _Attributes.Type, _Type.FullName);
            }
         }
      }
      
      /// <summary>
      /// Raw stored type name. Writing it does not touch the cached _Type, so Type keeps returning
      /// the type it resolved earlier.
      /// </summary>
      public String strType
      {
         get
         {
            this.CheckAttributes("Type");
            return _Attributes.Type;
         }
         set
         {
            _Attributes.Type = this.SetAttrribute(ref _Attributes.Type, value);
         }
      }

      /// <summary>
      /// Starts from the base state, and any child collection whose state is not NoChanges turns
      /// the result into Updated. A collection that is still null is passed as null.
      /// </summary>
      protected override EnumSaveState GetPropertiesState()
      {
         EnumSaveState State = base.GetPropertiesState();
         State = (WriteCollectionToSaveInfos(_TagPropertiesValues, "TagPropertiesValues") == EnumSaveState.NoChanges) ? State : EnumSaveState.Updated;
         State = (WriteCollectionToSaveInfos(_TagPropertyLangValues, "TagPropertyLangValues") == EnumSaveState.NoChanges) ? State : EnumSaveState.Updated;
         State = (WriteCollectionToSaveInfos(_DefaultValuesForTemplates, "DefaultValuesForTemplates") == EnumSaveState.NoChanges) ? State : EnumSaveState.Updated;
         return State;
      }

      [WriteLimitation(Limitation = EnumPropertyWriteLimitation.WriteWithinConstructor)]
      public String StrDefaultValue
      {
          get
          {
              this.CheckAttributes("DefaultValue");
              // Returns the raw default as text, with null turned into an empty string.
              return (_Attributes.DefaultValue == null) ? string.Empty : _Attributes.DefaultValue.ToString();
          }
          set
          {
              _Attributes.DefaultValue = this.SetAttrribute(ref _Attributes.DefaultValue, value);
          }
      }
      [WriteLimitation(Limitation = EnumPropertyWriteLimitation.WriteWithinConstructor)]
      public Object DefaultValue
      {
         get
         {
            // Converts the raw default with GetOverTypedValue on first read and caches the result;
            // the setter below writes only the raw attribute.
            if (_DefaultValue == null)
            {
               this.CheckAttributes("DefaultValue");
               _DefaultValue = GetOverTypedValue(_Attributes.DefaultValue);
            }
            return _DefaultValue;
         }
         set
         {
             object val = value;
             // Arrays are joined with ';', so {"a","b"} is stored as "a;b", which string[]
             // conversion splits back on read.
             if (value is string[])
             {
                 val = String.Join(";", (string[])value);
             }
             else if (value is object[])
                 val = String.Join(";", (object[])value);

            _Attributes.DefaultValue = this.SetAttrribute(ref _Attributes.DefaultValue, val);
         }
      }

      // PossibleValues, PossibleTexts kolekce
      [WriteLimitation(Limitation = EnumPropertyWriteLimitation.WriteWithinConstructor)]
      public string StrPossibleValues
      {
          get
          {
              this.CheckAttributes("PossibleValues");
              return _Attributes.PossibleValues;
          }
          set
          {
              _Attributes.PossibleValues = this.SetAttrribute(ref _Attributes.PossibleValues, value);
          }
      }

      [WriteLimitation(Limitation = EnumPropertyWriteLimitation.WriteWithinConstructor)]
      public string StrPossibleTexts
      {
          get
          {
              this.CheckAttributes("PossibleTexts");
              return _Attributes.PossibleTexts;
          }
          set
          {
              _Attributes.PossibleTexts = this.SetAttrribute(ref _Attributes.PossibleTexts, value);
          }
      }

      // PossibleValues a PossibleTexts - kolekce
      [WriteLimitation(Limitation = EnumPropertyWriteLimitation.WriteWithinConstructor)]
      public List<object> PossibleValues
      {
         // Parses the raw list once through the quote-aware SplitBySemiColon and converts each
         // token to Type. For example, 1;"x;y" for a string property gives {"1","x;y"}. A null or
         // empty attribute leaves the list null, so it is parsed again on the next read.
         get
         {
            if (_PossibleValues == null)
            {
                try
                {
                    this.CheckAttributes("PossibleValues");

                    if (_Attributes.PossibleValues != null && _Attributes.PossibleValues!=string.Empty)
                    {
                        _PossibleValues = new List<object>();

                        string[] strValues = SplitBySemiColon(_Attributes.PossibleValues);

                        foreach (string strValue in strValues)
                        {
                            // For a string[] property, each token is one plain string, not an
                            // array.
                            if(Type==typeof(string[]))
                                _PossibleValues.Add(GetOverTypedValue(strValue,typeof(string)));
                            else
                                _PossibleValues.Add(GetOverTypedValue(strValue));
                        }
                    }
                }
                catch
                {
                    // musi se to dat do TRY kvuli validatoru
                }

            }
            return _PossibleValues;
         }
         set
         {
             // A null assignment is ignored. The list itself is kept as the cache and joined with
             // ';' without quoting, so an item that contains ';' comes back as two items after a
             // reload.
             if (value != null)
             {
                 _PossibleValues = value;
                 StringBuilder sb = new StringBuilder();

                 for (int i = 0; i < _PossibleValues.Count; i++)
                 {
                     sb.Append(_PossibleValues[i].ToString());
                     if (i < _PossibleValues.Count - 1)
                         sb.Append(";");
                 }

                 _Attributes.PossibleValues = this.SetAttrribute(ref _Attributes.PossibleValues, sb.ToString());
             }
         }
      }

      [WriteLimitation(Limitation = EnumPropertyWriteLimitation.WriteWithinConstructor)]
      public List<string> PossibleTexts
      {
         get
         {
            // Same lazy, quote-aware split as PossibleValues, but the tokens are kept as strings
            // without type conversion.
            if (_PossibleTexts == null)
            {
                try
                {
                    this.CheckAttributes("PossibleTexts");
                    if (_Attributes.PossibleTexts != null && _Attributes.PossibleTexts!=string.Empty)
                    {
                        _PossibleTexts = new List<string>();
                        string[] strValues = SplitBySemiColon(_Attributes.PossibleTexts);
                        foreach (string strValue in strValues)
                            _PossibleTexts.Add(strValue);
                    }
                }
                catch
                {
                    // musi se to dat do TRY kvuli validatoru
                }

            }
            return _PossibleTexts;
         }
         set
         {
             // A null assignment is ignored; otherwise the list is cached and stored joined with
             // ';', without quoting.
             if (value != null)
             {
                 _PossibleTexts = value;
                 StringBuilder sb = new StringBuilder();

                 for (int i = 0; i < _PossibleTexts.Count; i++)
                 {
                     sb.Append(_PossibleTexts[i].ToString());
                     if (i < _PossibleTexts.Count - 1)
                         sb.Append(";");
                 }

                 _Attributes.PossibleTexts = this.SetAttrribute(ref _Attributes.PossibleTexts, sb.ToString());
             }
         }
      }


      [ExchangeAttrs(true, "TagProperties")]
      public TagPropertiesDefValueForTemplateCollection DefaultValuesForTemplates
      {
          get
          {
              // Created with this property as owner, which GetByTemplateSet relies on.
              if (_DefaultValuesForTemplates == null) _DefaultValuesForTemplates = new TagPropertiesDefValueForTemplateCollection(_BusinessCore, "TagPropertiesDefValueForTemplateCollection", this);
              return _DefaultValuesForTemplates;
          }
      }

      public bool ExchangeDisabled
      {
        get
        {
            this.CheckAttributes("ExchangeDisabled");
            return _Attributes.ExchangeDisabled;
        }
        set
        {
            _Attributes.ExchangeDisabled = this.SetAttrribute(ref _Attributes.ExchangeDisabled, value);
        }
      }
      

      /// <summary>
      /// The getter builds the Tag from IDTag only once. The setter goes through SetProperty,
      /// writing the new tag's IDTag, or Int32.MinValue for null, so _Tag and IDTag change
      /// together.
      /// </summary>
      public Tag Tag
      {
         get
         {
            this.CheckAttributes("IDTag");
            if (_Tag == null)
               _Tag = new Tag(_BusinessCore, this.IDTag);
            return _Tag;
         }
         set
         {
            _Tag = (Tag)base.SetProperty(_Tag, value, ref _Attributes.IDTag, (value != null) ? value.IDTag : Int32.MinValue);
         }
      }
      /// <summary>
      /// Second name for Tag; reads and writes go straight through it.
      /// </summary>
      public Tag TagItem
      {
          get
          {
              return Tag;
          }
          set
          {
              Tag = value;
          }
      }

      [ExchangeAttrs(true, "TagProperties")]
      public TagPropertiesValuesCollection TagPropertiesValues
      {
         get
         {
            if (_TagPropertiesValues == null)
               _TagPropertiesValues = new TagPropertiesValuesCollection(_BusinessCore, "TagPropertiesValuesCollection", this);
            return _TagPropertiesValues;
         }
      }

      /// <summary>
      /// Both branches build the same collection. ManuallyFilled is set to true only for a property
      /// that is not language dependent.
      /// </summary>
      [ExchangeAttrs(true, "TagProperties")]
      public TagPropertyLangValueCollection TagPropertyLangValues
      {
         get
         {
            if (_TagPropertyLangValues == null)
            {
               if (this.LangDependant)
                 _TagPropertyLangValues = new TagPropertyLangValueCollection(_BusinessCore, "TagPropertyLangValues", this);
               else
               {
                 _TagPropertyLangValues = new TagPropertyLangValueCollection(_BusinessCore, "TagPropertyLangValues", this);
                 _TagPropertyLangValues.ManuallyFilled = true;
               }
            }
            return _TagPropertyLangValues;
         }
      }

      public void RemoveValueForProfile(Int32 IDProfile)
      {
         // Walks backward, so Remove(i) shifts only items that have already been checked; every
         // row for the profile is removed.
         for (int i = TagPropertiesValues.Count - 1; i >= 0; i--)
            if (TagPropertiesValues[i].IDProfile == IDProfile)
               TagPropertiesValues.Remove(i);
      }

      public void RemoveValueForLanguage(Int32 IDLanguage, Int32 IDProfile)
      {
         TagPropertyLangValues.RemoveValueForLanguage(IDLanguage, IDProfile);
      }

      /// <summary>
      /// Looked up on every read and not cached. Null when the active profile has no row, which is
      /// what sends reads to DefaultValue.
      /// </summary>
      public TagPropertiesValues TagValue
      {
         get { return TagPropertiesValues.GetByProfile((Profile)_BusinessCore.ActiveProfile); }
      }

        /// <summary>
        /// used for exchange
        /// </summary>
        public string DependsOn { get; set; }
        /// <summary>
        /// used for exchange, contains possible values of DependsOn for which the property is shown
        /// </summary>
        public string[] EnabledForValues { get; set; }
        /// <summary>
        /// used for exchange
        /// </summary>
        public bool IsRequired { get; set; }
        /// <summary>
        /// used for exchange
        /// </summary>
        public bool HideWhenDisabled { get;set;}


        /// <summary>
        /// Vraticastku retezce rozdelenou podle ';'; pokud je string omezen '"' pak ';' se v nem nebere v potaz a zachova
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        internal static String[] SplitBySemiColon(String str)
        {
            // Characters collect in partResult until an unquoted ';' closes a token. Each '"'
            // toggles quoting and is dropped. For example, a;"b;c";d gives {"a","b;c","d"} and
            // "a;;b" keeps the empty middle token. A trailing ';' adds no empty last token, and
            // empty input gives an empty array.
            ArrayList result = new ArrayList();
            ArrayList partResult = new ArrayList();

          
            char[] charArr = str.ToCharArray();
            bool inApostrophes = false;
            foreach (char ch in charArr)
            {

                if (ch.CompareTo('"') == 0)
                    inApostrophes = (inApostrophes) ? false : true;
                else if (ch.CompareTo(';') == 0 && !inApostrophes)
                {
                    result.Add(ArrayListToString(partResult));
                    partResult.Clear();
                }
                else
                {
                    partResult.Add(ch);
                }
            }
            if (partResult.Count > 0)
                result.Add(ArrayListToString(partResult));

            return (String[])result.ToArray(typeof(String));
        }


        /// <summary>
        /// Concatenates the collected characters back into one string.
        /// </summary>
        private static string ArrayListToString(ArrayList arrObj)
        {
            StringBuilder resultBuilder = new StringBuilder();
            for (int i = 0; i < arrObj.Count; i++)
                resultBuilder.Append((arrObj[i]).ToString());
            return resultBuilder.ToString();

        }


        #region ANOV2 functions

        /// <summary>
        /// Gets a value indicating whether this instance is default value.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is default value; otherwise, <c>false</c>.
        /// </returns>
        private bool isDefaultValue()
        {
            // With no profile row the default applies, so the result is true. Otherwise the raw
            // value and the converted default are compared as text: raw "1" matches an Int32
            // default of 1. A Double default is turned into text with the current culture.
            if (this.TagValue == null)
                return true;
            else if (this.TagValue.Value == null)
                return false;
            else if (this.DefaultValue != null)
            {
                String tagValue = this.TagValue.Value.ToString();
                String defaultValue = this.DefaultValue.ToString();
                return tagValue.Equals(defaultValue);
            }
            else
                return false;
        }

        public bool IsDefault
        {
            get { return isDefaultValue(); }
        }

        /// <summary>
        /// Semicolon-separated list checked case-insensitively by IsAllowedValue; null allows every
        /// value.
        /// </summary>
        public String AllowedValues { get;set;}

        public Boolean IsAllowedValue(String value)
        {

            if (AllowedValues != null)
            {
                // This is a plain Split with no quote handling. With "Left;Right", the value
                // "RIGHT" is allowed and "Up" is not.
                String[] allValues = AllowedValues.ToLower().Split(new char[] { ';' });
                if (Array.IndexOf(allValues, value.ToLower()) != -1)
                    return true;
                else
                    return false;
            }
            else
                return true;
        }

        public Boolean IsAllowedValue(int index)
        {
            // Throws if PossibleValues is null or the index is out of range.
            String value = PossibleValues[index].ToString();
            return IsAllowedValue(value);
        }

        #endregion

        /// <summary>
        /// The first override whose IDTemplateSet matches and whose default is not null wins, and
        /// it is returned without conversion; otherwise the property's converted DefaultValue is
        /// used.
        /// </summary>
        public Object GetDefaultValue(TemplateSet templateSet)
        {
            if(templateSet!=null)
            {
                for(int i=0;i<DefaultValuesForTemplates.Count;i++)
                {
                    TagPropertiesDefValueForTemplate item = DefaultValuesForTemplates[i];
                    if (item.IDTemplateSet == templateSet.IDTemplateSet && item.DefaultValue!=null)
                        return item.DefaultValue;
                }
            }
            return DefaultValue;
        }

        /// <summary>
        /// Unlike GetDefaultValue, templateSet is dereferenced for each item, so it must not be
        /// null when overrides exist.
        /// </summary>
        public TagPropertiesDefValueForTemplate GetDefaultForTemplate(TemplateSet templateSet)
        {
            for (int i = 0; i < DefaultValuesForTemplates.Count; i++)
            {
                TagPropertiesDefValueForTemplate item = DefaultValuesForTemplates[i];
                if (item.IDTemplateSet == templateSet.IDTemplateSet && item.DefaultValue != null)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Matches by template set name with case-sensitive equality and skips entries that have no
        /// TemplateSet. An entry whose default is null is never returned.
        /// </summary>
        public TagPropertiesDefValueForTemplate GetDefaultForTemplate(string templateSet)
        {
            for (int i = 0; i < DefaultValuesForTemplates.Count; i++)
            {
                TagPropertiesDefValueForTemplate item = DefaultValuesForTemplates[i];
                if (item.TemplateSet!=null&&item.TemplateSet.Name == templateSet && item.DefaultValue != null)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// With no profile row, any value passes. Otherwise each candidate is converted to Type,
        /// but TagValue.Value is compared as it is, so they match only when their runtime types and
        /// values are equal.
        /// </summary>
        internal bool IsPossibleValue(List<object> possibleValues)
        {
            if (TagValue == null)
                return true;
            else
            {

                Object value = TagValue.Value;

            foreach (Object possibleValue in possibleValues)
            {
                object val = GetOverTypedValue(possibleValue, Type);
                if (val != null && val.Equals(value))
                    return true;
            }

            
            return false;
            }
        }

        /// <summary>
        /// Each quote-aware token is converted to type and compared with value through Equals; the
        /// first match returns true.
        /// </summary>
        internal static bool IsPossibleValue (string possibleValues, object value, Type type)
        {
              string[] tokens = SplitBySemiColon(possibleValues);

            foreach (String strToken in tokens)
            {
                object val = GetOverTypedValue(strToken, type);
                if (val != null && val.Equals(value))
                    return true;
            }

            return false;
        }

       /// <summary>
       /// Returns text representation of an enumeration value; if the property has PossibleValues/Texts,
       /// it returns Text if value is found in Values
       /// </summary>
       /// <param name="value"></param>
       /// <returns></returns>
        public string GetValueText(object value)
        {
            // Texts are used only when both lists exist and have the same count. Values are
            // matched as text, so with values {1,2} and texts {"One","Two"}, 2 gives "Two".
            // Otherwise value.ToString() is returned.
            if (value != null)
            {
                if (PossibleValues != null && PossibleTexts != null && PossibleTexts.Count > 0 && PossibleValues.Count == PossibleTexts.Count)
                {
                    int ind = PossibleValues.FindIndex(v => Convert.ToString(v) == value.ToString());
                    if (ind != -1)
                        return PossibleTexts[ind];
                }
                return value.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Checks, in order: no profile row or a Boolean type means not invalid. Next comes an
        /// override for templateSet that is not supported, then an override's possible values, and
        /// finally AllowedValues.
        /// </summary>
        public bool IsInvalidValue(TemplateSet templateSet)
        {
            if(this.TagValue==null)
                return false;

            Object tagValue=TagValue.Value;

            if (TagValue.TagProperties.Type == typeof(Boolean))
                return false;

            // GetByKeys dereferences templateSet when overrides exist, so it must not be null in
            // that case.
            TagPropertiesDefValueForTemplate defInTS = DefaultValuesForTemplates.GetByTemplateSet(templateSet);
            if (defInTS != null)
            {
                // For a template set that does not support the property, the value counts as
                // invalid exactly when it equals that set's default.
                if (!defInTS.IsSupported)
                {
                    object defValueInTs=defInTS.DefaultValue;

                    if (tagValue != null && defValueInTs != null)
                    {
                        if (!tagValue.Equals(defValueInTs))
                            return false;
                        else
                            return true;
                    }
                    else
                    {
                        // At least one side is null here, so this compares references and holds
                        // only when both are null.
                        if (tagValue != defValueInTs)
                            return false;
                        else
                            return true;
                    }
                }
                else if (defInTS.PossibleValues != null && defInTS.PossibleValues.Count > 0)
                    return !IsPossibleValue(defInTS.PossibleValues);

            }

            bool retVal;

            if (AllowedValues != null && tagValue!=null)
                retVal = !IsAllowedValue(tagValue.ToString());
            else
                retVal = false;


            return retVal;
        } // IsInvalidValue

        /// <summary>
        /// The list is created on the first call. IndexOf uses Equals, so the same property is
        /// added only once.
        /// </summary>
        public void AddDependent(TagProperties property)
        {
            if (_dependentProperties == null)
                _dependentProperties = new List<TagProperties>();

            if(_dependentProperties.IndexOf(property)==-1)
                _dependentProperties.Add(property);
        }

        public List<TagProperties> DependentProperties
        {
            get
            {
                return _dependentProperties;
            }
        }


        /// <summary>
        /// Adds an empty default-language entry for the active profile only when no language values
        /// exist at all, for any profile.
        /// </summary>
        public void EnsureDefaultLanguage()
        {
            if (LangDependant)
            {
                if (TagPropertyLangValues.Count == 0)
                {
                    SetTagPropertyLangValue(_BusinessCore.GetDefaultLanguageID(), _BusinessCore.ActiveProfile.PrimaryKey, string.Empty);
                }
            }
        }

        public void EnsureLanguage(Language lang)
        {
            if (LangDependant)
            {
                // Adds an empty entry when the active profile lacks one for lang; the Count check
                // short-circuits the lookup.
                if (TagPropertyLangValues.Count == 0 || TagPropertyLangValues.GetByProfileAndLanguage(_BusinessCore.ActiveProfile.PrimaryKey, lang.IDLanguage) == null)
                {
                    SetTagPropertyLangValue(lang.IDLanguage, _BusinessCore.ActiveProfile.PrimaryKey, string.Empty);
                }
            }
        }

       protected override void Delete(bool ForceDelete)
       {
           bool performDelete = true;

           // Deletion is skipped only during an exchange import, for a property with
           // ExchangeDisabled whose name starts with "srv_slide" in any case.
           if (ExchangeDisabled && _BusinessCore.ForExchange && _BusinessCore.IsImport)
           {
               if (this.Name.ToLower().StartsWith("srv_slide"))
                   performDelete = false;
           }

           if(performDelete)
                      base.Delete(ForceDelete);

       }

       /// <summary>
       /// An override supplies texts only if it also has a non-null default, because
       /// GetDefaultForTemplate ignores entries without one. Otherwise the property's own list is
       /// returned.
       /// </summary>
       public List<string> GetPossibleTextsForTemplateSet(string templateSet)
       {
           if (templateSet != null)
           {
               TagPropertiesDefValueForTemplate def = GetDefaultForTemplate(templateSet);
               if (def != null)
               {
                   if (def.PossibleTexts != null && def.PossibleTexts.Count > 0)
                       return def.PossibleTexts;
               }
           }
           return PossibleTexts;
       }
       /// <summary>
       /// Same override rule as GetPossibleTextsForTemplateSet: an override counts only with a
       /// non-null default and a non-empty list.
       /// </summary>
       public List<Object> GetPossibleValuesForTemplateSet(string templateSet)
       {
           if (templateSet != null)
           {
               TagPropertiesDefValueForTemplate def = GetDefaultForTemplate(templateSet);
               if (def != null)
               {
                   if (def.PossibleValues != null && def.PossibleValues.Count > 0)
                       return def.PossibleValues;
               }
           }
           return PossibleValues;
       }

    }
}
