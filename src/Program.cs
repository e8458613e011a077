/*
 * Reports the current Windows user's login or logout to a web service, picked by command-line
 * arguments, and shows the result in a form. Main hands the arguments to ProcessArgs. ProcessArgs
 * gathers the domain, user name, group names and local IPv4 addresses. It builds a query URL
 * signed with a salted SHA-256 hex digest from Service, then either downloads the server's reply
 * or, in the debug modes, returns the URL itself. Any exception becomes a JSON string holding the
 * message and stack trace.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices.AccountManagement;
using System.Net.NetworkInformation;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Linq;
using System.Web;
using System.Collections.Generic;

namespace WFTest
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Index 0 holds the executable path, so args[1] is the verb and args[2] is the
            // optional environment selector.
            string[] args = Environment.GetCommandLineArgs();
            string result = string.Empty;
            if (args.Length>1)
            {
                result = ProcessArgs(args);
                // With only a verb, a plain login or logout ends silently, while the debug verbs
                // and any call with a third argument go on to show the form with the result.
                if ((args.Length < 3))
                {
                    if ((args[1] != "logindebug") && (args[1] != "logoutdebug"))
                    {
                        return;
                    }
                }

            }


            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(result));
        }

        private static string ProcessArgs(string[] args)
        {
            string result = string.Empty;
                try { 
                string server = "https://service.example"; // default server
                string user = Environment.UserName;
                string domain = Environment.UserDomainName;
                // read environment from args

                if (args.Length > 2)
                {
                    // Only the first character, upper-cased, picks the server, so "test" and "T"
                    // choose the same entry. An empty third argument throws here, and the catch
                    // below reports it as JSON.
                    switch (args[2].ToUpper()[0])
                    {
                        case 'D':
                            server = "http://localhost:61273";
                            break;
                        case '3':
                            server = "https://staging3.example";
                            break;
                        case 'T':
                            server = "https://test-filter.example/";
                            break;
                        case 'L':
                            server = "https://filter-legacy.example";
                            break;
                        case 'M':
                            server = "https://filter-mirror.example";
                            break;
                        case 'U':
                            server = "https://uat-filter.example/";
                            break;
                        case 'X':
                            server = "https://filter.example";
                            break;
                        case 'S':
                            server = "https://service.example";
                            break;
                        default:
                            server = "https://service.example";
                            break;
                    }
                }

        // Group names have '#' removed and are URL-encoded for the query string, while the next
        // list keeps them unencoded because the hash is computed over the raw names.
        string groups = string.Join("|", (from g in UserPrincipal.Current.GetGroups() select HttpUtility.UrlEncode(g.SamAccountName.Replace("#",""))).ToArray());


                string groupsNoEncode = string.Join("|", (from g in UserPrincipal.Current.GetGroups() select g.SamAccountName.Replace("#", "")).ToArray());


                string ips =string.Join("|",Service.GetIps().ToArray());
                    
                    using (WebClient client = new WebClient())
                    {
                        // A verb matching none of the four names takes neither branch, so no
                        // request is sent and the result stays empty.
                        if (args[1] == "login" || args[1]== "logindebug")
                        {
                            // The h value hashes domain, user, ips and the unencoded groups,
                            // joined in that order.
                            string url = string.Format("{0}/ADLogIn?domain={1}&username={2}&ip={3}&group={4}&h={5}", server, domain, user, ips, groups, Service.GetHashSha256( new string[] { domain, user, ips, groupsNoEncode }));
                            result = url;
                     if (args[1] == "login") { 
                            result = client.DownloadString(url);     
                      }
                    }
                    if ( (args[1] == "logout"  || args[1]== "logoutdebug"))
                    {
                        // Logout sends no groups, and its hash covers only domain, user and ips.
                        string url = string.Format("{0}/ADLogOut?domain={1}&username={2}&ip={3}&h={4}", server, domain, user, ips, Service.GetHashSha256(new string[] { domain, user, ips }));
                        result = url;
                     if (args[1] == "logout") { 
                            result = client.DownloadString(url);
                     } 
                    }


                }

            }
            catch (Exception ex)
            {
                // The anonymous type serializes to an object with Message and StackTrace
                // properties, which stands in for the server reply.
                result = new JavaScriptSerializer().Serialize(new { ex.Message, ex.StackTrace });

            }
            return result;

        }
    }
  
      public class Service
    {


        /// <summary>
        /// Walks every interface except loopback and tunnel ones and keeps their IPv4 unicast
        /// addresses in enumeration order. The list can be empty or contain repeats.
        /// </summary>
        public static List<string> GetIps()
        {
            List<string> ips = new List<string>();
            // Get a list of all network interfaces (usually 1 for each network card, wifi card etc. )
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
        {
            // Discard loopback and tunnel interfaces
            if (n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
            {
                //Get all configured addresses for each network interface card
                foreach (UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses)
                {
                    // Discard non IPv4 addresses
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // Addresses in 169.254.x.x are self-assigned link-local addresses, so they
                        // are left out.
                        if (ip.Address.ToString().StartsWith("169.254"))
                        {
                            // discard
                        }
                        else
                        {
                            ips.Add(ip.Address.ToString());
                        }

                    }
                }

            }
        }
            return ips;
        }
        public static string GetHashSha256(string[] text)
        {
            // Parts are joined with '|' and the salt is appended after one more '|', so {"D","u"}
            // becomes "D|u|" plus the salt. The text is encoded as UTF-16 little-endian, and a
            // matching hash must use the same encoding.
            byte[] message =
           Encoding.Unicode.GetBytes(String.Format("{0}|{1}", string.Join("|",text), "HASH_SALT_PLACEHOLDER"));

            SHA256Managed sha256 = new SHA256Managed();
            byte[] hashValue = sha256.ComputeHash(message);
            string hex = "";
            foreach (byte x in hashValue)
            {
                // Each byte becomes two lowercase hex digits, giving a 64-character string for the
                // 32-byte digest.
                hex += String.Format("{0:x2}", x);
            }
            return hex;
        }

      

    }
}
