/*
 * Holds the stored values of one tag property as public fields, with IDTagProperties as its
 * primary key; numeric fields start at Int32.MinValue, strings empty, flags false.
 */
using System;
using System.Data.SqlClient;

using Quaretix.InShop.BusinessLayer;

using Quaretix.InShop.BusinessLayer.DynSql;

using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    public class TagPropertiesAttributes : BaseAttributes
    {
        public int IDTagProperties = Int32.MinValue;
        public string Name = string.Empty;
        public string Description = string.Empty;
        public string Type = string.Empty;
        public int IDTag = Int32.MinValue;
        public Object DefaultValue = null;
        public string PossibleValues = string.Empty;
        public string PossibleTexts = string.Empty;
        public int Priority = Int32.MinValue;
        public int Hidden = Int32.MinValue;
        public string TextID = string.Empty;
        public int Using = Int32.MinValue;
        public bool LangDependant = false;
        public bool ManagerHidden = false;
        public bool ExchangeDisabled = false;


        /// <summary>
        /// Both key accessors read and write IDTagProperties, so a key set here replaces its
        /// Int32.MinValue start value.
        /// </summary>
        public override int GetPrimaryKey()
        {
            return IDTagProperties;
        }
        public override void SetPrimaryKey(int Value)
        {
            IDTagProperties = Value;
        }
    }
}
