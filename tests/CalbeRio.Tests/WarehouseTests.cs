/*
 * Integration tests drive the warehouse module through the shared Site object, calling named
 * operations on objects such as Warehouse, Role, Operator, Stock, StockIn, StockOut and their
 * Detail objects, then checking results by reading rows back from site.List. Each test adds
 * records with Add, maps the returned GUID to an integer with InnerID, and passes "ID=" plus that
 * integer to Modify, Delete and the other operations. Row finds a record by parsing a chosen
 * column as a GUID and comparing it with the added one. Each test ends by deleting its main record
 * and asserting that Row no longer finds it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, and the collection's fixture
    /// supplies the Site passed to the constructor.
    /// </summary>
    [Collection("Site")]
    public class WarehouseTests
    {
        private readonly Site site;
        private readonly int wh;

        /// <summary>
        /// xUnit builds a new instance for every test, so Login and InstanceOf run before each one.
        /// The value InstanceOf returns is stored in wh and is the first argument to every Call and
        /// List below.
        /// </summary>
        public WarehouseTests(Site site)
        {
            this.site = site;
            site.Login();
            wh = site.InstanceOf("ElleRex.WarehouseModule");
        }

        /// <summary>
        /// The form arguments are alternating name/value pairs handed to Site.Form. The string that
        /// Call returns is parsed with new Guid, which throws if it is not in GUID format.
        /// </summary>
        private Guid Add(string obj, params string[] form)
        {
            return new Guid((string)site.Call(wh, obj, "Add", null, Site.Form(form)));
        }

        private int InnerID(string obj, Guid id)
        {
            return Convert.ToInt32(site.Call(wh, obj, "GetInnerIDFromGuid", "ID=" + id));
        }

        private Dictionary<string, object> Row(string obj, string key, Guid id)
        {
            // The key argument names the column holding the record's GUID. Each row's value is
            // turned into a string and parsed before comparison. The Delete assertions expect Find
            // to yield null when no row matches.
            return site.List(wh, obj).Find(r => new Guid(r[key].ToString()) == id);
        }

        private Guid NewWarehouse(string name)
        {
            // Only the name and the derived No ("W-North", "W-East" and so on) change between
            // calls. Phone, address and opening date are fixed.
            return Add("Warehouse", "No", "W-" + name, "Name", name, "Phone", "010-1", "Address", "Road 1", "OpeningDate", "2026-01-02");
        }

        [Fact]
        public void WarehouseAddModifyRecycleRecoverDelete()
        {
            Guid id = NewWarehouse("North");
            int inner = InnerID("Warehouse", id);
            // Round trip: GUID to inner integer and back must give the same GUID.
            Assert.Equal(id, new Guid((string)site.Call(wh, "Warehouse", "GetGuidFromInnerID", "ID=" + inner)));

            site.Call(wh, "Warehouse", "Modify", "ID=" + inner, Site.Form("Name", "North 2", "Zip", "100000"));
            var row = Row("Warehouse", "P2295_1_2", id);
            Assert.Equal("North 2", row["P2295_1_4"]);
            Assert.Equal("100000", row["P2295_1_9"]);
            Assert.Equal("admin", row["P2295_1_12"]);
            // The flag read here goes false, then true after Recycle, then false after Recover.
            // Only Delete removes the row itself.
            Assert.Equal(false, row["P2295_1_18"]);

            site.Call(wh, "Warehouse", "Recycle", "ID=" + inner);
            Assert.Equal(true, Row("Warehouse", "P2295_1_2", id)["P2295_1_18"]);
            site.Call(wh, "Warehouse", "Recover", "ID=" + inner);
            Assert.Equal(false, Row("Warehouse", "P2295_1_2", id)["P2295_1_18"]);

            site.Call(wh, "Warehouse", "Delete", "ID=" + inner);
            Assert.Null(Row("Warehouse", "P2295_1_2", id));
        }

        [Fact]
        public void RoleAddModifyListDelete()
        {
            Guid id = Add("Role", "No", "R1", "Name", "Keeper");
            int inner = InnerID("Role", id);
            Assert.Equal(id, new Guid((string)site.Call(wh, "Role", "GetGuidFromInnerID", "ID=" + inner)));
            site.Call(wh, "Role", "Modify", "ID=" + inner, Site.Form("Name", "Head keeper"));
            Assert.Equal("Head keeper", Row("Role", "P2295_7_115", id)["P2295_7_118"]);
            site.Call(wh, "Role", "Delete", "ID=" + inner);
            Assert.Null(Row("Role", "P2295_7_115", id));
        }

        [Fact]
        public void OperatorListsRoleAndWarehouseNames()
        {
            Guid warehouse = NewWarehouse("East");
            Guid role = Add("Role", "No", "R2", "Name", "Picker");
            // RoleID and WarehouseID are passed as GUID strings of records made just above. UserID
            // is a fresh random GUID.
            Guid id = Add("Operator", "Name", "Li", "Mobile", "139", "QQ", "1", "UserName", "li",
                "UserID", Guid.NewGuid().ToString(), "RoleID", role.ToString(), "WarehouseID", warehouse.ToString());
            int inner = InnerID("Operator", id);
            Assert.Equal(id, new Guid((string)site.Call(wh, "Operator", "GetGuidFromInnerID", "ID=" + inner)));

            site.Call(wh, "Operator", "Modify", "ID=" + inner, Site.Form("Mobile", "138"));
            var row = Row("Operator", "P2295_8_120", id);
            Assert.Equal("138", row["P2295_8_123"]);
            // The operator's row is expected to carry the role's name and No and the warehouse's
            // name, so "Picker", "R2" and "East" come from the linked records.
            Assert.Equal("Picker", row["P2295_8_130"]);
            Assert.Equal("R2", row["P2295_8_131"]);
            Assert.Equal("East", row["P2295_8_132"]);

            site.Call(wh, "Operator", "Delete", "ID=" + inner);
            Assert.Null(Row("Operator", "P2295_8_120", id));
        }

        [Fact]
        public void StockAddSameGoodsAddsAmountAndAveragesPrice()
        {
            Guid warehouse = NewWarehouse("Stock");
            // The goods number gets 8 hex characters from a new GUID, so the FindAll on it matches
            // only rows made by this test.
            string no = "G-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Guid id = Add("Stock", "WarehouseID", warehouse.ToString(), "GoodsName", "Pen", "GoodsNo", no, "Price", "10", "Amount", "5", "ExpiredTime", "2026-03-01");
            // Same warehouse and GoodsNo as the first Add, so the tests expect it to merge into
            // the existing row instead of creating a second one.
            Add("Stock", "WarehouseID", warehouse.ToString(), "GoodsName", "Pen", "GoodsNo", no, "Price", "20", "Amount", "7", "ExpiredTime", "2026-04-01");

            var rows = site.List(wh, "Stock").FindAll(r => (string)r["P2295_6_101"] == no);
            Assert.Single(rows);
            // The merged row keeps the GUID from the first Add.
            Assert.Equal(id, new Guid(rows[0]["P2295_6_97"].ToString()));
            Assert.Equal(12, Convert.ToInt32(rows[0]["P2295_6_112"]));
            // Amount 5 + 7 = 12. The expected price 15 equals (10 + 20) / 2. A mean weighted by
            // amount would be 190 / 12 ≈ 15.83, which would fail this assertion.
            Assert.Equal(15m, Convert.ToDecimal(rows[0]["P2295_6_111"]));

            int inner = InnerID("Stock", id);
            Assert.Equal(id, new Guid((string)site.Call(wh, "Stock", "GetGuidFromInnerID", "ID=" + inner)));
            site.Call(wh, "Stock", "Modify", "ID=" + inner, Site.Form("GoodsSpec", "blue"));
            Assert.Equal("blue", Row("Stock", "P2295_6_97", id)["P2295_6_103"]);
            site.Call(wh, "Stock", "Delete", "ID=" + inner);
            Assert.Null(Row("Stock", "P2295_6_97", id));
        }

        [Fact]
        public void StockInWithDetails()
        {
            Guid warehouse = NewWarehouse("In");
            Guid id = Add("StockIn", "No", "IN-1", "WarehouseID", warehouse.ToString(), "PurchaseNo", "P-1", "Memo", "first");
            int inner = InnerID("StockIn", id);
            Assert.Equal(id, new Guid((string)site.Call(wh, "StockIn", "GetGuidFromInnerID", "ID=" + inner)));
            site.Call(wh, "StockIn", "Modify", "ID=" + inner, Site.Form("Memo", "checked"));
            var row = Row("StockIn", "P2295_2_21", id);
            Assert.Equal("checked", row["P2295_2_32"]);
            Assert.Equal("admin", row["P2295_2_26"]);

            Guid detail = Add("StockIn.Detail", "StockInID", id.ToString(), "GoodsName", "Ink", "GoodsNo", "INK", "Price", "3", "Amount", "4");
            int detailInner = InnerID("StockIn.Detail", detail);
            site.Call(wh, "StockIn.Detail", "Modify", "ID=" + detailInner, Site.Form("Amount", "6"));
            var d = Row("StockIn.Detail", "P2295_3_34", detail);
            Assert.Equal(id, new Guid(d["P2295_3_36"].ToString()));
            Assert.Equal(6, Convert.ToInt32(d["P2295_3_42"]));
            site.Call(wh, "StockIn.Detail", "Delete", "ID=" + detailInner);
            Assert.Null(Row("StockIn.Detail", "P2295_3_34", detail));

            site.Call(wh, "StockIn", "Delete", "ID=" + inner);
            Assert.Null(Row("StockIn", "P2295_2_21", id));
        }

        [Fact]
        public void StockOutDetailsDeliverConfirmAndWaybill()
        {
            Guid warehouse = NewWarehouse("Out");
            string no = "G-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Seeds 10 units of this goods number in the same warehouse, which Deliver draws down
            // later. ExpiredTime is sent empty.
            Add("Stock", "WarehouseID", warehouse.ToString(), "GoodsName", "Cup", "GoodsNo", no, "Price", "8", "Amount", "10", "ExpiredTime", "");

            Guid id = Add("StockOut", "No", "OUT-1", "WarehouseID", warehouse.ToString(), "ToName", "Shop 1", "ReceiverName", "Wang");
            int inner = InnerID("StockOut", id);
            Assert.Equal(id, new Guid((string)site.Call(wh, "StockOut", "GetGuidFromInnerID", "ID=" + inner)));
            site.Call(wh, "StockOut", "Modify", "ID=" + inner, Site.Form("ReceiverPhone", "137"));
            Assert.Equal("137", Row("StockOut", "P2295_4_45", id)["P2295_4_55"]);

            Guid detail = Add("StockOut.Detail", "StockOutID", id.ToString(), "GoodsName", "Cup", "GoodsNo", no, "Price", "8", "Amount", "3");
            int detailInner = InnerID("StockOut.Detail", detail);
            site.Call(wh, "StockOut.Detail", "Modify", "ID=" + detailInner, Site.Form("Amount", "4"));
            Assert.Equal(4, Convert.ToInt32(Row("StockOut.Detail", "P2295_5_86", detail)["P2295_5_94"]));
            // Adding and modifying a detail leaves this StockOut field at 0. It becomes 2 after
            // Deliver and 3 after ConfirmReceive.
            Assert.Equal(0, Convert.ToInt32(Row("StockOut", "P2295_4_45", id)["P2295_4_58"]));

            // Waybill and DeliverTime are sent empty. The waybill file is uploaded separately
            // below.
            site.Call(wh, "StockOut", "Deliver", "ID=" + inner, Site.Form("LogisticsName", "EMS", "WaybillNo", "W1", "Waybill", "", "DeliverTime", "", "DeliverMemo", "sent"));
            var row = Row("StockOut", "P2295_4_45", id);
            Assert.Equal(2, Convert.ToInt32(row["P2295_4_58"]));
            Assert.Equal("admin", row["P2295_4_59"]);
            Assert.Equal("W1", row["P2295_4_65"]);
            // Stock drops from 10 to 6, the detail's modified amount of 4 and not the 3 it was
            // added with.
            Assert.Equal(6, Convert.ToInt32(site.List(wh, "Stock").Find(r => (string)r["P2295_6_101"] == no)["P2295_6_112"]));

            site.Call(wh, "StockOut", "ConfirmReceive", "ID=" + inner, Site.Form("ConfirmReceiveTime", ""));
            row = Row("StockOut", "P2295_4_45", id);
            Assert.Equal(3, Convert.ToInt32(row["P2295_4_58"]));
            Assert.Equal("admin", row["P2295_4_67"]);

            site.Upload(wh, "StockOut", "UploadWaybill", "Waybill", "waybill.txt", Encoding.UTF8.GetBytes("waybill"), "ID=" + inner);
            string waybill = (string)Row("StockOut", "P2295_4_45", id)["P2295_4_66"];
            Assert.EndsWith("waybill/waybill.txt", waybill);
            // The stored path starts with '/', which is trimmed before site.Get fetches it. The
            // body must equal the uploaded bytes "waybill".
            Assert.Equal("waybill", site.Get(waybill.TrimStart('/')));

            // The detail is deleted before its StockOut header.
            site.Call(wh, "StockOut.Detail", "Delete", "ID=" + detailInner);
            Assert.Null(Row("StockOut.Detail", "P2295_5_86", detail));
            site.Call(wh, "StockOut", "Delete", "ID=" + inner);
            Assert.Null(Row("StockOut", "P2295_4_45", id));
        }
    }
}
