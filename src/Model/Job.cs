/*
 * Defines the local tables for a job: a header keyed by order number, plus lines, tasks and
 * recorded actuals that each carry that order number so the ORM can attach them to the header as
 * child arrays. Two flat lookup tables hold descriptor and labour codes, each with a description,
 * unit and barcode. Header, lines and actuals each store a unique id as a double, and lines and
 * actuals also store a header unique id.
 */
using System;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    /// <summary>
    /// KeyScheme.None means the ORM generates no key, so OrderNumber, marked primary and unique,
    /// must be filled in by the caller before the row is inserted.
    /// </summary>
    [Entity(KeyScheme.None)]
    public class JobHeader
    {
        [Field(Length = 15, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string OrderNumber { get; set; }

        [Field(Length = 20, AllowsNulls = false)]
        public string OrderStatus { get; set; }

        [Field(AllowsNulls = true)]
        public DateTime? OrderDate { get; set; }

        [Field(AllowsNulls = true)]
        public DateTime? RequiredDate { get; set; }

        [Field(Length = 100, AllowsNulls = true)]
        public string OrderDescription { get; set; }
        
        [Field(Length = 20, AllowsNulls = true)]
        public string JobType { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string Customer { get; set; }

        /// <summary>
        /// Declared as a plain double even though the column allows nulls, so the property itself
        /// can never hold null; lines and actuals carry a HeaderSysUniqueId of the same type.
        /// </summary>
        [Field(AllowsNulls = true)]
        public double SysUniqueId { get; set; }

        /// <summary>
        /// OneToMany reference on OrderNumber: JobLines rows whose OrderNumber equals this header's
        /// are the children, and the ORM can fill this array with them; being internal, only this
        /// assembly sees it.
        /// </summary>
        [Reference(typeof(JobLines), "OrderNumber", ReferenceType = ReferenceType.OneToMany)]
        internal JobLines[] JobHeaderLines { get; set; }

        /// <summary>
        /// Tasks are linked by OrderNumber in the same way as the lines above.
        /// </summary>
        [Reference(typeof(JobTasks), "OrderNumber", ReferenceType = ReferenceType.OneToMany)]
        internal JobTasks[] Tasks { get; set; }

        /// <summary>
        /// Actuals are linked by OrderNumber in the same way, giving the header its recorded usage
        /// alongside the ordered lines.
        /// </summary>
        [Reference(typeof(JobLinesActuals), "OrderNumber", ReferenceType = ReferenceType.OneToMany)]
        internal JobLinesActuals[] Actuals { get; set; }
    }

    /// <summary>
    /// No primary key and no generated key; a header's lines are found through OrderNumber.
    /// </summary>
    [Entity(KeyScheme.None)]
    public class JobLines 
    {

        /// <summary>
        /// Nullable here although it is the header's primary key; the ascending search order asks
        /// the ORM for an index on it.
        /// </summary>
        [Field(Length = 15, AllowsNulls = true, SearchOrder = FieldSearchOrder.Ascending)]
        public string OrderNumber { get; set; }

        [Field(Length = 20, AllowsNulls = false)]
        public string LineStatus { get; set; }

        [Field(AllowsNulls = true)]
        public int? LineNumber { get; set; }

        [Field(Length = 20, AllowsNulls = false)]
        public string CodeType { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string LineCode { get; set; }

        [Field(Length = 100, AllowsNulls = true)]
        public string LineDescription { get; set; }

        [Field(Length = 15, AllowsNulls = true)]
        public string LineUnit { get; set; }

        [Field(AllowsNulls = true)]
        public double? OrderQty { get; set; }

        /// <summary>
        /// Price and tax are required, non-nullable columns, so an unset row stores 0 rather than
        /// null.
        /// </summary>
        [Field(AllowsNulls = false)]
        public double OrderUnitPrice { get; set; }

        [Field(AllowsNulls = false)]
        public double OrderUnitTax { get; set; }

        [Field(AllowsNulls = true)]
        public DateTime? RequiredDate { get; set; }

        [Field(AllowsNulls = true)]
        public double? RemainingQty { get; set; }

        [Field(AllowsNulls = true)]
        public double? TotalIssuedQty { get; set; }

        /// <summary>
        /// TaskSequence and TaskName have the same names and types as the JobTasks fields; TaskName
        /// is required, so every line needs a task name even when no task applies.
        /// </summary>
        [Field(AllowsNulls = true)]
        public int? TaskSequence { get; set; }

        [Field(Length = 20, AllowsNulls = false)]
        public string TaskName { get; set; }

        [Field(AllowsNulls = true)]
        public double HeaderSysUniqueId { get; set; }

        [Field(AllowsNulls = true)]
        public double SysUniqueId { get; set; }
    }

    /// <summary>
    /// One row per task of an order, with no key of its own; TaskSequence may be null.
    /// </summary>
    [Entity(KeyScheme.None)]
    public class JobTasks
    {
        [Field(Length = 15, AllowsNulls = true, SearchOrder = FieldSearchOrder.Ascending)]
        public string OrderNumber { get; set; }

        [Field(AllowsNulls = true)]
        public int? TaskSequence { get; set; }

        [Field(Length = 20, AllowsNulls = false)]
        public string TaskName { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string TaskDescription { get; set; }
    }

    /// <summary>
    /// Records what was actually issued against an order: code, unit, quantity, warehouse and
    /// location, plus the serial, expiry, batch, revision, grade, colour and size that tell stock
    /// apart.
    /// </summary>
    [Entity(KeyScheme.None)]
    public class JobLinesActuals
    {
        [Field(Length = 15, AllowsNulls = true, SearchOrder = FieldSearchOrder.Ascending)]
        public string OrderNumber { get; set; }

        [Field(Length = 20, AllowsNulls = false)]
        public string CodeType { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string LineCode { get; set; }

        [Field(Length = 15, AllowsNulls = true)]
        public string ActualUnit { get; set; }

        [Field(AllowsNulls = true)]
        public double? ActualQty { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ActualWarehouse { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ActualLocation { get; set; }

        [Field(Length = 30, AllowsNulls = true)]
        public string SerialNo { get; set; }

        [Field(AllowsNulls = true)]
        public DateTime? ExpiryDate { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string BatchNo { get; set; }

        [Field(Length = 10, AllowsNulls = true)]
        public string RevisionNo { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemGrade { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemColour { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string ItemSize { get; set; }

        [Field(AllowsNulls = true)]
        public double HeaderSysUniqueId { get; set; }

        [Field(AllowsNulls = true)]
        public double SysUniqueId { get; set; }
    }

    /// <summary>
    /// A lookup table with no key and only nullable columns, so nothing here stops duplicate or
    /// empty descriptor codes.
    /// </summary>
    [Entity(KeyScheme.None)]
    public class DescriptorMaster
    {
        [Field(Length = 50, AllowsNulls = true)]
        public string DescriptorCode { get; set; }

        [Field(Length = 100, AllowsNulls = true)]
        public string DescriptorDescription { get; set; }

        [Field(Length = 15, AllowsNulls = true)]
        public string DescriptorUnit { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string DescriptorBarcode { get; set; }
    }

    /// <summary>
    /// Same shape as DescriptorMaster, for labour codes.
    /// </summary>
    [Entity(KeyScheme.None)]
    public class LabourMaster
    {
        [Field(Length = 50, AllowsNulls = true)]
        public string LabourCode { get; set; }

        [Field(Length = 100, AllowsNulls = true)]
        public string LabourDescription { get; set; }

        [Field(Length = 15, AllowsNulls = true)]
        public string LabourUnit { get; set; }

        [Field(Length = 50, AllowsNulls = true)]
        public string LabourBarcode { get; set; }
    }
}
