/*
 * Defines message keys for the picking screens and the contract for a pickable order: header
 * details, current carton and location, barcode lookups that resolve items and lines, validation,
 * reset and submit, and the carton and UI configuration lists. GetMessage maps each OrderMessage
 * key to text, so the enum serves as the vocabulary for prompts, progress and errors.
 */
using System.Collections.Generic;

namespace DrateVex.Model
{
    public enum OrderMessage
    {
        OrderNotComleted,
        InvalidBarcodeScanned,
        PromptBeforeSubmitIfNotCompleted,
        SubmitSuccess,
        SubmitProgress,
        PromptBeforeResetOrderPickings,
        PromptBeforeResetLinePickings,
        PromptBeforeExitOrderWithPicks,
        PromptToAllowOverpick,
        Location,
        Scanlocation,
        Carton,
        ScanCarton,
        ScanItem,
        SelectALine,
        BarcodeNotInAOrder,
        ValidatingBarcode,
        InvalidBarcode,
        LineAlreadyCompleted,
        CompleteLinePrompt,
        RefreshOrderPrompt,
        CartonDoesNotBelongToOrder,
        RefreshingOrder,
        ErrorBeforeAdjustingStock,
        ViewInventory,
        ViewPickings,
        SelectLocation,
        SelectSize,
        SelectColour,
        SelectGrade,
        SelectRevision,
        SelectBatch,
        SelectUnitOfMeasure,
        SelectExpiryDate,
        UnrecognisedBarcodeForSelectedLine,
        Error_UnrecognisedBarcodeForSelectedLine,
        UploadOnAddPick,
        ListCompletedEmpty

    };
    
    public interface IPickableOrder
    {
        string GetOrderNumber();
        string GetDescription();
        string GetRequiredByDate();
        string GetNotes();
        bool HasPicks();

        void SetCurrentCarton(string carton);
        string GetCurrentCarton();
        /// <summary>
        /// Returns the item matched by the barcode and, through the out parameter, the attributes
        /// that barcode carried.
        /// </summary>
        ItemMaster FindItemByBarcode(string barcode, out IBarcodeInfo bi);
        ItemMaster LoadItem(string itemCode);

        bool NeedsPacking();
        bool ValidatePicksAgainstInventory();
        LocationMaster GetCurrentLocation();
        void SetCurrentLocation(LocationMaster m);
        IEnumerable<IPickableLine> GetLines();
        IEnumerable<IPickableLine> GetFilteredLines();

        void ResetPickings();
        void Submit();
        void IsValidPick(IPick pick);
        bool IsCompleted();

        IEnumerable<IPickableLine> FindLinesByBarcode(string barcode);
        string GetMessage(OrderMessage msg);

        IEnumerable<Carton> GetCartons();
        BaseUiConfiguration GetUiConfiguration();

        /// <summary>
        /// Constrained to new() so an implementation can construct each T it loads.
        /// </summary>
        T[] LoadOrders<T>() where T : new();

        void Download(string order);
    }
}
