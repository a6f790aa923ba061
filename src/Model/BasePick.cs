/*
 * Holds one picked stock line as an ORM-mapped record that the dispatch, transfer and job pick
 * records inherit, with the item's lot attributes (batch, serial, expiry, revision, grade, colour,
 * size) and the warehouse and location it came from. The static IsTheSame and
 * IsTheSameIgnoreLocation compare two IPick values field by field on that item identity. The
 * virtual IsTheSame routes to the static one, so subclasses can add their own fields around it.
 * PopulateFromInventory fills a pick from an Inventory row, and the Copy methods give member-wise
 * clones that subclass Duplicate methods build on.
 */
using System;
using System.Text;
using OpenNETCF.ORM;
using DrateVex.Model;

namespace DrateVex.Model
{
    public class BasePick : IPick
    {
        /// <summary>
        /// Unlike the properties, this has no Field attribute. MemberwiseClone in Copy carries it
        /// over to copies.
        /// </summary>
        private bool _scanPick = false;

        [FieldAttribute(AllowsNulls = false, IsPrimaryKey = true, RequireUniqueValue = true)]
        public int Id { get; set; }


        [Field(Length = 15, AllowsNulls = true)]
        public string OrderNumber { get; set;}

        [Field(AllowsNulls = true)]
        public int LineNumber { get; set; }
        
        [Field(Length = 15, AllowsNulls = true)]
        public string ItemUnit { get; set; }
        
        [Field(Length = 50, AllowsNulls = false, RequireUniqueValue = false, SearchOrder = FieldSearchOrder.Ascending)]
        public string ItemCode { get; set; }
        
        [Field(AllowsNulls = true)]
        public double Qty { get; set; }

        
        [Field(Length = 20, AllowsNulls = true)]
        public string Warehouse { get; set; }
        
        [Field(Length = 20, AllowsNulls = true)]
        public string Location { get; set; }
        
        [Field (Length=30, AllowsNulls=true)]
        public string SerialNo {get; set;}
        
        [Field(AllowsNulls = true)]
        public DateTime? ExpiryDate { get; set; }        
        
        [Field(Length = 20, AllowsNulls = true)]
        public string BatchNo { get; set; }
        
