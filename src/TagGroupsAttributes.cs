/*
 * Holds the stored fields of a tag group, with IDTagGroups as the primary key that GetPrimaryKey
 * and SetPrimaryKey read and write; the integer fields start at Int32.MinValue and the strings
 * start empty.
 */
namespace Quaretix.InShop.LayoutModule {

    #region Using declarations
    using System;
    using Quaretix.InShop.MicroCore;
	#endregion

	public class TagGroupsAttributes : ISObjectBaseAttributes {

		public override int GetPrimaryKey() {
			return IDTagGroups;
		}

		public override void SetPrimaryKey(int Value) {
			IDTagGroups = Value;
		}

		////////////////////// BEGIN Attributes ///////////////////////

		public int IDTagGroups = Int32.MinValue;

		public string Name = string.Empty;

		public string Description = string.Empty;

		public int Priority = Int32.MinValue;

		////////////////////// END Attributes /////////////////////////

	}//--------------------- END TagGroupsAttributes -----------------------
}
