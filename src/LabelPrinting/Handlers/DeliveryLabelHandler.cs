/*
 * Handles delivery labels by handing both printing and the can-print check to BaseLabelHandler,
 * with SSCCLabel as the data type. Each data callback ignores its argument and returns one
 * SSCCLabel whose Order comes from the request's parameters, so every request starts from a single
 * item.
 */
using DrateVex.Common;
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
    class DeliveryLabelHandler : BaseLabelHandler, ILabelPrintingHandler
    {
        public DeliveryLabelHandler(IPlugin plugin, IDeviceInfo device)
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
