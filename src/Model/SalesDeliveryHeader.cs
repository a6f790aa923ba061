/*
 * Maps one sales delivery against an order, keyed by the unique DeliveryNo, with freight amounts,
 * weights and volumes, and a status, operator and timestamp for each stage from pick-list printing
 * through shipping. CreateFullOrderName and ParseFullOrderName convert between an order and
 * delivery pair and one display string such as "SO123(4)"; a name built by the first parses back
 * to the same pair when the order has no leading or trailing spaces. Its lines are declared
 * one-to-many through DeliveryNo.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity(KeyScheme.None)]
	public class SalesDeliveryHeader
	{
		[Field(Length=15, AllowsNulls=true)]
		public string OrderNumber { get; set; }
		/// <summary>
		/// DeliveryNo alone identifies the delivery as the unique primary key, while OrderNumber
		/// may be null and may repeat across deliveries.
		/// </summary>
		[Field(AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
		public int DeliveryNo { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? RequiredDate { get; set; }
		[Field( Length = 20, AllowsNulls = false)]
		public string DeliveryStatus { get; set; }
		[Field( Length = 50, AllowsNulls = false)]
		public string DeliveryCustomer { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? DeliveryDate { get; set; }
		[Field( Length = 20, AllowsNulls = true)]
		public string ShippingMethod { get; set; }
		[Field( Length = 30, AllowsNulls = true)]
		public string ShippingReference { get; set; }
		/// <summary>
		/// ChargeFreight and FreightTaxable are stored as short values rather than bool.
		/// </summary>
		[Field(AllowsNulls = false)]
		public short ChargeFreight { get; set; }
		[Field(AllowsNulls = false)]
		public short FreightTaxable { get; set; }
		[Field( Length = 10, AllowsNulls = true)]
		public string FreightTaxCode { get; set; }
		/// <summary>
		/// The nett, tax and total freight amounts are all required, and none is derived from the
		/// others in this class.
		/// </summary>
		[Field(AllowsNulls = false)]
		public double FreightNettAmount { get; set; }
		[Field(AllowsNulls = false)]
		public double FreightTaxAmount { get; set; }
		[Field(AllowsNulls = false)]
		public double FreightTotalAmount { get; set; }
		[Field(AllowsNulls = true)]
		public double? CalculatedWeight { get; set; }
		[Field(AllowsNulls = true)]
		public double? CalculatedVolume { get; set; }
		[Field(AllowsNulls = true)]
		public double? PickedWeight { get; set; }
		[Field(AllowsNulls = true)]
		public double? PickedVolume { get; set; }
		[Field(AllowsNulls = true)]
		public double? ActualWeight { get; set; }
		[Field(AllowsNulls = true)]
		public double? ActualVolume { get; set; }
		[Field(AllowsNulls = true)]
		public int? NoOfShippingPieces { get; set; }
		[Field( Length = 255, AllowsNulls = true)]
		public string DeliveryNotes { get; set; }
		/// <summary>
		/// Each stage from here to shipping has the same three columns: a required status of up to
		/// 20 characters, an optional operator name of up to 30, and an optional timestamp.
		/// </summary>
		[Field( Length = 20, AllowsNulls = false)]
		public string PickPrintStatus { get; set; }
		[Field( Length = 30, AllowsNulls = true)]
		public string PickListPrintedBy { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? PickPrintDateAndTime { get; set; }
		[Field( Length = 20, AllowsNulls = false)]
		public string PickedStatus { get; set; }
		[Field( Length = 30, AllowsNulls = true)]
		public string PickedBy { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? PickedDateAndTime { get; set; }
		[Field( Length = 20, AllowsNulls = false)]
		public string PackedStatus { get; set; }
		[Field( Length = 30, AllowsNulls = true)]
		public string PackedBy { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? PackedDateAndTime { get; set; }
		[Field( Length = 20, AllowsNulls = false)]
		public string LabelPrintStatus { get; set; }
		[Field( Length = 30, AllowsNulls = true)]
		public string LabelPrintedBy { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? LabelPrintDateAndTime { get; set; }
		[Field( Length = 20, AllowsNulls = false)]
		public string DeliveryPrintStatus { get; set; }
		[Field( Length = 30, AllowsNulls = true)]
		public string DeliveryPrintedBy { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? DeliveryPrintDateAndTime { get; set; }
		[Field( Length = 20, AllowsNulls = false)]
		public string ShippingStatus { get; set; }
		[Field( Length = 30, AllowsNulls = true)]
		public string ShippingBy { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? ShippingDateAndTime { get; set; }
		[Field(Length=15, AllowsNulls=true)]
		public string InvoiceNumber { get; set; }
		[Field( Length = 50, AllowsNulls = true)]
		public string SiteName { get; set; }
		/// <summary>
		/// A plain double, so it reads as 0 until assigned.
		/// </summary>
		[Field(AllowsNulls = true)]
		public double SysUniqueId { get; set; }

		/// <summary>
		/// Places the delivery in parentheses straight after the order with no space, so ("SO123",
		/// 4) gives "SO123(4)"; a null order yields "(4)".
		/// </summary>
		public static string CreateFullOrderName( string order, int delivery )
		{
			return String.Format( "{0}({1})", order, delivery );
		}

		/// <summary>
		/// Splits a name of the form order(delivery) back into its parts; any malformed input,
		/// including null, ends in one Exception whose message quotes the input.
		/// </summary>
		public static void ParseFullOrderName( string fullorder, out string order, out int delivery )
		{
			try {
				// Both checks must pass to reach the return; otherwise control falls to the bare
				// throw, which the catch turns into the descriptive error.
				if ( fullorder.EndsWith( ")" ) ) {
					int i = fullorder.LastIndexOf( '(' );
					if ( i != -1 ) {
						// Takes the text between the last '(' and the closing ')': for "SO123(4)",
						// i is 5, so the start is 6 and the length is 8 - 7 = 1, giving "4";
						// Int32.Parse then rejects empty, non-numeric or overflowing text.
						string numstring = fullorder.Substring( i + 1, fullorder.Length - ( i + 2 ) );
						// Everything before the last '(' is the order, trimmed, so "SO123 (4)"
						// also gives "SO123"; taking the last '(' lets the order itself contain
						// parentheses.
						string ponumber = fullorder.Substring( 0, i ).Trim(  );
						delivery = Int32.Parse( numstring );
						order = ponumber;
						return;
					}
				}
				throw new Exception(  );
			} catch( Exception ) {
				throw new Exception( "Invalid order specified " + fullorder );
			}
		}

		/// <summary>
		/// Declared one-to-many from this header's DeliveryNo to SalesDelLines rows carrying the
		/// same DeliveryNo.
		/// </summary>
		[Reference(
			typeof( SalesDelLines ), 
			"DeliveryNo", 
			ReferenceType=ReferenceType.OneToMany)]
		internal SalesDelLines[] DeliveryLines { get; set; }
	}
}
