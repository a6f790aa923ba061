/*
 * Unit tests of the service's rules, with no host or database. They cover INI settings loading and
 * saving, list and key/value parsing, licence and module checks, location and label-request
 * parsing, reading DataRow cells into typed objects, pick-line comparison, and how exceptions
 * become scanner text.
 */
using System;
using System.IO;
using DrateVex.Config;
using DrateVex.Interface;
using DrateVex.Interface.LabelPrinting;
using DrateVex.LabelPrinting.Models;
using DrateVex.Model;
using DrateVex.Registration;
using DrateVex.Utility;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// The rules the jobs rest on: settings text, the licence, request parsing, stock matching.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void SettingsRoundTripThroughIniTextWithPasswordsEncrypted()
        {
            var ps = new ProgramSettings();
            // Keys are read from their INI sections, and booleans from True and False text.
            ps.LoadFromString("[APPLICATION]\nCompany=Acme\nConnectionString_Password=\nCompressDataTransfer=False\n[DISPATCH]\nDispatch_MarkOrderAsShipped=True\n");
            Assert.Equal("Acme", ps.Company);
            Assert.False(ps.CompressDataTransfer);
            Assert.True(ps.Dispatch_MarkOrderAsShipped);
            Assert.False(ps.Transfer_PreventNegativeQuantity);   // missing key: the attribute's default

            // The saved text must not hold the password in plain form, yet loading it back must
            // give the same password, so saving encrypts and loading decrypts.
            ps.ConnectionString_Password = "s3cret";
            var text = ps.SaveToString();
            Assert.DoesNotContain("s3cret", text);
            var copy = new ProgramSettings();
            copy.LoadFromString(text);
            Assert.Equal("s3cret", copy.ConnectionString_Password);
            Assert.True(copy.Dispatch_MarkOrderAsShipped);
        }

        [Fact]
        public void ValuesSplitOnSemicolonsAndCommas()
        {
            // Four pieces, "1", " 2", "" and two spaces, come back as three trimmed values, and a
            // lone space gives none.
            Assert.Equal(new[] { "1", "2", "" }, ProgramSettings.SplitValues("1; 2,,  "));
            Assert.Empty(ProgramSettings.SplitValues(" "));
            // Each pair splits at its first =, so APPNAME keeps A=B, and a key without = maps to
            // null.
            var kv = StringSplitter.ParseSemicolonValues("SERIALNO=123;APPNAME=A=B;FLAG");
            Assert.Equal("A=B", kv["APPNAME"]);
            Assert.Null(kv["FLAG"]);
        }

        [Fact]
        public void WithoutALicenceNoKeyRegistersAndNothingPrints()
        {
            // A fresh registration has no units and no modules, and a made-up key does not
            // register.
            var reg = new RegistrationInfo();
            Assert.Equal(0, reg.Units);
            Assert.Equal(Modules.None, reg.Modules);
            Assert.False(RegistrationInfo.Register("Acme", "1234-5678-9ABC"));

            var ps = new ProgramSettings();
            ps.LoadFromString("[APPLICATION]\nSupportedModules=LabelPrinting\n");
            // Naming LabelPrinting in the settings is not enough to print without a licence.
            Assert.False(ps.CanPrint(PrintLabelTypes.GenericLabel));
        }

        [Fact]
        public void ModuleListsParseToFlagsAndBack()
        {
            // Unknown names are dropped. Both the helper's string and the enum's own ToString form
            // parse back to the same flags.
            var m = ModuleHelper.ToEnum("PickAndPack; Stocktake,Unknown");
            Assert.Equal(Modules.PickAndPack | Modules.Stocktake, m);
            Assert.Equal(m, ModuleHelper.ToEnum(ModuleHelper.ToString(m)));
            Assert.Equal(m, ModuleHelper.ToEnum(m.ToString()));
        }

        [Fact]
        public void LocationsAreWarehouseColonBin()
        {
            // Decode splits at the colon into warehouse and bin. With no colon, the whole text is
            // the location code.
            var lm = LocationMaster.Decode("Main:A-01-01");
            Assert.Equal("Main", lm.WarehouseCode);
            Assert.Equal("A-01-01", lm.LocationCode);
            Assert.Equal("A-01-01", LocationMaster.Decode("A-01-01").LocationCode);
            Assert.Equal("Main:B", LocationHelper.MakeLocation("Main", "B"));
        }

        [Fact]
        public void LabelRequestsParseKeyValuePairs()
        {
            var p = new PrintLabelParameters("Event=LocationLabel;Order=Main:A-01-01;Copies=2;");
            Assert.Equal("LocationLabel", p.Event);
            Assert.Equal("Main:A-01-01", p.Order);
            // The copy is independent: changing its Order leaves the original alone and updates
            // the copy's KeyValues. A key missing from the text, such as TemplateId, reads null.
            var copy = p.Copy();
            copy.Order = "X";
            Assert.Equal("Main:A-01-01", p.Order);
            Assert.Equal("X", copy.KeyValues["Order"]);
            Assert.Null(p.TemplateId);
        }

        class Cells { public double? Weight { get; set; } public bool? Fragile { get; set; } public int Cartons { get; set; } }

        [Fact]
        public void DataRowsReadIntoTheirPropertyTypes()
        {
            var t = new System.Data.DataTable();
            t.Columns.Add("LABEL_COUNT", typeof(long));
            t.Columns.Add("LABEL_INDEX", typeof(decimal));
            t.Columns.Add("UniqueLabelId", typeof(int));
            t.Columns.Add("Weight", typeof(double));
            t.Columns.Add("Fragile", typeof(bool));
            t.Columns.Add("Cartons", typeof(int));
            // Read matches columns to properties by name and converts the cell type: long 3
            // becomes LABEL_COUNT 3, decimal 2 becomes 2, and int 7 becomes long 7. A DBNull cell
            // leaves the property at its default, 0 for Cartons and null for the nullable Weight.
            var fields = System.Data.DataSetUtilities.Read<StandardDataQueryOutputFields>(t.Rows.Add(3L, 2m, 7, 1.5, true, DBNull.Value));
            Assert.Equal(3, fields.LABEL_COUNT);
            Assert.Equal(2, fields.LABEL_INDEX);
            Assert.Equal(7L, fields.UniqueLabelId);
            var cells = System.Data.DataSetUtilities.Read<Cells>(t.Rows[0]);
            Assert.Equal(1.5, cells.Weight);
            Assert.True(cells.Fragile);
            Assert.Equal(0, cells.Cartons);
            Assert.Null(System.Data.DataSetUtilities.Read<Cells>(t.Rows.Add(1L, 1m, 1, DBNull.Value, DBNull.Value, 4)).Weight);
        }

        [Fact]
        public void PicksMatchUnlessAComparedFieldDiffers()
        {
            // The lines differ in location, batch and expiry. They compare equal only when all
            // three are ignored, so leaving out either dates or location makes them unequal.
            var a = new TransferPickLine { ItemCode = "I", Warehouse = "W", Location = "L", BatchNo = "B1", ExpiryDate = new DateTime(2030, 1, 1) };
            var b = new TransferPickLine { ItemCode = "I", Warehouse = "W", Location = "L2", BatchNo = "B2", ExpiryDate = null };
            Assert.False(PickHelper.Equals(a, b, PickHelper.Compare.IgnoreLocation | PickHelper.Compare.IgnoreBatch));
            Assert.True(PickHelper.Equals(a, b, PickHelper.Compare.IgnoreLocation | PickHelper.Compare.IgnoreBatch | PickHelper.Compare.IgnoreDates));
            Assert.False(PickHelper.Equals(a, b, PickHelper.Compare.IgnoreBatch | PickHelper.Compare.IgnoreDates));
        }

        [Fact]
        public void ErrorsReachTheScannerAsText()
        {
            // An exception's message reaches the scanner as ERROR: followed by that message, the
            // same answer the API gives without a session.
            Assert.Equal("ERROR:LOGIN_REQUIRED", Exceptions.ExceptionHandler.Handle(new Exception("LOGIN_REQUIRED")));
        }
    }
}
