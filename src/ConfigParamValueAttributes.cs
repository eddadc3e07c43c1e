/*
 * Field holder for a parameter value; the primary key methods read and write IDProfile, not
 * IDConfigParam, so SetPrimaryKey replaces the profile ID.
 */
using System;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule
{
	public class ConfigParamValueAttributes : BaseAttributes
	{
			public int ValueType;
			public string StringValue;
			public double NumberValue;
			public DateTime DateValue;
			public short LogicalValue;
			public int IDProfile;
			public int IDConfigParam;
			public override int GetPrimaryKey() 
			{
			   return IDProfile;
			}
			
			public override void SetPrimaryKey(int Value) 
			{
			   IDProfile = Value;
			}
	}
}
