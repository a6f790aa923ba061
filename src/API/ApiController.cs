/*
 * Exposes the DrateVexWS operations as MVC actions: most actions HTML-decode their posted
 * arguments and pass them, with the caller's token, to one service method, then return its result
 * through Wrap. The token comes from the al-token request header. The service method's return type
 * picks the Wrap overload, so the reply is either text content or a binary octet-stream download.
 */
using System;
using System.Web;
using System.IO;
using System.Web.Mvc;

namespace DrateVex.API
{
    [RouteAttribute("api/v23")]
    public class ApiController : Controller
    {
        /// <summary>
        /// One service per request (a controller serves one request): the service keeps the
        /// request's context, whose Session Login fills.
        /// </summary>
        private readonly DrateVexWS webService = new DrateVexWS();

        public ApiController()
        { }

        [HttpGet]
        public ActionResult GetDate()
        {
            // GetDate takes no token and returns the service's date as its ToString text.
            return Wrap(token => webService.GetDate().ToString());
        }

        [HttpPost]
        public ActionResult FindItem(string barcode)
        {
            return Wrap(token => webService.FindItem(token, Server.HtmlDecode(barcode)));
        }

        [HttpPost]
        public ActionResult ValidBarcode(string barcode)
        {
            return Wrap(token => webService.ValidBarcode(token, Server.HtmlDecode(barcode)));
        }

        public class LockModel
        {
            public string ordertype { get; set; }
            public string order { get; set; }
            /// <summary>
            /// Lets markup through request validation for category only; AcquireLock decodes it
            /// before passing it on.
            /// </summary>
            [AllowHtml]
            public string category { get; set; }
        }

        [HttpPost]
        public ActionResult AcquireLock(LockModel m)
        {
            return Wrap(token => webService.AcquireLock(token, Server.HtmlDecode(m.ordertype), Server.HtmlDecode(m.order), Server.HtmlDecode(m.category)));
        }

        [HttpPost]
        public ActionResult IsLocked(LockModel m)
        {
            return Wrap(token => webService.IsLocked(token, m.ordertype, m.order, 0, m.category));
        }

        [HttpPost]
        public ActionResult SetUser(string employee)
        {
            return Wrap(token => webService.SetUser(token, Server.HtmlDecode(employee)));
        }

        [HttpPost]
        public ActionResult GetData(string type, string order)
        {
            return Wrap(token => webService.GetData(token, Server.HtmlDecode(type), Server.HtmlDecode(order)));
        }

        [HttpPost]
        public ActionResult Login(string parameters)
        {
            // Like GetDate, Login ignores the header token and passes only the decoded parameters
            // string.
            return Wrap(token => webService.Login(Server.HtmlDecode(parameters)));
        }

        [HttpPost]
        public ActionResult UpdatePickings(string type, string order, string param11, string param22, HttpPostedFileBase file)
        {
            return Wrap(token =>
            {
                byte[] data = null;

                // Reads the whole first file in Request.Files into memory, ContentLength bytes in
                // one call, before the service is called. Disposing the reader also closes the
                // upload stream.
                using (BinaryReader br = new BinaryReader(Request.Files[0].InputStream))
                {
                    data = br.ReadBytes(Request.Files[0].ContentLength);

                    return webService.UpdatePickings(token, Server.HtmlDecode(type), Server.HtmlDecode(order), Server.HtmlDecode(param11), Server.HtmlDecode(param22), data);
                }
            });
        }

        [HttpPost]
        public ActionResult UpdateOrderVolumetricInfo(string data)
        {
            return Wrap(token => webService.UpdateOrderVolumetricInfo(token, Server.HtmlDecode(data)));
        }

        /// <summary>
        /// When the field is absent, notUsed falls back to 0 and is passed on as a plain int.
        /// </summary>
        [HttpPost]
        public ActionResult PrintLabel(string labeltype, int quantity, string fullorderid, int? notUsed=0)
        {
            return Wrap(token => webService.PrintLabel(token, Server.HtmlDecode(labeltype), quantity, Server.HtmlDecode(fullorderid), notUsed.Value));
        }

        [HttpPost]
        public ActionResult PrintLabel2(string parameters)
        {
            return Wrap(token => webService.PrintLabel2(token, Server.HtmlDecode(parameters)));
        }

        [HttpPost]
        public ActionResult CanPrintLabels(string parameters)
        {
            return Wrap(token => webService.CanPrintLabels(token, Server.HtmlDecode(parameters)));
        }

        /// <summary>
        /// Serves a string result as text content. A missing al-token header becomes an empty
        /// string, so the delegate never receives null.
        /// </summary>
        private ActionResult Wrap(Func<string, string> data)
        {
            string token = Request.Headers["al-token"] ?? "";

            return Content(data(token));
        }

        /// <summary>
        /// Serves a byte-array result as a generic binary download by wrapping the array in a
        /// memory stream.
        /// </summary>
        private ActionResult Wrap(Func<string, byte[]> data)
        {
            string token = Request.Headers["al-token"] ?? "";

            return new FileStreamResult(new MemoryStream(data(token)), "application/octet-stream");
        }
    }
}
