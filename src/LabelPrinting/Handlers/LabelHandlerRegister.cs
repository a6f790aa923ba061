/*
 * Routes label print and can-print requests to a handler chosen by label type. Requests arrive as
 * an encoded string or as loose arguments and are turned into PrintLabelParameters. The Event text
 * is parsed into a PrintLabelTypes value, and the parameters are stamped with the current device
 * and operator. A fresh handler is then built from the factory table. Every failure, including a
 * missing print service, comes back as an error result string rather than an exception.
 */
namespace DrateVex.LabelPrinting.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using DrateVex.Common.Interfaces.LabelPrinting;
    using DrateVex.Interface;
    using DrateVex.Interface.LabelPrinting;
    using DrateVex.Interfaces.Plugin;
    using DrateVex.LabelPrinting.Other;

    public class LabelHandlerRegister : BaseLabelHandler
    {
        /// <summary>
        /// Maps each supported label type to a factory rather than an instance, so every request
        /// gets a newly built handler. Several types share one handler class, which then switches
        /// on the type itself.
        /// </summary>
        private readonly Dictionary<PrintLabelTypes, Func<ILabelPrintingHandler>> PrintHandlers = new Dictionary<PrintLabelTypes, Func<ILabelPrintingHandler>>();
        
        /// <summary>
        /// Each lambda reads Plugin and Device when it runs, not when it is registered. A type
        /// added twice would make Dictionary.Add throw here, inside the constructor.
        /// </summary>
        public LabelHandlerRegister(IPlugin plugin, IDeviceInfo device) :base(plugin, device)
        {
            // product
            PrintHandlers.Add(PrintLabelTypes.InventoryLabelNO, () => new ProductLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.InventoryLabelWO, () => new ProductLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.PalletPickLabel, () => new ProductLabelHandler(Plugin, Device));

            // location
            PrintHandlers.Add(PrintLabelTypes.LocationLabel, () => new LocationLabelHandler(Plugin, Device));
            
            // receive
            PrintHandlers.Add(PrintLabelTypes.ReceiveLabel, () => new ReceiveLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.ReceiveCartonLabel, () => new ReceiveLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.ReceivePalletLabel, () => new ReceiveLabelHandler(Plugin, Device));
            
            //importcosting
            PrintHandlers.Add(PrintLabelTypes.ImportcostLabelLPN, () => new ImportCostingLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.ImportcostLabelSPN, () => new ImportCostingLabelHandler(Plugin, Device));
            
            // picking
            PrintHandlers.Add(PrintLabelTypes.DispatchLabelNO, () => new DeliveryLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.DispatchInnerLabel, () => new DeliveryLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.DispatchOuterLabel, () => new DeliveryLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.DispatchPalletLabel, () => new DeliveryLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.DispatchCartonLabel, () => new DeliveryLabelHandler(Plugin, Device));
            PrintHandlers.Add(PrintLabelTypes.DispatchShippingLabel, () => new DeliveryLabelHandler(Plugin, Device));
            
            // consolidation
            PrintHandlers.Add(PrintLabelTypes.ConsolidationLabel, () => new ConsolidationLabelHandler(Plugin, Device));
        }

        /// <summary>
        /// Parses the encoded request string into parameters, including the Event name that selects
        /// the handler.
        /// </summary>
        internal string HandleLabelRequest(string stringValues)
        {
            return HandleLabelRequest(new PrintLabelParameters(stringValues));
        }
        
        internal string HandleCanPrintRequest(string stringValues)
        {
            return HandleCanPrintRequest(new PrintLabelParameters(stringValues));
        }

        /// <summary>
        /// The first argument is not read. The label type still comes from the parameters' Event,
        /// which this overload leaves at whatever PrintLabelParameters sets by default.
        /// </summary>
        internal string HandleLabelRequest(string typeObsolete, int quantity, string fullorderid, string extra)
        {
            var parameters = new PrintLabelParameters()
            {
                Copies = quantity.ToString(),
                Order = fullorderid,
                Extra = extra
            };
            
            return HandleLabelRequest(parameters);
        }
        /// <summary>
        /// Returns the handler's CanPrintResult, encoded and wrapped as a success string. Parse,
        /// lookup and handler failures come back as error strings.
        /// </summary>
        private string HandleCanPrintRequest(PrintLabelParameters p)
        {
            try
            {
                // Enum.Parse is case-sensitive and throws on a name that is not a member or on
                // null. The general catch below turns that into an error result.
                var type = (PrintLabelTypes)Enum.Parse(typeof(PrintLabelTypes), p.Event);
                // Device and operator values overwrite anything the caller supplied. A null
                // Operator throws here and is reported as an error result.
                p.Device = Device.Serial;
                p.User = Device.Operator.UserName;
                p.Group = Device.Operator.Grouping;

                if (PrintHandlers.ContainsKey(type))
                {
                    CanPrintResult result = PrintHandlers[type]().CanPrint(type, p);
                    return new SuccessPrintLabelResult(result.Encode()).Result;
                }

                // Thrown only for a parsed type with no registered factory; the catch below
                // converts it into an error result.
                throw new Exception("Missing a print handler for a label type: " + type.ToString());
            }
            catch (EndpointNotFoundException)
            {
                return new ErrorPrintLabelResult(new Exception("Couldn't locate print service. Make sure the service is running.")).Result;
            }
            catch (Exception ex)
            {
                return new ErrorPrintLabelResult(ex).Result;
            }
        }
        
        /// <summary>
        /// Has the same parse, stamp and lookup steps as HandleCanPrintRequest, but returns the
        /// handler's print result string directly.
        /// </summary>
        private string HandleLabelRequest(PrintLabelParameters p)
        {
            try
            {
                var type = (PrintLabelTypes)Enum.Parse(typeof(PrintLabelTypes), p.Event);
                p.Device = Device.Serial;
                p.User = Device.Operator.UserName;
                p.Group = Device.Operator.Grouping;

                if (PrintHandlers.ContainsKey(type))
                {
                    return PrintHandlers[type]().PrintLabel(type, p).Result;
                }
                throw new Exception("Missing a print handler for a label type: " + type.ToString());
            }
            catch (EndpointNotFoundException)
            {
                return new ErrorPrintLabelResult(new Exception("Couldn't locate print service. Make sure the service is running.")).Result;
            }
            catch (Exception ex)
            {
                return new ErrorPrintLabelResult(ex).Result;
            }
        }
        
        /// <summary>Demerges combined orders.</summary>
        private IEnumerable<PrintLabelParameters> Decombine(PrintLabelParameters p)
        {
            // The result is deferred, so each enumeration makes new copies. For example, "A;;B"
            // yields two copies with Order "A" and "B", and empty segments are dropped.
            return p.Order.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t =>
            {
                var copy = p.Copy();
                copy.Order = t;
                return copy;
            }); 
        }
    }
}
