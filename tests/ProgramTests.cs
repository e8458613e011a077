using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Reflection;
using Xunit;

namespace WFTest.Tests
{
    public class ProgramTests
    {
        static string ProcessArgs(params string[] args)
        {
            MethodInfo method = typeof(Form1).Assembly.GetType("WFTest.Program").GetMethod("ProcessArgs", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)method.Invoke(null, new object[] { new[] { "WFTest.exe" }.Concat(args).ToArray() });
        }

        static readonly string domain = Environment.UserDomainName;
        static readonly string user = Environment.UserName;
        static readonly string ips = string.Join("|", Service.GetIps());

        [Fact]
        public void LoginDebugGivesTheSignedLogInUrl()
        {
            string groups = string.Join("|", UserPrincipal.Current.GetGroups().Select(g => g.SamAccountName));
            string hash = Service.GetHashSha256(new[] { domain, user, ips, groups });
            Assert.Equal(string.Format("http://localhost:61273/ADLogIn?domain={0}&username={1}&ip={2}&group={3}&h={4}", domain, user, ips, groups, hash), ProcessArgs("logindebug", "D"));
        }

        [Fact]
        public void LogoutDebugGivesTheSignedLogOutUrl()
        {
            string hash = Service.GetHashSha256(new[] { domain, user, ips });
            Assert.Equal(string.Format("http://localhost:61273/ADLogOut?domain={0}&username={1}&ip={2}&h={3}", domain, user, ips, hash), ProcessArgs("logoutdebug", "D"));
        }

        [Fact]
        public void LoginThenLogoutGiveTheServiceReplies()
        {
            FilterService.Program.Start();
            Assert.StartsWith(domain + "\\" + user + " logged in at " + ips + " with groups ", ProcessArgs("login", "D"));
            Assert.StartsWith(domain + "\\" + user + " logged out", ProcessArgs("logout", "D"));
        }

        [Fact]
        public void AnErrorIsGivenAsJson()
        {
            Assert.StartsWith("{\"Message\":\"Index was outside", ProcessArgs("login", ""));
        }

        [Fact]
        public void GetIpsLeavesOutLoopbackAndLinkLocal()
        {
            Assert.DoesNotContain(Service.GetIps(), ip => ip.StartsWith("127.") || ip.StartsWith("169.254."));
        }
    }
}
