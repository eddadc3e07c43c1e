using System.IO;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
  /// <summary>
  /// Pøedpis objektu
  /// </summary>
  public class SchemaAttributes : ISObjectBaseAttributes
  {
    /// <summary>
    /// The primary key is IDSchema, and both accessors use that one field, so they always agree.
    /// </summary>
    public override int GetPrimaryKey()
    {
      return IDSchema;
    }
    public override void SetPrimaryKey(int Value)
    {
      IDSchema = Value;
    }
    /// <summary>
    /// Both ID fields start at int.MinValue and keep that value until something assigns them.
    /// </summary>
    public int IDSchema = int.MinValue;             // ID pøedpisu v poli obecného rozpoznávání layoutu
    public string FilesPath = string.Empty;
    public string Directory = string.Empty;         // adresáø, kde jsou uloženy soubory pro schéma
    public string SelectedLayout = string.Empty;    // vybraný layout pro layout pøedpis
    public string PossibleSchemata = string.Empty;  // uchovává mo¾né schemata pro layout pøedpis
    public string LayoutIdentifiers = string.Empty; // uchovává identifikátory layoutu pro layout pøedpis
    public int IDOriginalSchema = int.MinValue;     // ID originálu pøedpisu pro vlo¾ený pøedpis
    public string InsertedCss = string.Empty;       // Vlo¾ený styl
  }
}
