/*
 * Adds to the admin page base the current instance row, which is looked up once by InstanceID and
 * then cached, and builds URLs to the system module's admin pages.
 */
using System;
using System.Data;
using CalbeRio.SystemModule.Module;

namespace CalbeRio.Lib {
    public class SystemPageBase : AdminPageBase {
        private DataRow _instance;

        public SystemPageBase(String pathInTemplate) : base(pathInTemplate) { }

        protected DataRow Instance {
            get {
                if (_instance == null)
                    _instance = Manager.Instances.Select("P1810_3_56=" + InstanceID)[0];
                return _instance;
            }
        }

        protected String AdminPath {
            get {
                // Joins the channel's P1810_9_146 value, a literal "1", the module path,
                // "template/", the channel's P1810_9_143 value and "page/".
                return Channel["P1810_9_146"] + "1" + Manager.GetModulePath("CalbeRio.SystemModule") + "template/" + Channel["P1810_9_143"] + "page/";
            }
        }

        protected String AdminBrowserURL {
            get {
                return this.AdminPath + "file_manager/select.aspx";
            }
        }
    }
}
