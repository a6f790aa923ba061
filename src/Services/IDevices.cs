/*
 * Looks up device records by id or all at once, saves one, and finds or creates one from a
 * dictionary of parameters.
 */
using System.Collections.Generic;
using DrateVex.Interfaces.Plugin;
using DrateVex.Model;

namespace DrateVex.Services
{
    interface IDevices
    {
        DeviceInfo Get(string id);

        IList<DeviceInfo> GetAll();

        void InsertOrUpdate(IDeviceInfo di);

        DeviceInfo FindOrCreate(Dictionary<string, string> dictParams);
    }
}
