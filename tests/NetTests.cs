/*
 * Tests JxtNet's update check, licence check and download guard. Every HTTP request goes through a
 * local proxy set in the constructor. Each update case first writes the version file at
 * UpdateFile. The last case deletes that file to get a 404.
 */
using System.IO;
using System.Net;
using Xunit;

namespace JuxtapposeFREE.Tests
{
    // JxtNet reaches its servers through stubs/web.py, started by stubs/setup as a proxy on port 18080.
    public class NetTests
    {
        private const string UpdateFile = "/tmp/jux-updates/JxtStable.xml";
        private readonly JxtNet net = new JxtNet();
        private string message = "", url = "";

        public NetTests()
        {
            // DefaultWebProxy is static, so this setting applies to every later request in the
            // process. xUnit builds the class once per test, so it is set again each time.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18080");
        }

        [Fact]
        public void UpdateIsTrueOnlyForNewerVersion()
        {
            // 99.1 counts as newer than the running version and 0.9 as older. So the first check
            // returns true and copies out the url, and the second returns false with an empty
            // message.
            File.WriteAllText(UpdateFile, "<jxt><version>99.1</version><url>http://downloads.example/jxt.msi</url></jxt>");
            Assert.True(net.Update(ref message, ref url), message);
            Assert.Equal("http://downloads.example/jxt.msi", url);

            File.WriteAllText(UpdateFile, "<jxt><version>0.9</version><url>http://downloads.example/old.msi</url></jxt>");
            Assert.False(net.Update(ref message, ref url));
            Assert.Equal("", message);
            File.Delete(UpdateFile);

            Assert.False(net.Update(ref message, ref url));
            Assert.Contains("404", message);
        }

        [Fact]
        public void CheckKeyFailsWhenLicenceServerRefuses()
        {
            string status = "", relocation = "";
            Assert.False(net.CheckKey("KEY", "HOST", "GUID", "1", ref status, ref relocation));
            // When the licence server refuses, the status comes back as "D" and relocation as
            // "-1".
            Assert.Equal(new[] { "D", "-1" }, new[] { status, relocation });
        }

        [Fact]
        public void DownloadRefusesUrlThatIsNotHttp()
        {
            // Only http addresses are accepted. An ftp scheme and a bare file name are both
            // refused.
            Assert.False(net.DownloadJuxtapposeFREE("ftp://downloads.example/jxt.msi"));
            Assert.False(net.DownloadJuxtapposeFREE("jxt.msi"));
        }
    }
}
