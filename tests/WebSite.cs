using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Telsalin.Tests
{
    /// <summary>
    /// The web site started as the README starts it (web/serve), on a port of the tests' own;
    /// stopped when the tests are done.
    /// </summary>
    public sealed class WebSite : IDisposable
    {
        const int Port = 18087;

        public WebSite() { Serve("start"); }

        public void Dispose() { Serve("stop"); }

        static void Serve(string verb)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", Path.Combine(Programs.Root, "web", "serve") + " " + verb + " " + Port);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// The page's HTML (a GET, or a POST of the form fields).
        /// </summary>
        public string Fetch(string page, string form = null)
        {
            using (WebClient client = new WebClient())
            {
                string url = "http://127.0.0.1:" + Port + "/" + page;
                if (null == form)
                    return client.DownloadString(url);
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, form);
            }
        }
    }
}
