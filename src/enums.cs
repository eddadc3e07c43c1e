namespace Quaretix.InShop.LayoutModule
{
	/// <summary>
	/// Linearizace stromu
	/// Summary description for EnumNodeOperator.
	/// </summary>
	public enum EnumNodeOperator:int
	{
		AND,OR,NOT,XOR,XAND,NAND
	};

	/// <summary>
	/// UNDEFINED is 0, the default of an unassigned value.
	/// </summary>
	public enum SchemaVariantUsage: int
	{
		UNDEFINED, MAIN, WORKING, SAVED, MAINSLIDER, WORKINGSLIDER
	}

	public enum SchemaAttributeUsage: int
	{
		UNDEFINED, CSSVARIABLE, CSSDEFINITION, IMAGE, SLIDER
	}
	
	public enum Layout: int
	{
		H_3COL,			// = uvodni layout stranek, 3 sloupce
		/// <summary>
		/// Alias of H_3COL (0); the next member counts on from it, so H_3COL_F stays 1.
		/// </summary>
		H_LEVY_HLAVNI_PRAVY = H_3COL,
		H_3COL_F,		// = uvodni layout stranek, 3 sloupce, s patickou
		H_LEVY_HLAVNI,	// levy display, sirsi, hlavni uprostred bez pravych frameu 
		H_LEVY_HLAVNI_F,// levy display, sirsi, hlavni uprostred bez pravych frameu, s patickou
		H_HLAVNI_PRAVY,	// bez leveho displaye, sirsi pravy sloupec
		H_HLAVNI_PRAVY_F// bez leveho displaye, sirsi pravy sloupec, s patickou
	}

	public enum Position: int
	{
		UP, DOWN, LEFT, RIGHT, CENTER
	}
}
