/*
 * Runs a throwaway copy of the web site for the tests and talks to it over HTTP. The constructor
 * copies web/ from the repository root to a temp folder, empties its data folder, and starts
 * start.sh with WEB_ROOT and two free ports in the environment. It then polls a Language List job
 * until the server answers. xUnit makes one instance per "Site" collection and calls Dispose at
 * the end, which stops the process and removes the copy. Call, List, Upload and Get all go through
 * Send, which uses the current cookie jar, records each answer's status and Location, and turns a
 * 500 into a JobException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Xunit;

namespace CalbeRio.Tests
{
    /// <summary>
    /// Starts start.sh on a free port over a copy of web/ (so a run leaves the site's own data
    /// alone) and calls jobs the way a browser does: HTTP to calberio.aspx, JSON back.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Found once, by walking up from the test binary's folder to the first folder holding
        /// start.sh.
        /// </summary>
        public static readonly string Repo = FindRepo();
        public readonly string Root;
        public readonly int Port;
        private readonly Process _process;
        /// <summary>
        /// Replaced rather than cleared by Logout. Every request made through this Site uses it, so
        /// tests in the collection share one session.
        /// </summary>
        private CookieContainer _cookies = new CookieContainer();

        public Site()
        {
            // A GUID-named folder under the temp path keeps separate runs apart.
            Root = Path.Combine(Path.GetTempPath(), "calberio-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Repo, "web"), Root);
            // Deletes every file under data/ while keeping its folders, so none of the
            // repository's data files reach the started site.
            foreach (string f in Directory.GetFiles(Path.Combine(Root, "data"), "*", SearchOption.AllDirectories)) File.Delete(f);
            // The HTTP port and the FastCGI port each come from FreePort.
            Port = FreePort();
            var info = new ProcessStartInfo("bash", "\"" + Path.Combine(Repo, "start.sh") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["WEB_ROOT"] = Root;
            info.EnvironmentVariables["PORT"] = Port.ToString();
            info.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
            _process = Process.Start(info);
            // Polls about once a second. A normal answer or a JobException both mean the server is
            // up. Any other failure is retried until i passes 120, roughly two minutes, and is
            // then rethrown.
            for (int i = 0; ; i++)
            {
                try { Get("calberio.aspx?Action=Service&InstanceID=0&Object=Language&Operation=List"); break; }
                catch (JobException) { break; }
                catch (Exception) { if (i > 120) throw; System.Threading.Thread.Sleep(1000); }
            }
        }

        /// <summary>The administrator's login, as README gives it.</summary>
        public void Login(string name = "admin", string password = "admin888")
        {
            // Logout first, so the login cookie lands in a fresh jar.
            Logout();
            Call(0, "Admin", "Login", null, "Name=" + name + "&Password=" + password + "&Minutes=60");
        }

        /// <summary>Forgets the session, as a new browser would.</summary>
        public void Logout()
        {
            _cookies = new CookieContainer();
        }

        /// <summary>Calls a job; throws JobException on a status 500 answer.</summary>
        public object Call(int instanceID, string obj, string operation, string query = null, string form = null)
        {
            // query is appended as given, so callers escape its values themselves, as the
            // Condition tests do with Uri.EscapeDataString.
            string url = "calberio.aspx?Action=Service&InstanceID=" + instanceID + "&Object=" + obj + "&Operation=" + operation + (query == null ? "" : "&" + query);
            string text = Send(url, form, null, null);
            // A body of exactly "null" becomes null. Anything else is parsed by
            // JavaScriptSerializer into a Dictionary<string, object>, an object[] or a primitive,
            // which callers cast.
            return text == "null" ? null : new JavaScriptSerializer().DeserializeObject(text);
        }

        /// <summary>The rows of a List answer.</summary>
        public List<Dictionary<string, object>> List(int instanceID, string obj, string query = null)
        {
            var rows = new List<Dictionary<string, object>>();
            // Each row maps column names to values as parsed from the JSON.
            foreach (object row in (object[])Call(instanceID, obj, "List", query)) rows.Add((Dictionary<string, object>)row);
            return rows;
        }

        /// <summary>The InnerID of the seeded instance of a module.</summary>
        public int InstanceOf(string ns)
        {
            // Keeps the module ID of the last Module row whose namespace equals ns. It then
            // returns the instance number of the first Instance row that references that module
            // ID, and throws otherwise.
            string module = null;
            foreach (var row in List(0, "Module"))
                if ((string)row["P1810_5_116"] == ns) module = (string)row["P1810_5_110"];
            foreach (var row in List(0, "Instance"))
                if ((string)row["P1810_3_57"] == module) return (int)row["P1810_3_56"];
            throw new Exception("no instance of " + ns);
        }

        /// <summary>Posts one file to Action=Upload.</summary>
        public string Upload(int instanceID, string obj, string operation, string field, string fileName, byte[] content, string query = null)
        {
            // The body is one multipart part: a header naming the field and file, the raw bytes,
            // then the closing boundary. The same boundary goes into the Content-Type.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            string url = "calberio.aspx?Action=Upload&InstanceID=" + instanceID + "&Object=" + obj + "&Operation=" + operation + (query == null ? "" : "&" + query);
            // No form is passed, so Send posts the body and content type built here.
            return Send(url, null, body.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        /// <summary>The tables of the site's database (for rules about its schema).</summary>
        public List<string> Tables()
        {
            return Query("SELECT name FROM sqlite_master WHERE type='table'", 0);
        }

        public List<string> Columns(string table)
        {
            return Query("PRAGMA table_info(\"" + table + "\")", 1);
        }

        private List<string> Query(string sql, int column)
        {
            var result = new List<string>();
            // Opens the site copy's data/system.config as an SQLite database on each query.
            using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(Root, "data", "system.config")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var reader = command.ExecuteReader())
                        while (reader.Read()) result.Add(reader.GetString(column));
                }
            }
            return result;
        }

        public string Get(string url) { return Send(url, null, null, null); }

        public string Send(string url, string form, byte[] body, string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/" + url);
            request.CookieContainer = _cookies;
            // Redirects are not followed, so tests can see the 302 and its Location.
            request.AllowAutoRedirect = false;
            request.Timeout = 120000;
            // A form replaces any body given and is sent URL-encoded. With neither a form nor a
            // body, the request stays a GET.
            if (form != null) { body = Encoding.UTF8.GetBytes(form); contentType = "application/x-www-form-urlencoded"; }
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            // A WebException that carries a response is unwrapped, so its status and body are
            // handled below. One without a response, such as a refused connection, propagates; the
            // constructor's retry loop relies on that.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                LastStatus = (int)response.StatusCode;
                LastLocation = response.Headers["Location"];
                // A 500 body is parsed as JSON. Its Error string becomes the JobException message,
                // and otherwise the whole text does.
                if (LastStatus == 500)
                {
                    var error = new JavaScriptSerializer().DeserializeObject(text) as Dictionary<string, object>;
                    throw new JobException(error != null && error.ContainsKey("Error") ? (string)error["Error"] : text);
                }
                // Any status other than 200, 301 or 302 throws a WebException holding the status
                // and body. LastStatus is already set by then.
                if (LastStatus != 200 && LastStatus != 301 && LastStatus != 302) throw new WebException(LastStatus + " " + text);
                return text;
            }
        }

        /// <summary>
        /// Set by every Send that got a response, including those that then throw. LastLocation is
        /// null when no Location header was sent.
        /// </summary>
        public int LastStatus;
        public string LastLocation;

        public static string Form(params string[] pairs)
        {
            var sb = new StringBuilder();
            // Reads arguments as name, value pairs and URL-encodes only the values; an odd last
            // name is dropped. E.g. Form("Name", "a b", "X", "1") gives "Name=a+b&X=1".
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                sb.Append(i == 0 ? "" : "&").Append(pairs[i]).Append('=').Append(HttpUtility.UrlEncode(pairs[i + 1]));
            return sb.ToString();
        }

        public void Dispose()
        {
            // Sends SIGTERM through kill and waits up to 20 seconds for the script to exit. Errors
            // are swallowed so the folder removal still runs.
            try { Process.Start("kill", "-TERM " + _process.Id).WaitForExit(); _process.WaitForExit(20000); } catch (Exception) { }
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is read back and then
            // released.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static void Copy(string from, string to)
        {
            // Recursive copy: the files at this level first, then each subfolder into a folder of
            // the same name.
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        private static string FindRepo()
        {
            // Trims a trailing '/' before taking the parent, so each pass moves up exactly one
            // folder.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    /// <summary>
    /// Carries the Error text of a job's 500 answer, so tests can assert on Message.
    /// </summary>
    public class JobException : Exception
    {
        public JobException(string message) : base(message) { }
    }

    /// <summary>
    /// Binds the "Site" collection to one shared Site for all its test classes, which xUnit then
    /// runs one after another.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site> { }
}
