/*
 * Loads and saves a tag group business object, its attributes and its lazily created tag
 * collection, and a collection type that finds groups by name and sorts them by priority. When the
 * group is named CHECKOUT_CART in any letter case, string tag properties whose type ends in
 * "/FileName" are also reported as pictures. Those pictures are keyed by a "tag.property[-lang]"
 * ID whose hash is the sub level used to look up the file GUID in DSG_SQLFS_File. For every
 * picture method, properties that IsFilesProp accepts go to the base class and all others take the
 * tag picture path.
 */
using System;
using System.Collections.Generic;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.BusinessLayer.DynSql;
using System.Data.SqlClient;
using System.Data;

namespace Quaretix.InShop.LayoutModule
{
	public class TagGroups : ISObjectBase
	{
		/// <summary>
		/// Holds the tag most recently made by CreateTag; each call overwrites it.
		/// </summary>
		private Tag _Tag = null;
		/// <summary>
		/// Stays null until the Tags getter is first read, and SaveAttrs skips the collection while
		/// it is null.
		/// </summary>
		private TagCollection _Tags = null;
		private TagGroupsAttributes _Attributes = new TagGroupsAttributes();

		public TagGroups(BusinessCore inBusinessCore, int PrimaryKey) : base(inBusinessCore, PrimaryKey) { }
		public TagGroups(BusinessCore inBusinessCore) : base(EnumISObjectType.E_TAGGROUP, inBusinessCore) { }
		public TagGroups(BusinessCore inBusinessCore, MicroCore.ObjectData Data, string Property) : base(inBusinessCore, Data, Property) { }
		public TagGroups(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing) : base((EnumISObjectType)(int)common.InShopISObjectTypes.E_TAGGROUP, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing) { }

		protected override MicroCore.BaseAttributes Attributes
		{
			get
			{
				return _Attributes;
			}
		}

		/// <summary>
		/// The base saves the group's own attributes first, then the tag collection is saved with
		/// the same version check, but only if it was ever created.
		/// </summary>
		protected override void SaveAttrs(bool CheckVersion)
		{
			base.SaveAttrs(CheckVersion);
			if (_Tags != null) _Tags.SaveCollection(CheckVersion);
		}


		/// <summary>
		/// Links the new tag back to this group and adds it through the Tags getter, which creates
		/// the collection on first use.
		/// </summary>
		public Tag CreateTag()
		{
			_Tag = new Tag(_BusinessCore);
			_Tag.TagGroups = this;
			Tags.Add(_Tag);
			return _Tag;
		}

        /// <summary>
        /// URL references are forced on for the one group with this fixed unique ID; every other
        /// group uses the base rule.
        /// </summary>
        protected override bool UrlReferencesEnabled(int isobjecttype)
        {
            if (this.UniqueID == "C47FB6FB-5DBD-453D-BAE4-F9ABD8D23D71")
            {
                return true;
            }
            
            return base.UrlReferencesEnabled(isobjecttype);
        }

        /// <summary>
        /// Base pictures always come first; tag pictures are appended only while SupportPictures
        /// holds.
        /// </summary>
        public override PictureInfo[] GetPictureInfos(EnumPictureInfoSource? source)
        {
            PictureInfo[] basePictures = base.GetPictureInfos(source);
            if (this.SupportPictures)
            {
                List<PictureInfo> ret = new List<PictureInfo>();
                ret.AddRange(basePictures);
                ret.AddRange(this.getPictureInfos());
                return ret.ToArray();
            }
            return basePictures;
        }

        /// <summary>
        /// Builds the picture ID, for example tag "Logo", property "Image" and language "en" give
        /// "Logo.Image-en", while a null or empty language gives "Logo.Image".
        /// </summary>
        private String getPictureID(String tagName, String propName, String langCode)
        {
            if (!String.IsNullOrEmpty(langCode))
            {
                return tagName + "." + propName + "-" + langCode;
            }
            return tagName + "." + propName;
        }

