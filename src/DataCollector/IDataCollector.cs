/*
 * Takes data one order at a time and returns everything collected as a list of untyped lists.
 */
using System.Collections;
using System.Collections.Generic;

namespace DrateVex.DataCollector
{
    public interface IDataCollector
    {
        void AddData(string order);
        IList<IList> GetCollectedData();
    }
}
