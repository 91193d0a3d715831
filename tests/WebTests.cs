using Xunit;

namespace Telsalin.Tests
{
    /// <summary>
    /// The ASP.NET controls written in APL, served by nginx and fastcgi-mono-server4.
    /// </summary>
    public class WebTests : IClassFixture<WebSite>
    {
        readonly WebSite site;

        public WebTests(WebSite site) { this.site = site; }

        [Fact]
        public void SimpleCtlRendersItsHeading()
        {
            Assert.Contains("<h1>Hello from APL</h1>", site.Fetch("simple.aspx"));
        }

        [Fact]
        public void TutorialRendersItsStepsFromAplData()
        {
            Assert.Contains("<h2>Writing controls in APL</h2><ol><li>Write the class in APL</li><li>Build it into an assembly</li><li>Use it in a page</li></ol>", site.Fetch("tutorial.aspx"));
        }
    }
}
