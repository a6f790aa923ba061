/*
 * Editable view of one storage location, built from a LocationMaster and compared against one to
 * detect changes. Flags is a bit mask exposed three ways: raw, as FlagsArray values, and as
 * LocationFlags descriptions joined by semicolons. Setting either derived view rewrites Flags.
 */
using DrateVex.Interface.Model;
using DrateVex.Model;
using DrateVex.Utility;
using DrateVex.Web.Controllers;
using DrateVex.Web.Helper.CsvFiles;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace DrateVex.Web.ViewModel
{
    public class LocationViewModel
    {
        public LocationViewModel()
        {

        }

        public LocationViewModel(LocationMaster item)
        {
            // Id is computed from item.Location with Hash.Calculate. Warehouse and Location are
            // the site and bin parts LocationHelper takes from the record.
            Id = Hash.Calculate(item.Location);
            Warehouse = LocationHelper.GetSite(item);
            Location = LocationHelper.GetBin(item);
            Barcode = item.Barcode;
            Flags = item.Flags;
            Sequence = item.Sequence;
            PhysicalLocation = item.PhysicalLocation;
            Width = item.Width;
            Height = item.Height;
            Depth = item.Depth;
            Ignore = item.Ignore;
        }

        [CsvIgnoreProperty]
        public string Id { get; set; }

        [CsvRequiredProperty]
        public string Warehouse { get; set; }

        [CsvRequiredProperty]
        public string Location { get; set; }

        public string Barcode { get; set; }

        [CsvIgnoreProperty]
        public int Flags { get; set; }

        [Display(Name = "Sequence Number")]
        public int? Sequence { get; set; }

        [Display(Name = "Physical Location")]
        public string PhysicalLocation { get; set; }

        public double? Width { get; set; }
        public double? Height { get; set; }
        public double? Depth { get; set; }

        public bool Ignore { get; set; }

        [CsvIgnoreProperty]
        public string Volume => $"W:{(Width.HasValue ? Width.ToString() : "--")} H:{(Height.HasValue ? Height.ToString() : "--")} D:{(Depth.HasValue ? Depth.ToString() : "--")}";

        [CsvIgnoreProperty]
        public IEnumerable<string> FlagNames { get => Extensions.GetEnumFlagDescriptions(typeof(LocationFlags), Flags); }

        [CsvIgnoreProperty]
        public IEnumerable<string> FlagsArray
        {
            get => Extensions.GetFlagValues(Flags);

            set => Flags = Extensions.ParseFlagValues(value);
        }

        public string LocationFlags
        {
            // The getter joins the descriptions of set bits with ";". The setter splits on ";" and
            // parses the descriptions from an empty flag value, replacing Flags entirely.
            get => string.Join(";", Extensions.GetEnumFlagDescriptions(typeof(LocationFlags), Flags));

            set
            {
                LocationFlags flags = 0;
                Flags = Extensions.ParseFlagDescriptions(flags, value.Split(new char[] { ';' }));
            }
        }

        /// <summary>
        /// Compares only Ignore, Flags, Barcode, PhysicalLocation, Sequence and the three
        /// dimensions; Id, Warehouse and Location are not compared. A null record is reported as
        /// equal.
        /// </summary>
        internal bool Equals(LocationMaster oldRecord)
        {
            if (oldRecord == null)
            {
                return true;
            }

            if (oldRecord.Ignore == Ignore &&
                oldRecord.Flags == Flags &&
                oldRecord.Barcode == Barcode &&
                oldRecord.PhysicalLocation == PhysicalLocation &&
                oldRecord.Sequence == Sequence &&
                oldRecord.Height == Height &&
                oldRecord.Width == Width &&
                oldRecord.Depth == Depth
                )
            {
                return true;
            }

            return false;
        }
    }
}
