/*
 * Provides web pages to list and edit device operators held by an IOperators store obtained from
 * Resolver. Edit finds an operator by Id in the full list. Saving copies the submitted settings
 * onto the stored DeviceOperator and keeps the PIN only as a hash.
 */
namespace DrateVex.Web.Controllers {
    using System;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;

    using DrateVex.Model;
    using DrateVex.Registration;
    using DrateVex.Services;
    using DrateVex.Web.ViewModel;

    [Authorize]
    public class OperatorController: Controller {
        private IOperators store;

        public OperatorController() {
            store = Resolver.Resolve<IOperators>();
        }

        //
        // GET: /Operator/
        public ActionResult Index() {
            var operators = store.GetAll(true).Select(t => new OperatorViewModel(t));
            return View(operators);
        }

        //
        // GET: /Operator/Edit/5
        public ActionResult Edit(string id = null) {
            DeviceOperator operatorItem = store.GetAll(true).Where(t => t.Id == id).FirstOrDefault();

            if(operatorItem == null) {
                return HttpNotFound();
            }

            // The modules dropdown comes from RegistrationInfo and is rebuilt when a failed post
            // redisplays the form.
            ViewBag.Modules = new RegistrationInfo().Modules.ToSelectList();
            return View(new OperatorViewModel(operatorItem));
        }

        //
        // POST: /Operator/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(OperatorViewModel item) {
            if(ModelState.IsValid) {
                Save(item);

                return RedirectToAction("Index");
            }
            ViewBag.Modules = new RegistrationInfo().Modules.ToSelectList();

            return View(item);
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        internal void Save(OperatorViewModel model) {
            var operatorItem = store.GetAll(true).Where(t => t.Id == model.Id).FirstOrDefault();

            // An empty PIN leaves the stored hash unchanged, and the literal CLEAR empties it. Any
            // other value replaces it with a new hash.
            if(!string.IsNullOrEmpty(model.Pin)) {
                if(model.Pin == "CLEAR") {
                    operatorItem.PinHash = "";
                }
                else {
                    operatorItem.PinHash = _HashPin(model);
                }
            }
            operatorItem.Inactive = model.Inactive;
            operatorItem.Restrictions = model.Restrictions;
            operatorItem.Barcode = model.Barcode;
            operatorItem.DisplayName = model.DisplayName;
            operatorItem.Warehouse = model.Warehouse;
            operatorItem.Grouping = model.Grouping;
            // The whole operator record is written back in one call after every field has been
            // set.
            store.Save(operatorItem);
        }

        private string _HashPin(OperatorViewModel model) {
            // The hash input joins the operator id, a hyphen, the PIN and a fixed digit suffix, so
            // the same PIN gives different hashes for different operators.
            return Utility.Hash.Calculate(model.Id + "-" + model.Pin + "0723632617");
        }
    }
}
