/*
 * Processes one order, or its group's combined order string, through an IExternalData
 * implementation, then stores the read batch counter under that same key via
 * BatchNumberTrackingDataStore.
 */
namespace DrateVex.PickingProcessors {
    using System.Linq;
    using System;

    using DrateVex.Interfaces.Model;
    using DrateVex.Model; 

    using DrateVex.Interfaces.Model.IO;
    using DrateVex.Repository;
    using DrateVex.Services; 

    public class PickingProcessor {
        /// <summary>
        /// This is the interface point of call. 
        /// </summary>
        internal static void Process(IExternalData itf, string order, IDataReader reader) {

            // Look up grouping.
            var orderGrouping = Resolver.Resolve<IOrderGrouping>();
            // Grouping is resolved through Resolver, and the replaced value is also the key under
            // which the batch record is stored afterwards.
            if (orderGrouping.IsGrouped(order))
            {
                // Process as the grouping
                order = orderGrouping.Find(order).CustomersOrders;
            }

            itf.ProcessData(order, reader);

            UpdateBatchInfoAfterProcessing(order, reader);
        }

        static void UpdateBatchInfoAfterProcessing(string order, IDataReader reader) {
            // Update Batch numbers. 
            try {
                // Takes the first BATCH-COUNTER metadata value. A missing or empty value leaves
                // the stored batch untouched, and any exception is swallowed.
                var batch = reader.Read<OrderMetaData>().Where(t => t.MetaKey == "BATCH-COUNTER").Select(t => t.MetaValue).FirstOrDefault();
                if (!string.IsNullOrEmpty(batch))
                {
                    new BatchNumberTrackingDataStore().Update(order, batch);
                }
            } catch (Exception) {
                // Quietly ignore. 
            }
        }
    }
}
