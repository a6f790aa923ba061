/*
 * Finds operators by barcode or name, lists them with an optional device grouping that defaults to
 * null, and saves one.
 */
using System.Collections.Generic;
using DrateVex.Model;

namespace DrateVex.Services
{
    interface IOperators
    {
        DeviceOperator FindByBarcode(string barcode);

        DeviceOperator Get(string name);

        IList<DeviceOperator> GetAll(bool includeInactive, string deviceGrouping = null);

        void Save(DeviceOperator model);
    }
}
