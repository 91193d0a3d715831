using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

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
        /// Posts the page back as a browser would: a GET for its hidden state, then a POST of that
        /// state with the fields (name, value, name, value, …).
        /// </summary>
        public string PostBack(string page, params string[] fields)
        {
            string html = Fetch(page);
            StringBuilder form = new StringBuilder();
            foreach (string hidden in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
            {
                Match m = Regex.Match(html, "name=\"" + hidden + "\" id=\"" + hidden + "\" value=\"([^\"]*)\"");
                if (m.Success)
                    form.Append(hidden).Append('=').Append(Uri.EscapeDataString(m.Groups[1].Value)).Append('&');
            }
            for (int i = 0; i < fields.Length; i += 2)
                form.Append(Uri.EscapeDataString(fields[i])).Append('=').Append(Uri.EscapeDataString(fields[i + 1])).Append('&');
            return Fetch(page, form.ToString());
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
