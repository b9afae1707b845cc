using System.IO;
using Lorvalor.Client.DraraVex;
using Xunit;
using Result = Lorvalor.Client.DraraVex.AccessManager.UrlTrustResult;

namespace DraraVex.Tests
{
    public class AccessManagerTests
    {
        private static AccessManager FromFile(params string[] lines)
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            try
            {
                return AccessManager.FromTrustFile(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TrustFileAllowsListedForbidsBlacklistedAndRefusesTheRest()
        {
            var manager = FromFile("# kiosk pages", "+kiosk.example.com", "news.example.org", "~maps.example.net", "-kiosk.example.com/admin");

            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("https://kiosk.example.com/index.html", null));
            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("http://news.example.org/", null));
            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("http://maps.example.net/", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("http://other.example.com/", null));
            Assert.Equal(Result.Forbidden, manager.CheckUrlTrust("https://kiosk.example.com/admin/users", null));
        }

        [Fact]
        public void HostMaskMatchesTheHostAndItsSubdomainsOnly()
        {
            var manager = AccessManager.FromTrustList(new[] { "example.com" });

            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("https://example.com", null));
            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("https://www.example.com/page", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("https://example.com.evil.org/", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("https://evil.org/?example.com", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("https://example.com:guest@other.org/", null));
        }

        [Fact]
        public void HostAndPortMaskMatchesThatPort()
        {
            var manager = AccessManager.FromTrustList(new[] { "example.com:8080" });

            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("http://example.com:8080/app", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("http://example.com/app", null));
        }

        [Fact]
        public void StarMaskMatchesAnySubdomainButNotTheBareHost()
        {
            var manager = AccessManager.FromTrustList(new[] { "*.example.com" });

            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("http://shop.example.com/", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("http://example.com/", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("http://shop.example.com.evil.org/", null));
        }

        [Fact]
        public void MaskWithAPathMatchesByPrefix()
        {
            var manager = AccessManager.FromTrustList(new[] { "example.com/docs" });

            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("http://example.com/docs/a.pdf", null));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("http://example.com/shop", null));
        }

        [Fact]
        public void PlusLinesTrustTheReferrerTildeLinesDoNot()
        {
            var manager = FromFile("+portal.example.com", "~plain.example.com");

            Assert.Equal(Result.Allowed, manager.CheckUrlTrust("http://cdn.other.org/x", "http://portal.example.com/"));
            Assert.Equal(Result.NotAllowed, manager.CheckUrlTrust("http://cdn.other.org/x", "http://plain.example.com/"));
        }

        [Fact]
        public void EmptyOrMissingListsAllowAll()
        {
            Assert.Equal(Result.Allowed, AccessManager.FromTrustList(new[] { "# nothing" }).CheckUrlTrust("http://any.org/", null));
            Assert.Equal(Result.Allowed, AccessManager.FromTrustFile(Path.Combine(Path.GetTempPath(), "no-such-trust.txt")).CheckUrlTrust("http://any.org/", null));
        }
    }
}
