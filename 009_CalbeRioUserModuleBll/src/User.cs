/*
 * Manages user accounts. ExecuteService maps the Operation query value and the posted fields onto
 * account changes, flag setters, existence checks, password and QQ login, email validation,
 * password recovery and head-image upload. Add and Modify normalize the field dictionary, keep
 * name, mobile and email unique, and replace passwords with their EncryptPassword hash. Each
 * successful login goes through WriteLogin, which gathers roles, sub-users and products for
 * Manager.Login. EncryptValidation tokens are stored on the user and mailed as a link, and
 * ValidateEmail checks them later; ModifyPassword also relies on ValidateEmail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using CalbeRio;
using CalbeRio.SystemModule;
using CalbeRio.UserModule.Dal;
using CalbeRio.UserModule.Order;
using CalbeRio.UserModule.User;

namespace CalbeRio.UserModule.Bll
{
	public partial class User : DbObjectBase, IUser
	{
		/// <summary>
		/// Typed view of DalBase. The cast throws if the base holds another data object type.
		/// </summary>
		private CalbeRio.UserModule.Dal.IUser Dal
		{
			get
			{
				return (CalbeRio.UserModule.Dal.IUser)this.DalBase;
			}
		}

		/// <summary>
		/// Explicit IObject implementation that only forwards to base.Manager.
		/// </summary>
		IManager IObject.Manager
		{
			get
			{
				return base.Manager;
			}
			set
			{
				base.Manager = value;
			}
		}

		public User(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
		{
		}

		/// <summary>
		/// Operations that return data set result, and the rest return null. Add, Register and
		/// Modify take their values from the form, while IDs, lookups and Get read the query
		/// string.
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add" || operation == "Register")
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				string value = null;
				if ((value = context.Request.Form["ID"]) != null)
				{
					dictionary["P1580_2_5"] = value;
				}
				if ((value = context.Request.Form["Name"]) != null)
				{
					dictionary["P1580_2_8"] = value;
				}
				if ((value = context.Request.Form["Password"]) != null)
				{
					dictionary["P1580_2_9"] = value;
				}
				if ((value = context.Request.Form["Mobile"]) != null)
				{
					dictionary["P1580_2_10"] = value;
				}
				if ((value = context.Request.Form["Email"]) != null)
				{
					dictionary["P1580_2_13"] = value;
				}
				if ((value = context.Request.Form["RealName"]) != null)
				{
					// The RealName and Profile keys take the current Lang as a suffix. For
					// example, with Lang "en" RealName is stored under P1580_2_254en.
					dictionary["P1580_2_254" + base.Lang] = value;
				}
				if ((value = context.Request.Form["Sex"]) != null)
				{
					dictionary["P1580_2_255"] = value;
				}
				if ((value = context.Request.Form["Birthday"]) != null)
				{
					dictionary["P1580_2_256"] = value;
				}
				if ((value = context.Request.Form["QQ"]) != null)
				{
					dictionary["P1580_2_257"] = value;
				}
				if ((value = context.Request.Form["Head"]) != null)
				{
					dictionary["P1580_2_258"] = value;
				}
				if ((value = context.Request.Form["Residence"]) != null)
				{
					dictionary["P1580_2_259"] = value;
				}
				if ((value = context.Request.Form["Origin"]) != null)
				{
					dictionary["P1580_2_260"] = value;
				}
				if ((value = context.Request.Form["QQOpenID"]) != null)
				{
					dictionary["P1580_2_244"] = value;
				}
				if ((value = context.Request.Form["AgentLevelID"]) != null)
				{
					dictionary["P1580_2_21"] = value;
				}
				if ((value = context.Request.Form["AgentID"]) != null)
				{
					dictionary["P1580_2_207"] = value;
				}
				if ((value = context.Request.Form["Profile"]) != null)
				{
					dictionary["P1580_2_22" + base.Lang] = value;
				}
				if ((value = context.Request.Form["CreatorID"]) != null)
				{
					dictionary["P1580_2_23"] = value;
				}
				if ((value = context.Request.Form["Creator"]) != null)
				{
					dictionary["P1580_2_24"] = value;
				}
				if ((value = context.Request.Form["CreateTime"]) != null)
				{
					dictionary["P1580_2_25"] = value;
				}
				if ((value = context.Request.Form["IsChecked"]) != null)
				{
					// IsChecked is read only for Add and Register. For an existing user, Check
					// sets the same field.
					dictionary["P1580_2_29"] = value;
				}
				// Add returns at once. Register additionally needs the posted CheckCode.
				if (operation == "Add")
				{
					result = this.Add(dictionary);
					return result;
				}
				string checkCode = context.Request.Form["CheckCode"];
				result = this.Register(dictionary, checkCode);
			}
			else if (operation == "Modify")
			{
				// The inner ID comes from the query, and a missing ID converts to 0.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
				string value = null;
				if ((value = context.Request.Form["ID"]) != null)
				{
					dictionary2["P1580_2_5"] = value;
				}
				if ((value = context.Request.Form["Name"]) != null)
				{
					dictionary2["P1580_2_8"] = value;
				}
				if ((value = context.Request.Form["Password"]) != null)
				{
					dictionary2["P1580_2_9"] = value;
				}
				if ((value = context.Request.Form["Mobile"]) != null)
				{
					dictionary2["P1580_2_10"] = value;
				}
				if ((value = context.Request.Form["Email"]) != null)
				{
					dictionary2["P1580_2_13"] = value;
				}
				if ((value = context.Request.Form["RealName"]) != null)
				{
					dictionary2["P1580_2_254" + base.Lang] = value;
				}
				if ((value = context.Request.Form["Sex"]) != null)
				{
					dictionary2["P1580_2_255"] = value;
				}
				if ((value = context.Request.Form["Birthday"]) != null)
				{
					dictionary2["P1580_2_256"] = value;
				}
				if ((value = context.Request.Form["QQ"]) != null)
				{
					dictionary2["P1580_2_257"] = value;
				}
				if ((value = context.Request.Form["Head"]) != null)
				{
					dictionary2["P1580_2_258"] = value;
				}
				if ((value = context.Request.Form["Residence"]) != null)
				{
					dictionary2["P1580_2_259"] = value;
				}
				if ((value = context.Request.Form["Origin"]) != null)
				{
					dictionary2["P1580_2_260"] = value;
				}
				if ((value = context.Request.Form["QQOpenID"]) != null)
				{
					dictionary2["P1580_2_244"] = value;
				}
				if ((value = context.Request.Form["AgentLevelID"]) != null)
				{
					dictionary2["P1580_2_21"] = value;
				}
				if ((value = context.Request.Form["AgentID"]) != null)
				{
					dictionary2["P1580_2_207"] = value;
				}
				if ((value = context.Request.Form["Profile"]) != null)
				{
					dictionary2["P1580_2_22" + base.Lang] = value;
				}
				if ((value = context.Request.Form["CreatorID"]) != null)
				{
					dictionary2["P1580_2_23"] = value;
				}
				if ((value = context.Request.Form["Creator"]) != null)
				{
					dictionary2["P1580_2_24"] = value;
				}
				if ((value = context.Request.Form["CreateTime"]) != null)
				{
					dictionary2["P1580_2_25"] = value;
				}
				this.Modify(id, dictionary2);
			}
			else if (operation == "Delete")
			{
				// ID is a '|'-separated list of inner IDs, and empty pieces are skipped; a missing
				// ID makes Split throw on null. Lock, UnLock, Recycle, Recover and Check below
				// follow the same pattern.
				string[] array = context.Request.QueryString["ID"].Split(new char[]
				{
					'|'
				});
				for (int i = 0; i < array.Length; i++)
				{
					if (!string.IsNullOrEmpty(array[i]))
					{
						this.Delete(Convert.ToInt32(array[i]));
					}
				}
			}
			else if (operation == "Lock")
			{
				string[] array2 = context.Request.QueryString["ID"].Split(new char[]
				{
					'|'
				});
				for (int j = 0; j < array2.Length; j++)
				{
					if (!string.IsNullOrEmpty(array2[j]))
					{
						this.Lock(Convert.ToInt32(array2[j]));
					}
				}
			}
			else if (operation == "UnLock")
			{
				string[] array3 = context.Request.QueryString["ID"].Split(new char[]
				{
					'|'
				});
				for (int k = 0; k < array3.Length; k++)
				{
					if (!string.IsNullOrEmpty(array3[k]))
					{
						this.UnLock(Convert.ToInt32(array3[k]));
					}
				}
			}
			else if (operation == "Recycle")
			{
				string[] array4 = context.Request.QueryString["ID"].Split(new char[]
				{
					'|'
				});
				for (int l = 0; l < array4.Length; l++)
				{
					if (!string.IsNullOrEmpty(array4[l]))
					{
						this.Recycle(Convert.ToInt32(array4[l]));
					}
				}
			}
			else if (operation == "Recover")
			{
				string[] array5 = context.Request.QueryString["ID"].Split(new char[]
				{
					'|'
				});
				for (int m = 0; m < array5.Length; m++)
				{
					if (!string.IsNullOrEmpty(array5[m]))
					{
						this.Recover(Convert.ToInt32(array5[m]));
					}
				}
			}
			else if (operation == "Check")
			{
				string[] array6 = context.Request.QueryString["ID"].Split(new char[]
				{
					'|'
				});
				for (int n = 0; n < array6.Length; n++)
				{
					if (!string.IsNullOrEmpty(array6[n]))
					{
						this.Check(Convert.ToInt32(array6[n]));
					}
				}
			}
			else if (operation == "IsNameExist")
			{
				// Lookup values come from the query string and are matched exactly.
				string name = context.Request.QueryString["Name"];
				result = this.IsNameExist(name);
			}
			else if (operation == "IsMobileExist")
			{
				string mobile = context.Request.QueryString["Mobile"];
				result = this.IsMobileExist(mobile);
			}
			else if (operation == "IsEmailExist")
			{
				string email = context.Request.QueryString["Email"];
				result = this.IsEmailExist(email);
			}
			else if (operation == "Login")
			{
				string name2 = context.Request.Form["Name"];
				string password = context.Request.Form["Password"];
				// A missing Minutes converts to 0. The value reaches Manager.Login through
				// WriteLogin.
				int minutes = Convert.ToInt32(context.Request.Form["Minutes"]);
				string checkCode2 = context.Request.Form["CheckCode"];
				this.Login(name2, password, minutes, checkCode2);
			}
			else if (operation == "QQLogin")
			{
				string authorizationCode = context.Request.Form["AuthorizationCode"];
				// A result of 0 means an existing user was logged in. A result of 1 means no user
				// holds this QQ open ID yet, which leaves it in Session for Register or QQBind.
				result = this.QQLogin(authorizationCode);
			}
			else if (operation == "QQBind")
			{
				string name3 = context.Request.Form["Name"];
				string text = context.Request.Form["Password"];
				this.QQBind(name3, text);
			}
			else if (operation == "SendMobileValidation")
			{
				string name4 = context.Request.Form["Name"];
				this.SendMobileValidation(name4);
			}
			else if (operation == "SendEmailValidation")
			{
				string name5 = context.Request.Form["Name"];
				string validateUrl = context.Request.Form["ValidateUrl"];
				this.SendEmailValidation(name5, validateUrl);
			}
			else if (operation == "SendFindPasswordMail")
			{
				string name6 = context.Request.Form["Name"];
				string validateUrl2 = context.Request.Form["ValidateUrl"];
				this.SendFindPasswordMail(name6, validateUrl2);
			}
			else if (operation == "GetInnerIDFromGuid")
			{
				// ID must be Guid text.
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				result = this.GetInnerIDFromGuid(guid);
			}
			else if (operation == "Get")
			{
				object key = null;
				// An all-digit ID such as "42" is used as the inner int ID. Anything else must be
				// Guid text.
				if (Regex.IsMatch(context.Request.QueryString["ID"], "^\\d+$"))
				{
					key = Convert.ToInt32(context.Request.QueryString["ID"]);
				}
				else
				{
					key = new Guid(context.Request.QueryString["ID"]);
				}
				result = this.Get(key);
			}
			else
			{
				// ModifyPassword is the last recognized operation; any other value throws.
				if (!(operation == "ModifyPassword"))
				{
					throw new Exception("lang_header_param");
				}
				int id2 = Convert.ToInt32(context.Request.QueryString["ID"]);
				this.ModifyPassword(id2, context.Request.Form["OldPassword"], context.Request.Form["ValidationString"], context.Request.Form["NewPassword"]);
			}
			return result;
		}

		/// <summary>
		/// Accepts only Operation UploadHead and forwards the upload callback unchanged, so
		/// UploadHead chooses the file path.
		/// </summary>
		public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
		{
			string operation = HttpContext.Current.Request.QueryString["Operation"];
			if (operation != "UploadHead")
			{
				throw new Exception("lang_header_param");
			}
			this.UploadHead(fieldName, ref uploadFile, isLast);
		}

		public int GetInnerIDFromGuid(Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
		}

		public Guid GetGuidFromInnerID(object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// A Guid is checked as given; an inner ID is first mapped to its Guid.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("Get", (id is Guid) ? ((Guid)id) : this.Dal.GetGuidFromInnerID(id));
			}
			return this.Dal.Get(id);
		}

		/// <summary>
		/// Validation runs in a fixed order before any value changes: rights, name present,
		/// password present, name unique, then mobile and email unique when not blank. Each failure
		/// throws an Exception with a lang_ message and InstanceID in Data.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("Add", Guid.Empty);
			}
			if (!item.ContainsKey("P1580_2_8"))
			{
				Exception ex = new Exception("lang_user_name_empty");
				ex.Data.Add("InstanceID", base.InstanceID);
				throw ex;
			}
			if (!item.ContainsKey("P1580_2_9"))
			{
				Exception ex2 = new Exception("lang_user_password_empty");
				ex2.Data.Add("InstanceID", base.InstanceID);
				throw ex2;
			}
			// IsNameExist and the other existence checks set this object's CheckRight to false,
			// and it remains false after Add returns.
			if (this.IsNameExist(item["P1580_2_8"].ToString()))
			{
				Exception ex3 = new Exception("lang_user_name_exist");
				ex3.Data.Add("InstanceID", base.InstanceID);
				throw ex3;
			}
			if (item.ContainsKey("P1580_2_10") && !(item["P1580_2_10"].ToString() == "") && this.IsMobileExist(item["P1580_2_10"].ToString()))
			{
				Exception ex4 = new Exception("lang_user_mobile_exist");
				ex4.Data.Add("InstanceID", base.InstanceID);
				throw ex4;
			}
			if (item.ContainsKey("P1580_2_13") && !(item["P1580_2_13"].ToString() == "") && this.IsEmailExist(item["P1580_2_13"].ToString()))
			{
				Exception ex5 = new Exception("lang_user_email_exist");
				ex5.Data.Add("InstanceID", base.InstanceID);
				throw ex5;
			}
			// A missing or blank P1580_2_5 gets a new Guid, which Add returns. Other text must
			// parse as a Guid.
			if (!item.ContainsKey("P1580_2_5") || item["P1580_2_5"].ToString() == string.Empty)
			{
				item["P1580_2_5"] = Guid.NewGuid();
			}
			else if (!(item["P1580_2_5"] is Guid))
			{
				item["P1580_2_5"] = new Guid(item["P1580_2_5"].ToString());
			}
			// The plain password is replaced by its EncryptPassword hash, the same form that Login
			// and ModifyPassword compare against.
			string pass = Convert.ToString(item["P1580_2_9"]);
			item["P1580_2_9"] = this.EncryptPassword(pass);
			// Blank optional text fields are stored as DBNull.
			if (item.ContainsKey("P1580_2_10") && string.IsNullOrEmpty(item["P1580_2_10"].ToString()))
			{
				item["P1580_2_10"] = DBNull.Value;
			}
			if (item.ContainsKey("P1580_2_13") && string.IsNullOrEmpty(item["P1580_2_13"].ToString()))
			{
				item["P1580_2_13"] = DBNull.Value;
			}
			if (item.ContainsKey("P1580_2_255") && string.IsNullOrEmpty(item["P1580_2_255"].ToString()))
			{
				item["P1580_2_255"] = DBNull.Value;
			}
			if (item.ContainsKey("P1580_2_256") && string.IsNullOrEmpty(item["P1580_2_256"].ToString()))
			{
				item["P1580_2_256"] = DBNull.Value;
			}
			if (item.ContainsKey("P1580_2_257") && string.IsNullOrEmpty(item["P1580_2_257"].ToString()))
			{
				item["P1580_2_257"] = DBNull.Value;
			}
			if (item.ContainsKey("P1580_2_258") && string.IsNullOrEmpty(item["P1580_2_258"].ToString()))
			{
				item["P1580_2_258"] = DBNull.Value;
			}
			// P1580_2_259, P1580_2_260, P1580_2_21 and P1580_2_207 become DBNull when blank or
			// equal to Guid.Empty's text. Otherwise they must parse as Guids.
			if (item.ContainsKey("P1580_2_259"))
			{
				string text = item["P1580_2_259"].ToString();
				if (text == string.Empty || text == Guid.Empty.ToString())
				{
					item["P1580_2_259"] = DBNull.Value;
				}
				else
				{
					item["P1580_2_259"] = new Guid(text);
				}
			}
			if (item.ContainsKey("P1580_2_260"))
			{
				string text2 = item["P1580_2_260"].ToString();
				if (text2 == string.Empty || text2 == Guid.Empty.ToString())
				{
					item["P1580_2_260"] = DBNull.Value;
				}
				else
				{
					item["P1580_2_260"] = new Guid(text2);
				}
			}
			if (item.ContainsKey("P1580_2_21"))
			{
				string text3 = item["P1580_2_21"].ToString();
				if (text3 == string.Empty || text3 == Guid.Empty.ToString())
				{
					item["P1580_2_21"] = DBNull.Value;
				}
				else
				{
					item["P1580_2_21"] = new Guid(text3);
				}
			}
			if (item.ContainsKey("P1580_2_207"))
			{
				string text4 = item["P1580_2_207"].ToString();
				if (text4 == string.Empty || text4 == Guid.Empty.ToString())
				{
					item["P1580_2_207"] = DBNull.Value;
				}
				else
				{
					item["P1580_2_207"] = new Guid(text4);
				}
			}
			if (item.ContainsKey("P1580_2_22" + base.Lang) && string.IsNullOrEmpty(item["P1580_2_22" + base.Lang].ToString()))
			{
				item["P1580_2_22" + base.Lang] = DBNull.Value;
			}
			// A non-blank creator ID that is not yet a Guid is parsed. In every other case,
			// including a value that is already a Guid, a logged-in Manager.User overwrites
			// P1580_2_23 and P1580_2_24.
			if (item.ContainsKey("P1580_2_23") && !(item["P1580_2_23"] is Guid) && !string.IsNullOrEmpty(Convert.ToString(item["P1580_2_23"])))
			{
				item["P1580_2_23"] = new Guid(item["P1580_2_23"].ToString());
			}
			else
			{
				Dictionary<string, string> user = base.Manager.User;
				if (user != null)
				{
					item["P1580_2_24"] = user["Name"];
					item["P1580_2_23"] = new Guid(user["ID"]);
				}
			}
			// A given P1580_2_25 is converted with Convert.ToDateTime. If it is absent, the
			// current local time is used.
			if (item.ContainsKey("P1580_2_25"))
			{
				item["P1580_2_25"] = Convert.ToDateTime(item["P1580_2_25"]);
			}
			else
			{
				item["P1580_2_25"] = DateTime.Now;
			}
			this.Dal.Add(item);
			return (Guid)item["P1580_2_5"];
		}

		/// <summary>
		/// Only the keys present in changes are touched. Name, mobile and email must stay unique:
		/// the first row with that value is fetched, and the change fails only if that row has a
		/// different inner ID in P1580_2_6. Saving a user's own value again therefore passes.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (base.CheckRight)
			{
				Guid guidFromInnerID = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Modify", guidFromInnerID);
			}
			if (changes.ContainsKey("P1580_2_8"))
			{
				if (string.IsNullOrEmpty(changes["P1580_2_8"].ToString()))
				{
					Exception ex = new Exception("lang_user_name_empty");
					ex.Data.Add("InstanceID", base.InstanceID);
					throw ex;
				}
				// Single quotes are doubled inside the condition text, so a'b is written as a''b.
				DataTable dataTable = this.Dal.List(1, 1, "P1580_2_8='" + changes["P1580_2_8"].ToString().Replace("'", "''") + "'", null);
				if (dataTable.Rows.Count > 0 && (int)dataTable.Rows[0]["P1580_2_6"] != id)
				{
					Exception ex2 = new Exception("lang_user_name_exist");
					ex2.Data.Add("InstanceID", base.InstanceID);
					throw ex2;
				}
			}
			if (changes.ContainsKey("P1580_2_9"))
			{
				string pass = Convert.ToString(changes["P1580_2_9"]);
				changes["P1580_2_9"] = this.EncryptPassword(pass);
			}
			if (changes.ContainsKey("P1580_2_10"))
			{
				if (string.IsNullOrEmpty(changes["P1580_2_10"].ToString()))
				{
					changes["P1580_2_10"] = DBNull.Value;
				}
				else
				{
					DataTable dataTable = this.Dal.List(1, 1, "P1580_2_10='" + changes["P1580_2_10"].ToString().Replace("'", "''") + "'", null);
					if (dataTable.Rows.Count > 0 && (int)dataTable.Rows[0]["P1580_2_6"] != id)
					{
						Exception ex3 = new Exception("lang_user_mobile_exist");
						ex3.Data.Add("InstanceID", base.InstanceID);
						throw ex3;
					}
				}
				// Supplying a mobile value, even the same number, sets P1580_2_11 to false.
				changes["P1580_2_11"] = false;
			}
			if (changes.ContainsKey("P1580_2_13"))
			{
				if (string.IsNullOrEmpty(changes["P1580_2_13"].ToString()))
				{
					changes["P1580_2_13"] = DBNull.Value;
				}
				else
				{
					DataTable dataTable = this.Dal.List(1, 1, "P1580_2_13='" + changes["P1580_2_13"].ToString().Replace("'", "''") + "'", null);
					if (dataTable.Rows.Count > 0 && (int)dataTable.Rows[0]["P1580_2_6"] != id)
					{
						Exception ex4 = new Exception("lang_user_email_exist");
						ex4.Data.Add("InstanceID", base.InstanceID);
						throw ex4;
					}
				}
				// Supplying an email value sets P1580_2_14 to false. ValidateEmail sets it back to
				// true.
				changes["P1580_2_14"] = false;
			}
			if (changes.ContainsKey("P1580_2_255") && string.IsNullOrEmpty(changes["P1580_2_255"].ToString()))
			{
				changes["P1580_2_255"] = DBNull.Value;
			}
			if (changes.ContainsKey("P1580_2_256") && string.IsNullOrEmpty(changes["P1580_2_256"].ToString()))
			{
				changes["P1580_2_256"] = DBNull.Value;
			}
			if (changes.ContainsKey("P1580_2_257") && string.IsNullOrEmpty(changes["P1580_2_257"].ToString()))
			{
				changes["P1580_2_257"] = DBNull.Value;
			}
			if (changes.ContainsKey("P1580_2_258") && string.IsNullOrEmpty(changes["P1580_2_258"].ToString()))
			{
				changes["P1580_2_258"] = DBNull.Value;
			}
			if (changes.ContainsKey("P1580_2_259"))
			{
				string text = changes["P1580_2_259"].ToString();
				if (text == string.Empty || text == Guid.Empty.ToString())
				{
					changes["P1580_2_259"] = DBNull.Value;
				}
				else
				{
					changes["P1580_2_259"] = new Guid(text);
				}
			}
			if (changes.ContainsKey("P1580_2_260"))
			{
				string text2 = changes["P1580_2_260"].ToString();
				if (text2 == string.Empty || text2 == Guid.Empty.ToString())
				{
					changes["P1580_2_260"] = DBNull.Value;
				}
				else
				{
					changes["P1580_2_260"] = new Guid(text2);
				}
			}
			if (changes.ContainsKey("P1580_2_21"))
			{
				string text3 = changes["P1580_2_21"].ToString();
				if (text3 == string.Empty || text3 == Guid.Empty.ToString())
				{
					changes["P1580_2_21"] = DBNull.Value;
				}
				else
				{
					changes["P1580_2_21"] = new Guid(text3);
				}
			}
			if (changes.ContainsKey("P1580_2_22" + base.Lang) && string.IsNullOrEmpty(changes["P1580_2_22" + base.Lang].ToString()))
			{
				changes["P1580_2_22" + base.Lang] = DBNull.Value;
			}
			this.Dal.Modify(id, changes);
		}

		/// <summary>
		/// Needs either the old password or an email validation string. With the old password, the
		/// stored hash for id must match. Otherwise ValidateEmail must accept the string, and the
		/// user found by that string replaces id. The data object's rights check is off for the
		/// whole call.
		/// </summary>
		public void ModifyPassword(int id, string oldPassword, string validationString, string newPassword)
		{
			this.Dal.CheckRight = false;
			if (string.IsNullOrEmpty(oldPassword) && string.IsNullOrEmpty(validationString))
			{
				Exception ex = new Exception("lang_modify_password_parameter_incorrect");
				ex.Data.Add("InstanceID", base.InstanceID);
				throw ex;
			}
			if (!string.IsNullOrEmpty(oldPassword))
			{
				Dictionary<string, object> dictionary = this.Dal.Get(id);
				if (dictionary["P1580_2_9"].ToString() != this.EncryptPassword(oldPassword))
				{
					Exception ex2 = new Exception("lang_old_password_incorrect");
					ex2.Data.Add("InstanceID", base.InstanceID);
					throw ex2;
				}
			}
			else
			{
				if (!this.ValidateEmail(validationString))
				{
					Exception ex3 = new Exception("lang_modify_password_validation_string_incorrect");
					ex3.Data.Add("InstanceID", base.InstanceID);
					throw ex3;
				}
				// ValidateEmail has already required exactly one matching row, so Rows[0] exists
				// here.
				DataTable dataTable = this.Dal.List(1, 1, "P1580_2_15='" + validationString.Replace("'", "''") + "'", null);
				id = Convert.ToInt32(dataTable.Rows[0]["P1580_2_6"]);
			}
			Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
			dictionary2["P1580_2_9"] = this.EncryptPassword(newPassword);
			this.Dal.Modify(id, dictionary2);
		}

		/// <summary>
		/// Checks rights against the user's Guid, found from the inner ID, and then deletes.
		/// </summary>
		public void Delete(int id)
		{
			if (base.CheckRight)
			{
				Guid guidFromInnerID = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Delete", guidFromInnerID);
			}
			this.Dal.Delete(id);
		}

		/// <summary>
		/// Lock and UnLock set P1580_2_30, which WriteLogin passes to the session as IsLocked.
		/// Rights are checked with Guid.Empty rather than the user's Guid.
		/// </summary>
		public void Lock(int id)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("Lock", Guid.Empty);
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["P1580_2_30"] = true;
			this.Dal.Modify(id, dictionary);
		}

		public void UnLock(int id)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("UnLock", Guid.Empty);
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["P1580_2_30"] = false;
			this.Dal.Modify(id, dictionary);
		}

		/// <summary>
		/// Recycle and Recover set P1580_2_31. Login refuses users for whom it is true.
		/// </summary>
		public void Recycle(int id)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("Recycle", Guid.Empty);
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["P1580_2_31"] = true;
			this.Dal.Modify(id, dictionary);
		}

		public void Recover(int id)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("Recover", Guid.Empty);
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["P1580_2_31"] = false;
			this.Dal.Modify(id, dictionary);
		}

		/// <summary>
		/// Sets P1580_2_29, which Login requires to be true.
		/// </summary>
		public void Check(int id)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("Check", Guid.Empty);
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["P1580_2_29"] = true;
			this.Dal.Modify(id, dictionary);
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("List", Guid.Empty);
			}
			return this.Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// Counts without a rights check.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			return this.Dal.GetRecordCount(condition);
		}

		/// <summary>
		/// Clears CheckRight on this object and does not restore it. Returns true when the
		/// exact-match query returns any row.
		/// </summary>
		public bool IsNameExist(string name)
		{
			base.CheckRight = false;
			DataTable dataTable = this.Dal.List(1, 1, "P1580_2_8='" + name.Replace("'", "''") + "'", null);
			return dataTable.Rows.Count != 0;
		}

		public bool IsMobileExist(string mobile)
		{
			base.CheckRight = false;
			DataTable dataTable = this.Dal.List(1, 1, "P1580_2_10='" + mobile.Replace("'", "''") + "'", null);
			return dataTable.Rows.Count != 0;
		}

		public bool IsEmailExist(string email)
		{
			base.CheckRight = false;
			DataTable dataTable = this.Dal.List(1, 1, "P1580_2_13='" + email.Replace("'", "''") + "'", null);
			return dataTable.Rows.Count != 0;
		}

		/// <summary>
		/// A non-empty checkCode always forces the check; with none, setting P1810_1_402 decides.
		/// The expected code is read from the application Cache entry CheckCode, compared without
		/// regard to case, and removed after a match so it can be used once.
		/// </summary>
		public Guid Register(Dictionary<string, object> item, string checkCode)
		{
			bool needCheckCode = !string.IsNullOrEmpty(checkCode);
			if (!needCheckCode)
			{
				using (CalbeRio.SystemModule.IInstanceConfig instanceConfig = (CalbeRio.SystemModule.IInstanceConfig)base.Manager.CreateObject("InstanceConfig", 0, base.Lang, false))
				{
					Dictionary<string, string> basicSettings = instanceConfig.GetBasicSettings();
					needCheckCode = Convert.ToBoolean(basicSettings["P1810_1_402"]);
				}
			}
			if (needCheckCode)
			{
				if (string.IsNullOrEmpty(checkCode))
				{
					Exception ex = new Exception("lang_check_code_empty");
					ex.Data.Add("InstanceID", base.InstanceID);
					throw ex;
				}
				if (HttpContext.Current.Cache["CheckCode"] == null)
				{
					Exception ex2 = new Exception("lang_check_code_expired");
					ex2.Data.Add("InstanceID", base.InstanceID);
					throw ex2;
				}
				if (HttpContext.Current.Cache["CheckCode"].ToString().ToLower() != checkCode.ToLower())
				{
					Exception ex3 = new Exception("lang_check_code_not_correct");
					ex3.Data.Add("InstanceID", base.InstanceID);
					throw ex3;
				}
				HttpContext.Current.Cache.Remove("CheckCode");
			}
			// Rights are turned off only around Add, and the previous value is put back after it
			// returns.
			bool checkRight = base.CheckRight;
			base.CheckRight = false;
			// After QQLogin returned 1, the open ID held in Session links the new account to it.
			if (HttpContext.Current.Session["QQOpenID"] != null)
			{
				item["P1580_2_244"] = HttpContext.Current.Session["QQOpenID"];
			}
			Guid result = this.Add(item);
			base.CheckRight = checkRight;
			return result;
		}

		/// <summary>
		/// Uses the same check-code rule as Register, but the expected code is kept in Session and
		/// cleared after a match. The password is hashed before Dal.Login, so stored and posted
		/// passwords are compared as hashes. Failures throw with the name in Data[1].
		/// </summary>
		public void Login(string name, string password, int minutes, string checkCode)
		{
			bool needCheckCode = !string.IsNullOrEmpty(checkCode);
			if (!needCheckCode)
			{
				using (CalbeRio.SystemModule.IInstanceConfig instanceConfig = (CalbeRio.SystemModule.IInstanceConfig)base.Manager.CreateObject("InstanceConfig", 0, base.Lang, false))
				{
					Dictionary<string, string> basicSettings = instanceConfig.GetBasicSettings();
					needCheckCode = Convert.ToBoolean(basicSettings["P1810_1_402"]);
				}
			}
			if (needCheckCode)
			{
				if (string.IsNullOrEmpty(checkCode))
				{
					Exception ex = new Exception("lang_check_code_empty");
					ex.Data.Add("InstanceID", base.InstanceID);
					throw ex;
				}
				if (HttpContext.Current.Session["CheckCode"] == null)
				{
					Exception ex2 = new Exception("lang_check_code_expired");
					ex2.Data.Add("InstanceID", base.InstanceID);
					throw ex2;
				}
				if (HttpContext.Current.Session["CheckCode"].ToString().ToLower() != checkCode.ToLower())
				{
					Exception ex3 = new Exception("lang_check_code_not_correct");
					ex3.Data.Add("InstanceID", base.InstanceID);
					throw ex3;
				}
				HttpContext.Current.Session["CheckCode"] = null;
			}
			Dictionary<string, object> dictionary = this.Dal.Login(name, this.EncryptPassword(password));
			if (dictionary == null)
			{
				Exception ex4 = new Exception("lang_user_cant_login");
				ex4.Data.Add("InstanceID", base.InstanceID);
				ex4.Data.Add(1, name);
				throw ex4;
			}
			// The account must have P1580_2_29 true, which Check sets, and P1580_2_31 false, which
			// Recover sets.
			if (!Convert.ToBoolean(dictionary["P1580_2_29"]))
			{
				Exception ex5 = new Exception("_lang_user_un_checked");
				ex5.Data.Add("InstanceID", base.InstanceID);
				ex5.Data.Add(1, name);
				throw ex5;
			}
			if (Convert.ToBoolean(dictionary["P1580_2_31"]))
			{
				Exception ex6 = new Exception("_lang_user_deleted");
				ex6.Data.Add("InstanceID", base.InstanceID);
				ex6.Data.Add(1, name);
				throw ex6;
			}
			this.WriteLogin(dictionary, minutes);
		}

		/// <summary>
		/// Exchanges the authorization code for an access token, requests the open ID, stores both
		/// in Session, and logs in the user whose P1580_2_244 matches. Network and parsing errors
		/// are not caught here.
		/// </summary>
		public int QQLogin(string authorizationCode)
		{
			string accessToken = string.Empty;
			string text = string.Empty;
			string openID = string.Empty;
			HttpWebRequest httpWebRequest = null;
			WebResponse webResponse = null;
			StreamReader streamReader = null;
			IInstanceConfig instanceConfig = (IInstanceConfig)base.Manager.CreateObject("InstanceConfig", base.InstanceID, base.Lang, false);
			Dictionary<string, string> basicSettings;
			try
			{
				basicSettings = instanceConfig.GetBasicSettings();
			}
			finally
			{
				if (instanceConfig != null)
				{
					((IDisposable)instanceConfig).Dispose();
				}
			}
			// Settings P1580_1_245 and P1580_1_246 are sent as client_id and client_secret. The
			// redirect_uri is the URL-encoded referrer of the current request.
			text = string.Concat(new string[]
			{
				"https://graph.qq.com/oauth2.0/token?grant_type=authorization_code&client_id=",
				basicSettings["P1580_1_245"],
				"&client_secret=",
				basicSettings["P1580_1_246"],
				"&code=",
				authorizationCode,
				"&redirect_uri=",
				HttpUtility.UrlEncode(HttpContext.Current.Request.UrlReferrer.ToString())
			});
			httpWebRequest = (HttpWebRequest)WebRequest.Create(text);
			webResponse = httpWebRequest.GetResponse();
			streamReader = new StreamReader(webResponse.GetResponseStream());
			string text2 = streamReader.ReadToEnd();
			// Takes the first '&' piece and the text after its first '='. For example,
			// access_token=ABC&expires_in=60 gives ABC.
			string text3 = text2.Split(new char[]
			{
				'&'
			})[0];
			accessToken = text3.Split(new char[]
			{
				'='
			})[1];
			streamReader.Close();
			streamReader = null;
			httpWebRequest = null;
			webResponse = null;
			text = "https://graph.qq.com/oauth2.0/me?access_token=" + accessToken;
			httpWebRequest = (HttpWebRequest)WebRequest.Create(text);
			webResponse = httpWebRequest.GetResponse();
			streamReader = new StreamReader(webResponse.GetResponseStream());
			// The open ID is taken from the body with a regex; if nothing matches, the group value
			// is an empty string.
			Match match = Regex.Match(streamReader.ReadToEnd(), "\"openid\":\"(?<v>.*?)\"");
			openID = match.Groups["v"].Value;
			streamReader.Close();
			streamReader = null;
			httpWebRequest = null;
			webResponse = null;
			HttpContext.Current.Session["QQAccessToken"] = accessToken;
			HttpContext.Current.Session["QQOpenID"] = openID;
			this.Dal.CheckRight = false;
			// Matches with LIKE after doubling quotes. The first row is copied into a dictionary
			// and logged in with minutes 0.
			DataTable dataTable = this.Dal.List(1, 1, "P1580_2_244 LIKE '" + openID.Replace("'", "''") + "'", null);
			if (dataTable.Rows.Count > 0)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (DataColumn dataColumn in dataTable.Columns)
				{
					dictionary[dataColumn.ColumnName] = dataTable.Rows[0][dataColumn.ColumnName];
				}
				this.WriteLogin(dictionary, 0);
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Authenticates by name and password, stores the Session's QQ open ID on that user, and
		/// logs the user in. Credentials are checked before the open ID, so a bad login is reported
		/// first.
		/// </summary>
		public void QQBind(string name, string password)
		{
			Dictionary<string, object> dictionary = this.Dal.Login(name, this.EncryptPassword(password));
			if (dictionary == null)
			{
				Exception ex = new Exception("lang_user_cant_login");
				ex.Data.Add("InstanceID", base.InstanceID);
				ex.Data.Add(1, name);
				throw ex;
			}
			if (HttpContext.Current.Session["QQOpenID"] == null)
			{
				Exception ex2 = new Exception("lang_no_open_id");
				ex2.Data.Add("InstanceID", base.InstanceID);
				ex2.Data.Add(1, name);
				throw ex2;
			}
			this.Dal.CheckRight = false;
			Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
			dictionary2["P1580_2_244"] = HttpContext.Current.Session["QQOpenID"];
			this.Dal.Modify((int)dictionary["P1580_2_6"], dictionary2);
			this.WriteLogin(dictionary, 0);
		}

		/// <summary>
		/// Builds the session dictionary for Manager.Login: Roles, SubUser and Products come from
		/// related records, and minutes is passed through unchanged. Afterwards the user's
		/// P1580_2_26, P1580_2_27 and P1580_2_28 are updated.
		/// </summary>
		private void WriteLogin(Dictionary<string, object> user, int minutes)
		{
			string roles = string.Empty;
			string subUsers = string.Empty;
			using (CalbeRio.UserModule.User.IRole role = (CalbeRio.UserModule.User.IRole)base.Manager.CreateObject("User.Role", base.InstanceID, base.Lang, false))
			{
				// Each User.Role row whose P1580_5_237 equals Guid.Empty adds its P1580_5_209 to
				// roles joined by '|', giving for example R1|R2. Any other row, including one
				// holding DBNull, adds P1580_5_59|P1580_5_209 to subUsers joined by ';'.
				DataTable dataTable = role.List(-1, -1, "P1580_5_59=" + user["P1580_2_5"], null);
				foreach (DataRow dataRow in dataTable.Rows)
				{
					if (object.Equals(dataRow["P1580_5_237"], Guid.Empty))
					{
						if (!string.IsNullOrEmpty(roles))
						{
							roles += "|";
						}
						roles += dataRow["P1580_5_209"];
					}
					else
					{
						if (!string.IsNullOrEmpty(subUsers))
						{
							subUsers += ";";
						}
						string text = subUsers;
						subUsers = string.Concat(new object[]
						{
							text,
							dataRow["P1580_5_59"],
							"|",
							dataRow["P1580_5_209"]
						});
					}
				}
			}
			// If the links gave no roles, the first Role row with P1580_3_206 true supplies
			// P1580_3_54. If there is no such row, Roles stays empty.
			if (roles == string.Empty)
			{
				IRole role = (IRole)base.Manager.CreateObject("Role", base.InstanceID, base.Lang, false);
				try
				{
					DataTable dataTable = role.List(1, 1, "P1580_3_206=true", null);
					if (dataTable.Rows.Count != 0)
					{
						roles = dataTable.Rows[0]["P1580_3_54"].ToString();
					}
				}
				finally
				{
					if (role != null)
					{
						((IDisposable)role).Dispose();
					}
				}
			}
			string text2 = string.Empty;
			using (IOrder order = (IOrder)base.Manager.CreateObject("Order", base.InstanceID, base.Lang, false))
			{
				string text3 = string.Empty;
				// Lists this user's orders with P1580_11_127=1 and P1580_11_161 later than now.
				// The date is written between # marks.
				DataTable dataTable = order.List(-1, -1, string.Concat(new object[]
				{
					"P1580_11_114=",
					user["P1580_2_5"],
					" and P1580_11_127=1 and P1580_11_161>#",
					DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
					"#"
				}), null);
				foreach (DataRow dataRow2 in dataTable.Rows)
				{
					if (text3 != string.Empty)
					{
						text3 += " OR ";
					}
					// Order IDs are joined into one OR condition; for example, orders 5 and 9 give
					// P1580_12_137=5 OR P1580_12_137=9.
					text3 = text3 + "P1580_12_137=" + dataRow2["P1580_11_108"];
				}
				if (text3 != string.Empty)
				{
					List<string> list = new List<string>();
					using (CalbeRio.UserModule.Order.IDetail detail = (CalbeRio.UserModule.Order.IDetail)base.Manager.CreateObject("Order.Detail", base.InstanceID, base.Lang, false))
					{
						DataTable dataTable2 = detail.List(-1, -1, text3, null);
						foreach (DataRow dataRow3 in dataTable2.Rows)
						{
							// Distinct P1580_12_225 values across all details, kept in first-seen
							// order, become Products joined by '|'.
							if (!list.Contains(dataRow3["P1580_12_225"].ToString()))
							{
								list.Add(dataRow3["P1580_12_225"].ToString());
							}
						}
					}
					foreach (string text4 in list)
					{
						if (text2 != string.Empty)
						{
							text2 += "|";
						}
						text2 += text4;
					}
				}
			}
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["Namespace"] = "CalbeRio.UserModule";
			dictionary["ID"] = user["P1580_2_5"].ToString();
			dictionary["Name"] = user["P1580_2_8"].ToString();
			dictionary["Roles"] = roles;
			dictionary["Products"] = text2;
			dictionary["SubUser"] = subUsers;
			dictionary["HasSelfLimitation"] = "true";
			dictionary["IsLocked"] = user["P1580_2_30"].ToString();
			// The QQ values are added only when a QQ login left a token in Session, and QQOpenID
			// is then read from Session as well.
			if (HttpContext.Current.Session["QQAccessToken"] != null)
			{
				dictionary["QQAccessToken"] = HttpContext.Current.Session["QQAccessToken"].ToString();
				dictionary["QQOpenID"] = HttpContext.Current.Session["QQOpenID"].ToString();
			}
			base.Manager.Login(dictionary, minutes);
			this.Dal.CheckRight = false;
			Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
			dictionary2["P1580_2_26"] = DateTime.Now;
			dictionary2["P1580_2_27"] = HttpContext.Current.Request.UserHostAddress;
			// P1580_2_28 is stored as the loaded value plus one, so 4 becomes 5. P1580_2_26 gets
			// the current time and P1580_2_27 the client address.
			dictionary2["P1580_2_28"] = (int)user["P1580_2_28"] + 1;
			this.Dal.Modify(Convert.ToInt32(user["P1580_2_6"]), dictionary2);
		}

		/// <summary>
		/// Looks up the user by name and returns silently unless exactly one row comes back with a
		/// non-empty P1580_2_13. The token is the current time to the millisecond, encrypted by
		/// EncryptValidation. It is saved in P1580_2_15 before the mail goes out, so ValidateEmail
		/// can find it.
		/// </summary>
		public void SendEmailValidation(string name, string validateUrl)
		{
			this.Dal.CheckRight = false;
			DataTable dataTable = this.Dal.List(1, 1, "P1580_2_8='" + name.Replace("'", "''") + "'", null);
			if (dataTable.Rows.Count != 1 || dataTable.Rows[0]["P1580_2_13"].ToString() == string.Empty)
			{
				return;
			}
			string text = this.EncryptValidation(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			StringBuilder stringBuilder = null;
			Dictionary<string, string> dictionary = null;
			using (IInstanceConfig instanceConfig = (IInstanceConfig)base.Manager.CreateObject("InstanceConfig", base.InstanceID, base.Lang, false))
			{
				dictionary = instanceConfig.GetBasicSettings();
				// In template P1580_1_204, {Name} is replaced with the user name and {ValidateUrl}
				// with validateUrl plus ?Key= and the URL-encoded token.
				stringBuilder = new StringBuilder(dictionary["P1580_1_204"]);
				stringBuilder.Replace("{Name}", dataTable.Rows[0]["P1580_2_8"].ToString());
				stringBuilder.Replace("{ValidateUrl}", validateUrl + "?Key=" + HttpUtility.UrlEncode(text));
			}
			Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
			dictionary2["P1580_2_15"] = text;
			this.Dal.CheckRight = false;
			this.Dal.Modify((int)dataTable.Rows[0]["P1580_2_6"], dictionary2);
			IUtility utility = (IUtility)base.Manager.CreateObject("Utility", 0, base.Lang, false);
			try
			{
				// The address, the user name, setting P1580_1_203 and the filled template go to
				// Utility.SendEmail. Utility is disposed in the finally block.
				utility.SendEmail(dataTable.Rows[0]["P1580_2_13"].ToString(), dataTable.Rows[0]["P1580_2_8"].ToString(), dictionary["P1580_1_203"], stringBuilder.ToString());
			}
			finally
			{
				if (utility != null)
				{
					((IDisposable)utility).Dispose();
				}
			}
		}

		public void SendMobileValidation(string name)
		{
		}

		/// <summary>
		/// Follows the same steps as SendEmailValidation, with templates P1580_1_230 and
		/// P1580_1_229. The stored token is what ModifyPassword later accepts as validationString.
		/// </summary>
		public void SendFindPasswordMail(string name, string validateUrl)
		{
			this.Dal.CheckRight = false;
			DataTable dataTable = this.Dal.List(1, 1, "P1580_2_8='" + name.Replace("'", "''") + "'", null);
			if (dataTable.Rows.Count != 1 || dataTable.Rows[0]["P1580_2_13"].ToString() == string.Empty)
			{
				return;
			}
			string text = this.EncryptValidation(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			StringBuilder stringBuilder = null;
			Dictionary<string, string> dictionary = null;
			using (IInstanceConfig instanceConfig = (IInstanceConfig)base.Manager.CreateObject("InstanceConfig", base.InstanceID, base.Lang, false))
			{
				dictionary = instanceConfig.GetBasicSettings();
				stringBuilder = new StringBuilder(dictionary["P1580_1_230"]);
				stringBuilder.Replace("{Name}", dataTable.Rows[0]["P1580_2_8"].ToString());
				stringBuilder.Replace("{ValidateUrl}", validateUrl + "?Key=" + HttpUtility.UrlEncode(text));
			}
			Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
			dictionary2["P1580_2_15"] = text;
			this.Dal.CheckRight = false;
			this.Dal.Modify((int)dataTable.Rows[0]["P1580_2_6"], dictionary2);
			IUtility utility = (IUtility)base.Manager.CreateObject("Utility", 0, base.Lang, false);
			try
			{
				utility.SendEmail(dataTable.Rows[0]["P1580_2_13"].ToString(), dataTable.Rows[0]["P1580_2_8"].ToString(), dictionary["P1580_1_229"], stringBuilder.ToString());
			}
			finally
			{
				if (utility != null)
				{
					((IDisposable)utility).Dispose();
				}
			}
		}

		/// <summary>
		/// Accepts a token only if the lookup returns exactly one user storing it, the stored text
		/// matches exactly, and its embedded timestamp is younger than setting P1580_1_4 days; a
		/// setting of 2 rejects tokens 48 hours old or more. On success P1580_2_14 is set to true,
		/// and the token stays stored.
		/// </summary>
		public bool ValidateEmail(string validationString)
		{
			DataTable dataTable = this.Dal.List(1, 1, "P1580_2_15='" + validationString.Replace("'", "''") + "'", null);
			if (dataTable.Rows.Count != 1 || dataTable.Rows[0]["P1580_2_15"].ToString() == string.Empty)
			{
				return false;
			}
			if (dataTable.Rows[0]["P1580_2_15"].ToString() != validationString)
			{
				return false;
			}
			int num = 1;
			using (IInstanceConfig instanceConfig = (IInstanceConfig)base.Manager.CreateObject("InstanceConfig", base.InstanceID, base.Lang, false))
			{
				Dictionary<string, string> basicSettings = instanceConfig.GetBasicSettings();
				num = Convert.ToInt32(basicSettings["P1580_1_4"]);
			}
			// Age is measured from the time embedded in the token by EncryptValidation.
			if (DateTime.Now.Subtract(Convert.ToDateTime(this.DecryptValidation(validationString))).TotalHours >= num * 24)
			{
				return false;
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["P1580_2_14"] = true;
			this.Dal.CheckRight = false;
			this.Dal.Modify((int)dataTable.Rows[0]["P1580_2_6"], dictionary);
			return true;
		}

		/// <summary>
		/// Called first with isLast false to choose the target path and then with isLast true to
		/// record it. The target user is the inner ID taken from the query string.
		/// </summary>
		public void UploadHead(string fieldName, ref string uploadFile, bool isLast)
		{
			if (base.CheckRight)
			{
				base.ValidateRight("UploadHead", Guid.Empty);
			}
			HttpRequest request = HttpContext.Current.Request;
			int num = Convert.ToInt32(request.QueryString["ID"]);
			if (!isLast)
			{
				string dataPath = base.Manager.GetDataPath(base.InstanceID, base.Lang);
				dataPath += "head/";
				base.Manager.MakeSureFolderExist(base.Manager.MapPath(dataPath));
				// When UploadFileNameBySystem is true, the file is named after the user's Guid
				// plus .jpg under head/. Otherwise the client's file name is kept under head/.
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					uploadFile = dataPath + this.Dal.GetGuidFromInnerID(num) + ".jpg";
					return;
				}
				uploadFile = dataPath + uploadFile;
			}
			else
			{
				Dictionary<string, object> dictionary = this.Dal.Get(num);
				string text = string.Empty;
				text = dictionary["P1580_2_258"].ToString();
				// The previous head file is deleted only if its path differs from the new one
				// (ignoring case), starts with '/', and exists on disk.
				if (!text.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && text.StartsWith("/") && File.Exists(base.Manager.MapPath(text)))
				{
					File.Delete(base.Manager.MapPath(text));
				}
				Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
				dictionary2["P1580_2_258"] = uploadFile;
				this.Dal.Modify(num, dictionary2);
			}
		}

		/// <summary>
		/// MD5 over the second half of the text followed by the whole text, then Base64-encoded.
		/// For abcdef the half starts at 6/2 = 3, so defabcdef is hashed; for abcde it starts at
		/// 5/2 = 2, giving cdeabcde. The result is always 24 characters.
		/// </summary>
		public string EncryptPassword(string text)
		{
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			string str = text.Substring(text.Length / 2);
			string result = Convert.ToBase64String(mD5CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(str + text)));
			mD5CryptoServiceProvider.Clear();
			return result;
		}

		/// <summary>
		/// Each call uses a new random DES key and IV and writes them into the result: the Base64
		/// key with '=' changed to '$', then '!', the Base64 IV with '=' changed to '@', then '#',
		/// then the Base64 ciphertext. None of !, #, $ or @ is in the Base64 alphabet, so
		/// DecryptValidation can split the parts and restore them.
		/// </summary>
		private string EncryptValidation(string text)
		{
			DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, dESCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write);
			StreamWriter streamWriter = new StreamWriter(cryptoStream, Encoding.UTF8);
			streamWriter.Write(text);
			// Closing the writer flushes the final padded block through the CryptoStream; reading
			// memoryStream before this would miss it. MemoryStream.ToArray still works after the
			// stream is closed.
			streamWriter.Close();
			string result = Convert.ToBase64String(dESCryptoServiceProvider.Key).Replace('=', '$') + '!' + Convert.ToBase64String(dESCryptoServiceProvider.IV).Replace('=', '@') + '#' + Convert.ToBase64String(memoryStream.ToArray());
			cryptoStream.Close();
			memoryStream.Close();
			dESCryptoServiceProvider.Clear();
			return result;
		}

		/// <summary>
		/// Splits at the first '!' and the next '#', restores the '=' padding, and decrypts with
		/// the embedded key and IV. Any failure, such as a missing separator or bad Base64, is
		/// swallowed and the empty string is returned.
		/// </summary>
		private string DecryptValidation(string text)
		{
			string result = string.Empty;
			try
			{
				DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();
				int num = text.IndexOf('!');
				byte[] rgbKey = Convert.FromBase64String(text.Substring(0, num).Replace('$', '='));
				int num2 = text.IndexOf('#', num + 1);
				byte[] rgbIV = Convert.FromBase64String(text.Substring(num + 1, num2 - num - 1).Replace('@', '='));
				MemoryStream stream = new MemoryStream(Convert.FromBase64String(text.Substring(num2 + 1)));
				CryptoStream stream2 = new CryptoStream(stream, dESCryptoServiceProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Read);
				StreamReader streamReader = new StreamReader(stream2, Encoding.UTF8);
				result = streamReader.ReadToEnd();
				streamReader.Close();
				stream2.Close();
				stream.Close();
				dESCryptoServiceProvider.Clear();
			}
			catch
			{
			}
			return result;
		}
	}
}
