/*
 * Exercises the User module's objects on the instance that InstanceOf reports for
 * CalbeRio.UserModule. The Call, Rows and Inner helpers send that instance id with every request.
 * Tests add members with AddMember and act as one through MemberLogin, then switch back with
 * Site.Login before jobs that need the administrator. Refused jobs are read as JobException error
 * keys through Refused. Money checks go through Balance, which sums a member's unfrozen records,
 * and order checks read three state columns through Order and States. One test runs a minimal SMTP
 * responder on loopback port 2525 and captures the mails sent while it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>The User module (parts 009/010) on its seeded instance, through calberio.aspx.</summary>
    [Collection("Site")]
    public class UserTests
    {
        private readonly Site _site;
        /// <summary>
        /// Instance id of the user module, looked up once per test instance and passed to every
        /// Call, Rows and Upload here.
        /// </summary>
        private readonly int _u;

        public UserTests(Site site) { _site = site; _site.Login(); _u = site.InstanceOf("CalbeRio.UserModule"); }

        /// <summary>
        /// The query and form strings go to Site.Call unchanged; query carries ids such as "ID=5"
        /// or "From=..&amp;To=..".
        /// </summary>
        private object Call(string obj, string op, string query = null, string form = null) { return _site.Call(_u, obj, op, query, form); }
        /// <summary>
        /// The condition is URL-encoded because it travels inside the query string and contains
        /// spaces, braces, quotes and '='.
        /// </summary>
        private List<Dictionary<string, object>> Rows(string obj, string condition) { return _site.List(_u, obj, "Condition=" + HttpUtility.UrlEncode(condition)); }
        /// <summary>
        /// Convert.ToInt32 accepts whatever numeric type the job returns, unlike the plain int cast
        /// used in SystemTests.
        /// </summary>
        private int Inner(string obj, string id) { return Convert.ToInt32(Call(obj, "GetInnerIDFromGuid", "ID=" + id)); }
        /// <summary>
        /// "m" plus the first 12 hex digits of a fresh GUID gives a 13-character name. It is unique
        /// per call, so reruns against the same database do not collide, and it also serves as a
        /// mobile number and an email user part.
        /// </summary>
        private static string NewName() { return "m" + Guid.NewGuid().ToString("N").Substring(0, 12); }
        /// <summary>
        /// Fails the test if the job does not throw JobException; otherwise returns the error key.
        /// </summary>
        private static string Refused(Action job) { return Assert.Throws<JobException>(job).Message; }

        /// <summary>
        /// Every member gets password secret1 and is added already checked. MemberJobs shows that a
        /// self-registered member is refused login as unchecked.
        /// </summary>
        private string AddMember(string name) { return (string)Call("User", "Add", null, Site.Form("Name", name, "Password", "secret1", "Email", name + "@example.com", "Mobile", name, "IsChecked", "true")); }
        /// <summary>
        /// Logs out first, so the login runs in an anonymous session. The session stays the
        /// member's until the next Login or Logout.
        /// </summary>
        private void MemberLogin(string name, string password) { _site.Logout(); Call("User", "Login", null, Site.Form("Name", name, "Password", password, "Minutes", "30")); }
        /// <summary>
        /// Reads a member by inner id. The cast fails if Get returns null, as it does for a deleted
        /// member.
        /// </summary>
        private Dictionary<string, object> Member(int inner) { return (Dictionary<string, object>)Call("User", "Get", "ID=" + inner); }
        /// <summary>
        /// Sums P1580_4_37 over the member's records whose P1580_4_46 is false. For example, a 100
        /// deposit plus a 30 record added with Frozen true gives 100.
        /// </summary>
        private decimal Balance(string user) { return Rows("User.Money", "P1580_4_35={" + user + "} AND P1580_4_46=false").Sum(r => Convert.ToDecimal(r["P1580_4_37"])); }

        [Fact]
        public void MemberJobs()
        {
            string name = NewName(), id = AddMember(name);
            int inner = Inner("User", id);
            Assert.True((bool)Call("User", "IsNameExist", "Name=" + name));
            Assert.True((bool)Call("User", "IsMobileExist", "Mobile=" + name));
            Assert.False((bool)Call("User", "IsEmailExist", "Email=nobody@example.com"));
            Assert.Equal(name, ((Dictionary<string, object>)Call("User", "Get", "ID=" + id))["P1580_2_8"]);
            // Adding the same name a second time is refused with the name-exists key.
            Assert.Equal("lang_user_name_exist", Refused(() => AddMember(name)));

            Call("User", "Modify", "ID=" + inner, Site.Form("RealName", "Alice", "Sex", "F"));
            // Runs each state job once in this order, so the lock and the recycle are both undone
            // before Check. The three flags then read true, false, false.
            foreach (string op in new[] { "Lock", "UnLock", "Recycle", "Recover", "Check" }) Call("User", op, "ID=" + inner);
            var member = Member(inner);
            Assert.Equal("Alice", member["P1580_2_254"]);
            Assert.Equal(new object[] { true, false, false }, new[] { member["P1580_2_29"], member["P1580_2_30"], member["P1580_2_31"] });

            // ModifyPassword checks OldPassword first; after the change, secret2 is the password
            // used in the rest of the test.
            Assert.Equal("lang_old_password_incorrect", Refused(() => Call("User", "ModifyPassword", "ID=" + inner, Site.Form("OldPassword", "wrong", "NewPassword", "x"))));
            Call("User", "ModifyPassword", "ID=" + inner, Site.Form("OldPassword", "secret1", "NewPassword", "secret2"));
            // With UploadFileNameBySystem the server picks the file name. The result is a
            // JSON-quoted path, so it is trimmed before it is compared with the stored column and
            // resolved under the site root.
            string head = _site.Upload(_u, "User", "UploadHead", "Head", "a.jpg", new byte[] { 1, 2, 3 }, "ID=" + inner + "&UploadFileNameBySystem=true");
            Assert.Equal(head.Trim('"'), Member(inner)["P1580_2_258"]);
            Assert.True(File.Exists(Path.Combine(_site.Root, head.Trim('"').TrimStart('/'))));
            // This job returns null.
            Assert.Null(Call("User", "SendMobileValidation", null, Site.Form("Name", name)));
            // QQ sign-in is an outside service no setting can reach: QQLogin is not called, QQBind stops before it.
            Assert.Equal("lang_no_open_id", Refused(() => Call("User", "QQBind", null, Site.Form("Name", name, "Password", "secret2"))));

            // A member without any privilege is refused even when reading their own record.
            MemberLogin(name, "secret2");
            Assert.Equal("lang_no_right", Refused(() => Member(inner)));
            _site.Logout();
            string other = NewName();
            // Register runs anonymously and leaves the member unchecked, so the login attempt is
            // refused with the unchecked key.
            string registered = (string)Call("User", "Register", null, Site.Form("Name", other, "Password", "secret3"));
            Assert.Equal("_lang_user_un_checked", Refused(() => MemberLogin(other, "secret3")));
            _site.Login();
            // Deletes both members in one call with "|" and then confirms that Get by GUID returns
            // null.
            Call("User", "Delete", "ID=" + inner + "|" + Inner("User", registered));
            Assert.Null(Call("User", "Get", "ID=" + id));
        }

        [Fact]
        public void LockedOrRecycledMembersCannotLogIn()
        {
            string name = NewName();
            int inner = Inner("User", AddMember(name));
            // A locked member is refused with the generic cannot-login key.
            Call("User", "Lock", "ID=" + inner);
            Assert.Equal("lang_user_cant_login", Refused(() => MemberLogin(name, "secret1")));
            _site.Login();
            Call("User", "UnLock", "ID=" + inner);
            Call("User", "Recycle", "ID=" + inner);
            // A recycled member with the right password gets the deleted key, but with a wrong
            // password still gets the generic cannot-login key.
            Assert.Equal("_lang_user_deleted", Refused(() => MemberLogin(name, "secret1")));
            Assert.Equal("lang_user_cant_login", Refused(() => MemberLogin(name, "wrong")));
            _site.Login();
            Call("User", "Recover", "ID=" + inner);
            // Recover restores login; the column checked after it is expected to read 1 after that
            // single successful login.
            MemberLogin(name, "secret1");
            _site.Login();
            Assert.Equal(1, Convert.ToInt32(Member(inner)["P1580_2_28"]));
        }

        [Fact]
        public void RolePrivilegesGiveMembersRights()
        {
            string no = NewName(), name = NewName(), user = AddMember(name);
            // A role carries a No that must be unique. IsNoExist reports it and Rows finds the
            // renamed role by it.
            string role = (string)Call("Role", "Add", null, Site.Form("No", no, "Name", "VIP"));
            int roleInner = Inner("Role", role);
            Call("Role", "Modify", "ID=" + roleInner, Site.Form("Name", "VIP2"));
            Assert.True((bool)Call("Role", "IsNoExist", "No=" + no));
            Assert.Equal("VIP2", Rows("Role", "P1580_3_54='" + no + "'").Single()["P1580_3_55"]);
            Call("User.Role", "Add", null, Site.Form("UserID", user, "RoleID", role));
            // The member's role link exposes the role's No in P1580_5_209.
            Assert.Equal(no, Rows("User.Role", "P1580_5_59={" + user + "}").Single()["P1580_5_209"]);

            // Maps _u to the instance GUID by matching P1810_3_56 in the system-level instance
            // list.
            string instance = (string)_site.List(0, "Instance").Single(r => (int)r["P1810_3_56"] == _u)["P1810_3_55"];
            // The privilege names its role by RoleNo rather than RoleID; ObjectID and OperationID
            // are fresh GUIDs.
            string privilege = (string)Call("Privilege", "Add", null, Site.Form("RoleNo", no, "InstanceID", instance, "Lang", "CHS", "ObjectName", "User", "OperationName", "Get",
                "ObjectID", Guid.NewGuid().ToString(), "OperationID", Guid.NewGuid().ToString()));
            int privilegeInner = Inner("Privilege", privilege);
            Call("Privilege", "Modify", "ID=" + privilegeInner, Site.Form("RoleNo", no));
            // As the member, Get is allowed by the privilege and Lock is not.
            MemberLogin(name, "secret1");
            Assert.Equal(name, ((Dictionary<string, object>)Call("User", "Get", "ID=" + user))["P1580_2_8"]);
            Assert.Equal("lang_no_right", Refused(() => Call("User", "Lock", "ID=1")));

            _site.Login();
            // A role link can be deleted either by its UserID and RoleID pair or by its row id in
            // P1580_5_58; both forms are exercised.
            Call("User.Role", "Delete", "UserID=" + user + "&RoleID=" + role);
            Assert.Empty(Rows("User.Role", "P1580_5_59={" + user + "}"));
            Call("User.Role", "Add", null, Site.Form("UserID", user, "RoleID", role));
            Call("User.Role", "Delete", "ID=" + Rows("User.Role", "P1580_5_59={" + user + "}").Single()["P1580_5_58"]);
            Call("Privilege", "Delete", "ID=" + privilegeInner);
            Call("Role", "Delete", "ID=" + roleInner);
            // Deleting the role and its privilege must leave no privilege row, and the role's No
            // becomes free again.
            Assert.Empty(Rows("Privilege", "P1580_10_96={" + privilege + "}"));
            Assert.False((bool)Call("Role", "IsNoExist", "No=" + no));
        }

        [Fact]
        public void MailsCarryTheValidationKey()
        {
            var mails = new List<string>();
            // Started before the thread so that connections made before the first Accept wait in
            // the queue.
            var listener = new TcpListener(IPAddress.Loopback, 2525);
            listener.Start();
            // Background thread so it cannot keep the test process alive. Any exception, including
            // the one thrown when Stop interrupts AcceptTcpClient, ends it silently.
            new Thread(() =>
            {
                // The SMTP stand-in web.config points at: accepts every command and keeps each message's DATA.
                try
                {
                    // Serves one connection at a time and then waits for the next.
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream()))
                        using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            writer.WriteLine("220 stand-in");
                            // Answers 250 after every command except QUIT. The answer sent after a
                            // DATA block ends is the reply to the whole message.
                            for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT"); writer.WriteLine("250 OK"))
                            {
                                if (!line.StartsWith("DATA")) continue;
                                writer.WriteLine("354 go");
                                var data = new StringBuilder();
                                // Collects the message lines up to the lone "." that ends DATA,
                                // keeping CRLF line ends.
                                for (string l; (l = reader.ReadLine()) != "."; ) data.Append(l + "\r\n");
                                // Locked because this thread adds while the test thread reads the
                                // list.
                                lock (mails) mails.Add(data.ToString());
                            }
                        }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                // Email settings live on instance 0, while the templates below are set on the user
                // instance.
                _site.Call(0, "InstanceConfig", "SetEmailSettings", null, Site.Form("Tool", "dotnet", "Name", "Site", "Address", "site@localhost", "NeedValidation", "false"));
                // Templates use {Name} and {ValidateUrl}; the find-password template is the one
                // whose decoded body is checked.
                Call("InstanceConfig", "SetBasicSettings", null, Site.Form("EmailValidationMailSubject", "Check", "EmailValidationMailContent", "Hi {Name}: {ValidateUrl}",
                    "FindPasswordMailSubject", "Password", "FindPasswordMailContent", "Hello {Name}: {ValidateUrl}", "EmailValidationTimeLimit", "1"));
                string name = NewName();
                int inner = Inner("User", AddMember(name));
                Call("User", "SendEmailValidation", null, Site.Form("Name", name, "ValidateUrl", "http://site/v"));
                Call("User", "SendFindPasswordMail", null, Site.Form("Name", name, "ValidateUrl", "http://site/f"));
                // Counting right after the calls relies on each job returning only once its mail
                // has been received.
                Assert.Equal(2, mails.Count);
                // Takes the text after the first blank line, which ends the headers, removes the
                // line breaks and decodes it as Base64 UTF-8.
                Func<string, string> body = m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Substring(m.IndexOf("\r\n\r\n")).Replace("\r\n", "")));
                Assert.Contains("Subject: Check", mails[0]);
                // The ValidateUrl passed to the job comes back followed by "?Key=" and the key.
                Assert.StartsWith("Hello " + name + ": http://site/f?Key=", body(mails[1]));

                // The key runs to the end of the body and is URL-decoded before use.
                string key = HttpUtility.UrlDecode(Regex.Match(body(mails[1]), "Key=(.*)$").Groups[1].Value);
                // ModifyPassword accepts the mailed key as ValidationString instead of
                // OldPassword.
                Call("User", "ModifyPassword", "ID=" + inner, Site.Form("ValidationString", key, "NewPassword", "secret9"));
                Assert.True((bool)Member(inner)["P1580_2_14"]);
                // Login with the new password must succeed.
                MemberLogin(name, "secret9");
            }
            finally
            {
                // Stopping the listener ends the server thread, and Login restores the
                // administrator session even when an assertion has failed.
                listener.Stop();
                _site.Login();
            }
        }

        [Fact]
        public void MoneyAndOnlineRecharge()
        {
            string name = NewName(), user = AddMember(name);
            string first = (string)Call("User.Money", "Add", null, Site.Form("UserID", user, "Title", "deposit", "Amount", "100"));
            // The money record's inner id is read from its row, found by the GUID that Add
            // returned.
            int inner = Convert.ToInt32(Rows("User.Money", "P1580_4_33={" + first + "}").Single()["P1580_4_34"]);
            Call("User.Money", "Modify", "ID=" + inner, Site.Form("Title", "deposit2", "Memo", "m"));
            Assert.Equal("deposit2", Rows("User.Money", "P1580_4_33={" + first + "}").Single()["P1580_4_36"]);
            // A frozen record of 30 is left out of Balance, which stays 100.
            Call("User.Money", "Add", null, Site.Form("UserID", user, "Title", "held", "Amount", "30", "Frozen", "true"));
            Assert.Equal(100m, Balance(user));

            // ChinaBank: the form goes to the payment service; its notify comes back here and is checked locally.
            string payment = (string)_site.Call(0, "Payment", "Add", null, Site.Form("Type", "ChinaBank", "Name", "CB", "Account", "acc", "Key", "k123", "PartnerID", "m1", "IsOnline", "true"));
            Call("InstanceConfig", "SetBasicSettings", null, Site.Form("RechargeNotifyUrl", "http://127.0.0.1/notify"));
            MemberLogin(name, "secret1");
            // As the member, OnlineRecharge returns an HTML form aimed at the payment gateway. Its
            // hidden v_oid input carries the new order id.
            string form = (string)Call("User.Money", "OnlineRecharge", null, Site.Form("PaymentID", payment, "Amount", "5", "Title", "top up", "ReturnUrl", "http://127.0.0.1/back"));
            Assert.Contains("https://pay3.chinabank.com.cn/PayGate", form);
            string oid = Regex.Match(form, "name=\"v_oid\" value=\"([^\"]+)\"").Groups[1].Value;
            // The notify is sent without any session, as the gateway's callback would be.
            _site.Logout();
            // A bad v_md5str gets "error" and credits nothing.
            Assert.Equal("error", Call("User.Money", "OnlineRechargeNotify", "v_oid=" + oid + "&v_pstatus=20&v_amount=5&v_moneytype=CNY&v_md5str=BAD"));
            // Signature is the uppercase hex MD5 of v_oid, v_pstatus, v_amount, v_moneytype and
            // the payment's Key joined in that order. For example, oid X gives X + "20" + "5" +
            // "CNY" + Key.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(oid + "205CNYk123"))).Replace("-", "");
            Assert.Equal("ok", Call("User.Money", "OnlineRechargeNotify", "v_oid=" + oid + "&v_pstatus=20&v_amount=5&v_moneytype=CNY&v_md5str=" + md5));
            _site.Login();
            // The correct signature credits 5, so the balance goes from 100 to 105, and the record
            // whose P1580_4_33 is the oid is marked TRADE_SUCCESS.
            Assert.Equal(105m, Balance(user));
            Assert.Equal("TRADE_SUCCESS", Rows("User.Money", "P1580_4_33={" + oid + "}").Single()["P1580_4_44"]);
            // Alipay's notify is verified by a call to mapi.alipay.com, an outside service no setting can reach: not called.

            Call("User.Money", "Delete", "ID=" + inner);
            // Deleting the 100 deposit leaves only the 5 recharge, because the frozen 30 is still
            // not counted.
            Assert.Equal(5m, Balance(user));
        }

        /// <summary>
        /// Finds the one order whose GUID column matches; Single throws if it is missing.
        /// </summary>
        private Dictionary<string, object> Order(string id) { return Rows("Order", "P1580_11_108={" + id + "}").Single(); }
        /// <summary>
        /// The three state columns as ints, in the order the assertions below compare them.
        /// </summary>
        private int[] States(string id) { var o = Order(id); return new[] { "P1580_11_124", "P1580_11_125", "P1580_11_127" }.Select(p => Convert.ToInt32(o[p])).ToArray(); }

        [Fact]
        public void OrderStatesAndPayments()
        {
            string user = AddMember(NewName()), product = Guid.NewGuid().ToString();
            Call("User.Money", "Add", null, Site.Form("UserID", user, "Title", "deposit", "Amount", "100"));
            string id = (string)Call("Order", "Add", null, Site.Form("Title", "Hosting", "UserID", user, "Price", "60", "Sum", "60", "TimeUnit", "Month", "TimeAmount", "1"));
            int inner = Inner("Order", id);
            Call("Order", "Modify", "ID=" + inner, Site.Form("UserMemo", "soon"));
            Call("Order.Detail", "Add", null, Site.Form("OrderID", id, "ProductID", product, "ProductNo", "P1", "Name", "Hosting", "Price", "60"));
            // An order detail can be addressed either by OrderID and ProductID or by its own row
            // id; both Modify forms are used.
            Call("Order.Detail", "Modify", "OrderID=" + id + "&ProductID=" + product, Site.Form("Price", "55"));
            var detail = Rows("Order.Detail", "P1580_12_137={" + id + "}").Single();
            Call("Order.Detail", "Modify", "ID=" + detail["P1580_12_136"], Site.Form("Name", "Hosting2"));
            Assert.Equal(55m, Convert.ToDecimal(Rows("Order.Detail", "P1580_12_137={" + id + "}").Single()["P1580_12_141"]));
            Call("Order.Detail", "Delete", "OrderID=" + id + "&ProductID=" + product);
            Assert.Empty(Rows("Order.Detail", "P1580_12_137={" + id + "}"));

            Call("Order", "Accept", "ID=" + inner);
            // An Amount of 500 is more than the 100 balance, so the payment is refused.
            Assert.Equal("lang_user_money_not_enough", Refused(() => Call("Order", "Pay", "ID=" + inner, Site.Form("Amount", "500"))));
            // Without Amount the order's 60 is charged, leaving 40. With unit Month and amount 1,
            // the expiry is one month after PayTime.
            Call("Order", "Pay", "ID=" + inner, Site.Form("PayTime", "2026-01-01 00:00:00"));
            Assert.Equal(new[] { 2, 2, 1 }, States(id));            // paid, delivered (paying in full delivers), in force
            Assert.Equal("2026-02-01 00:00:00", Order(id)["P1580_11_161"]);
            Assert.Equal(40m, Balance(user));

            // Refund returns the 60, bringing the balance back to 100.
            Call("Order", "Refund", "ID=" + inner);
            Assert.Equal(new[] { 4, 2, 0 }, States(id));            // refunded, no longer in force
            Assert.Equal(100m, Balance(user));
            // Return clears the expiry column.
            Call("Order", "Return", "ID=" + inner);
            Assert.Equal(new[] { 4, 5, 0 }, States(id));
            Assert.Null(Order(id)["P1580_11_161"]);
            // Finish sets the expiry one month after StartTime, and Renew moves it one more month.
            Call("Order", "Finish", "ID=" + inner + "&StartTime=2026-03-01");
            Assert.Equal("2026-04-01 00:00:00", Order(id)["P1580_11_161"]);
            Call("Order", "Renew", "ID=" + inner);
            Assert.Equal("2026-05-01 00:00:00", Order(id)["P1580_11_161"]);
            // Across Finish and Renew the 60 is charged once, bringing 100 back down to 40.
            Assert.Equal(40m, Balance(user));
            // Cancel and Archive each change only the third state.
            Call("Order", "Cancel", "ID=" + inner);
            Assert.Equal(2, States(id)[2]);
            Call("Order", "Archive", "ID=" + inner);
            Assert.Equal(3, States(id)[2]);
            Call("Order", "Delete", "ID=" + inner);
            Assert.Empty(Rows("Order", "P1580_11_108={" + id + "}"));
        }

        [Fact]
        public void AgentEarnsThePriceOverItsAgentPrice()
        {
            string agent = AddMember(NewName()), user = AddMember(NewName());
            Call("User.Money", "Add", null, Site.Form("UserID", user, "Title", "deposit", "Amount", "100"));
            // The agent's price is 45 and the customer pays 60.
            string id = (string)Call("Order", "Add", null, Site.Form("Title", "Hosting", "UserID", user, "AgentID", agent, "AgentPrice", "45", "Price", "60", "Sum", "60", "TimeUnit", "Day", "TimeAmount", "3"));
            int inner = Inner("Order", id);
            Call("Order", "Pay", "ID=" + inner);
            // The customer is charged 60 (100 to 40), and the agent is credited the difference, 60
            // minus 45 = 15.
            Assert.Equal(new[] { 40m, 15m }, new[] { Balance(user), Balance(agent) });
            Call("Order", "Refund", "ID=" + inner);
            // Refund reverses both movements: the customer is back at 100 and the agent at 0.
            Assert.Equal(new[] { 100m, 0m }, new[] { Balance(user), Balance(agent) });
        }

        [Fact]
        public void CatalogueObjects()
        {
            string gold = (string)Call("AgentLevel", "Add", null, Site.Form("Name", "Gold", "Description", "g"));
            string silver = (string)Call("AgentLevel", "Add", null, Site.Form("Name", "Silver"));
            Call("AgentLevel", "Modify", "ID=" + Inner("AgentLevel", silver), Site.Form("Name", "Silver2"));
            Assert.Equal("Silver2", Rows("AgentLevel", "P1580_6_16={" + silver + "}").Single()["P1580_6_18"]);

            // The product's No is reused below as the combo's No; IsNoExist is checked separately
            // on each object.
            string no = NewName(), product = (string)Call("Product", "Add", null, Site.Form("No", no, "Name", "Hosting", "Price", "100", "TimeUnit", "Month"));
            int productInner = Inner("Product", product);
            Assert.True((bool)Call("Product", "IsNoExist", "No=" + no));
            foreach (string op in new[] { "Recycle", "Recover" }) Call("Product", op, "ID=" + productInner);
            Call("Product", "Modify", "ID=" + productInner, Site.Form("Price", "120"));
            // The upload result is JSON-quoted, hence the leading quote before "/data/".
            Assert.StartsWith("\"/data/", _site.Upload(_u, "Product", "UploadFile", "File", "p.txt", new byte[] { 1 }, "ID=" + productInner));
            Call("Product.AgentPrice", "Add", null, Site.Form("ProductID", product, "LevelID", gold, "Price", "80"));
            Call("Product.AgentPrice", "Add", null, Site.Form("ProductID", product, "LevelID", silver, "Price", "90"));
            Call("Product.AgentPrice", "Modify", "ProductID=" + product + "&LevelID=" + gold, Site.Form("Price", "75"));
            // Reads the agent price for one product and level pair; Modify and Delete address
            // these rows by the same pair.
            Func<string, decimal> price = level => Convert.ToDecimal(Rows("Product.AgentPrice", "P1580_14_93={" + product + "} AND P1580_14_94={" + level + "}").Single()["P1580_14_95"]);
            Assert.Equal(new[] { 75m, 90m }, new[] { price(gold), price(silver) });
            Call("Product.AgentPrice", "Delete", "ProductID=" + product + "&LevelID=" + silver);

            string app = (string)Call("App", "Add", null, Site.Form("Name", "App", "Url", "http://app"));
            int appInner = Inner("App", app);
            foreach (string op in new[] { "Check", "UnCheck", "Recycle", "Recover" }) Call("App", op, "ID=" + appInner);
            Call("App", "Modify", "ID=" + appInner, Site.Form("Name", "App2"));
            // With UploadFileNameBySystem the stored logo column must equal the trimmed path
            // returned.
            string logo = _site.Upload(_u, "App", "UploadLogo", "Logo", "l.jpg", new byte[] { 1 }, "ID=" + appInner + "&UploadFileNameBySystem=true");
            Assert.Equal(logo.Trim('"'), Rows("App", "P1580_8_61={" + app + "}").Single()["P1580_8_221"]);

            string combo = (string)Call("Combo", "Add", null, Site.Form("No", no, "Name", "Pack", "AppID", app, "Price", "150", "TimeUnit", "Year"));
            int comboInner = Inner("Combo", combo);
            Assert.True((bool)Call("Combo", "IsNoExist", "No=" + no));
            foreach (string op in new[] { "Recycle", "Recover" }) Call("Combo", op, "ID=" + comboInner);
            Call("Combo", "Modify", "ID=" + comboInner, Site.Form("Price", "140"));
            // Combo agent prices and combo products are also addressed by pairs of GUIDs rather
            // than row ids.
            Call("Combo.AgentPrice", "Add", null, Site.Form("ComboID", combo, "LevelID", gold, "Price", "95"));
            Call("Combo.AgentPrice", "Modify", "ComboID=" + combo + "&LevelID=" + gold, Site.Form("Price", "99"));
            Assert.Equal(99m, Convert.ToDecimal(Rows("Combo.AgentPrice", "P1580_16_178={" + combo + "}").Single()["P1580_16_180"]));
            Call("Combo.AgentPrice", "Delete", "ComboID=" + combo + "&LevelID=" + gold);
            Call("Combo.Product", "Add", null, Site.Form("ComboID", combo, "ProductID", product, "Price", "60", "Amount", "2", "IsRequired", "true"));
            // The combo's product row exposes the product's No in P1580_17_200.
            Assert.Equal(no, Rows("Combo.Product", "P1580_17_183={" + combo + "}").Single()["P1580_17_200"]);
            Call("Combo.Product", "Delete", "ComboID=" + combo + "&ProductID=" + product);
            Assert.Empty(Rows("Combo.Product", "P1580_17_183={" + combo + "}"));

            // The sub-user row is found through GetInnerIDFromGuid and deleted, so none remain for
            // the member.
            string user = AddMember(NewName()), sub = (string)Call("SubUser", "Add", null, Site.Form("UserID", user, "SubUserName", "helper", "SubUserID", Guid.NewGuid().ToString()));
            Call("SubUser", "Delete", "ID=" + Inner("SubUser", sub));
            Assert.Empty(Rows("SubUser", "P1580_20_234={" + user + "}"));

            string country = (string)Call("Region", "Add", null, Site.Form("Name", "China"));
            string a = (string)Call("Region", "Add", null, Site.Form("Name", "Beijing", "ParentID", country));
            string b = (string)Call("Region", "Add", null, Site.Form("Name", "Shanghai", "ParentID", country));
            // Moves Shanghai onto Beijing's position, using the row ids read from P1580_21_248.
            Call("Region", "Move", "From=" + Rows("Region", "P1580_21_247={" + b + "}").Single()["P1580_21_248"] + "&To=" + Rows("Region", "P1580_21_247={" + a + "}").Single()["P1580_21_248"]);
            // Children of the country are sorted by P1580_21_251 and must come out as Shanghai,
            // then Beijing.
            var children = Rows("Region", "P1580_21_249={" + country + "}").OrderBy(r => Convert.ToInt32(r["P1580_21_251"])).Select(r => r["P1580_21_250"]);
            Assert.Equal(new object[] { "Shanghai", "Beijing" }, children);

            Call("Region", "Delete", "ID=" + Rows("Region", "P1580_21_247={" + country + "}").Single()["P1580_21_248"]);
            // Deletes the combo before its app and product, then the product and the gold level;
            // the silver level is left in place.
            foreach (var pair in new[] { Tuple.Create("Combo", combo), Tuple.Create("App", app), Tuple.Create("Product", product), Tuple.Create("AgentLevel", gold) })
                Call(pair.Item1, "Delete", "ID=" + Inner(pair.Item1, pair.Item2));
            Assert.Empty(Rows("Product", "P1580_7_75={" + product + "}"));
        }
    }
}
