/*
 * Form model for a device operator, copied from a DeviceOperator. The PIN itself is never copied
 * in: PinSet only records whether the source has a PIN hash, and Pin carries a value typed on the
 * form. Restrictions is a Modules value that RestrictedModulesArray exposes as member names.
 */
using DrateVex.Interface;
using DrateVex.Model;
using DrateVex.Utility;
using DrateVex.Web.Helper.CsvFiles;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class OperatorViewModel
    {
        public OperatorViewModel()
        {

        }
        public OperatorViewModel(DeviceOperator o)
        {
            Id = o.Id;
            Inactive = o.Inactive;
            UserName = o.UserName;
            Barcode = o.Barcode ;
            DisplayName = o.DisplayName;
            Warehouse = o.Warehouse;
            Restrictions = o.Restrictions;
            Grouping = o.Grouping;
            PinSet = !string.IsNullOrEmpty(o.PinHash);
        }

        public string Id { get; set; }

        public bool Inactive { get; set; }

        public string UserName { get; set; }

        public string Barcode { get; set; }

        [Display(Name = "Display Name")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Accepts 4 to 20 characters made of digits or '*', or exactly CLEAR.
        /// </summary>
        [Display(Prompt = "PIN", Description = "PIN")]
        [RegularExpression(@"^[0-9*]{4,20}$|^CLEAR$", ErrorMessage = "The pin number must be between 4 and 20 digits or type in CLEAR to remove the pin.")]
        public string Pin { get; set; }

        public string Warehouse { get; set; }

        public int Restrictions { get; set; }

        public bool PinSet { get; set; }

        /// <summary>
        /// The getter formats Restrictions as Modules with "G", splits on commas and trims each
        /// name. The setter joins the names with commas and Enum.Parse combines them. An empty
        /// sequence makes Enum.Parse throw.
        /// </summary>
        public IEnumerable<string> RestrictedModulesArray
        {
            get => ((Modules)Enum.ToObject(typeof(Modules), Restrictions)).ToString("G").Split(',').Select(t => t.Trim());

            set => Restrictions = (int)Enum.Parse(typeof(Modules), string.Join(",", value));
        }

        [Display(Name ="Employee Group")]
        public string Grouping { get; set; }
    }
}
