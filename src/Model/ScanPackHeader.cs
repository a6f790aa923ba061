/*
 * Maps a delivery header for scan-packing with the same columns as SalesDeliveryHeader: order
 * number, the unique DeliveryNo key, freight, weight and volume figures, and a status, operator
 * and timestamp for each stage from pick printing to shipping. It has no order-name helpers, and
 * its lines are declared one-to-many to ScanPackLine through DeliveryNo.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	[Entity( KeyScheme.None )]
	public class ScanPackHeader
	{
		[Field(Length=15, AllowsNulls=true)]
		public string OrderNumber { get; set; }
		/// <summary>
		/// DeliveryNo is both primary key and unique, so each delivery appears once; OrderNumber is
		/// optional and not unique.
		/// </summary>
		[Field( AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
		public int DeliveryNo { get; set; }
		[Field(AllowsNulls = true)]
		public DateTime? RequiredDate { get; set; }
		/// <summary>
		/// DeliveryStatus and DeliveryCustomer are declared non-null alongside the key.
		/// </summary>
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
		/// The nett, tax and total freight amounts are all required, and none is computed from the
		/// others here.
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
		/// Each stage from here to shipping repeats the same three columns: a required status, an
		/// optional operator name and an optional timestamp.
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
		/// Lines match on ScanPackLine.DeliveryNo, which is nullable there but required and unique
		/// here.
		/// </summary>
		[Reference( typeof( ScanPackLine ), "DeliveryNo", ReferenceType=ReferenceType.OneToMany)]
		internal ScanPackLine[] PackLines { get; set; }
	}
}
