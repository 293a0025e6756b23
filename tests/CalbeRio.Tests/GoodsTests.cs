/*
 * Tests the jobs of the goods module instance end to end through the shared Site: goods, pictures
 * and thumbnails, category trees, types with properties and specs, brands, cards, regions,
 * addresses, freight templates, logistics, sub-instances, user prices and the order life cycle.
 * Each test adds records, which return string IDs, and turns them into int inner IDs with
 * GetInnerIDFromGuid for jobs that take ID=. It then reads results back as listed rows keyed by
 * column names. Goods numbers carry DateTime.Now.Ticks so that each run uses fresh numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>
    /// Membership in the Site collection shares one Site fixture with the other test classes, so
    /// xUnit does not run them in parallel and login state carries over between tests.
    /// </summary>
    [Collection("Site")]
    public class GoodsTests
    {
        private readonly Site site;
        private readonly int inst;

        /// <summary>
        /// xUnit builds a new instance for each test, so this logs in and resolves the module's
        /// instance number before every test.
        /// </summary>
        public GoodsTests(Site site)
        {
            this.site = site;
            site.Login();
            inst = site.InstanceOf("ElleRex.GoodsModule");
        }

        /// <summary>
        /// The form pairs are given as name, value, name, value. With no pairs the form argument is
        /// null instead of an encoded form.
        /// </summary>
        private object Call(string obj, string op, string query = null, params string[] form)
        {
            return site.Call(inst, obj, op, query, form.Length == 0 ? null : Site.Form(form));
        }

        /// <summary>
        /// Add jobs return the new record's string ID, and the Row and Inner helpers look records
        /// up by that ID.
        /// </summary>
        private string Add(string obj, params string[] form) { return (string)Call(obj, "Add", null, form); }

        /// <summary>
        /// The condition is escaped because it travels inside a query string and holds braces and =
        /// signs. For example, P1856_2_24={id} is sent as P1856_2_24%3D%7Bid%7D.
        /// </summary>
        private List<Dictionary<string, object>> Rows(string obj, string condition)
        {
            return site.List(inst, obj, "Condition=" + Uri.EscapeDataString(condition));
        }

        /// <summary>
        /// The ID is wrapped in braces, as every condition on string IDs in this class is. Single
        /// fails the test unless exactly one row matches.
        /// </summary>
        private Dictionary<string, object> Row(string obj, string idName, string guid)
        {
            return Rows(obj, idName + "={" + guid + "}").Single();
        }

        /// <summary>
        /// Convert.ToInt32 is used because the job result comes back as object.
        /// </summary>
        private int Inner(string obj, string guid) { return Convert.ToInt32(Call(obj, "GetInnerIDFromGuid", "ID=" + guid)); }

        [Fact]
        public void Goods_Runs_Its_Jobs()
        {
            // Because of the ticks, the number is new on each run. IsNoExist is then true after
            // the add and false again only after the delete.
            string no = "G" + DateTime.Now.Ticks;
            string id = Add("Goods", "No", no, "Name", "Tea", "Stock", "10", "SalePrice", "12.5");
            int inner = Inner("Goods", id);
            Assert.True((bool)Call("Goods", "IsNoExist", "No=" + no));
            Call("Goods", "Modify", "ID=" + inner, "Name", "Green tea");
            // Each of these jobs takes only the inner ID. The three Increment calls run once each,
            // so GetHitCount, GetUp and GetDown each read 1 below.
            foreach (string op in new[] { "Release", "Recommend", "Hold", "Recycle", "Recover", "IncrementHitCount", "IncrementUp", "IncrementDown" })
                Call("Goods", op, "ID=" + inner);
            // Replace takes no ID, only a property and a from/to pair. The name "Green tea"
            // becomes "Black tea".
            Call("Goods", "Replace", null, "Property", "Name", "From", "Green", "To", "Black");
            var row = Row("Goods", "P1856_2_24", id);
            Assert.Equal("Black tea", row["P1856_2_30"]);
            Assert.Equal(true, row["P1856_2_63"]);
            Assert.Equal(false, row["P1856_2_64"]);
            Assert.Equal(1, Call("Goods", "GetHitCount", "ID=" + inner));
            Assert.Equal(1, Call("Goods", "GetUp", "ID=" + inner));
            Assert.Equal(1, Call("Goods", "GetDown", "ID=" + inner));
            // Undoing the three flags turns the P1856_2_63 value back to false, as asserted next.
            foreach (string op in new[] { "UnRelease", "UnRecommend", "UnHold" })
                Call("Goods", op, "ID=" + inner);
            Assert.Equal(false, Row("Goods", "P1856_2_24", id)["P1856_2_63"]);
            Call("Goods", "Delete", "ID=" + inner);
            Assert.False((bool)Call("Goods", "IsNoExist", "No=" + no));
        }

        [Fact]
        public void Uploaded_Picture_Makes_A_Thumbnail()
        {
            string id = Add("Goods", "No", "P" + DateTime.Now.Ticks, "Name", "Cup");
            int inner = Inner("Goods", id);
            // The thumbnail size is set before the upload so that the thumbnail uses it. A 40 by
            // 30 PNG comes out as a 64 by 48 thumbnail, which is larger than the source.
            Call("InstanceConfig", "SetBasicSettings", null, "GoodsThumbnailWidth", "64", "GoodsThumbnailHeight", "48");
            var bmp = new System.Drawing.Bitmap(40, 30);
            var png = new System.IO.MemoryStream();
            bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            // The PNG bytes are sent as the Picture file with MakeThumbnail=true. The row then
            // holds the picture path ending in cup.png and a thumbnail path under /goods/small/.
            site.Upload(inst, "Goods", "UploadPicture", "Picture", "cup.png", png.ToArray(), "ID=" + inner + "&MakeThumbnail=true");
            var row = Row("Goods", "P1856_2_24", id);
            string thumb = (string)row["P1856_2_43"];
            Assert.EndsWith("cup.png", (string)row["P1856_2_42"]);
            Assert.Contains("/goods/small/", thumb);
            // The stored thumbnail path is site-relative with a leading slash. The slash is
            // trimmed before the path is joined to site.Root, because Path.Combine would otherwise
            // treat it as rooted.
            using (var image = System.Drawing.Image.FromFile(System.IO.Path.Combine(site.Root, thumb.TrimStart('/'))))
                Assert.Equal(new System.Drawing.Size(64, 48), image.Size);
            Call("InstanceConfig", "SetBasicSettings", null, "GoodsThumbnailWidth", "100", "GoodsThumbnailHeight", "90");
            // The default thumbnail upload returns its stored path, which must contain
            // /goods/small/none.png. Only that path is checked, not the single uploaded byte.
            Assert.Contains("/goods/small/none.png", site.Upload(inst, "InstanceConfig", "UploadGoodsDefaultThumbnail", "Thumb", "none.png", new byte[] { 1 }));

            // Pictures are child records tied to the goods by its string ID. After the Delete, no
            // picture row with that goods ID is left.
            string pic = Add("Goods.Pictures", "GoodsID", id, "URL", "/a.png");
            int picInner = Inner("Goods.Pictures", pic);
            Call("Goods.Pictures", "Modify", "ID=" + picInner, "URL", "/b.png");
            Assert.Equal("/b.png", Row("Goods.Pictures", "P1856_29_20", pic)["P1856_29_23"]);
            Call("Goods.Pictures", "Delete", "ID=" + picInner);
            Assert.Empty(Rows("Goods.Pictures", "P1856_29_22={" + id + "}"));
        }

        [Fact]
        public void Moving_A_Category_Moves_Its_Path()
        {
            string a = Add("GoodsCategory", "Name", "A"), b = Add("GoodsCategory", "Name", "B");
            int aInner = Inner("GoodsCategory", a), bInner = Inner("GoodsCategory", b);
            string c = Add("GoodsCategory", "Name", "C", "ParentID", a);
            int cInner = Inner("GoodsCategory", c);
            string d = Add("GoodsCategory", "Name", "D", "ParentID", c);
            // D's path lists 0 and then the inner IDs of its ancestors. With A=5 and C=7, it reads
            // "0.5.7".
            Assert.Equal("0." + aInner + "." + cInner, Row("GoodsCategory", "P1856_6_111", d)["P1856_6_121"]);
            // Move takes the inner IDs of C and B. The asserts that follow show C's path as "0"
            // and D's as "0." plus C's inner ID, so D's path is rebuilt along with C's.
            Call("GoodsCategory", "Move", "From=" + cInner + "&To=" + bInner);
            Assert.Equal("0", Row("GoodsCategory", "P1856_6_111", c)["P1856_6_121"]);
            Assert.Equal("0." + cInner, Row("GoodsCategory", "P1856_6_111", d)["P1856_6_121"]);
            Call("GoodsCategory", "Modify", "ID=" + cInner, "Name", "C2");
            // UnDisplay sets the P1856_6_430 value to false. The later Display, UnRecommend and
            // UnHold undo all three flags before D is deleted.
            foreach (string op in new[] { "UnDisplay", "Recommend", "Hold" }) Call("GoodsCategory", op, "ID=" + cInner);
            var row = Row("GoodsCategory", "P1856_6_111", c);
            Assert.Equal("C2", row["P1856_6_114"]);
            Assert.Equal(false, row["P1856_6_430"]);
            foreach (string op in new[] { "Display", "UnRecommend", "UnHold" }) Call("GoodsCategory", op, "ID=" + cInner);
            Call("GoodsCategory", "Delete", "ID=" + Inner("GoodsCategory", d));
            Assert.Empty(Rows("GoodsCategory", "P1856_6_111={" + d + "}"));
        }

        [Fact]
        public void Type_With_Properties_And_Specs()
        {
            // The modulo keeps the number to at most five digits after the T. Unlike the goods
            // numbers, it can therefore repeat across runs.
            string no = "T" + DateTime.Now.Ticks % 100000;
            string type = Add("Type", "No", no, "Name", "Clothes");
            Assert.True((bool)Call("Type", "IsNoExist", "No=" + no));
            Call("Type", "Modify", "ID=" + Inner("Type", type), "Name", "Shirts");
            // Child records link upward by string ID: properties by TypeID, property options by
            // PropertyID, specs by TypeID and spec options by SpecID.
            string p1 = Add("Type.Property", "TypeID", type, "Name", "Cloth"), p2 = Add("Type.Property", "TypeID", type, "Name", "Fit");
            string o1 = Add("Type.Property.Option", "PropertyID", p1, "Name", "Cotton");
            Add("Type.Property.Option", "PropertyID", p1, "Name", "Silk");
            string spec = Add("Type.Spec", "TypeID", type, "Name", "Size");
            Add("Type.Spec.Option", "SpecID", spec, "Name", "XL", "No", "1");
            var props = Rows("Type.Property", "P1856_7_132={" + type + "}");
            Assert.Equal(2, props.Count);
            Assert.Single(Rows("Type.Spec", "P1856_25_425={" + type + "}"));
            Assert.Equal("XL", Rows("Type.Spec.Option", "P1856_26_393={" + spec + "}").Single()["P1856_26_394"]);
            Assert.Equal(2, Rows("Type.Property.Option", "P1856_8_139={" + p1 + "}").Count);
            // Here the option's inner ID is read from its listed row instead of through
            // GetInnerIDFromGuid. After the delete, one of p1's two options is left.
            Call("Type.Property.Option", "Delete", "ID=" + Rows("Type.Property.Option", "P1856_8_137={" + o1 + "}").Single()["P1856_8_138"]);
            Assert.Single(Rows("Type.Property.Option", "P1856_8_139={" + p1 + "}"));
            Call("Type", "Delete", "ID=" + Inner("Type", type));
            Assert.False((bool)Call("Type", "IsNoExist", "No=" + no));
        }

        [Fact]
        public void Brand_Card_Logistics_Region_Address_Collect_FreightTemplate()
        {
            string brand = Add("Brand", "Name", "Acme", "URL", "http://acme.example/");
            int brandInner = Inner("Brand", brand);
            Call("Brand", "Modify", "ID=" + brandInner, "Name", "Acme2");
            // Three bytes are uploaded as the logo, and only the stored path ending in
            // /brand/logo.png is checked.
            site.Upload(inst, "Brand", "UploadLogo", "Logo", "logo.png", new byte[] { 1, 2, 3 }, "ID=" + brandInner);
            var b = Row("Brand", "P1856_27_460", brand);
            Assert.Equal("Acme2", b["P1856_27_462"]);
            Assert.EndsWith("/brand/logo.png", (string)b["P1856_27_463"]);
            Call("Brand", "Delete", "ID=" + brandInner);

            string goods = Add("Goods", "No", "C" + DateTime.Now.Ticks, "Name", "Game card");
            string card = Add("Card", "GoodsID", goods, "Name", "Card 1", "Content", "SECRET-1");
            Assert.Equal("SECRET-1", Row("Card", "P1856_12_255", card)["P1856_12_259"]);

            string region = Add("Region", "Name", "North");
            Call("Region", "Modify", "ID=" + Inner("Region", region), "Name", "North2");
            Assert.Equal("North2", Row("Region", "P1856_31_220", region)["P1856_31_222"]);

            string user = Guid.NewGuid().ToString();
            // Both addresses ask to be the default for the same user. Afterwards only the second
            // one is default, so adding a new default clears the earlier one.
            string a1 = Add("Address", "Name", "Home", "RegionID", region, "UserID", user, "IsDefault", "true");
            string a2 = Add("Address", "Name", "Work", "UserID", user, "IsDefault", "true");
            Assert.Equal(false, Row("Address", "P1856_34_268", a1)["P1856_34_294"]);
            Assert.Equal(true, Row("Address", "P1856_34_268", a2)["P1856_34_294"]);

            string collect = Add("Collect", "GoodsID", goods, "GoodsName", "Game card", "UserID", user);
            Assert.Equal("Game card", Rows("Collect", "P1856_35_306={" + user + "}").Single()["P1856_35_302"]);

            string freight = Add("FreightTemplate", "Name", "Standard", "Express", "8", "RegionID", region);
            Assert.Equal("Standard", Row("FreightTemplate", "P1856_36_314", freight)["P1856_36_316"]);

            string l1 = Add("Logistics", "Name", "SF"), l2 = Add("Logistics", "Name", "EMS");
            // Move is given the two inner IDs read from the rows. Afterwards EMS's P1856_33_281
            // value is lower than SF's.
            Call("Logistics", "Move", "From=" + Row("Logistics", "P1856_33_278", l2)["P1856_33_279"] + "&To=" + Row("Logistics", "P1856_33_278", l1)["P1856_33_279"]);
            Assert.True(Convert.ToInt32(Row("Logistics", "P1856_33_278", l2)["P1856_33_281"]) < Convert.ToInt32(Row("Logistics", "P1856_33_278", l1)["P1856_33_281"]));

            // Only these four records are deleted, each by its inner ID. Card is the one checked
            // afterwards.
            foreach (var item in new[] { Tuple.Create("Card", card), Tuple.Create("Region", region), Tuple.Create("Address", a1), Tuple.Create("FreightTemplate", freight) })
                Call(item.Item1, "Delete", "ID=" + Inner(item.Item1, item.Item2));
            Assert.Empty(Rows("Card", "P1856_12_255={" + card + "}"));
        }

        [Fact]
        public void SubInstance_And_UserPrice()
        {
            string sub = Add("SubInstance", "Name", "Shop A", "UserID", Guid.NewGuid().ToString(), "UserName", "a");
            int subInner = Inner("SubInstance", sub);
            // Recycle sets the P1856_32_240 value to true. Recover comes before the Delete.
            Call("SubInstance", "Recycle", "ID=" + subInner);
            Assert.Equal(true, Row("SubInstance", "P1856_32_230", sub)["P1856_32_240"]);
            Call("SubInstance", "Recover", "ID=" + subInner);
            Call("SubInstance", "Delete", "ID=" + subInner);

            string goods = Guid.NewGuid().ToString(), role = Guid.NewGuid().ToString();
            // Setting a price twice for the same goods and role leaves one row holding the later
            // price of 8, not two rows.
            Call("UserPrice", "Set", null, "GoodsID", goods, "RoleID", role, "Price", "9.5");
            Call("UserPrice", "Set", null, "GoodsID", goods, "RoleID", role, "Price", "8");
            Assert.Equal(8m, Convert.ToDecimal(Rows("UserPrice", "P1856_28_415={" + goods + "}").Single()["P1856_28_418"]));
        }

        [Fact]
        public void Order_Moves_Through_Its_States()
        {
            string user = Guid.NewGuid().ToString();
            int userInst = site.InstanceOf("CalbeRio.UserModule");
            // Recharging 100 through the user module gives this fresh user the balance that Pay
            // draws on.
            site.Call(userInst, "User.Money", "Add", null, Site.Form("UserID", user, "Title", "Recharge", "Amount", "100"));

            string goods = Add("Goods", "No", "O" + DateTime.Now.Ticks, "Name", "Mug", "Stock", "10");
            string order = Add("Order", "Title", "Mugs", "UserID", user, "UserName", "m", "Sum", "30", "Price", "30");
            int orderInner = Convert.ToInt32(Row("Order", "P1856_13_155", order)["P1856_13_156"]);
            Call("Order", "Modify", "ID=" + orderInner, "ReceiverName", "Li");
            string detail = Add("Order.Detail", "OrderID", order, "GoodsID", goods, "GoodsNo", "x", "Name", "Mug", "Price", "10", "Amount", "3");
            Call("Order", "Accept", "ID=" + orderInner);
            // Accept comes before Pay. After both, the P1856_13_192 value reads 2 and the
            // P1856_13_208 value equals the Sum of 30.
            Call("Order", "Pay", "ID=" + orderInner);
            var row = Row("Order", "P1856_13_155", order);
            Assert.Equal(2, Convert.ToInt32(row["P1856_13_192"]));
            Assert.Equal(30m, Convert.ToDecimal(row["P1856_13_208"]));

            // If paying 30 took it from the 100 recharged, 70 is left, and Pay for this Sum of 80
            // throws lang_user_money_not_enough.
            string second = Add("Order", "Title", "More", "UserID", user, "Sum", "80");
            var refused = Assert.Throws<JobException>(() => Call("Order", "Pay", "ID=" + Row("Order", "P1856_13_155", second)["P1856_13_156"]));
            Assert.Equal("lang_user_money_not_enough", refused.Message);

            // Deliver takes the detail Amount of 3 from the goods Stock of 10, leaving 7. Return
            // later brings it back to 10.
            Call("Order", "Deliver", "ID=" + orderInner);
            Assert.Equal(7, Convert.ToInt32(Row("Goods", "P1856_2_24", goods)["P1856_2_31"]));
            Assert.Equal(2, Convert.ToInt32(Row("Order", "P1856_13_155", order)["P1856_13_193"]));

            // A delivery belongs to the order by string ID. Its detail rows point at both the
            // delivery and the order detail.
            string delivery = Add("Order.Delivery", "OrderID", order, "LogisticsName", "SF", "WaybillNo", "W1");
            int deliveryInner = Inner("Order.Delivery", delivery);
            Add("Order.Delivery.Detail", "OrderDeliveryID", delivery, "OrderDetailID", detail, "Amount", "3");
            Call("Order.Delivery", "Modify", "ID=" + deliveryInner, "WaybillNo", "W2");
            site.Upload(inst, "Order.Delivery", "UploadWaybill", "Waybill", "w.png", new byte[] { 1, 2 }, "ID=" + deliveryInner);
            Assert.EndsWith("/waybill/w.png", (string)Row("Order.Delivery", "P1856_37_324", delivery)["P1856_37_331"]);
            Assert.Single(Rows("Order.Delivery.Detail", "P1856_38_341={" + delivery + "}"));

            Call("Order", "Return", "ID=" + orderInner);
            Assert.Equal(10, Convert.ToInt32(Row("Goods", "P1856_2_24", goods)["P1856_2_31"]));
            // After Return and Refund, the P1856_13_192 and P1856_13_193 values read 4 and 5.
            Call("Order", "Refund", "ID=" + orderInner);
            row = Row("Order", "P1856_13_155", order);
            Assert.Equal(4, Convert.ToInt32(row["P1856_13_192"]));
            Assert.Equal(5, Convert.ToInt32(row["P1856_13_193"]));
            Call("Order", "Finish", "ID=" + orderInner);
            Assert.Equal(1, Convert.ToInt32(Row("Order", "P1856_13_155", order)["P1856_13_194"]));
            // Finish sets the P1856_13_194 value to 1, and Cancel and Archive take it to 3. After
            // that, ConfirmReceive is refused with lang_no_right even for the logged-in admin.
            Call("Order", "Cancel", "ID=" + orderInner);
            Call("Order", "Archive", "ID=" + orderInner);
            Assert.Equal(3, Convert.ToInt32(Row("Order", "P1856_13_155", order)["P1856_13_194"]));
            var receive = Assert.Throws<JobException>(() => Call("Order", "ConfirmReceive", "ID=" + orderInner));
            Assert.Equal("lang_no_right", receive.Message);

            string comment = Add("Comment", "OrderID", order, "GoodsID", goods, "Score", "5", "Content", "Good");
            int commentInner = Convert.ToInt32(Rows("Comment", "P1856_22_376={" + comment + "}").Single()["P1856_22_377"]);
            // Reply stores its text in the comment's P1856_22_232 value.
            Call("Comment", "Reply", "ID=" + commentInner, "Reply", "Thanks");
            Assert.Equal("Thanks", Rows("Comment", "P1856_22_376={" + comment + "}").Single()["P1856_22_232"]);
            Call("Comment", "Delete", "ID=" + commentInner);
            // SetFile addresses the detail by inner ID, while Delete of a detail takes the order
            // and goods string IDs.
            Call("Order.Detail", "SetFile", "ID=" + Row("Order.Detail", "P1856_30_209", detail)["P1856_30_210"], "Auto", "false", "File", "/f.zip");
            Call("Order.Detail", "Delete", "OrderID=" + order + "&GoodsID=" + goods);
            Call("Order", "Delete", "ID=" + orderInner);
            Assert.Empty(Rows("Order", "P1856_13_155={" + order + "}"));
        }

        [Fact]
        public void Card_Is_Taken_On_Deliver_And_Released_On_Return()
        {
            string goods = Add("Goods", "No", "K" + DateTime.Now.Ticks, "Name", "Game card");
            string card = Add("Card", "GoodsID", goods, "Name", "Card", "Content", "K-1");
            string order = Add("Order", "Title", "Card", "UserID", Guid.NewGuid().ToString(), "Sum", "1");
            // With Kind=Card, Deliver stores this detail's ID in the card row. Return resets that
            // value to the empty GUID string.
            string detail = Add("Order.Detail", "OrderID", order, "GoodsID", goods, "GoodsNo", "k", "Name", "Card", "Price", "1", "Amount", "1", "Kind", "Card");
            string id = "ID=" + Row("Order", "P1856_13_155", order)["P1856_13_156"];
            Call("Order", "Deliver", id);
            Assert.Equal(detail, Row("Card", "P1856_12_255", card)["P1856_12_260"]);
            Call("Order", "Return", id);
            Assert.Equal(Guid.Empty.ToString(), Row("Card", "P1856_12_255", card)["P1856_12_260"]);
        }
    }
}
