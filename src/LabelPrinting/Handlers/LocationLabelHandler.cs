/*
 * Prints and checks location labels through BaseLabelHandler, with LocationDetails as the data
 * type. OnGetData supplies the items for both calls, turning the request's Order text into a list
 * of locations.
 */
using DrateVex.Common;
using DrateVex.Common.Interfaces.LabelPrinting;
using DrateVex.Interface;
using DrateVex.Interface.LabelPrinting;
using DrateVex.Interfaces.Plugin;
using DrateVex.LabelPrinting.Handlers;
using DrateVex.LabelPrinting.Models;
using DrateVex.Services;
using DrateVex.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DrateVex.LabelPrinting.Handlers
{
    public class LocationLabelHandler : BaseLabelHandler, ILabelPrintingHandler
    {
        public LocationLabelHandler(IPlugin plugin, IDeviceInfo device)
            : base(plugin, device)
        {
        }

        public DrateVex.LabelPrinting.Other.IPrintLabelResult PrintLabel(PrintLabelTypes type, PrintLabelParameters parameters)
        {
            return PrintLabels<LocationDetails>(type, parameters, OnGetData);
        }
        public DrateVex.Common.Interfaces.LabelPrinting.CanPrintResult CanPrint(PrintLabelTypes type, PrintLabelParameters parameters)
        {
            return CanPrintLabels<LocationDetails>(type, parameters, OnGetData);
        }

        /// <summary>
        /// Splits Order on commas and semicolons, dropping empty parts, and looks each part up as a
        /// barcode or location. Parts that find nothing are dropped. "A01;;B02" gives lookups for
        /// "A01" and "B02" only. The query is lazy, so the lookups run when the caller enumerates
        /// it.
        /// </summary>
        private IEnumerable<LocationDetails> OnGetData(PrintLabelParameters parameters)
        {
            var fields = parameters.Order.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            var ls = DrateVex.Services.Resolver.Resolve<ILocations>();
            return fields
                    .Select(t => ls.FindByBarcodeOrLocation(t))
                    .Where(t => t != null)
                    .Select(t => new LocationDetails(t));
        }
    }
}