        /// <summary>
        /// The sub level comes from GetPictureSubLevel, which hashes a non-files picture ID, and
        /// level 12 matches what GetPictureLevel returns for such IDs; a DBNull column yields an
        /// empty string.
        /// </summary>
        private String ReadGuidFromDB(String pictureID)
        {
            int intSubLevel = this.GetPictureSubLevel(pictureID);
            object result = this._BusinessCore.DBEngineMod.ExecuteScalar(CommandType.Text, String.Format(@"SELECT guidID FROM DSG_SQLFS_File where intSubLevelID ={0} AND intLevelID = 12", intSubLevel));
            if (result == DBNull.Value)
            {
                return string.Empty;
            }
            return Convert.ToString(result);
        }

        /// <summary>
        /// Async form of ReadGuidFromDB, with the same query and the same DBNull handling.
        /// </summary>
        private async System.Threading.Tasks.Task<String> ReadGuidFromDBAsync(String pictureID)
        {
            int intSubLevel = this.GetPictureSubLevel(pictureID);
            object result = await this._BusinessCore.DBEngineMod.ExecuteScalarAsync(CommandType.Text, String.Format(@"SELECT guidID FROM DSG_SQLFS_File where intSubLevelID ={0} AND intLevelID = 12", intSubLevel));
            if (result == DBNull.Value)
            {
                return string.Empty;
            }
            return Convert.ToString(result);
        }

