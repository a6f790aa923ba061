/*
 * Read-only view over an IInventory that exposes its fields as attributed properties, so they can
 * be listed as passed-in parameters of a label query template. Each getter reads the wrapped
 * object at call time, so later changes to it show through; Location is the exception and holds
 * its own value.
 */
using DrateVex.Interface.Model;
using System;

namespace DrateVex.LabelPrinting.Models
{
    public class InventoryItem
    {
        private IInventory itemDetails;
        /// <summary>
        /// The wrapped object is not checked, so a null details argument makes each getter except
        /// Location throw NullReferenceException.
        /// </summary>
        public InventoryItem(IInventory details)
        {
            itemDetails = details;
        }
        [CustomQueryParamAttribute("Item Code", ParamType.In)]
        public string ItemCode
        {
            get
            {
                return itemDetails.ItemCode;
            }
        }

        [CustomQueryParamAttribute("Contains serial number of the item", ParamType.In)]
        public string SerialNo
        {
            get
            {
                return itemDetails.SerialNo;
            }
        }

        [CustomQueryParamAttribute("Contains colour of the item", ParamType.In)]
        public string Colour
        {
            get
            {
                return itemDetails.Colour;
            }
        }

        [CustomQueryParamAttribute("Grade of the item", ParamType.In)]
        public string Grade
        {
            get
            {
                return itemDetails.Grade;
            }
        }

        [CustomQueryParamAttribute("Size of the item", ParamType.In)]
        public string Size
        {
            get
            {
                return itemDetails.Size;
            }
        }

        [CustomQueryParamAttribute("Revision of the item", ParamType.In)]
        public string RevisionNo
        {
            get
            {
                return itemDetails.RevisionNo;
            }
        }

        [CustomQueryParamAttribute("Batch number of the item", ParamType.In)]
        public string BatchNo
        {
            get
            {
                return itemDetails.BatchNo;
            }
        }

        [CustomQueryParamAttribute("Expiry or Use By date of the item", ParamType.In)]
        public DateTime ExpiryDate
        {
            get
            {
                // A missing expiry date comes back as DateTime.MinValue rather than null, so
                // callers must treat MinValue as no date.
                return itemDetails.ExpiryDate ?? DateTime.MinValue;
            }
        }

        [CustomQueryParamAttribute("Item unit", ParamType.In)]
        public string Unit
        {
            get
            {
                return itemDetails.Unit;
            }
        }

        /// <summary>
        /// Unlike the other properties, this one is a plain settable value and is not read from the
        /// wrapped IInventory, even though IInventory has a Location; it stays null until set.
        /// </summary>
        [CustomQueryParamAttribute("Location id e.g Warehouse:Bin", ParamType.In)]
        public string Location
        {
            get;
            set;
        }
    }
}
