/*
 * Checks the pages of the web site that the WebSite fixture starts once for the whole class and
 * stops when the class is done. Each test either GETs a page with Fetch or posts it back with
 * PostBack, which first GETs the page for its hidden state and then POSTs flattened name/value
 * pairs. Assertions search the returned HTML for exact fragments, so attribute order, spacing and
 * entity encoding all matter.
 */
using Xunit;

namespace Telsalin.Tests
{
    /// <summary>
    /// The ASP.NET controls written in APL, served by nginx and fastcgi-mono-server4.
    /// </summary>
    public class WebTests : IClassFixture<WebSite>
    {
        readonly WebSite site;

        /// <summary>
        /// xUnit passes in the single fixture instance shared by every test in this class.
        /// </summary>
        public WebTests(WebSite site) { this.site = site; }

        [Fact]
        public void SimpleCtlRendersItsHeading()
        {
            Assert.Contains("<h1>Hello from APL</h1>", site.Fetch("simple.aspx"));
        }

        [Fact]
        public void TutorialRendersItsStepsFromAplData()
        {
            // The markup must match exactly with no whitespace between tags.
            Assert.Contains("<h2>Writing controls in APL</h2><ol><li>Write the class in APL</li><li>Build it into an assembly</li><li>Use it in a page</li></ol>", site.Fetch("tutorial.aspx"));
        }

        [Fact]
        public void Converter1ConvertsOnButtonClick()
        {
            Assert.Contains("name=\"conv$ToF\"", site.Fetch("converter1.aspx"));
            // The '$' in the field names is ASP.NET's separator for a child control's unique name.
            // Here 100 °C becomes 212 °F (100×9/5+32), and the next PostBack converts back
            // ((212−32)×5/9 = 100). Converter1 renders value before name.
            Assert.Contains("value=\"212\" name=\"conv$F\"", site.PostBack("converter1.aspx", "conv$C", "100", "conv$F", "", "conv$ToF", "C to F"));
            Assert.Contains("value=\"100\" name=\"conv$C\"", site.PostBack("converter1.aspx", "conv$C", "", "conv$F", "212", "conv$ToC", "F to C"));
        }

        [Fact]
        public void Converter2ConvertsInTheDirectionOfThePostBack()
        {
            string[] toF = { "conv", "|", "conv$C", "100", "conv$F", "", "__EVENTTARGET", "conv", "__EVENTARGUMENT", "ToF" };
            Assert.Contains("name=\"conv$F\" value=\"212\"", site.PostBack("converter2.aspx", toF));
            string[] toC = { "conv", "100|212", "conv$C", "100", "conv$F", "212", "__EVENTTARGET", "conv", "__EVENTARGUMENT", "ToC" };
            Assert.Contains("name=\"conv$C\" value=\"100\"", site.PostBack("converter2.aspx", toC));
            // One box edited without a button: the other follows it.
            Assert.Contains("name=\"conv$C\" value=\"-40\"", site.PostBack("converter2.aspx", "conv", "100|212", "conv$C", "100", "conv$F", "-40"));
        }

        [Fact]
        public void Converter2EncodesWhatWasTyped()
        {
            // A quote would end the attribute; both come back as text in the boxes.
            string html = site.PostBack("converter2.aspx", "conv", "|", "conv$C", "\"5\" < 6", "conv$F", "");
            // The double quotes must come back as &quot; and the '<' as &lt;, both in the C box
            // and in the echoed conv value.
            Assert.Contains("name=\"conv$C\" value=\"&quot;5&quot; &lt; 6\"", html);
            Assert.Contains("name=\"conv\" value=\"&quot;5&quot; &lt; 6|\"", html);
        }

        [Fact]
        public void Converter3ExportsBothValuesToThePage()
        {
            string html = site.PostBack("converter3.aspx", "conv", "100|212", "conv$C", "100", "conv$F", "212", "__EVENTTARGET", "conv", "__EVENTARGUMENT", "Export");
            Assert.Contains("Exported: 100 C = 212 F", html);
        }

        [Fact]
        public void AplPageIsCompiledAndAnswersFromThePostedValue()
        {
            // Number=21 posted with the Go button gives 42 in the Result span.
            Assert.Contains("<span id=\"Result\">42</span>", site.PostBack("apl/double.aspx", "Number", "21", "Go", "Double"));
            // A syntax error in a copy of the page shows where it is in the page.
            string page = System.IO.Path.Combine(Programs.Root, "web", "apl", "broken.aspx");
            // Replacing "⍕2×" with an unclosed quote turns a copy of double.aspx into a page that
            // fails to compile. The copy is deleted in finally so that a failed assertion does not
            // leave it in web/apl.
            System.IO.File.WriteAllText(page, System.IO.File.ReadAllText(System.IO.Path.Combine(Programs.Root, "web", "apl", "double.aspx")).Replace("⍕2×", "'unclosed "));
            try
            {
                // WebClient throws on the error status, but the response body still holds the
                // error page, which the next line reads.
                System.Net.WebException e = Assert.Throws<System.Net.WebException>(() => site.Fetch("apl/broken.aspx"));
                string html = new System.IO.StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                // The error page must name the file, the position in the page where the fault is,
                // the error number and "SYNTAX ERROR".
                Assert.Contains("broken.aspx(4): error 2: SYNTAX ERROR", html);
            }
            finally
            {
                System.IO.File.Delete(page);
            }
        }
    }
}