        /// <summary>
        /// Checks every property of every tag and keeps only string-typed ones whose strType ends
        /// with "/FileName"; each picture found costs one synchronous GUID query.
        /// </summary>
        private List<PictureInfo> getPictureInfos()
        {
            List<PictureInfo> ret = new List<PictureInfo>();
            for (int i = 0; i < this.Tags.Count; i++)
            {
                Tag tag = this.Tags[i];
                for (int j = 0; j < tag.TagProperties.Count; j++)
                {
                    TagProperties prop = tag.TagProperties[j];
                    if (prop.Type == typeof(String) && prop.strType.EndsWith("/FileName"))
                    {
                        if (prop.LangDependant)
                        {
                            // A language-dependent property yields one picture per language value
                            // that is not null, so an empty string still yields a picture with an
                            // empty path.
                            for (int k = 0; k < prop.TagPropertyLangValues.Count; k++)
                            {

                                if (prop.TagPropertyLangValues[k].Value != null)
                                {
                                    PictureInfo pi = new PictureInfo();
                                    pi.Property = this.getPictureID(tag.Name, prop.Name, prop.TagPropertyLangValues[k].Language.Code);
                                    pi.PropertyInPath = true;
                                    pi.ExternalID = this.UniqueID;
                                    pi.IDISObjectType = this.ISObject.IDISObjectType;
                                    pi.Path = prop.TagPropertyLangValues[k].Value.ToString();
                                    pi.PictureID = this.ReadGuidFromDB(pi.Property).ToString();
                                    pi.ObjectDef = "Files";
                                    ret.Add(pi);
                                }
                            }
                        }
                        else
                        {
                            // A language-independent property yields at most one picture, and only
                            // when its strValue is non-empty.
                            if (prop.TagValue != null && !String.IsNullOrEmpty(prop.TagValue.strValue))
                            {
                                PictureInfo pi = new PictureInfo();
                                pi.Property = this.getPictureID(tag.Name, prop.Name, string.Empty);
                                pi.PropertyInPath = true;
                                pi.ExternalID = this.UniqueID;
                                pi.IDISObjectType = this.ISObject.IDISObjectType;
                                pi.Path = prop.TagValue.strValue;
                                pi.PictureID = this.ReadGuidFromDB(pi.Property).ToString();
                                pi.ObjectDef = "Files";
                                ret.Add(pi);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// A non-files property string is treated as a tag picture ID like "Logo.Image-en" and
        /// resolved with a database lookup.
        /// </summary>
        public override string GetPictureGuid(string Property)
        {
            if (IsFilesProp(Property))
            {
                return base.GetPictureGuid(Property);
            }
            else
            {
                String pictureID = Property;
                return this.ReadGuidFromDB(pictureID);
            }
        }

        public override async System.Threading.Tasks.Task<String> GetPictureGuidAsync(string Property)
        {
            if (IsFilesProp(Property))
            {
                return await base.GetPictureGuidAsync(Property);
            }
            else
            {
                String pictureID = Property;
                return await this.ReadGuidFromDBAsync(pictureID);
            }
        }

        /// <summary>
        /// Only files properties are stored; for tag picture IDs this does nothing, so their GUIDs
        /// can only be read here.
        /// </summary>
        public override void SetPictureGuid(string Property, string guid)
        {
            if (IsFilesProp(Property))
            {
                base.SetPictureGuid(Property, guid);
            }            
        }

        public override async System.Threading.Tasks.Task SetPictureGuidAsync(string Property, string guid)
        {
            if (IsFilesProp(Property))
            {
                await base.SetPictureGuidAsync(Property, guid);
            }
        }

        /// <summary>
        /// A files property gets its value from base.GetPictureSubLevel; every other property
        /// reports 0.
        /// </summary>
        public override int GetPictureType(string Property)
        {
            if (IsFilesProp(Property))
            {
                return base.GetPictureSubLevel(Property);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// A non-files property's sub level is the StringUtils.GetHashCodeInvariant hash of its
        /// picture ID, the same value ReadGuidFromDB filters intSubLevelID on.
        /// </summary>
        public override int GetPictureSubLevel(string Property)
        {
            if (IsFilesProp(Property))
                    return base.GetPictureSubLevel(Property);
                else
                {
                    return Misc.General.StringUtils.GetHashCodeInvariant(Property);
                }
        }

        /// <summary>
        /// Non-files properties report level 12, matching the intLevelID the GUID queries filter
        /// on.
        /// </summary>
        public override int GetPictureLevel(string Property)
        {
            if (this.IsFilesProp(Property))
                    return base.GetPictureLevel(Property);
                else
                    return 12;
        }

        /// <summary>
        /// Returns at most 200 change rows, newest intIDRow first, gathered across all properties
        /// of all tags in this group, with each row wrapped as a GlobalSectionChangeLogItem; the
        /// group ID is passed as a SQL parameter, and no rows give an empty list.
        /// </summary>
        public async override System.Threading.Tasks.Task<List<IChangeLogItem>> ReadChangesLogAsync()
        {
            List<IChangeLogItem> changes = new List<IChangeLogItem>();

            String cmd = @"Select top 200 Tag.strName, TagProperties.strName as KeyName, ChangeLog.intIDRow, ChangeLog.datChangedOn, ChangeLog.intChangeType, ChangeLog.intIDAccount, ChangeLog.strPrevValue, ChangeLog.strNewValue, ChangeLog.intSourceType, ChangeLog.strPCName, ChangeLog.strPCUser, ChangeLog.bitInExchange
from TagGroups 
    INNER JOIN Tag ON TagGroups.intIDTagGroups = Tag.intIDTagGroups
    INNER JOIN TagProperties ON TagProperties.intIDTag = Tag.intIDTag
    INNER JOIN TagPropertiesChangeLog as ChangeLog ON TagProperties.intIDTagProperties = ChangeLog.intIDTagProperties
where TagGroups.intIDTagGroups = @intIDTagGroups
order by intIDRow desc";

            try
            {
                using (System.Data.Common.DbDataReader reader = await this._BusinessCore.DBEngineMod.ExecuteReaderAsync("ReadTagGroupsChangesLogAsync", CommandType.Text, cmd, new SqlParameter("@intIDTagGroups", this.IDTagGroups)))
                {
                    while (await reader.ReadAsync())
                    {
                        GlobalSectionChangeLogItem logItem = new GlobalSectionChangeLogItem(this._BusinessCore, reader);
                        changes.Add(logItem);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return changes;

        }

		/// <summary>
		/// Read-only; each read calls CheckAttributes with the property name before returning the
		/// attribute field.
		/// </summary>
		public int IDTagGroups
		{
			get
			{
				CheckAttributes("IDTagGroups");
				return _Attributes.IDTagGroups;
			}
		}

		/// <summary>
		/// Not kept in the attributes; reads and writes go straight to the underlying ISObject
		/// TextID.
		/// </summary>
		public string Code
		{
			get
			{
				return ISObject.TextID;
			}
			set
			{
				ISObject.TextID = value;
			}
		}

		public string Name
		{
			get
			{
				CheckAttributes("Name");
				return _Attributes.Name;
			}
			set
			{
				// SetAttrribute gets the field by reference, and its return value is written back
				// to the same field.
				_Attributes.Name = SetAttrribute(ref _Attributes.Name, value);
			}
		}

		public int Priority
		{
			get
			{
				CheckAttributes("Priority");
				return _Attributes.Priority;
			}
			set
			{
				_Attributes.Priority = SetAttrribute(ref _Attributes.Priority, value);
			}
		}

		protected override EnumSaveState GetPropertiesState()
		{
			EnumSaveState Result = base.GetPropertiesState();

			// Any change reported for the tag collection turns the state into Updated; otherwise
			// the base state stands.
			Result = WriteCollectionToSaveInfos(_Tags, "Tags") == EnumSaveState.NoChanges ? Result : EnumSaveState.Updated;

            return Result;
		}

        public string Description
        {
            get
            {
                CheckAttributes("Description");
                return _Attributes.Description;
            }
            set
            {
                _Attributes.Description = SetAttrribute(ref _Attributes.Description, value);
            }
        }


        /// <summary>
        /// The collection is created on first read with this group as its owner.
        /// </summary>
        [ExchangeAttrs(true, "TagGroups")]
		public TagCollection Tags
		{
			get
			{
				if (_Tags == null) _Tags = new TagCollection(_BusinessCore, "TagCollection", this);

				return _Tags;
			}
		}

        /// <summary>
        /// Compares the upper-cased Name, so any letter case of CHECKOUT_CART turns pictures on.
        /// </summary>
        private bool SupportPictures
        {
            get
            {
                return Name.ToUpper() == "CHECKOUT_CART";
            }
        }
	}



	/// <summary>
	/// Typed collection of tag groups, with name lookup and switchable priority ordering of its
	/// dynamic SQL.
	/// </summary>
	public class TagGroupsCollection : BasicCollection
	{
		/// <summary>
		/// Mirrors only the last value set; the actual sort order lives in DynamicSql.Ordering.
		/// </summary>
		private bool _OrderByPriority = false;

		//Constructors-------------------------
		public TagGroupsCollection(BusinessCore inpBussinessCore, string inpName) : base(inpBussinessCore, inpName) { }
		public TagGroupsCollection(BasicCollection ParentCollection) : base(ParentCollection) { }

		public TagGroups this[int index]
		{
			get
			{
				return (TagGroups)GetObject(index);
			}
		}

		/// <summary>
		/// Matches on Name, ignoring case, and returns the first match or null when none matches.
		/// </summary>
		public TagGroups FindTagGroup(string TagGroupID)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name.ToLower() == TagGroupID.ToLower()) return this[i];
			}
			return null;
		}

		public bool OrderByPriority
		{
			get
			{
				return _OrderByPriority;
			}
			// Turning it on replaces every existing ordering with one on the configured "Ordering"
			// constraint; turning it off removes only the first ordering whose constraint is named
			// "ordering" in any case and leaves the rest.
			set
			{
				_OrderByPriority = value;
				if (value)
				{
					base.DynamicSql.Ordering.Clear();
					base.DynamicSql.Ordering.Add(new Ordering(_BusinessCore.Config.GetConstraint("Ordering")));
				}
				else
				{
					int idx = -1;
					for (int i = 0; i < DynamicSql.Ordering.Count; i++)
					{
						if (DynamicSql.Ordering[i].Constraint.Name.ToLower() == "ordering")
						{
							idx = i;
							break;
						}
					}

					if (idx > -1) DynamicSql.Ordering.RemoveAt(idx);
				}

			}
		}
	}
}
