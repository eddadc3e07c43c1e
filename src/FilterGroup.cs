namespace Quaretix.InShop.LayoutModule
{
    using Quaretix.InShop.MicroCore;
    using Quaretix.InShop.BusinessLayer.DynSql;
    using Quaretix.InShop.BusinessLayer;

    /// <summary>
    /// A group of filters identified by its UserText. The name and filter list are loaded only when
    /// first read.
    /// </summary>
    public class FilterGroup : ISObjectBase
    {
        private UserText _UserText;
        private ISObject _ISObject;
        private FilterCollection _Filters;
        private FilterGroupAttributes _Attributes = new FilterGroupAttributes();

		/// <summary>
		/// Kontruktor pro stabilni objekty
		/// </summary>
		/// <param name="inBusinessCore">BusinessCore pro vazbu</param>
		/// <param name="PrimaryKey">PrimaryKey objektu</param>
		public FilterGroup(BusinessCore inBusinessCore, int PrimaryKey)
			: base(inBusinessCore, PrimaryKey)
		{
		}

		/// <summary>
		/// Kontruktor pro nestabilni objekty
		/// </summary>
		/// <param name="inBusinessCore">BusinessCore pro vazbu</param>
		/// <param name="inExternalID">ExternalID</param>
		/// <param name="NestID">NestID</param>
		/// <param name="InvokeErrorOnMissing">Ma volat chybu v pripade neuspechu</param>
		public FilterGroup(BusinessCore inBusinessCore, string inExternalID, int NestID, bool InvokeErrorOnMissing)
			: base(5022, inBusinessCore, inExternalID, NestID, InvokeErrorOnMissing)
		{
		}

		/// <summary>
		/// Kontruktor pro nacteni z ObjectData
		/// </summary>
		/// <param name="inBusinessCore">BusinessCore pro vazbu</param>
		/// <param name="Data">ObjectData o objektu</param>
		/// <param name="Property">Nazev property na objektu Par</param>
		public FilterGroup(BusinessCore inBusinessCore, ObjectData Data, string Property)
			: base(inBusinessCore, Data, Property)
		{ 
		}

		/// <summary>
		/// Kontruktor noveho objektu
		/// </summary>
		/// <param name="inBusinessCore">BusinessCore pro vazbu</param>
		public FilterGroup(BusinessCore inBusinessCore)
			: base(5022, inBusinessCore)
		{ 
		}

		#region Pruzkumnici

        protected override BaseAttributes Attributes
        {
            get { return _Attributes; }
        }
		
        public int IDFilterGroup
        {
            get
            {
                CheckAttributes("IDFilterGroup");
                return _Attributes.IDFilterGroup;
            }
        }
			
        public int IDUserText
        {
            get
            {
                CheckAttributes("IDUserText");
                return _Attributes.IDUserText;
            }
        }
			
        /// <summary>
        /// Dereferences UserText, so IDUserText has to point at an existing text.
        /// </summary>
        public string strIdent
        {
            get
            {
                return UserText.UserTextIdentifier;
            }
        }
			
		public UserText UserText
		{
			// Loaded by IDUserText and cached. The setter stores int.MinValue in IDUserText for
			// null.
			get { return _UserText = (UserText)GetPropertyValue("UserText", _UserText, IDUserText); }
			set { _UserText = (UserText)SetProperty(_UserText, value, ref this._Attributes.IDUserText, value != null ? value.IDUserText : int.MinValue); }
		}
		#endregion

		#region Kolekce

		/// <summary>
		/// Typed as FilterCollection but always created as FilterInGroupCollection, with this group
		/// as owner, on first access.
		/// </summary>
		public FilterCollection Filters
		{
			get { if (_Filters == null) _Filters = new FilterInGroupCollection(_BusinessCore, "FilterInGroupCollection", this); return _Filters; }
		}

		#endregion
    }
}
