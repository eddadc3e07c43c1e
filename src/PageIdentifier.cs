/*
 * Represents a page identifier: a named record with a native module ID, a default flag, a keyword
 * and a description, plus collections of such records, one owned by a Template. Besides the usual
 * base constructors, it can be loaded by name or by the default flag. Both paths first look the
 * primary key up in the business core cache. On a hit, the object loads by that key. On a miss,
 * the matching procedure runs through the MicroCore LayoutModule, and both the key mapping and the
 * row data are then cached. A failed read throws the exception the business core maps from the
 * result.
 */
using System;
using System.Reflection;
using System.ComponentModel;

using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule{
    public class PageIdentifierCollection : Quaretix.InShop.BusinessLayer.BasicCollection
    {
        public PageIdentifierCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, String inpName) : base(inpBussinessCore, inpName) {}
        protected PageIdentifierCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, String inpName, Template Owner) :
            base(inpBussinessCore, inpName, Owner) { }
    }	    	//PageIdentifierCollection

    /// <summary>
    /// Kolekce vsech identifikatoru stranek, ktere sou prirazene sablone.
    /// </summary>
    public class PageIdentifierForTemplateCollection : PageIdentifierCollection
    {
        public PageIdentifierForTemplateCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, String inpName, Template Owner) :
            base(inpBussinessCore, inpName, Owner) { }        
    }       //PageIdentifierForTemplateCollection
    

    //---------------------------------------------------------
    /// <summary>
    /// Page identifier.
    /// </summary>
    /// <remarks>
    /// It is represented in Admin frame Nastaveni/Vzledy/Prirazeni stranek ke sablonam as a names.  It is used by Bo-NativeModule Browser.
    /// </remarks>
    public class PageIdentifier : Quaretix.InShop.BusinessLayer.BaseBusinessObject {
		// Atributy
        private PageIdentifierAttributes _Attributes = new PageIdentifierAttributes();


		public PageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore,  int PrimaryKey) : base(inBusinessCore, PrimaryKey) {}
		public PageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Quaretix.InShop.MicroCore.ObjectData Data, String Property) : base(inBusinessCore, Data, Property) {}
		public PageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore) : base(inBusinessCore) {}
		public PageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, PropertyInfo[] propertyInfos, Quaretix.InShop.BusinessLayer.BaseBusinessObject[] KeyObjects) : base(inBusinessCore, propertyInfos, KeyObjects) {}
        /// <summary>
        /// Sets _BusinessCore itself instead of calling a base constructor that takes it, and must
        /// do so before loading because every load step reads it.
        /// </summary>
        public PageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, String PageIdentName)
        {
            this._BusinessCore = inBusinessCore;
            LoadByPageIdentName(PageIdentName);
        }
        /// <summary>
        /// Like the name constructor, this one sets _BusinessCore before loading, here by the
        /// default flag.
        /// </summary>
        public PageIdentifier(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Boolean DefaultBit)
        {
            this._BusinessCore = inBusinessCore;
            LoadByDefaultBit(DefaultBit);
        }


		protected override BaseAttributes Attributes{
			get{
				return _Attributes;
			}
		}

        protected void LoadByPageIdentName(string PageIdentName)
        {
            int PrimaryKey = LoadPrimaryKeyForPageIdentNameFromCache(PageIdentName);
            // Int32.MinValue is the miss value returned by the cache lookup, so an uncached name
            // takes the database path.
            if (PrimaryKey == Int32.MinValue) {
                BaseData Data = AssignDataToMicroCore();
                Quaretix.InShop.MicroCore.LayoutModule obj
                        = new Quaretix.InShop.MicroCore.LayoutModule(this._BusinessCore.MicroCore);
                Quaretix.InShop.BusinessLayer.BusinessConfig.SimpleProcedure proc = this.GetProcedure("PageIdentName");
                // The procedure configured under "PageIdentName" supplies the SQL name, and Data
                // is filled through the ref argument.
                Quaretix.InShop.MicroCore.RESULT_STATE result = obj.ReadPageIdentByName(PageIdentName, ref Data, proc.SqlName);
                if (result == MicroCore.RESULT_STATE.OK) {
                    // The mapped table names are attached before the prefix and key are read from
                    // the data. The key is set before caching because the save reads it back from
                    // Attributes.
                    Data.Data.Tables = proc.MappedTables;
                    this._Prefix = Quaretix.InShop.BusinessLayer.BaseBusinessObject.GetDataPrefix(Data);
                    this.SetPrimaryKey(Data.Data);
                    this.SavePrimaryKeyForPageIdentNameToCache(PageIdentName);
                    this.SaveDataToCache(Data.Data);
                } else {
                    // On any non-OK result nothing is cached, and the exception mapped from the
                    // result is thrown to the caller.
                    throw this._BusinessCore.GetExceptionByResult(result);
                }
            } else {
                // On a cache hit, the full object comes from the base load by primary key.
                this.LoadByPrimaryKey(PrimaryKey);
            }
        }

        /// <summary>
        /// Same flow as LoadByPageIdentName, but keyed by the default flag and using the procedure
        /// configured under "DefaultBit".
        /// </summary>
        protected void LoadByDefaultBit(bool DefaultBit)
        {
            int PrimaryKey = LoadPrimaryKeyForDefaultBitFromCache(DefaultBit);
            if (PrimaryKey == Int32.MinValue) {
                BaseData Data = AssignDataToMicroCore();
                Quaretix.InShop.MicroCore.LayoutModule obj
                        = new Quaretix.InShop.MicroCore.LayoutModule(this._BusinessCore.MicroCore);
                Quaretix.InShop.BusinessLayer.BusinessConfig.SimpleProcedure proc = this.GetProcedure("DefaultBit");
                Quaretix.InShop.MicroCore.RESULT_STATE result = obj.ReadPageIdentByDefaultBit(DefaultBit, ref Data, proc.SqlName);
                if (result == MicroCore.RESULT_STATE.OK) {
                    Data.Data.Tables = proc.MappedTables;
                    this._Prefix = Quaretix.InShop.BusinessLayer.BaseBusinessObject.GetDataPrefix(Data);
                    this.SetPrimaryKey(Data.Data);
                    this.SavePrimaryKeyForDefaultBitToCache(DefaultBit);
                    this.SaveDataToCache(Data.Data);
                } else {
                    throw this._BusinessCore.GetExceptionByResult(result);
                }
            } else {
                this.LoadByPrimaryKey(PrimaryKey);
            }
        }

        protected void SavePrimaryKeyForPageIdentNameToCache(string PageIdentName)
        {
            // The section name uses the runtime type, so a subclass gets its own section. For this
            // class it reads $$__QUARETIX.INSHOP.LAYOUTMODULE.PAGEIDENTIFIER_ByPageIdentName_&_.
            String Section = this.GetType().ToString().ToUpper();
            Section = String.Format("$$__{0}_ByPageIdentName_&_", Section);
            // Maps the name to the current primary key, with an expiry twenty minutes from now.
            this._BusinessCore.Cache.Add(Section, PageIdentName, this.Attributes.GetPrimaryKey(), 0, 0, 0, 0, 0, 3, DateTime.Now.AddMinutes(20));
        }

        protected int LoadPrimaryKeyForPageIdentNameFromCache(string PageIdentName)
        {
            // Rebuilds the same section name as the save so that lookups meet the stored entry.
            String Section = this.GetType().ToString().ToUpper();
            Section = String.Format("$$__{0}_ByPageIdentName_&_", Section);
            Object objValue = this._BusinessCore.Cache.Get(Section, PageIdentName, 0, 0, 0, 0, 0);
            // A missing entry, or one that is not a boxed Int32, yields Int32.MinValue, which
            // callers treat as a miss.
            if (objValue != null && objValue is Int32) {
                return (Int32)objValue;
            } else {
                return Int32.MinValue;
            }
        }

        protected void SavePrimaryKeyForDefaultBitToCache(bool DefaultBit)
        {
            String Section = this.GetType().ToString().ToUpper();
            Section = String.Format("$$__{0}_ByDefaultBit_&_", Section);
            // The key is the flag's ToString, "True" or "False", so this section holds at most two
            // entries.
            this._BusinessCore.Cache.Add(Section, DefaultBit.ToString(), this.Attributes.GetPrimaryKey(), 0, 0, 0, 0, 0, 3, DateTime.Now.AddMinutes(20));
        }

        protected int LoadPrimaryKeyForDefaultBitFromCache(bool DefaultBit)
        {
            String Section = this.GetType().ToString().ToUpper();
            Section = String.Format("$$__{0}_ByDefaultBit_&_", Section);
            // Must build the same section and key text as SavePrimaryKeyForDefaultBitToCache, or
            // lookups never hit.
            Object objValue = this._BusinessCore.Cache.Get(Section, DefaultBit.ToString(), 0, 0, 0, 0, 0);
            if (objValue != null && objValue is Int32) {
                return (Int32)objValue;
            } else {
                return Int32.MinValue;
            }
        }

		// Vlastnosti atributu
		public int IDPageIdentifier{
				// No setter is exposed; the value sits in the attribute store's primary-key field.
				get{
					CheckAttributes("IDPageIdentifier");
					return _Attributes.IDPageIdentifier;
				}
		}
		public string Name
        {
				get{
					CheckAttributes("Name");
					return _Attributes.Name;
				}
				set{
                    _Attributes.Name = SetAttrribute(ref _Attributes.Name, value);
				}
		}
		public int IDNativeModule
        {
				get{
					CheckAttributes("IDNativeModule");
					return _Attributes.IDNativeModule;
				}
				set{
                    _Attributes.IDNativeModule = SetAttrribute(ref _Attributes.IDNativeModule, value);
				}
		}
		public bool Default{
				get{
					CheckAttributes("Default");
					return _Attributes.Default;
				}
				set{
                    _Attributes.Default = SetAttrribute(ref _Attributes.Default, value);
				}
		}
		public string Keyword{
				get{
					CheckAttributes("Keyword");
					return _Attributes.Keyword;
				}
				set{
                    _Attributes.Keyword = SetAttrribute(ref _Attributes.Keyword, value);
				}
		}
		public string Description{
				get{
					CheckAttributes("Description");
					return _Attributes.Description;
				}
				set{
                    _Attributes.Description = SetAttrribute(ref _Attributes.Description, value);
				}
		}
	}	    	//PageIdentifier
}
