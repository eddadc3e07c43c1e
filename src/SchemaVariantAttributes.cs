using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Attribute record for a schema variant; IDSchemaVariant is its primary key and is the field
    /// GetPrimaryKey and SetPrimaryKey read and write.
    /// </summary>
    public class SchemaVariantAttributes : BaseAttributes
    {



        public override int GetPrimaryKey()
        {
            return IDSchemaVariant;
        }

        public override void SetPrimaryKey(int Value)
        {
            IDSchemaVariant = Value;
        }

        #region Attribute Def

        /// <summary>
        /// Int.MinValue is the "no id" value here and stays until SetPrimaryKey assigns a key.
        /// </summary>
        public int IDSchemaVariant = int.MinValue;
        public int IDSchema = int.MinValue;
        // This is a Integer containing values of [SchemaVariantUsage] enum which defines usage of schema variant.
        public short Usage = 0;
        public string Name = string.Empty;

        #endregion

    }
}
