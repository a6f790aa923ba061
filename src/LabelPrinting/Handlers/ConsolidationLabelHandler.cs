/*
 * Prints consolidation labels, where the order parameter carries several orders: each order
 * becomes its own SSCCLabel input row for the base print and can-print flows.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Web;
using System.ServiceModel;
using DrateVex.Config;
using DrateVex.Common.Interfaces.LabelPrinting;
using DrateVex.Interface;
using DrateVex.Interface.LabelPrinting;
using DrateVex.Model;
using DrateVex.ServiceReference1;
using DrateVex.Interfaces.Model;

namespace DrateVex.LabelPrinting.Handlers
{
    using DrateVex.LabelPrinting.Models;

    using System.Data;
    using DrateVex.Interfaces.Plugin;
    using DrateVex.LabelPrinting.Other;

    #region Implementations

    public class ConsolidationLabelHandler: BaseLabelHandler, ILabelPrintingHandler
    {
        public ConsolidationLabelHandler(IPlugin plugin, IDeviceInfo device)
            :base(plugin, device)
        { }

        public IPrintLabelResult PrintLabel(PrintLabelTypes type, PrintLabelParameters parameters)
        {
            // Splits on semicolons and drops empty entries, so "A1;;B2;" gives the two orders "A1"
            // and "B2". An empty or semicolon-only value throws instead of printing for every open
            // order.
            var orderList = parameters.Order.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (orderList.Count() == 0) 
                throw new Exception("Not allowed to print labels for all open orders.");

            // define the data for printTemplate
            // do not attempt to resolve label template from order details as
            // this parameter is the order list
            return this.PrintLabels<SSCCLabel>(type, parameters, p => orderList.Select(t => new SSCCLabel { Order = t }));
        }

        public CanPrintResult CanPrint(PrintLabelTypes type, PrintLabelParameters parameters)
        {
            var orderList = parameters.Order.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (orderList.Count() == 0)
                throw new Exception("Not allowed to print labels for all open orders.");

            // Builds the same rows as PrintLabel, so availability is judged on exactly the orders
            // that would print.
            return this.CanPrintLabels<SSCCLabel>(type, parameters, p => orderList.Select(t => new SSCCLabel { Order = t }));
        }
    }

    #endregion

}
