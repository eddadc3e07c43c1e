/*
 * Plain field holder for a configuration parameter; GetPrimaryKey and SetPrimaryKey map the
 * base-class key onto IDConfigParam, so setting the key overwrites that field.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	public class ConfigParamAttributes : ISObjectBaseAttributes
	{
			public int IDConfigParam;
			public string PossibleValues;
			public int TypeValue;
			public string DefaultStringValue;
			public double DefaultNumValue;
			public short DefaultLogValue;
			public DateTime DefaultDateValue;
			public int IDConfigParamGroup;
			public override int GetPrimaryKey() 
			{
			   return IDConfigParam;
			}
			
			public override void SetPrimaryKey(int Value) 
			{
			   IDConfigParam = Value;
			}
	}
}
