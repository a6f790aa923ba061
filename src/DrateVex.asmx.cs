/*
 * Serves serial-numbered client devices through ASMX web methods. Login checks the device
 * parameters, the client version and the licence count, then stores the ASP.NET session in
 * application state under a new GUID token. Later calls pass that token back, and CheckSession
 * uses it to find the session. Most data methods then open their own database adapter, dispatch on
 * a type string to a store-specific adapter, and either commit or cancel. Each clears the
 * connection in finally. Exceptions are caught and returned as ExceptionHandler.Handle text, and
 * PTimer durations are logged. Methods that record the operator expect SetUser to have run after
 * Login.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.SessionState;
using DrateVex.Config;
using DrateVex.DbAdapter;
using DrateVex.Exceptions;
using DrateVex.ModelAdapter;
using DrateVex.Registration;
using DrateVex.ServiceReference1;
using DrateVex.Utility;
using DrateVex.LabelPrinting.Handlers;
using DrateVex.Services;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using System.IO;
using System.Text;
using System.Data;
using System.Security;

using DrateVex.Model;
using static DrateVex.Model.DbStores;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using PalletStore = DrateVex.Model.PalletStore;


namespace DrateVex
{
    /// <summary>
    /// One instance serves each request, so nothing per-device is kept in fields. Device state
    /// lives in the session objects held in Application.Contents, keyed by token, and in
    /// ConnectedClient records.
    /// </summary>
    [WebService(Namespace = "http://warehouse.example/webservices")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class DrateVexWS : System.Web.Services.WebService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DrateVexWS));

        /// <summary>
        /// Every read of this property calls XmlConfigurator.Configure on the log config file, so
        /// log settings are reloaded before each message. The static Log instance is shared by all
        /// requests.
        /// </summary>
        private ILog Logger
        {
            get
            {
                XmlConfigurator.Configure(new FileInfo(AppInfo.LogConfigFileName));
                return Log;
            }

        }

        /// <summary>
        /// These are session-state keys. The first four are also the keys that Login requires in
        /// its semicolon-separated parameter string. OURSESSIONID holds the token, and LOGINUSER
        /// and LOGINDATE are filled by SetUser.
        /// </summary>
        const string Serialno = "SERIALNO";
        const string Appname = "APPNAME";
        const string Version = "VERSION";
        const string HwModel = "HWMODEL";
        const string Oursessionid = "OURSESSIONID";
        const string Loginuser = "LOGINUSER";
        const string Logindate = "LOGINDATE";
        const string UpdateAvailable = "UPDATEAVAILABLE";

        /// <summary>
        /// Turns a client token back into the session that Login registered. An unknown token, or
        /// one removed by ClearSessions after the same device logged in again, raises
        /// LOGIN_REQUIRED. Every caller catches that and returns it as text.
        /// </summary>
        private HttpSessionState CheckSession(string token)
        {
            if (Application.Contents[token] == null)
            {
                Logger.Info("Invalid token requested: " + token);
                throw new 
                Exception("LOGIN_REQUIRED");
            }
            return (HttpSessionState)Application.Contents[token];
        }

        /// <summary>
        /// Removes application entries whose stored session carries the given serial number, so one
        /// device keeps only one live token. Entries that are not HttpSessionState objects are
        /// skipped by the null filter.
        /// </summary>
        private void ClearSessions(string serial)
        {
            var clients = from key in Application.Contents.Keys.Cast<string>()
                          select new
                          {
                              key,
                              session = Application.Contents[key] as HttpSessionState
                          }
                              into entry
                              where entry.session != null
                              where (string)entry.session[Serialno] == serial
                              select entry.key;
            // The keys are copied to a list first because removing from Application.Contents while
            // the query still enumerates its keys would change the collection mid-loop.
            var list = clients.ToList();
            foreach (var key in list)
            {
                Application.Contents.Remove(key);
            }
        }

        /// <summary>
        /// Enforces the licensed unit count and then records or refreshes the device as a connected
        /// client. A serial shorter than 8 characters is rejected before the licence check.
        /// </summary>
        private void CheckNumberOfUnits(Dictionary<string, string> dictParams)
        {
            var reg = new RegistrationInfo();
            var serial = dictParams[Serialno].Trim();
            if (serial.Length < 8) throw new Exception("Invalid device connected!");

            var clients = ConnectedClient.Clients;
            // This rejects every login, even from known devices, once the stored client count is
            // already above the licence.
            if (clients.Length > reg.Units) throw new Exception("Exceeded number of licences!");

            // Worked example with Units = 5 and 5 clients stored: a serial already in the list
            // passes, and a new serial hits the full-capacity branch and is refused.
            if (Array.IndexOf(clients, serial) >= 0)
            {
                // client exists, and it was there before my request
            }
            else
            {
                if (clients.Length >= reg.Units)
                {
                    // we are at full capacity
                    throw new Exception("Exceeded number of licences!");
                }
            }

            // The client record is saved only after the licence checks pass, so a refused device
            // adds no entry.
            var client = new ConnectedClient(serial);
            client.Serial = serial;
            client.LastLoggedIn = DateTime.Now;
            client.Application = dictParams[Appname];
            client.Version = dictParams[Version];
            client.Model = dictParams[HwModel];
            client.Save();
        }

        /// <summary>
        /// Builds the settings text returned to clients. The shared ProgramSettings.Instance is
        /// cloned through SaveToString and LoadFromString, so the per-call fields below never
        /// change the singleton.
        /// </summary>
        private ProgramSettings GetSettings(HttpSessionState appSession)
        {
            var settings = new ProgramSettings();
            settings.LoadFromString(ProgramSettings.Instance.SaveToString());
            var reg = new RegistrationInfo();
            // The token is "" when the registration has expired, a single space when no session is
            // given (as from Info), and otherwise the session's GUID.
            settings.Token = reg.Expired ? "" : (appSession == null ? " " : (string)appSession[Oursessionid]);
            settings.RegisteredUnits = reg.Units;
            settings.RegistrationIsDemo = reg.IsDemo;
            settings.RegistrationExpired = reg.Expired;
            settings.RegisteredTo = reg.Name;
            settings.RegistrationModules = reg.Modules.ToString();
            settings.RegistrationDaysLeft = reg.DaysLeft;
            // The copy's ConnectionString is blanked and Database set to "n/a", so the returned
            // text carries neither value.
            settings.ConnectionString = "";
            settings.ServiceVersion = AppInfo.Version;
            settings.Database = "n/a";
            settings.Company = ProgramSettings.Instance.Company;
            // Sent as a UTC OLE Automation date, whereas GetDate returns local time in the same
            // format.
            settings.ServerDateTime = DateTime.UtcNow.ToOADate();
            return settings;
        }

        /// <summary>
        /// The parameters string holds key=value pairs separated by semicolons and must contain
        /// SERIALNO, APPNAME, VERSION and HWMODEL. On success it returns the settings text that
        /// carries the new token.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string Login(string parameters)
        {
            var timer = new PTimer("Login");
            try
            {
                var dictParams = StringSplitter.ParseSemicolonValues(parameters);

                if (!dictParams.ContainsKey(Serialno) || !dictParams.ContainsKey(Appname) ||
                    !dictParams.ContainsKey(Version) || !dictParams.ContainsKey(HwModel))
                    throw new Exception("Invalid device connected!");

                // Checked before anything is written to the session, so a version mismatch leaves
                // no session values behind.
                CheckClientCompatibilityVersion(dictParams[Version]);

                // set the new session 
                var session = Session;
                session[Serialno] = dictParams[Serialno];
                session[Appname] = dictParams[Appname];
                session[Version] = dictParams[Version];
                session[HwModel] = dictParams[HwModel];
                // A fresh GUID per login becomes the token the client must send on all token-based
                // calls.
                session[Oursessionid] = Guid.NewGuid().ToString();
                // The licence check below comes after these session writes. If it throws, the
                // catch block's Session.RemoveAll discards them.
                Logger.InfoFormat("Device connected: S/N:{0} A/N:{1} V:{2} H/W:{3} S/S:{4}", session[Serialno], session[Appname], session[Version], session[HwModel], session[Oursessionid]);

                // check license
                CheckNumberOfUnits(dictParams);

                // terminate other sessions with the same device serial number
                ClearSessions(dictParams[Serialno]);

                // populate the application session
                Application.Set((string)session[Oursessionid], session);

                // The settings text produced here includes the token that the client stores.
                var settings = GetSettings(session);
                return settings.SaveToString();
            }
            catch (Exception ex)
            {
                // Clears any values written during this attempt, so a failed login does not leave
                // a half-populated session.
                Session.RemoveAll();
                Logger.Error("Login", ex);
                Logger.Error("Login: " + ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                Logger.Info(timer.ToString());
            }
        }

        private void CheckClientCompatibilityVersion(string version)
        {
            var serverVersion = new Version(AppInfo.Version);
            var clientVersion = new Version(version);

            // first two numbers are Major.Minor
            if (serverVersion.Major != clientVersion.Major || serverVersion.Minor != clientVersion.Minor)
                throw new Exception("Client and server have mismatched version numbers. Please contact administrator!\n"
                                    + serverVersion + " != " + clientVersion);
        }

        /// <summary>
        /// Wraps the data as a single entry named data.dat inside a zip archive, at compression
        /// level 3 of SharpZipLib's 0–9 scale.
        /// </summary>
        public byte[] Zip(byte[] data)
        {
            var ms = new MemoryStream();

            var stream = new ZipOutputStream(ms);
            stream.SetLevel(3);
            var newEntry = new ZipEntry("data.dat");
            newEntry.DateTime = DateTime.Now;
            stream.PutNextEntry(newEntry);
            StreamUtils.Copy(new MemoryStream(data, false), stream, new byte[4096]);
            stream.CloseEntry();
            // IsStreamOwner = false lets Close finish the archive's central directory without
            // closing the MemoryStream, which is still read below.
            stream.IsStreamOwner = false;
            stream.Close();

            ms.Position = 0;
            return ms.ToArray();
        }

        /// <summary>
        /// Returns the raw data for one store, chosen by matching type against DataStore names. The
        /// order argument is passed only to the adapters that take one.
        /// </summary>
        [WebMethod]
        public byte[] GetData(string token, string type, string order)
        {
            var timer = new PTimer("GetData " + type + "(" + token + ")");
            var dbAdapter = new FireBirdDbAdapter();
            try
            {
                var session = CheckSession(token);
                dbAdapter.StartReadTransaction();

                // The device's client record is updated with the requested type and order before
                // any data is read, and it stays updated even if the read then fails.
                var client = new ConnectedClient((string)session[Serialno]);
                client.LastAction = type + " " + order;
                client.Save();

                timer.Start();
                byte[] result = null;

                // These are independent ifs rather than an else chain. Each type string matches at
                // most one DataStore name, so at most one adapter runs, and an unmatched type
                // leaves result null.
                if (type == DataStore.ReceiveDbStore.ToString())
                    result = new ReceiveAdapter(dbAdapter).GetData();

                if (type == DataStore.DispatchDbStore.ToString())
                    result = new DispatchAdapter(dbAdapter).GetData(order);

                if (type == DataStore.ConsolidationDbStore.ToString())
                    result = new ConsolidationAdapter(dbAdapter).GetData();

                if (type == DataStore.TransferDbStore.ToString())
                    result = new TransferAdapter(dbAdapter).GetData(type, order);

                if (type == DataStore.GeneralDbStore.ToString())
                    result = new GeneralDatabase(dbAdapter).GetGeneralDatabase();

                if (type == DataStore.PutAwayDbStore.ToString())
                    result = new PutAwayAdapter(dbAdapter).GetData(order);

                if (type == DataStore.StocktakeDbStore.ToString())
                    result = new StockTakeAdapter(dbAdapter).GetData();

                if (type == DataStore.StockAdjustDbStore.ToString())
                    result = new ItemMasterAdapter(dbAdapter).GetItemData(order);

                if (type == DataStore.ScanPackDbStore.ToString())
                    result = new ScanPackAdapter(dbAdapter).GetData(order);

                if (type == DataStore.JobDbStore.ToString())
                    result = new JobAdapter(dbAdapter).GetData(order);

                if (type == DataStore.ReplenishDbStore.ToString())
                    result = new ReplenishAdapter(dbAdapter).GetData();
                
                if (type == DataStore.ReplenishDbDeliveryStore.ToString())
                    result = new ReplenishAdapter(dbAdapter).GetDataDelivery(order);

                // The commit comes before the null check, so an unknown type still goes through
                // the commit and then the cancel in the catch block.
                dbAdapter.CommitTransaction();

                // Compression depends on the shared CompressDataTransfer setting, so the client
                // must know the same setting to read the bytes.
                if (ProgramSettings.Instance.CompressDataTransfer && result != null)
                {
                    result = Zip(result); 
                }

                if (result == null)
                    throw new Exception("Invalid Order Type!");

                return result;
            }
            catch (Exception ex)
            {
                dbAdapter.CancelTransaction();
                Logger.Error("GetData", ex);
                Logger.ErrorFormat("GetData Token:{0} Type:{1} Error:{2}", token, type, ex.Message);
                // On failure the byte array holds the error text encoded as ASCII instead of store
                // data.
                return Encoding.ASCII.GetBytes(ExceptionHandler.Handle(ex));
            }
            finally
            {
                dbAdapter.ClearConnection();
                Logger.Info(timer.ToString());
            }
        }

        /// <summary>
        /// Applies the device's uploaded picking data for one store type inside a single write
        /// transaction. Any adapter exception rolls the whole upload back.
        /// </summary>
        [WebMethod]
        public string UpdatePickings(string token, string type, string order, string param11, string param22, byte[] data)
        {
            var timer = new PTimer("UpdatePickings " + type + " (" + token + ")");
            var dbAdapter = new FireBirdDbAdapter();
            try
            {
                var session = CheckSession(token);

                timer.Start();
                dbAdapter.StartTransaction();

                // This is an else-if chain on PickStore names; a type matching none throws
                // "Invalid picking type!" and nothing is committed. Most branches pass the
                // operator from the session, which is null if SetUser was never called for this
                // token.
                if (type == PickStore.PurchasePickStore.ToString())
                    new ReceiveAdapter(dbAdapter).ProcessPickings(order, data);

                else if (type == PickStore.ReplenishPickStore.ToString())
                    new ReplenishAdapter(dbAdapter).ProcessPickingsCollect(order, data, (string)session[Loginuser]);

                else if (type == PickStore.ReplenishDeliveryStore.ToString())
                    new ReplenishAdapter(dbAdapter).ProcessDeliverPickings(order, data, (string)session[Loginuser]);

                else if (type == PickStore.ReplenishReturnPickStore.ToString())
                    new ReplenishAdapter(dbAdapter).ProcessReturnPickings(order, data, (string)session[Loginuser]);

                else if (type == PickStore.DispatchPickStore.ToString())
                    new DispatchAdapter(dbAdapter).ProcessPickings(order, data, (string)session[Loginuser]);

                else if (type == PickStore.StockAdjustStore.ToString())
                    new StockAdjustAdapter(dbAdapter).ProcessPickings(data, (string)session[Loginuser]);

                else if (type == PickStore.ConsolidationPickStore.ToString())
                    new ConsolidationAdapter(dbAdapter).ProcessPickings(data, (string)session[Loginuser]);

                else if (type == PickStore.TransferPickStore.ToString())
                    new TransferAdapter(dbAdapter).ProcessPickings(order, data, (string)session[Loginuser]);

                else if (type == PickStore.PutAwayPickStore.ToString())
                    new PutAwayAdapter(dbAdapter).ProcessPickings(data, (string)session[Loginuser]);

                else if (type == PickStore.StocktakePickStore.ToString())
                    new StockTakeAdapter(dbAdapter).ProcessPickings(order, data, (string)session[Loginuser]);

                else if (type == PickStore.ScanPackPickStore.ToString())
                    new ScanPackAdapter(dbAdapter).ProcessPickings(order, data, (string)session[Loginuser]);

                else if (type == PickStore.JobPickStore.ToString())
                    new JobAdapter(dbAdapter).ProcessPickings(order, data, (string)session[Loginuser]);
                else
                    throw new Exception("Invalid picking type!");

                dbAdapter.CommitTransaction();

                timer.Stop();
                return "OK";
            }
            catch (Exception ex)
            {
                Logger.Error("UpdatePickings", ex);
                Logger.ErrorFormat("UpdatePickings Token:{0} Type:{1} Error:{2}", token, type, ex.Message);
                dbAdapter.CancelTransaction();
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                dbAdapter.ClearConnection();
                Logger.Info(timer.ToString());
            }
        }

        /// <summary>
        /// The data argument is XML for a PalletStore. The type is resolved through the file's
        /// alias to DrateVex.Model.PalletStore.
        /// </summary>
        [WebMethod]
        public string PutPallet(string token, string data)
        {
            var timer = new PTimer("PutPallet (" + token + ")");
            var dbAdapter = new FireBirdDbAdapter();
            try
            {
                var session = CheckSession(token);

                timer.Start();
                dbAdapter.StartTransaction();
                var pallet = XmlUtil.DeserializeObject<PalletStore>(data);
                new TransferAdapter(dbAdapter).PutPallet(pallet, (string)session[Loginuser]);
                
                dbAdapter.CommitTransaction();
                return "OK";
            }
            catch (Exception ex)
            {
                Logger.Error("PutPallet", ex); 
                dbAdapter.CancelTransaction();
                Logger.ErrorFormat("PutPallet Token:{0} Error:{1}", token, ex.Message);
                Logger.Error("PutPallet", ex);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                dbAdapter.ClearConnection();
                timer.Stop();
                Logger.Info(timer.ToString());
            }
        }

        [WebMethod]
        public string UpdateOrderVolumetricInfo(string token, string data)
        {
            var timer = new PTimer("UpdateOrderVolumetricInfo (" + token + ")");
            var dbAdapter = new FireBirdDbAdapter();
            try
            {
                // Only the token's validity matters here; the session itself is not used.
                CheckSession(token);
                dbAdapter.StartTransaction();
                timer.Start();
                // The XML is deserialized into VolumeInfo and passed to the dispatch adapter
                // inside the write transaction.
                var volumeInfo = XmlUtil.DeserializeObject<VolumeInfo>(data);
                new DispatchAdapter(dbAdapter).UpdateOrderVolumetricInfo(volumeInfo);
                dbAdapter.CommitTransaction();
                return "OK";
            }
            catch (Exception ex)
            {
                dbAdapter.CancelTransaction();
                Logger.Error("UpdateOrderVolumetricInfo", ex);
                Logger.ErrorFormat("UpdateOrderVolumetricInfo Token:{0} Error:{1}", token, ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                dbAdapter.ClearConnection();
                timer.Stop();
                Logger.Info(timer.ToString());
            }
        }

        /// <summary>
        /// For CARTON, quantity is the number of cartons to generate; for PALLET, it is the number
        /// of pallet numbers to allocate.
        /// </summary>
        [WebMethod]
        public string PrintLabel(string token, string labeltype, int quantity, string fullorderid, int notUsed)
        {
            var timer = new PTimer("PrintLabel (" + token + ")");
            var dbAdapter = new FireBirdDbAdapter();
            try
            {
                var session = CheckSession(token);
                dbAdapter.StartTransaction();
                timer.Start();
                if (labeltype == "CARTON")
                {
                    var ds = new DataSet();
                    var cartonAdapter = new CartonAdapter(dbAdapter);
                    String orderID;
                    int delID;

                    // fullorderid is split into the sales order ID and the delivery number, and
                    // each feeds a different adapter query below.
                    SalesDeliveryHeader.ParseFullOrderName(fullorderid, out orderID, out delID);
                   
                    // The print service receives one DataSet containing sales order, delivery,
                    // order line and carton tables, in that order.
                    ds.Tables.Add(new DispatchAdapter(dbAdapter).GetSalesOrderTableData(orderID));    
                    ds.Tables.Add(new DispatchAdapter(dbAdapter).GetDeliveryOrderTableData(delID));                  
                    ds.Tables.Add(new DispatchAdapter(dbAdapter).GetSalesOrderLineData(orderID));
                    var cartons = cartonAdapter.GenerateCartons(orderID, delID, quantity);
                    ds.Tables.Add(cartonAdapter.GetOrderCartons(cartons));

                    var ms = new MemoryStream();

                    // WriteSchema puts the table definitions in the XML, so the receiver can
                    // rebuild typed tables from the bytes alone.
                    ds.WriteXml(ms, XmlWriteMode.WriteSchema);
                    // The print call may block while labels render, so send, receive and open
                    // timeouts are all raised to ten minutes.
                    var printClient = new PrintClient() { Endpoint = { Binding = { SendTimeout = new TimeSpan(0, 10, 0), ReceiveTimeout = new TimeSpan(0, 10, 0), OpenTimeout = new TimeSpan(0,10,0)} } };
                    printClient.Print("CARTON:" + new DispatchAdapter(dbAdapter).GetSalesOrderCustomer(orderID), fullorderid, "", (string)session[Loginuser], ms.ToArray());
                    printClient.Close();

                    // Returns the order's cartons as XML, built by GetOrderCartons2 after the
                    // print call.
                    return XmlUtil.SerializeObject(cartonAdapter.GetOrderCartons2(orderID, delID));
                }
                else if (labeltype == "PALLET")
                {
                    var ds = new DataSet();
                    // Each allocated pallet number becomes one PALLETID row. For example, quantity
                    // 13 (as in TestPrintPalletLabel) gives a 13-row table.
                    ds.Tables.Add(new DataTable("PALLETS"));
                    ds.Tables[0].Columns.Add("PALLETID", typeof(long));
                    var locationAdapter = new LocationAdapter(dbAdapter);
                    foreach (var palletId in locationAdapter.AllocatePalletNumbers(quantity))
                    {
                        var row = ds.Tables[0].NewRow();
                        row[0] = palletId;
                        ds.Tables[0].Rows.Add(row);
                    }
                    var ms = new MemoryStream();
                    ds.WriteXml(ms, XmlWriteMode.WriteSchema);
                    var printClient = new PrintClient();
                    printClient.Print("PALLET:LABELS", fullorderid, "", (string)session[Loginuser], ms.ToArray());
                    printClient.Close();

                    return "OK";
                }
                // Reached only when labeltype is neither CARTON nor PALLET.
                dbAdapter.CommitTransaction();
                return "OK";
            }
            catch (Exception ex)
            {
                dbAdapter.CancelTransaction();
                Logger.Error("PrintLabel", ex);
                Logger.ErrorFormat("GetGeneralData Token:{0} Error:{1}", token, ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                dbAdapter.ClearConnection();
                timer.Stop();
                Logger.Info(timer.ToString());
            }
        }

        [WebMethod(EnableSession = true)]
        public string SetUser(string token, string employee)
        {
            var timer = new PTimer("SetUser");
            try
            {
                timer.Start();
                // This line runs before CheckSession, so attempts with invalid tokens are logged
                // too.
                Logger.Info("User: " + employee + " logged with (" + token + ")");
                var session = CheckSession(token);
                // HttpSessionState.Add replaces an existing value, so a second SetUser on the same
                // token switches the operator.
                session.Add(Loginuser, employee);
                session.Add(Logindate, DateTime.Now);

                // Records the operator and sign-on time against the device's client record, keyed
                // by the serial stored at login.
                var client = new ConnectedClient((string)session[Serialno]);
                client.User = employee;
                client.UserLoggedIn = DateTime.Now;
                client.Save();

                return "OK";
            }
            catch (Exception ex)
            {
                Logger.Error("SetUser", ex);
                Logger.ErrorFormat("SetUser Token:{0} User:{1} Error:{2}", token, employee, ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                Logger.Info(timer.ToString());
            }
        }

        [WebMethod(EnableSession = true)]
        public string IsLocked(string token, string ordertype, string orderid, int param1, string category)
        {
            var dbAdapter = new FireBirdDbAdapter();
            var timer = new PTimer("IsLocked");
            try
            {
                dbAdapter.StartReadTransaction();
                timer.Start();
                CheckSession(token);
                // The adapter's result string is returned to the device as-is.
                var result = new OrderLockingAdapter(dbAdapter).IsLocked(orderid, category, ordertype);
                dbAdapter.CommitTransaction();
                return result;
            }
            catch (Exception ex)
            {
                dbAdapter.CancelTransaction();
                Logger.Error("IsLocked", ex);
                Logger.ErrorFormat("IsLocked Token:{0} Order:{1} Cat:{2} Error:{3} ", token, orderid, category, ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                Logger.Info(timer.ToString());
                dbAdapter.ClearConnection();
            }
        }

        [WebMethod(EnableSession = true)]
        public string AcquireLock(string token, string ordertype, string order, string category)
        {
            var dbAdapter = new FireBirdDbAdapter();
            var timer = new PTimer("AcquireLock");
            try
            {
                timer.Start();
                var session = CheckSession(token);
                dbAdapter.StartTransaction();
                // Calling ToString on LOGINUSER throws if SetUser has not run for this token. The
                // catch block then cancels and returns the error text.
                new OrderLockingAdapter(dbAdapter).Lock(
                    order,
                    category,
                    ordertype,
                    session[Serialno].ToString(),
                    session[Loginuser].ToString());
                
                dbAdapter.CommitTransaction();
                return "OK";
            }
            catch (Exception ex)
            {
                Logger.Error("AcquireLock", ex);
                Logger.ErrorFormat("AcquireLock Token:{0} Order:{1} Cat:{2} Error:{3} ", token, order, category, ex.Message);
                dbAdapter.CancelTransaction();
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                dbAdapter.ClearConnection();
                Logger.Info(timer.ToString());
            }
        }

        [WebMethod(EnableSession = true)]
        public string ValidBarcode(string token, string barcode)
        {
            var dbAdapter = new FireBirdDbAdapter();
            var timer = new PTimer("ValidBarcode");
            try
            {
                dbAdapter.StartReadTransaction();
                timer.Start();
                CheckSession(token);
                var exists = new ItemMasterAdapter(dbAdapter).BarcodeExists(barcode);
                // Returns "1" or "0" rather than a boolean.
                return exists ? "1" : "0";
            }
            catch (Exception ex)
            {
                Logger.Error("ValidBarcode",ex);
                dbAdapter.CancelTransaction();
                Logger.ErrorFormat("FindItem Token:{0} Barcode:{1} Error:{2} ", token, barcode, ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                Logger.Info(timer.ToString());
                dbAdapter.ClearConnection();
            }
        }

        [WebMethod(EnableSession = true)]
        public string FindItem(string token, string barcode)
        {
            var dbAdapter = new FireBirdDbAdapter();
            var timer = new PTimer("FindItem");
            try
            {
                dbAdapter.StartReadTransaction();
                timer.Start();
                CheckSession(token);
                var item = new ItemMasterAdapter(dbAdapter).FindBarcode(barcode, true);
                dbAdapter.CommitTransaction();
                // "NO" means the barcode matched no item; otherwise the item is returned as XML.
                if (item == null) return "NO";
                
                var writer = new StringWriter();
                ObjectXmlSerializer<ItemMaster>.Save(item, writer);
                return writer.ToString();
            }
            catch (Exception ex)
            {
                dbAdapter.CancelTransaction();
                Logger.Error("FindItem", ex);
                Logger.ErrorFormat("FindItem Token:{0} Barcode:{1} Error:{2} ", token, barcode, ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                Logger.Info(timer.ToString());
                dbAdapter.ClearConnection();
            }
        }

        [WebMethod]
        public double GetDate()
        {
            return DateTime.Now.ToOADate();
        }

        [WebMethod]
        public string GetScannerUpdateInfo(string token)
        {
            var timer = new PTimer("GetScannerUpdateInfo");
            try
            {
                timer.Start();
                CheckSession(token);
                // The info text is returned only when the update package also exists, so a device
                // is not told of an update it cannot download. An empty string means no update.
                if (System.IO.File.Exists(AppInfo.ScannerUpdateInfoFileName) && System.IO.File.Exists(AppInfo.ScannerUpdateCabFileName))
                    return System.IO.File.ReadAllText(AppInfo.ScannerUpdateInfoFileName); 
                     return ""; 
            }
            catch (Exception ex)
            {
                Logger.Error("GetScannerUpdateInfo", ex);
                Logger.ErrorFormat("GetScannerUpdateInfo Token:{0} Error:{1} ", token, ex.Message);
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                Logger.Info(timer.ToString());
            }
        }

        [WebMethod]
        public byte[] GetScannerUpdate(string token)
        {
            var timer = new PTimer("GetScannerUpdate");
            try
            {
                timer.Start();
                CheckSession(token);
                // When the package file is absent, the finally block runs and the method returns
                // an empty array.
                if (System.IO.File.Exists(AppInfo.ScannerUpdateCabFileName)) 
                    return System.IO.File.ReadAllBytes(AppInfo.ScannerUpdateCabFileName);
            }
            catch (Exception ex)
            {
                Logger.Error("GetScannerUpdate", ex);
                Logger.ErrorFormat("GetScannerUpdate Token:{0} Error:{1} ", token, ex.Message);
                return Encoding.ASCII.GetBytes(ExceptionHandler.Handle(ex));
            }
            finally
            {
                Logger.Info(timer.ToString());
            }
            return new byte[0];
        }

        /// <summary>
        /// The label register for the device of the session, with its signed-on operator.
        /// </summary>
        private LabelHandlerRegister GetLabelRegister(HttpSessionState session)
        {
            // Copies every session value into a string dictionary, where Convert.ToString turns
            // null into an empty string. The device service uses that dictionary to find or create
            // the device, then attaches the operator named by LOGINUSER.
            var device = Resolver.Resolve<IDevices>().FindOrCreate(session.Keys.Cast<string>()
                .ToDictionary(k => k, k => Convert.ToString(session[k])));
            device.SetOperator(Resolver.Resolve<IOperators>().Get((string)session[Loginuser]));
            // A label handler register is built per call from a freshly loaded plugin and the
            // resolved device.
            return new LabelHandlerRegister(PluginHelper.LoadPlugin(new HostInfo()), device);
        }

        [WebMethod]
        public string PrintLabel2(string token, string parameters)
        {
            try
            {
                // Unlike the other token methods, this path has no timer and no database adapter;
                // the register handles the parameters string itself.
                return GetLabelRegister(CheckSession(token)).HandleLabelRequest(parameters);
            }
            catch (Exception ex)
            {
                Logger.Error("PrintLabel2", ex);
                return ExceptionHandler.Handle(ex);
            }
        }

        [WebMethod]
        public string CanPrintLabels(string token, string parameters)
        {
            try
            {
                return GetLabelRegister(CheckSession(token)).HandleCanPrintRequest(parameters);
            }
            catch (Exception ex)
            {
                Logger.Error("CanPrintLabels", ex);
                return ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Not exposed as a web method. It returns the settings text, where the token is a single
        /// space unless the registration has expired, followed by a [DATABASE_INFO] section of
        /// key=value lines from the adapter.
        /// </summary>
        public string Info()
        {
            var adapter = new FireBirdDbAdapter();
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine(GetSettings(null).SaveToString());
                sb.AppendLine("[DATABASE_INFO]");
                foreach (var kv in adapter.GetInfo())
                    sb.AppendFormat("{0}={1}\n", kv.Key, kv.Value);

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                adapter.ClearConnection();
            }
        }

        private string GetToken()
        {
            var settings = new ProgramSettings();
            // Logs in within the same process using the server's own version, so the Major.Minor
            // check passes. The 17-character serial clears the minimum of 8, and the token is read
            // back from the returned settings.
            settings.LoadFromString(Login("SERIALNO=00000000000000000;APPNAME=TEST;VERSION=" + AppInfo.Version + ";HWMODEL=DTX8;"));
            return settings.Token;
        }

        public string TestPrintPalletLabel()
        {
            try
            {
                // Not a web method; prints 13 pallet labels with an empty order ID, using a token
                // from an internal login.
                return PrintLabel(GetToken(), "PALLET", 13, "", 0);
            }
            catch (Exception ex)
            {
                return ExceptionHandler.Handle(ex);
            }
        }

        [WebMethod(EnableSession=true)]
        public string TestPrintCartonLabel()
        {
            var adapter = new FireBirdDbAdapter();
            try
            {
                // Generates one carton number outside any explicit transaction and returns it as
                // text.
                var result = new CartonAdapter(adapter).GenerateCartonNumber();
                return result + "";
            }
            catch (Exception ex)
            {
                return ExceptionHandler.Handle(ex);
            }
            finally
            {
                adapter.ClearConnection();
            }
        }
    }
}
