/*
 * Runs the OAuth authorisation flow for the IZohoAuthenticationManager plugin and lets users view
 * token status, revoke the refresh token and choose an organisation. Each action loads the plugin
 * afresh through PluginHelper. POST Authenticate saves the client credentials, records a random
 * state value with the URL to return to, and redirects the browser to the provider. The provider's
 * callback reaches RedirectResponse, which consumes the state, exchanges the code for tokens and
 * redirects back. Callback errors travel through TempData["error"] to GET Authenticate, which
 * shows them.
 */
using DrateVex.Common;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Web.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace ZohoOauth2WebApp.Views.Home
{
    /// <summary>
    /// Every action requires a signed-in user except RedirectResponse, which is marked
    /// AllowAnonymous for the incoming callback.
    /// </summary>
    [Authorize]
    public class ZohoAuthenticationController : Controller
    {
        /// <summary>
        /// Because this is static and concurrent, it is shared by all requests and controller
        /// instances. It maps each state value issued by POST Authenticate to its return URL until
        /// the callback removes it, and pending entries exist only in process memory.
        /// </summary>
        static ConcurrentDictionary<string, string> redirectionBag = new ConcurrentDictionary<string, string>();
        private string CallBackUri
        {
            get
            {
                return Url.Action("RedirectResponse", "ZohoAuthentication", null,
                    Request.Url.Scheme).Replace("localhost", System.Environment.MachineName);
            }
        }

        // GET: ZohoAuthentication
        public ActionResult Status()
        {
            // Shows the credentials and whether the refresh token is valid; unlike GET
            // Authenticate, it never refreshes tokens.
            var plugin = PluginHelper.LoadPlugin(new HostInfo());
            var zohoAuthManager = plugin.GetInterface<IZohoAuthenticationManager>();
                var model = new ZohoAuthenticationViewModel()
                {
                    ClientId = zohoAuthManager.ClientId,
                    ClientSecret =  zohoAuthManager.ClientSecret,
                    IsAuthenticated = zohoAuthManager.IsRefreshTokenValid
                };
            
            return PartialView(model);
        }



        #region Authentication
        [AllowAnonymous]
        public async Task<ActionResult> RedirectResponse()
        {
            try
            {
                var authenticationManager = PluginHelper.LoadPlugin(new HostInfo()).GetInterface<IZohoAuthenticationManager>();

                var parameters = new List<ReturnParam>();
                for (int i = 0; i < Request.Params.Count; i++)
                {
                    parameters.Add(new ReturnParam()
                    {
                        Name = Request.Params.Keys[i],
                        Value = Request.Params.Get(Request.Params.Keys[i])
                    });

                }
                // Request.Params merges query string, form, cookie and server values, so code and
                // state are found wherever the provider sends them.
                var code = Request.Params.Get("code");
                if (String.IsNullOrEmpty(code))
                {
                    throw new Exception("Unable to retrive access token.");
                }
                var state = Request.Params.Get("state");
                string returnUrl;
                // TryRemove lets each state value succeed only once, so an unknown or replayed
                // state fails here.
                if (String.IsNullOrEmpty(state) || !redirectionBag.TryRemove(state, out returnUrl))
                {
                    throw new Exception("Unable to retrive access token. The authorization request state is not recognised.");
                }
                // Exchanges the code for tokens. The stored returnUrl is normally GET
                // Authenticate, and RedirectToAction covers an empty stored value.
                await authenticationManager.GenerateAccessAndRefreshToken(code, "");
                if (!String.IsNullOrEmpty(returnUrl))
                    return Redirect(returnUrl);
                else
                    return RedirectToAction("Authenticate");
            }
            catch (Exception e)
            {
                // If the failure came before TryRemove, as with a missing code, the state entry is
                // still present. The user is then sent to its URL and the entry stays in the bag;
                // otherwise the fallback is Authenticate.
                TempData["error"] = e.Message;
                var state = Request.Params.Get("state");
                if (state != null && redirectionBag.ContainsKey(state))
                    return Redirect(redirectionBag[state]);
                else
                    return RedirectToAction("Authenticate");
            }
        }

        [HttpGet]
        public async Task<ActionResult> Authenticate()
        {
            var plugin = PluginHelper.LoadPlugin(new HostInfo());
            var manager = plugin.GetInterface<IZohoAuthenticationManager>();

            // A callback error is shown once: it becomes a model error and the TempData entry is
            // blanked.
            if (TempData.ContainsKey("error") && !string.IsNullOrEmpty(TempData["error"].ToString()))
            {
                ModelState.AddModelError("", TempData["error"].ToString());
                TempData["error"] = "";
            }
            var model = new ZohoAuthenticationViewModel()
            {
                ClientId =  manager.ClientId,
                ClientSecret = manager.ClientSecret,
                IsAuthenticated = manager.IsRefreshTokenValid,
                OrganisationName = manager.OrganisationName,
                CallBackUri = CallBackUri,
                Status = ""
            };

            // A valid refresh token with an invalid access token triggers GetToken before the
            // status text is built.
            if (manager.IsRefreshTokenValid && !manager.IsAccessTokentTokenValid)
            {
                await manager.GetToken();
            }
            if (manager.IsRefreshTokenValid && manager.IsAccessTokentTokenValid)
            {
                // The minutes left are the expiry minus the current UTC time, formatted with "#",
                // so 45.6 minutes shows as 46.
                model.Status = "Access token is expiring in " +
                               TimeSpan.FromTicks(manager.AccessTokenExpiryUnc.Ticks -
                                                  DateTime.UtcNow.Ticks).TotalMinutes.ToString("#") +
                               " minutes. It will auto refresh after expired.";
            }
            else
            {
                model.Status = "No access token.";
            }
            return View(model);
        }
        [HttpPost]
        public ActionResult Authenticate(ZohoAuthenticationViewModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                    return View(model);
                var plugin = PluginHelper.LoadPlugin(new HostInfo());
                var manager = plugin.GetInterface<IZohoAuthenticationManager>();
                manager.ClientId = model.ClientId;
                manager.ClientSecret = model.ClientSecret;
                // Save runs before the redirect, since RedirectResponse loads the plugin again
                // instead of using this instance.
                manager.Save();
                // A new GUID for each attempt ties the callback to this request, and its entry
                // points back to GET Authenticate.
                var state = Guid.NewGuid().ToString();
                redirectionBag[state] = Url.Action("Authenticate", "ZohoAuthentication", null,
                    Request.Url.Scheme);
                var request = manager.GenerateGrantTokenRequest(CallBackUri,state);
                
                // Sends the browser to the grant-token URL; the outcome arrives later at
                // RedirectResponse.
                return Redirect(request);
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                return View(model);
            }
        }

        #endregion

        #region Revoke
        [HttpGet]
        public ActionResult Revoke()
        {

            // The confirmation partial posts back to the current action and controller taken from
            // route data, that is, POST Revoke.
            var model = new ConfirmationViewModel()
            {
                Id = "refreshToken",
                HeaderText = "Revoke Confirmation",
                BodyText = "Click Yes to revoke authentication token.",
                PostDeleteAction = ControllerContext.RouteData.Values["action"].ToString(),
                PostDeleteController = ControllerContext.RouteData.Values["controller"].ToString()
            };
            return PartialView("_Confirmation", model);

        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Revoke(ConfirmationViewModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                    return PartialView("_Confirmation", model);
                var plugin = PluginHelper.LoadPlugin(new HostInfo());
                var zohoAuthenticationManager = plugin.GetInterface<IZohoAuthenticationManager>();
                // Revokes only when a valid refresh token exists; otherwise it reports success
                // without calling the provider.
                if (zohoAuthenticationManager.IsRefreshTokenValid)
                {
                    await zohoAuthenticationManager.RevokeRefreshToken();
                }
                return Json(new { Success = true });
            }
            catch (Exception e)
            {
                // On failure, the confirmation partial is redisplayed with the message instead of
                // returning the JSON result.
                ModelState.AddModelError("", e.Message);
                return PartialView("_Confirmation", model);
            }
        }
        #endregion

        #region Change Organisation
        [HttpGet]
        public async Task<ActionResult> ChangeOrganisation()
        {
            var plugin = PluginHelper.LoadPlugin(new HostInfo());
            var zohoAuthenticationManager = plugin.GetInterface<IZohoAuthenticationManager>();
            // The current organisation is filled in before the list is fetched, so if fetching
            // fails the partial still shows it alongside the error.
            var model = new ChangeOranizationViewModel()
            {
                Id = zohoAuthenticationManager.OrganisationId,
                CurrentOrganisation = zohoAuthenticationManager.OrganisationName,
                PostAction = ControllerContext.RouteData.Values["action"].ToString(),
                PostController = ControllerContext.RouteData.Values["controller"].ToString()
            };
            try
            {
                model.Organizations = (await zohoAuthenticationManager.GetOrganizations())
                    .Select(t => new OrganizationViewModel()
                    {
                        Id = t.Id,
                        Name = t.Name,
                    })
                    .ToList();
                return PartialView("_ChangeOrganisation", model);
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                return PartialView("_ChangeOrganisation", model);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> ChangeOrganisation(ChangeOranizationViewModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                    return PartialView("_ChangeOrganisation", model);
                var plugin = PluginHelper.LoadPlugin(new HostInfo());
                var zohoAuthenticationManager = plugin.GetInterface<IZohoAuthenticationManager>();
                // Applies the chosen organisation Id and returns JSON success; a failure
                // redisplays the partial with the message.
                await zohoAuthenticationManager.SetOrganization(model.Id);
                return Json(new { Success = true });
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                return PartialView("_ChangeOrganisation", model);
            }
        }
        #endregion

    }
}
