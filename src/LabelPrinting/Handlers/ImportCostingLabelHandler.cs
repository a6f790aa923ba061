/*
 * Handles import costing labels by handing printing and the can-print check to BaseLabelHandler,
 * with SSCCLabel as the data type. Both data callbacks ignore their argument and return one
 * SSCCLabel whose Order is taken from the request's parameters. The whole request is therefore
 * described by a single order number, and any further data must come from the base handler's
 * processing.
 */
using DrateVex.Common;
using DrateVex.Common.Interfaces.LabelPrinting;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interface.LabelPrinting;
using DrateVex.Interfaces.Plugin;
using DrateVex.LabelPrinting.Handlers;
using DrateVex.LabelPrinting.Models;
using DrateVex.Services;
using log4net;

namespace DrateVex.LabelPrinting.Handlers
{
    public class ImportCostingLabelHandler : BaseLabelHandler, ILabelPrintingHandler
    {
        public ImportCostingLabelHandler(IPlugin plugin, IDeviceInfo device)
            : base(plugin, device)
        {

        }


        public Other.IPrintLabelResult PrintLabel(PrintLabelTypes type, PrintLabelParameters parameters)
        {

            return PrintLabels<SSCCLabel>(type, parameters, (p) =>
                {
                    return new[] { new SSCCLabel { Order = parameters.Order } };
                });
        }

        public DrateVex.Common.Interfaces.LabelPrinting.CanPrintResult CanPrint(PrintLabelTypes type, PrintLabelParameters parameters)
        {

            return CanPrintLabels<SSCCLabel>(type, parameters, (p) =>
            {

                return new[] { new SSCCLabel { Order = parameters.Order } };
            });
        }
    }
}
