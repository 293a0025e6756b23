/*
 * Exercises the purchase module's jobs through the shared Site fixture: suppliers, contracts,
 * replenishments, purchases with their lines, deliveries and returns, buyer roles and operators.
 * Login must run first in each test, because it both signs in as admin and sets purchase, the
 * instance number used by every Call, Row and Inner here. Most record types go through
 * RunsThrough. It adds a record from a form, converts between its GUID and inner ID, modifies one
 * field and checks it in the List answer, then deletes the record unless told to keep it. The
 * purchase flow test also reads the user module's money records to follow payments and refunds to
 * the supplier's bound user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace CalbeRio.Tests
{
    [Collection("Site")]
    public class PurchaseTests
    {
        private readonly Site site;
        /// <summary>
        /// Instance number set by Login. It stays 0 until then, so a Call made before Login goes to
        /// instance 0.
        /// </summary>
        private int purchase;
        /// <summary>
        /// Random GUIDs made once per class load and reused as warehouse and shop IDs in several
        /// forms; no warehouse or shop record is created for them here.
        /// </summary>
        private static readonly string Warehouse = Guid.NewGuid().ToString();
        private static readonly string Shop = Guid.NewGuid().ToString();

        public PurchaseTests(Site site)
        {
            this.site = site;
        }

        private void Login()
        {
            site.Login();
            purchase = site.InstanceOf("ElleRex.PurchaseModule");
        }

        /// <summary>
        /// Every job in this class runs on the purchase instance. query is appended to the URL and
        /// form is posted as the body.
        /// </summary>
        private object Call(string obj, string operation, string query = null, string form = null)
        {
            return site.Call(purchase, obj, operation, query, form);
        }

        /// <summary>
        /// Lists the whole object and returns the first row whose key column equals value as
        /// strings, or null. Comparing through Convert.ToString lets either an int inner ID or a
        /// GUID string be passed; e.g. Row("Supplier", "P2175_1_3", 7) matches a row holding 7.
        /// </summary>
        private Dictionary<string, object> Row(string obj, string key, object value)
        {
            return site.List(purchase, obj).FirstOrDefault(r => Equals(Convert.ToString(r[key]), Convert.ToString(value)));
        }

        /// <summary>Add, both ID look-ups, Modify and (unless kept) Delete of one object; returns the new record's ID.</summary>
        private string RunsThrough(string obj, string inner, string add, string modify, string prop, object expected, bool guidJob = true, bool keep = false)
        {
            // Add answers with the new record's GUID.
            string id = (string)Call(obj, "Add", null, add);
            int n = Convert.ToInt32(Call(obj, "GetInnerIDFromGuid", "ID=" + id));
            // With guidJob false, only the GUID-to-inner direction is exercised.
            if (guidJob)
                Assert.Equal(id, (string)Call(obj, "GetGuidFromInnerID", "ID=" + n));
            // Modify takes the inner ID in the query and only the changed fields in the form.
            Call(obj, "Modify", "ID=" + n, modify);
            // Both sides are compared as strings, so an int expected such as 13 can match a number
            // parsed from the JSON.
            Assert.Equal(Convert.ToString(expected), Convert.ToString(Row(obj, inner, n)[prop]));
            if (!keep)
            {
                // Delete is given a '|'-terminated ID list here, and the row must then be gone
                // from List.
                Call(obj, "Delete", "ID=" + n + "|");
                Assert.Null(Row(obj, inner, n));
            }
            // The GUID is returned even after the record is deleted. Callers pass keep=true when
            // they need the record as a parent.
            return id;
        }

        /// <summary>
        /// userID defaults to empty, giving a supplier with no bound user; the Pay refusal test
        /// relies on that.
        /// </summary>
        private string AddSupplier(string name, string userID = "")
        {
            return (string)Call("Supplier", "Add", null, Site.Form("Name", name, "Phone", "010-1", "FoundedDate", "2001-02-03", "UserID", userID));
        }

        /// <summary>
        /// sum sets both Sum and the bill number, e.g. "100" gives No "P-100". The warehouse is the
        /// class-wide Warehouse GUID.
        /// </summary>
        private string PurchaseForm(string supplierID, string sum)
        {
            return Site.Form("No", "P-" + sum, "SupplierName", "Acme", "SupplierID", supplierID, "ContractID", "", "WarehouseName", "Main",
                "WarehouseID", Warehouse, "Freight", "5", "NeedInvoice", "false", "IsOnline", "false", "Sum", sum);
        }

        /// <summary>
        /// Turns a record GUID into the integer ID that Modify, Delete, Recycle and Upload take.
        /// </summary>
        private int Inner(string obj, string id)
        {
            return Convert.ToInt32(Call(obj, "GetInnerIDFromGuid", "ID=" + id));
        }

        [Fact]
        public void SupplierRunsThroughAddModifyRecycleRecoverDelete()
        {
            Login();
            string id = AddSupplier("Acme");
            int inner = Inner("Supplier", id);
            Assert.Equal(id, (string)Call("Supplier", "GetGuidFromInnerID", "ID=" + inner));
            Call("Supplier", "Modify", "ID=" + inner, Site.Form("Name", "Acme Ltd", "Homepage", "http://acme.example"));
            var row = Row("Supplier", "P2175_1_3", inner);
            // Modify sent a new name and homepage; the name must show the change.
            Assert.Equal("Acme Ltd", row["P2175_1_4"]);
            // P2175_1_265 is expected to hold the logged-in administrator's name.
            Assert.Equal("admin", row["P2175_1_265"]);

            // Recycle sets P2175_1_268 to true and the row stays listed. Recover sets it back to
            // false, and only Delete removes the row.
            Call("Supplier", "Recycle", "ID=" + inner + "|");
            Assert.Equal(true, Row("Supplier", "P2175_1_3", inner)["P2175_1_268"]);
            Call("Supplier", "Recover", "ID=" + inner);
            Assert.Equal(false, Row("Supplier", "P2175_1_3", inner)["P2175_1_268"]);
            Call("Supplier", "Delete", "ID=" + inner);
            Assert.Null(Row("Supplier", "P2175_1_3", inner));
        }

        [Fact]
        public void SupplierAddressesAndPaymentsKeepOneDefault()
        {
            Login();
            string supplier = AddSupplier("Default Co");
            // The payment account skips the GUID round-trip and is deleted at the end. The address
            // is kept (keep true) so the default rule can be tested on it.
            RunsThrough("Supplier.Payment", "P2175_3_22", Site.Form("SupplierID", supplier, "Type", "1", "Name", "Bank", "Account", "6222", "IsDefault", "true"),
                Site.Form("AccountName", "Default Co"), "P2175_3_26", "Default Co", false);
            string first = RunsThrough("Supplier.Addresses", "P2175_2_14", Site.Form("SupplierID", supplier, "Address", "Road 1", "IsDefault", "true"),
                Site.Form("Zip", "100000"), "P2175_2_18", "100000", false, true);
            // Adding a second default address must clear the flag on the first. Setting it again
            // on the first through Modify must clear it on the second, leaving exactly one
            // default.
            string second = (string)Call("Supplier.Addresses", "Add", null, Site.Form("SupplierID", supplier, "Address", "Road 2", "IsDefault", "true"));
            Assert.Equal(false, Row("Supplier.Addresses", "P2175_2_13", first)["P2175_2_19"]);
            Call("Supplier.Addresses", "Modify", "ID=" + Inner("Supplier.Addresses", first), Site.Form("IsDefault", "true"));
            Assert.Equal(true, Row("Supplier.Addresses", "P2175_2_13", first)["P2175_2_19"]);
            Assert.Equal(false, Row("Supplier.Addresses", "P2175_2_13", second)["P2175_2_19"]);
        }

        [Fact]
        public void ContractAndGoodsRunThroughAddModifyUploadDelete()
        {
            Login();
            string supplier = AddSupplier("Contract Co");
            // The contract is kept so the upload and the goods line can refer to it. Its inner ID
            // is fetched again, because RunsThrough returns only the GUID.
            string contract = RunsThrough("Contract", "P2175_4_31", Site.Form("No", "C-1", "Name", "Frame", "SupplierID", supplier, "SigningDate", "2020-01-01",
                "ExpirationDate", "", "DeliverFreightType", "1", "TaxRate", "0.17"), Site.Form("Name", "Frame 2021"), "P2175_4_32", "Frame 2021", true, true);
            int inner = Inner("Contract", contract);
            // Uploads a three-byte body named frame.pdf. The stored path must end in
            // /contract/frame.pdf.
            site.Upload(purchase, "Contract", "UploadFile", "File", "frame.pdf", Encoding.UTF8.GetBytes("pdf"), "ID=" + inner);
            Assert.EndsWith("/contract/frame.pdf", (string)Row("Contract", "P2175_4_31", inner)["P2175_4_34"]);

            RunsThrough("Contract.Goods", "P2175_5_42", Site.Form("ContractID", contract, "GoodsName", "Tea", "GoodsNo", "T-1", "PurchasePrice", "12.5", "ReturnPrice", "10"),
                Site.Form("PurchasePrice", "13"), "P2175_5_48", 13, false);
            // The contract is deleted only after its goods line has been deleted by RunsThrough.
            Call("Contract", "Delete", "ID=" + inner);
            Assert.Null(Row("Contract", "P2175_4_31", inner));
        }

        [Fact]
        public void ReplenishmentAndDetailsRunThroughAddModifyDelete()
        {
            Login();
            // The Modify form also sends an empty ShopID along with the memo; only the memo is
            // checked.
            string replenishment = RunsThrough("Replenishment", "P2175_6_53", Site.Form("No", "R-1", "From", "shop", "WarehouseName", "Main", "WarehouseID", Warehouse,
                "ShopName", "Corner", "ShopID", Shop), Site.Form("Memo", "urgent", "ShopID", ""), "P2175_6_65", "urgent", true, true);
            RunsThrough("Replenishment.Detail", "P2175_7_68", Site.Form("ReplenishmentID", replenishment, "GoodsName", "Tea", "Amount", "5"),
                Site.Form("Amount", "7"), "P2175_7_74", 7, false);
            Call("Replenishment", "Delete", "ID=" + Inner("Replenishment", replenishment));
            // Looked up by the GUID column P2175_6_52 rather than by the inner ID.
            Assert.Null(Row("Replenishment", "P2175_6_52", replenishment));
        }

        [Fact]
        public void PurchaseAndItsLinesRunThroughAddModifyUploadDelete()
        {
            Login();
            string supplier = AddSupplier("Lines Co");
            // The purchase is kept as the parent of every line, delivery and return added below.
            string id = RunsThrough("Purchase", "P2175_8_78", PurchaseForm(supplier, "100"), Site.Form("Memo", "by sea"), "P2175_8_103", "by sea", true, true);
            int inner = Inner("Purchase", id);
            site.Upload(purchase, "Purchase", "UploadAcceptbill", "File", "bill.jpg", Encoding.UTF8.GetBytes("jpg"), "ID=" + inner);
            Assert.EndsWith("/acceptbill/bill.jpg", (string)Row("Purchase", "P2175_8_78", inner)["P2175_8_109"]);

            // The detail is kept so the delivery detail and return detail can reference it.
            string detail = RunsThrough("Purchase.Detail", "P2175_9_139", Site.Form("PurchaseID", id, "GoodsName", "Tea", "Price", "10", "Amount", "10"),
                Site.Form("Amount", "9"), "P2175_9_146", 9, false, true);
            // Exactly one line must match the purchase, with its GUID given in braces inside the
            // escaped Condition.
            Assert.Single(site.List(purchase, "Purchase.Detail", "Condition=" + Uri.EscapeDataString("P2175_9_140={" + id + "}")));
            // The delivery is kept for the waybill upload and its own detail line.
            string delivery = RunsThrough("Purchase.Delivery", "P2175_11_156", Site.Form("PurchaseID", id, "IsAll", "true", "LogisticsName", "EMS", "LogisticsID", "",
                "DeliverTime", "2020-02-02"), Site.Form("WaybillNo", "W-2"), "P2175_11_161", "W-2", false, true);
            int deliveryInner = Inner("Purchase.Delivery", delivery);
            site.Upload(purchase, "Purchase.Delivery", "UploadWaybill", "File", "waybill.jpg", Encoding.UTF8.GetBytes("jpg"), "ID=" + deliveryInner);
            Assert.EndsWith("/waybill/waybill.jpg", (string)Row("Purchase.Delivery", "P2175_11_156", deliveryInner)["P2175_11_162"]);
            RunsThrough("Purchase.Delivery.Detail", "P2175_12_171", Site.Form("PurchaseDeliveryID", delivery, "PurchaseDetailID", detail, "Amount", "9"),
                Site.Form("Amount", "8"), "P2175_12_174", 8, false);
            RunsThrough("Purchase.ReturnDetail", "P2175_10_150", Site.Form("PurchaseID", id, "PurchaseDetailID", detail, "Amount", "1"),
                Site.Form("Amount", "2"), "P2175_10_153", 2, false);

            // Deletes child-first: the delivery, then the kept detail, then the purchase. The
            // delivery detail and return detail were already deleted by RunsThrough.
            Call("Purchase.Delivery", "Delete", "ID=" + deliveryInner);
            Call("Purchase.Detail", "Delete", "ID=" + Inner("Purchase.Detail", detail));
            Call("Purchase", "Delete", "ID=" + inner);
            Assert.Null(Row("Purchase", "P2175_8_78", inner));
            Assert.Null(Row("Purchase.Delivery", "P2175_11_156", deliveryInner));
        }

        [Fact]
        public void PurchaseMovesThroughAcceptDeliverReceivePayAndRefund()
        {
            Login();
            int users = site.InstanceOf("CalbeRio.UserModule");
            // A random suffix keeps the name, email and mobile unique across tests sharing the
            // same site.
            string name = "seller" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string user = (string)site.Call(users, "User", "Add", null, Site.Form("Name", name, "Password", "secret1", "Email", name + "@example.com", "Mobile", name, "IsChecked", "true"));
            // The supplier is bound to this user; Pay needs such a user (see the refusal test
            // below).
            int inner = Inner("Purchase", (string)Call("Purchase", "Add", null, PurchaseForm(AddSupplier("Paid Co", user), "100")));
            // Re-reads the purchase row on each call, so each assertion sees the effect of the job
            // just run.
            Func<string, object> state = p => Row("Purchase", "P2175_8_78", inner)[p];
            // Sums the money records whose P1580_4_35 matches this user's GUID, giving the user's
            // current total.
            Func<decimal> money = () => site.List(users, "User.Money", "Condition=" + Uri.EscapeDataString("P1580_4_35={" + user + "}")).Sum(r => Convert.ToDecimal(r["P1580_4_37"]));

            // Traced values: Accept sets P2175_8_105 to 1 and writes admin into P2175_8_106, and
            // Deliver sets P2175_8_111 to 1. Pay then sets P2175_8_127 to 2 with P2175_8_136 at 0,
            // and the user's total becomes the full Sum of 100.
            Call("Purchase", "Accept", "ID=" + inner, Site.Form("AcceptTime", "2020-03-01"));
            Assert.Equal(1, state("P2175_8_105"));
            Assert.Equal("admin", state("P2175_8_106"));
            Call("Purchase", "Deliver", "ID=" + inner, Site.Form("DeliverMemo", "sent"));
            Assert.Equal(1, state("P2175_8_111"));
            Call("Purchase", "Pay", "ID=" + inner, Site.Form("PayMemo", "first"));
            Assert.Equal(2, state("P2175_8_127"));
            Assert.Equal(0, state("P2175_8_136"));
            Assert.Equal(100m, money());

            // ConfirmReceive moves P2175_8_111 from 1 to 2.
            Call("Purchase", "ConfirmReceive", "ID=" + inner);
            Assert.Equal(2, state("P2175_8_111"));
            // Refunding 30 of 100 drops P2175_8_127 to 1, P2175_8_102 to 70, P2175_8_136 to 1 and
            // the user's total to 70. Refunding the other 70 brings P2175_8_127 to 0 and the total
            // to 0.
            Call("Purchase", "Refund", "ID=" + inner, Site.Form("RefundAmount", "30", "RefundMemo", "short"));
            Assert.Equal(1, state("P2175_8_127"));
            Assert.Equal(70m, Convert.ToDecimal(state("P2175_8_102")));
            Assert.Equal(1, state("P2175_8_136"));
            Assert.Equal(70m, money());
            Call("Purchase", "Refund", "ID=" + inner, Site.Form("RefundAmount", "70"));
            Assert.Equal(0, state("P2175_8_127"));
            Assert.Equal(0m, money());
        }

        [Fact]
        public void PayIsRefusedWhenTheSupplierHasNoUser()
        {
            Login();
            int inner = Inner("Purchase", (string)Call("Purchase", "Add", null, PurchaseForm(AddSupplier("Unbound Co"), "50")));
            // The refusal arrives as a JobException carrying the 500 answer's Error text. The
            // row's P2175_8_127 must stay 0.
            Assert.Equal("供应商未绑定任何用户！", Assert.Throws<JobException>(() => Call("Purchase", "Pay", "ID=" + inner)).Message);
            Assert.Equal(0, Row("Purchase", "P2175_8_78", inner)["P2175_8_127"]);
        }

        [Fact]
        public void ReturnsAndReturnDetailsRunThroughAddModifyDelete()
        {
            Login();
            // The shop return and warehouse return are kept because Return.Detail references both.
            string shopReturn = RunsThrough("ShopReturn", "P2175_13_177", Site.Form("No", "SR-1", "WarehouseName", "Main", "WarehouseID", Warehouse, "ShopName", "Corner",
                "ShopID", Shop, "Reason", "broken", "LogisticsID", ""), Site.Form("Reason", "wet"), "P2175_13_189", "wet", true, true);
            string warehouseReturn = RunsThrough("WarehouseReturn", "P2175_14_201", Site.Form("No", "WR-1", "WarehouseName", "Main", "WarehouseID", Warehouse,
                "Reason", "old"), Site.Form("Reason", "expired"), "P2175_14_211", "expired", true, true);
            string ret = RunsThrough("Return", "P2175_15_214", Site.Form("No", "RT-1", "SupplierName", "Acme", "SupplierID", AddSupplier("Return Co"), "ContractID", "",
                "WarehouseName", "Main", "WarehouseID", Warehouse, "FreightType", "1", "Freight", "3", "LogisticsID", "", "Sum", "50"),
                Site.Form("Sum", "40"), "P2175_15_235", 40, true, true);
            RunsThrough("Return.Detail", "P2175_16_238", Site.Form("ReturnID", ret, "ShopReturnID", shopReturn, "WarehouseReturnID", warehouseReturn,
                "GoodsName", "Tea", "Amount", "2"), Site.Form("Amount", "3"), "P2175_16_246", 3, false);
            // Deletes each kept parent in turn, Return first, and checks each by its GUID column.
            foreach (var pair in new[] { Tuple.Create("Return", ret, "P2175_15_213"), Tuple.Create("ShopReturn", shopReturn, "P2175_13_176"), Tuple.Create("WarehouseReturn", warehouseReturn, "P2175_14_200") })
            {
                Call(pair.Item1, "Delete", "ID=" + Inner(pair.Item1, pair.Item2));
                Assert.Null(Row(pair.Item1, pair.Item3, pair.Item2));
            }
        }

        [Fact]
        public void OperatorIsListedWithItsRole()
        {
            Login();
            // The role is kept so the operator can be added under it.
            string role = RunsThrough("Role", "P2175_17_250", Site.Form("No", "B1", "Name", "Buyer"), Site.Form("Name", "Chief buyer"), "P2175_17_251", "Chief buyer", true, true);
            // Only QQ is modified, yet P2175_18_277 is checked against the role's new name. The
            // operator's List row must therefore carry the role's current name.
            RunsThrough("Operator", "P2175_18_255", Site.Form("Name", "Ann", "Mobile", "139", "UserName", "ann", "UserID", Guid.NewGuid().ToString(), "RoleID", role),
                Site.Form("QQ", "10001"), "P2175_18_277", "Chief buyer", true, true);
            // Finds the operator by its RoleID column; First takes the earliest match.
            var row = site.List(purchase, "Operator").First(r => (string)r["P2175_18_261"] == role);
            Assert.Equal("B1", row["P2175_18_276"]);
            Assert.Equal("10001", row["P2175_18_258"]);
            // The operator is deleted by the inner ID read from its row, then its role.
            Call("Operator", "Delete", "ID=" + row["P2175_18_255"]);
            Call("Role", "Delete", "ID=" + Inner("Role", role));
            Assert.Null(Row("Role", "P2175_17_249", role));
        }

        [Fact]
        public void PurchaseJobsNeedARight()
        {
            Login();
            // Login is still needed to set purchase, and Logout then drops the session. Both jobs
            // must then fail with lang_no_right.
            site.Logout();
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => Call("Purchase", "Add", null, Site.Form("No", "x"))).Message);
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => Call("Supplier.Addresses", "List")).Message);
        }
    }
}
