// Stand-in for System.DirectoryServices.AccountManagement, which Mono lacks: the current user's
// groups are this system's groups of that user, as `id -Gn` prints them.
using System.Collections.Generic;
using System.Diagnostics;

namespace System.DirectoryServices.AccountManagement
{
    public class Principal
    {
        public string SamAccountName { get; set; }
    }

    public class UserPrincipal : Principal
    {
        public static UserPrincipal Current { get { return new UserPrincipal(); } }

        public IEnumerable<Principal> GetGroups()
        {
            ProcessStartInfo info = new ProcessStartInfo("id", "-Gn") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process id = Process.Start(info))
            {
                foreach (string name in id.StandardOutput.ReadToEnd().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    yield return new Principal { SamAccountName = name };
                }
            }
        }
    }
}
