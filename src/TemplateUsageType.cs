/*
 * Business object for a template usage type with an id, a name and a description. It can be loaded
 * by primary key or by name. A name lookup first asks the business core cache for the primary key
 * stored under that name. If the cache has it, the object loads by that key. On a miss it reads
 * the row through the micro core layout module using the configured TemplateUsageTypeName
 * procedure. It then sets the primary key and writes both the name-to-key entry and the row data
 * back to the cache.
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
    /// Attribute record for a template usage type, with IDTemplateUsageType as its primary key.
    /// </summary>
    public class TemplateUsageTypeAttributes : BaseAttributes
    {
        public int IDTemplateUsageType;
        public string Name;
        public string Description;

        public override int GetPrimaryKey() { return IDTemplateUsageType; }
        public override void SetPrimaryKey(int Value) { IDTemplateUsageType = Value; }
    }

    public class TemplateUsageType : BaseBusinessObject
    {
        private TemplateUsageTypeAttributes _Attributes = new TemplateUsageTypeAttributes();

        public TemplateUsageType(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey) { }

        public TemplateUsageType(BusinessCore inBusinessCore, ObjectData Data, string Property)
            : base(inBusinessCore, Data, Property)
        { }

        public TemplateUsageType(BusinessCore inBusinessCore)
            : base(inBusinessCore)
        { }

        public TemplateUsageType(BusinessCore inBusinessCore, System.Reflection.PropertyInfo[] propertyInfos, BaseBusinessObject[] KeyObjects)
            : base(inBusinessCore, propertyInfos, KeyObjects) { }

        /// <summary>
        /// Calls no base loader, so _BusinessCore must be assigned here before
        /// LoadByTemplateUsageTypeName. That method needs the core for the cache and the micro
        /// core.
        /// </summary>
        public TemplateUsageType(BusinessCore inBusinessCore, string TemplateUsageTypeName)
        {
            _BusinessCore = inBusinessCore;

            LoadByTemplateUsageTypeName(TemplateUsageTypeName);
        }

        #region Properties

        protected override BaseAttributes Attributes { get { return _Attributes; } }

        /// <summary>
        /// Read-only: the id is only filled in through SetPrimaryKey when the row is loaded.
        /// </summary>
        public int IDTemplateUsageType
        {
            get { CheckAttributes("IDTemplateUsageType"); return _Attributes.IDTemplateUsageType; }
        }

        public string Name
        {
            get { CheckAttributes("Name"); return _Attributes.Name; }
            set { _Attributes.Name = SetAttrribute(ref _Attributes.Name, value); }
        }

        public string Description
        {
            get { CheckAttributes("Description"); return _Attributes.Description; }
            set { _Attributes.Description = SetAttrribute(ref _Attributes.Description, value); }
        }


        #endregion

        protected void LoadByTemplateUsageTypeName(string TemplateUsageTypeName)
        {
            int xID = LoadPrimaryKeyForTemplateUsageTypeNameFromCache(TemplateUsageTypeName);
            // int.MinValue is the miss marker returned by
            // LoadPrimaryKeyForTemplateUsageTypeNameFromCache.
            if (xID == int.MinValue)
            {
                BaseData xData = AssignDataToMicroCore();
                Quaretix.InShop.MicroCore.LayoutModule mc = new Quaretix.InShop.MicroCore.LayoutModule(_BusinessCore.MicroCore);
                BusinessConfig.SimpleProcedure SP = GetProcedure("TemplateUsageTypeName");
                RESULT_STATE rs = mc.ReadTemplateUsageTypeByName(TemplateUsageTypeName, ref xData, SP.SqlName);
                if (rs == RESULT_STATE.OK)
                {
                    _Prefix = GetDataPrefix(xData);
                    xData.Data.Tables = SP.MappedTables;
                    // Must run before SavePrimaryKeyForTemplateUsageTypeNameToCache, which reads
                    // the key back from Attributes.GetPrimaryKey.
                    SetPrimaryKey(xData.Data);
                    SavePrimaryKeyForTemplateUsageTypeNameToCache(TemplateUsageTypeName);
                    SaveDataToCache(xData.Data);
                }
                else throw _BusinessCore.GetExceptionByResult(rs);
            }
            else LoadByPrimaryKey(xID);
        }

        /// <summary>
        /// The cache region is built from the runtime type name in upper case, for example
        /// "$$__QUARETIX.INSHOP.LAYOUTMODULE.TEMPLATEUSAGETYPE_ByTemplateUsageTypeName_&amp;_". The
        /// usage type name is the entry key, and the entry expires 20 minutes after it is written.
        /// A subclass therefore gets its own region.
        /// </summary>
        protected void SavePrimaryKeyForTemplateUsageTypeNameToCache(string TemplateUsageTypeName)
        {
            string xValue = this.GetType().ToString().ToUpper();
            xValue = string.Format("$$__{0}_ByTemplateUsageTypeName_&_", xValue);
            _BusinessCore.Cache.Add(xValue, TemplateUsageTypeName, Attributes.GetPrimaryKey(),
                                0, 0, 0, 0, 0, Quaretix.InShop.BusinessLayer.EnumCacheLifeType.RATIO_DEPENDENT, DateTime.Now.AddMinutes(20));
        }

        /// <summary>
        /// Builds the same region string as the save method. It returns the stored key only when
        /// the entry exists and holds an int; otherwise it returns int.MinValue.
        /// </summary>
        protected int LoadPrimaryKeyForTemplateUsageTypeNameFromCache(string TemplateUsageTypeName)
        {
            string xValue = this.GetType().ToString().ToUpper();
            xValue = string.Format("$$__{0}_ByTemplateUsageTypeName_&_", xValue);
            object xPk = _BusinessCore.Cache.Get(xValue, TemplateUsageTypeName, 0, 0, 0, 0, 0);
            if ((xPk != null) && (xPk is int))
                return (int)xPk;
            else return int.MinValue;
        }

    }
}