        [Field (Length=10, AllowsNulls=true)]
        public string RevisionNo {get; set;}

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemGrade { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemColour { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemSize { get; set; }


        [Field(Length = 20, AllowsNulls = true)]
        public string Employee { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string Bcr { get; set; }

        [Field(AllowsNulls=false)]
        public DateTime PickDate { get; set; }

        [Field(Length = 1, AllowsNulls = true)]
        public string PickEntry { get; set; }

        /// <summary>
        /// Builds one line of short tagged values. Null strings and a null ExpiryDate format as
        /// empty text, so a missing value shows as a bare tag such as "Bn:".
        /// </summary>
        internal string PrintFormated()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("id:{0} On:{1} Ln:{2} Ic:{3} Iu:{4} Qty:{5} Wh:{6} Lc:{7}",
                                this.Id, this.OrderNumber, this.LineNumber, this.ItemCode, this.ItemUnit, this.Qty, this.Warehouse, this.Location);

            sb.AppendFormat(" ---- Sn:{0} Ed:{1} Bn:{2} Rn:{3} Gr:{4} Cl:{5} Sz:{6} Em:{7} Br:{8} Pd:{9} Pe:{10}",
                                this.SerialNo, this.ExpiryDate, this.BatchNo, this.RevisionNo, this.ItemGrade, this.ItemColour, this.ItemSize, this.Employee, 
                                this.Bcr, this.PickDate, this.PickEntry, this.Bcr, this.Employee, this.PickDate, this.PickEntry);

            return sb.ToString();
        }

        #region IPick interface implementation

        /// <summary>
        /// Subclasses override this to add their own fields. The base rule ignores Id, OrderNumber,
        /// ItemUnit, Qty, Employee, Bcr, PickDate and PickEntry, so two picks of the same lot in
        /// different quantities or units still match.
        /// </summary>
        public virtual bool IsTheSame(IPick n)
        {
            return IsTheSame(this, n);
        }

        public bool IsScanPick()
        {
            return _scanPick;
        }

        public void SetScanPick(bool scanPick)
        {
            _scanPick = scanPick;
        }

        #endregion

        /// <summary>
        /// String fields compare with ordinal ==, so letter case matters and null differs from an
        /// empty string. ExpiryDate uses nullable equality: two nulls are equal, but null and any
        /// date are not. Neither argument may be null, since the first property read would throw.
        /// Example: the same item and batch picked from locations A1 and A2 gives false here but
        /// true in IsTheSameIgnoreLocation.
        /// </summary>
        internal static bool IsTheSame(IPick m, IPick n)
        {
            if (m.ItemCode != n.ItemCode) 
                return false;
            
            if (m.ItemColour != n.ItemColour) 
                return false;
            
            if (m.ItemGrade != n.ItemGrade) 
                return false;
            
            if (m.ItemSize != n.ItemSize) 
                return false;
            
            if (m.BatchNo != n.BatchNo) 
                return false;
            
            if (m.ExpiryDate != n.ExpiryDate) 
                return false;
            
            if (m.Location != n.Location) 
                return false;
            
            if (m.Warehouse != n.Warehouse) 
                return false;
            
            if (m.SerialNo != n.SerialNo) 
                return false;
            
            if (m.RevisionNo != n.RevisionNo) 
                return false;
            
            if (m.LineNumber != n.LineNumber) 
                return false;

            return true;
        }

        /// <summary>
        /// Runs the same checks as IsTheSame except Location and Warehouse, so it matches one lot
        /// of an item wherever it is stored.
        /// </summary>
        internal static bool IsTheSameIgnoreLocation(IPick m, IPick n)
        {
            if (m.ItemCode != n.ItemCode) 
                return false;

            if (m.ItemColour != n.ItemColour)
                return false;

            if (m.ItemGrade != n.ItemGrade)
                return false;

            if (m.ItemSize != n.ItemSize)
                return false;

            if (m.BatchNo != n.BatchNo)
                return false;

            if (m.ExpiryDate != n.ExpiryDate)
                return false;

            if (m.SerialNo != n.SerialNo)
                return false;

            if (m.RevisionNo != n.RevisionNo)
                return false;

            if (m.LineNumber != n.LineNumber)
                return false;

            return true;

        }

        /// <summary>
        /// Overwrites the pick's item identity, place and unit with the inventory row's values.
        /// OrderNumber, Employee, PickDate and the other pick-only fields are left as they were. It
        /// returns true on every path.
        /// </summary>
        internal static bool PopulateFromInventory(IPick m, Inventory n)
        {
            m.ItemCode = n.ItemCode;
            m.ItemColour = n.ItemColour;
            m.ItemGrade = n.ItemGrade;
            m.ItemSize = n.ItemSize;
            m.BatchNo = n.BatchNo;
            m.ExpiryDate = n.ExpiryDate;
            m.Location = n.LocationCode;
            m.Warehouse = n.WarehouseCode;
            m.SerialNo = n.SerialNo;
            m.RevisionNo = n.RevisionNo;
            m.ItemUnit = n.InventoryUnit;
            // When InventoryQty is null, Qty is not touched and keeps its earlier value rather
            // than becoming 0.
            if (n.InventoryQty.HasValue)
                m.Qty = n.InventoryQty.HasValue ? (double)n.InventoryQty : 0;
            // LineNumber becomes 0, so under IsTheSame the result only matches picks whose line is
            // also 0.
            m.LineNumber = 0;
            return true;
        }

        /// <summary>
        /// Every field is a string or a value type, so setting a property on the copy leaves the
        /// original unchanged. Id and the scan flag are copied as well.
        /// </summary>
        public IPick Copy()
        {
            return (IPick) this.MemberwiseClone();
        }

        /// <summary>
        /// The cast throws InvalidCastException unless T is the object's runtime type or one of its
        /// bases. Subclasses call it with their own type.
        /// </summary>
        internal T Copy<T>()
        {
            return (T)this.MemberwiseClone();
        }
    } 
}
