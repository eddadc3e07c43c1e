/*
 * Field holder for a filter group, with IDFilterGroup as primary key and an IDUserText reference,
 * both defaulting to int.MinValue.
 */
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	
	public class FilterGroupAttributes : ISObjectBaseAttributes
	{
		public override int GetPrimaryKey() 
		{
		   return IDFilterGroup;
		}
			
		public override void SetPrimaryKey(int Value) 
		{
		   IDFilterGroup = Value;
		}
			
		#region Attribute Def
			
		public int IDFilterGroup = int.MinValue;
		public int IDUserText = int.MinValue;

		#endregion
		 
	}
}
