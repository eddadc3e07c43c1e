/*
 * Holds the stored fields of an image identifier, with IDImageIdentifier acting as the primary key
 * that GetPrimaryKey and SetPrimaryKey read and write.
 */
namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.MicroCore;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.BusinessLayer.DynSql;

    
    

    public class ImageIdentifierAttributes : BaseAttributes
    {
        /// <summary>
        /// int.MinValue and string.Empty mark fields that have not been set.
        /// </summary>
        public int IDImageIdentifier = int.MinValue;
        public string Name = string.Empty;
        public string Description = string.Empty;
        public int Priority = int.MinValue;

        /// <summary>
        /// Vraci PrimaryKey objektu
        /// </summary>
        /// <returns>PrimaryKey</returns>
        public override int GetPrimaryKey()
        {

            // An identifier whose key was never set reads back as int.MinValue.
            return IDImageIdentifier;

        }

        /// <summary>
        /// Nastavi PrimaryKey
        /// </summary>
        /// <param name="Value">PrimaryKey</param>
        public override void SetPrimaryKey(int Value)
        {
            
            IDImageIdentifier = Value;
            
        }

        
    }

}
