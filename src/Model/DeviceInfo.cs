/*
 * Describes a client device as a stored row keyed by serial number. The row is filled from a
 * dictionary of client-supplied values whose key names are defined in DeviceInfoStrings.
 * IsValidClient checks that the four keys Populate reads are all present, so it must pass before
 * Populate can run without throwing. The operator is attached separately through SetOperator and
 * is not stored.
 */
namespace DrateVex.Model
{
    using System;
    using System.Collections.Generic;

    using DrateVex.Interfaces.Plugin;
    using DrateVex.Interface.Config;

    using OpenNETCF.ORM;

    /// <summary>
    /// Only the first four keys are read in this file. The other constants name client values that
    /// this file does not use.
    /// </summary>
    public class DeviceInfoStrings
    {
        internal const string Appname = "APPNAME";
        internal const string AppVersion = "VERSION";
        internal const string HwModel = "HWMODEL";
        internal const string Serialno = "SERIALNO";
        internal const string Oursessionid = "OURSESSIONID";
        internal const string Loginuser = "LOGINUSER";
        internal const string Logindate = "LOGINDATE";
        internal const string UpdateAvailable = "UPDATEAVAILABLE";
        internal const string Grouping = "GROUPING";
    }
        [Entity(KeyScheme.None)]
        public class DeviceInfo: IDeviceInfo
        {

            [Field(Length = 100, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
            public string Serial { get; set; }

            [Field(Length = 100, AllowsNulls = true)]
            public string AppName { get; set; }

            [Field(Length = 100, AllowsNulls = true)]
            public string Version { get; set; }

            [Field(Length = 100, AllowsNulls = true)]
            public string Hardware { get; set; }

            /// <summary>
            /// This property has no Field attribute, so it is not stored with the row. It stays
            /// null until SetOperator is called.
            /// </summary>
            public IDeviceOperator Operator { get; private set; }

            [Field(Length = 100, AllowsNulls = true)]
            public string UserName { get; set; }

            [Field]
            public DateTime UserLoginDate { get; set; }

            [Field(Length = 200, AllowsNulls = true)]
            public string Grouping { get; set; }

            [Field(Length = 200, AllowsNulls = true)]
            public string LastAction { get; set; }

            [Field]
            public DateTime LastSeen { get; set; }

            public DeviceInfo()
            {

            }

            public DeviceInfo(Dictionary<string, string> dictParams)
            {
                this.Populate(dictParams);
            }

           /// <summary>
           /// Each indexer lookup throws KeyNotFoundException for a missing key. UserName,
           /// Grouping, LastAction and the dates are left unchanged.
           /// </summary>
           internal void Populate(Dictionary<string, string> dictParams)
            {
                this.AppName = dictParams[DeviceInfoStrings.Appname];
                this.Version = dictParams[DeviceInfoStrings.AppVersion];
                this.Serial = dictParams[DeviceInfoStrings.Serialno];
                this.Hardware = dictParams[DeviceInfoStrings.HwModel];
            }

            /// <summary>
            /// Checks only that the keys exist; a key whose value is null or empty still passes.
            /// </summary>
            public static bool IsValidClient(Dictionary<string, string> dictParams)
            {
                if (!(dictParams.ContainsKey(DeviceInfoStrings.Serialno) &&
                dictParams.ContainsKey(DeviceInfoStrings.Appname) &&
                dictParams.ContainsKey(DeviceInfoStrings.AppVersion) &&
                dictParams.ContainsKey(DeviceInfoStrings.HwModel)))
                {
                    return false;
                }
                
                return true;
            }

            public void SetOperator(IDeviceOperator deviceOperator)
            {
                this.Operator = deviceOperator;
            }
        }
}
