/*
 * Wraps OrderConditionAttributes as a business object. Its properties call CheckAttributes before
 * reading and pass through SetAttrribute when written, and the object links to a Filter through
 * FiltrID. Two collection types hold such conditions, one of them built with a Filter as owner.
 */
using System;

using Quaretix.InShop.MicroCore;

namespace Quaretix.InShop.LayoutModule{
	public class OrderConditionCollection : Quaretix.InShop.BusinessLayer.BasicCollection
	{
		public OrderConditionCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, String inpName) : base(inpBussinessCore, inpName) {}
		/// <summary>
		/// This is the protected owner-taking constructor; OrderConditionForFilterCollection
		/// reaches the same base constructor directly.
		/// </summary>
		protected OrderConditionCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, String inpName, Filter Owner) : 
			base(inpBussinessCore, inpName, Owner) {}
	}	    	//OrderConditionCollection

    public class OrderConditionForFilterCollection : Quaretix.InShop.BusinessLayer.BasicCollection
    {
        public OrderConditionForFilterCollection(Quaretix.InShop.BusinessLayer.BusinessCore inpBussinessCore, String inpName, Filter Owner) : 
            base(inpBussinessCore, inpName, Owner) { }
        
    }       //OrderConditionForFilterCollection
    
    public class OrderCondition : Quaretix.InShop.BusinessLayer.BaseBusinessObject {
		// Atributy
   		private OrderConditionAttributes _Attributes = new OrderConditionAttributes();

		// Vazby
        private Filter _Filter;




		public OrderCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore,  int PrimaryKey) : base(inBusinessCore, PrimaryKey) {}

		/// <summary>
		/// Builds a condition without a business core, setting Constraint and Priority through
		/// their property setters.
		/// </summary>
		public OrderCondition(string constraint, int priority)
		{
			this.Constraint = constraint;
			this.Priority = priority;
		}


		public OrderCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore, Quaretix.InShop.MicroCore.ObjectData Data, String Property) : base(inBusinessCore, Data, Property) {}
		public OrderCondition(Quaretix.InShop.BusinessLayer.BusinessCore inBusinessCore) : base(inBusinessCore) {}
		protected override BaseAttributes Attributes{
			get{
				return _Attributes;
			}
		}
		// Vlastnosti atributu
		public int OrderConditionID{
				// No setter is exposed; the value sits in the attribute store's primary-key field.
				get{
					CheckAttributes("OrderConditionID");
					return _Attributes.OrderConditionID;
				}
		}
		public Nullable<bool> OrderType{
				get{
					CheckAttributes("OrderType");
					return _Attributes.OrderType;
				}
				set{
                    _Attributes.OrderType = SetAttrribute(ref _Attributes.OrderType, value);
				}
		}
		public int Priority{
				get{
					CheckAttributes("Priority");
					return _Attributes.Priority;
				}
				set{
                    _Attributes.Priority = SetAttrribute(ref _Attributes.Priority, value);
				}
		}
		public int FiltrID{
				get{
					CheckAttributes("FiltrID");
					return _Attributes.FiltrID;
				}
				set{
                    _Attributes.FiltrID = SetAttrribute(ref _Attributes.FiltrID, value);
				}
		}
		public string Constraint{
				get{
					CheckAttributes("Constraint");
					return _Attributes.Constraint;
				}
				set{
                    _Attributes.Constraint = SetAttrribute(ref _Attributes.Constraint, value);
				}
		}

        /// <summary>
        /// This value is kept on the object itself, outside OrderConditionAttributes, so it is not
        /// among the attribute fields.
        /// </summary>
        public Boolean IsPreOrdering { get; set; }

		// Vlastnosti vazeb
		public Filter Filter{
				get
				{
					// The resolved Filter is stored back into _Filter, and FiltrID is passed as
					// the key to resolve it by.
					return _Filter = (Filter)GetPropertyValue("Filter", _Filter, FiltrID);
				}
				set
				{
                    // Setting a Filter also writes its FiltrID into the attribute through the ref
                    // argument. Assigning null writes Int32.MinValue, which clears the link.
                    _Filter = (Filter)SetProperty(_Filter, value, ref _Attributes.FiltrID, value != null ? value.FiltrID : Int32.MinValue);
				}
		}
	}	    	//OrderCondition
}
