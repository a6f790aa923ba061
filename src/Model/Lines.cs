/*
 * Holds small shared model helpers: a parser from line-type labels to LineType, an empty
 * configuration base class, and two enums naming the data stores and pick stores.
 */
namespace DrateVex.Model
{
    public static class LineTypeHelper
    {
        /// <summary>
        /// Matches exact, case-sensitive labels. Any other string, including null or "item code",
        /// falls back to LineType.Item, so an unknown label never raises an error.
        /// </summary>
        public static LineType Parse(string s)
        {
            if (s == "Item Code") 
            { 
                return LineType.Item; 
            }
            if (s == "Task Bill Code") 
            { 
                return LineType.TaskBillCode; 
            }
            if (s == "Descriptor Code") 
            { 
                return LineType.Descriptor; 
            }
            if (s == "Labour Code") 
            { 
                return LineType.Labour;
            }
            return LineType.Item;
        }
    }

    public class BaseUiConfiguration
    {

    }

    public class DbStores
    {
        public enum DataStore
        {
            ReceiveDbStore,
            DispatchDbStore,
            PutAwayDbStore,
            ConsolidationDbStore,
            TransferDbStore,
            GeneralDbStore,
            StocktakeDbStore,
            StockAdjustDbStore,
            ScanPackDbStore,
            JobDbStore,
            ReplenishDbStore,
            ReplenishReturnDbStore,
            ReplenishDbDeliveryStore
        };

        /// <summary>
        /// None is the first member, so a default PickStore value is None. DataStore has no such
        /// member, and its default is ReceiveDbStore.
        /// </summary>
        public enum PickStore
        {
            None,
            PurchasePickStore,
            DispatchPickStore,
            ConsolidationPickStore,
            TransferPickStore,
            StockAdjustStore,
            PutAwayPickStore,
            StocktakePickStore,
            ScanPackPickStore,
            JobPickStore,
            ReplenishPickStore,
            ReplenishReturnPickStore,
            ReplenishDeliveryStore
        };
    }
}
