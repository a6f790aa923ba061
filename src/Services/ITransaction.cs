/*
 * Records a state and a user against a transaction id. It also reads, writes or clears that
 * transaction's inner state collection.
 */
using DrateVex.Interfaces.Model;

namespace DrateVex.Services
{
    public interface ITransaction
    {
        void Set(string transactionId, int state, string user);

        void ReadInnerState(string transactionId, IInternalStateCollection states);

        void SetInnerState(string transactionId, IInternalStateCollection states);

        void ClearInnerState(string transactionId);
    }
}
