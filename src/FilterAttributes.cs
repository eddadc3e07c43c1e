/*
 * Field holder for a filter; FiltrID is the primary key. Every ID field starts at int.MinValue and
 * both flags start at false until they are loaded or set.
 */
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	
	public class FilterAttributes : ISObjectBaseAttributes
	{
		public override int GetPrimaryKey() 
		{
		   return FiltrID;
		}
			
		public override void SetPrimaryKey(int Value) 
		{
		   FiltrID = Value;
		}
			
		#region Attribute Def
			
		public int FiltrID = int.MinValue;
		public bool IsFullTimeFilter = false;
		public bool IsEnabled = false;
		public int IDName = int.MinValue;
		public int IDDescription = int.MinValue;
		public int IDSelectConditionNode = int.MinValue;
		public int IDFilterGroup = int.MinValue;

		#endregion
		 
	}
}
