/*
 * Tests the shop module's jobs through the shared Site fixture: shops, roles, operators, stock and
 * stock-in bills with their lines. Login signs in as admin and stores the module's instance number
 * in shop, which every call here uses, so each test calls Login first. Each record type is added,
 * converted between GUID and inner ID both ways, modified, checked in the List answer through Row,
 * and deleted. One stock test checks how repeated Adds of the same goods number are merged into a
 * single row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CalbeRio.Tests
{
    [Collection("Site")]
    public class ShopTests
    {
        private readonly Site site;
        /// <summary>
        /// Instance number set by Login; every site.Call in this class goes to it.
        /// </summary>
        private int shop;

        public ShopTests(Site site)
        {
            this.site = site;
        }

        private void Login()
        {
            site.Login();
            shop = site.InstanceOf("ElleRex.ShopModule");
        }

        /// <summary>
        /// query passes extra List parameters such as a Condition. Returns the first row whose key
        /// column equals value as strings, or null.
        /// </summary>
        private Dictionary<string, object> Row(string obj, string key, object value, string query = null)
        {
            return site.List(shop, obj, query).FirstOrDefault(r => Equals(Convert.ToString(r[key]), Convert.ToString(value)));
        }

        private string AddShop(string name)
        {
            // The shop number is "S-" plus the name, e.g. "S-Corner".
            return (string)site.Call(shop, "Shop", "Add", null, Site.Form("No", "S-" + name, "Name", name, "Phone", "010-1", "Address", "Road 1", "OpeningDate", "2020-05-01"));
        }

        [Fact]
        public void ShopRunsThroughAddModifyRecycleRecoverDelete()
        {
            Login();
            string id = AddShop("Main Street");
            int inner = Convert.ToInt32(site.Call(shop, "Shop", "GetInnerIDFromGuid", "ID=" + id));
            Assert.Equal(id, (string)site.Call(shop, "Shop", "GetGuidFromInnerID", "ID=" + inner));
            var row = Row("Shop", "P1758_1_3", inner);
            Assert.Equal("Main Street", row["P1758_1_4"]);
            // After Add, P1758_1_12 holds the administrator's name.
            Assert.Equal("admin", row["P1758_1_12"]);

            site.Call(shop, "Shop", "Modify", "ID=" + inner, Site.Form("Name", "High Street", "Zip", "100000"));
            row = Row("Shop", "P1758_1_3", inner);
            Assert.Equal("High Street", row["P1758_1_4"]);
            Assert.Equal("100000", row["P1758_1_9"]);
            // After Modify, P1758_1_13 holds the administrator's name as well.
            Assert.Equal("admin", row["P1758_1_13"]);

            // Recycle marks P1758_1_18 true. The unfiltered list still has the shop, but listing
            // with P1758_1_18=false ('=' escaped as %3D) must leave it out.
            site.Call(shop, "Shop", "Recycle", "ID=" + inner + "|");
            Assert.Equal(true, Row("Shop", "P1758_1_3", inner)["P1758_1_18"]);
            Assert.Null(Row("Shop", "P1758_1_3", inner, "Condition=P1758_1_18%3Dfalse"));
            site.Call(shop, "Shop", "Recover", "ID=" + inner);
            Assert.Equal(false, Row("Shop", "P1758_1_3", inner)["P1758_1_18"]);

            site.Call(shop, "Shop", "Delete", "ID=" + inner);
            Assert.Null(Row("Shop", "P1758_1_3", inner));
        }

        [Fact]
        public void ShopJobsNeedARight()
        {
            Login();
            // Login sets shop before Logout drops the session, so both jobs must be refused with
            // lang_no_right.
            site.Logout();
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => site.Call(shop, "Shop", "Add", null, Site.Form("Name", "x"))).Message);
            Assert.Equal("lang_no_right", Assert.Throws<JobException>(() => site.Call(shop, "StockIn.Detail", "List")).Message);
        }

        [Fact]
        public void RoleRunsThroughAddModifyDelete()
        {
            Login();
            string id = (string)site.Call(shop, "Role", "Add", null, Site.Form("No", "R1", "Name", "Cashier"));
            int inner = Convert.ToInt32(site.Call(shop, "Role", "GetInnerIDFromGuid", "ID=" + id));
            Assert.Equal(id, (string)site.Call(shop, "Role", "GetGuidFromInnerID", "ID=" + inner));
            site.Call(shop, "Role", "Modify", "ID=" + inner, Site.Form("Name", "Head cashier"));
            // The modified name must show in P1758_7_118 of the role's row.
            Assert.Equal("Head cashier", Row("Role", "P1758_7_116", inner)["P1758_7_118"]);
            site.Call(shop, "Role", "Delete", "ID=" + inner);
            Assert.Null(Row("Role", "P1758_7_116", inner));
        }

        [Fact]
        public void OperatorIsListedWithItsRoleAndShop()
        {
            Login();
            string shopID = AddShop("Corner");
            string roleID = (string)site.Call(shop, "Role", "Add", null, Site.Form("No", "R2", "Name", "Clerk"));
            // UserID is a fresh random GUID. The role and shop are created just above so the
            // operator row can show their names.
            string id = (string)site.Call(shop, "Operator", "Add", null, Site.Form("Name", "Li", "Mobile", "139", "UserName", "li",
                "UserID", Guid.NewGuid().ToString(), "RoleID", roleID, "ShopID", shopID));
            int inner = Convert.ToInt32(site.Call(shop, "Operator", "GetInnerIDFromGuid", "ID=" + id));
            Assert.Equal(id, (string)site.Call(shop, "Operator", "GetGuidFromInnerID", "ID=" + inner));
            var row = Row("Operator", "P1758_8_121", inner);
            // The operator's List row carries the role's name and number and the shop's name.
            Assert.Equal("Clerk", row["P1758_8_130"]);
            Assert.Equal("R2", row["P1758_8_131"]);
            Assert.Equal("Corner", row["P1758_8_132"]);

            site.Call(shop, "Operator", "Modify", "ID=" + inner, Site.Form("QQ", "10001"));
            Assert.Equal("10001", Row("Operator", "P1758_8_121", inner)["P1758_8_124"]);
            site.Call(shop, "Operator", "Delete", "ID=" + inner);
            Assert.Null(Row("Operator", "P1758_8_121", inner));
        }

        [Fact]
        public void StockRunsThroughAddModifyDelete()
        {
            Login();
            string shopID = AddShop("Stock shop");
            // ExpiredTime is sent empty.
            string id = (string)site.Call(shop, "Stock", "Add", null, Site.Form("ShopID", shopID, "GoodsName", "Tea", "GoodsNo", "G-TEA",
                "Price", "10", "Amount", "5", "ExpiredTime", ""));
            int inner = Convert.ToInt32(site.Call(shop, "Stock", "GetInnerIDFromGuid", "ID=" + id));
            Assert.Equal(id, (string)site.Call(shop, "Stock", "GetGuidFromInnerID", "ID=" + inner));
            site.Call(shop, "Stock", "Modify", "ID=" + inner, Site.Form("Amount", "7"));
            var row = Row("Stock", "P1758_6_98", inner);
            // Amount comes back as the int 7, and the shop column as the GUID sent.
            Assert.Equal(7, row["P1758_6_112"]);
            Assert.Equal(shopID, row["P1758_6_99"]);
            site.Call(shop, "Stock", "Delete", "ID=" + inner);
            Assert.Null(Row("Stock", "P1758_6_98", inner));
        }

        [Fact]
        public void StockOfKnownGoodsIsAddedToTheExistingRecord()
        {
            Login();
            string shopID = AddShop("Merge shop");
            // A unique goods number lets Single find only this test's stock row.
            string no = "G-" + Guid.NewGuid().ToString("N");
            // Three Adds of the same goods number in one shop end in one row. The amounts 5+3+2
            // give 10, the price equals the last one sent (15), and the expiry is 2030-01-01, the
            // earlier of the two dates sent.
            site.Call(shop, "Stock", "Add", null, Site.Form("ShopID", shopID, "GoodsName", "Rice", "GoodsNo", no, "Price", "10", "Amount", "5", "ExpiredTime", "2030-06-01"));
            site.Call(shop, "Stock", "Add", null, Site.Form("ShopID", shopID, "GoodsName", "Rice", "GoodsNo", no, "Price", "20", "Amount", "3", "ExpiredTime", "2030-01-01"));
            site.Call(shop, "Stock", "Add", null, Site.Form("ShopID", shopID, "GoodsName", "Rice", "GoodsNo", no, "Price", "15", "Amount", "2"));
            var row = site.List(shop, "Stock").Single(r => (string)r["P1758_6_101"] == no);
            Assert.Equal(10, row["P1758_6_112"]);
            Assert.Equal(15m, Convert.ToDecimal(row["P1758_6_111"]));
            Assert.StartsWith("2030-01-01", (string)row["P1758_6_113"]);
        }

        [Fact]
        public void StockInAndItsDetailsRunThroughAddModifyDelete()
        {
            Login();
            string shopID = AddShop("Receiving");
            string id = (string)site.Call(shop, "StockIn", "Add", null, Site.Form("No", "IN-1", "ShopID", shopID, "Memo", "first"));
            int inner = Convert.ToInt32(site.Call(shop, "StockIn", "GetInnerIDFromGuid", "ID=" + id));
            Assert.Equal(id, (string)site.Call(shop, "StockIn", "GetGuidFromInnerID", "ID=" + inner));
            site.Call(shop, "StockIn", "Modify", "ID=" + inner, Site.Form("Memo", "checked"));
            var bill = Row("StockIn", "P1758_2_22", inner);
            Assert.Equal("checked", bill["P1758_2_32"]);
            Assert.Equal("admin", bill["P1758_2_26"]);

            // The line refers to its bill by GUID, and its row must echo that GUID in P1758_3_36.
            string detailID = (string)site.Call(shop, "StockIn.Detail", "Add", null, Site.Form("StockInID", id, "GoodsName", "Tea", "GoodsNo", "G-TEA", "Price", "12.5", "Amount", "4"));
            int detail = Convert.ToInt32(site.Call(shop, "StockIn.Detail", "GetInnerIDFromGuid", "ID=" + detailID));
            site.Call(shop, "StockIn.Detail", "Modify", "ID=" + detail, Site.Form("Amount", "6"));
            var line = Row("StockIn.Detail", "P1758_3_35", detail);
            Assert.Equal(id, line["P1758_3_36"]);
            Assert.Equal(6, line["P1758_3_42"]);
            // The price is read through Convert.ToDecimal, so 12.5 matches whatever numeric type
            // the JSON parse gave.
            Assert.Equal(12.5m, Convert.ToDecimal(line["P1758_3_41"]));
            site.Call(shop, "StockIn.Detail", "Delete", "ID=" + detail);
            Assert.Null(Row("StockIn.Detail", "P1758_3_35", detail));

            // The bill is deleted only after its line.
            site.Call(shop, "StockIn", "Delete", "ID=" + inner);
            Assert.Null(Row("StockIn", "P1758_2_22", inner));
        }
    }
}
