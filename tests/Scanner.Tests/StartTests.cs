/*
 * Checks what the fixture leaves at start-up: the window visible, the first source current, a 404
 * from the program's own file server for a missing file, and the app version in the connect
 * message. Every test shares the program the fixture started.
 */
using Newtonsoft.Json.Linq;
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Properties;
using System.Configuration;
using System.Net;
using Xunit;

namespace QUANONEX.Scanner.Tests
{
    [Collection("program")]
    public class StartTests
    {
        private ProgramFixture program;

        public StartTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void start_shows_window_lists_stand_in_scanners_and_opens_chosen_one()
        {
            Assert.True(program.main.Visible);
            Assert.Equal(0, scanner_manager.get_current().dsIndex);
            // A path under data_dir with no file behind it gives 404 at the URL self_http_manager
            // builds.
            WebException missing = Assert.Throws<WebException>(() => new WebClient().DownloadData(self_http_manager.get_url(program.data_dir + "/none.jpeg")));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
        }

        [Fact]
        public void connect_gets_app_version()
        {
            using (web_page page = new web_page())
            {
                // connectMessage arrives unasked on connecting, so the test waits without sending
                // anything.
                JObject msg = page.wait("connectMessage");
                Assert.Equal(ConfigurationManager.AppSettings["appVersion"], (string)msg["param"]["appVersion"]);
            }
        }
    }
}
