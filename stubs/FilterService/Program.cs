// Stand-in for the web filter service at its development address, http://localhost:61273/:
// checks each call's SHA-256 hash, keeps who is logged in where and with which groups, and answers in plain text.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace FilterService
{
    public static class Program
    {
        static readonly Dictionary<string, string> loggedIn = new Dictionary<string, string>();

        static void Main()
        {
            Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:61273/");
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext context)
        {
            NameValueCollection q = context.Request.QueryString;
            string path = context.Request.Url.AbsolutePath;
            string who = q["domain"] + "\\" + q["username"];
            string fields = string.Join("|", q["domain"], q["username"], q["ip"]) + (path == "/ADLogIn" ? "|" + q["group"] : "");
            string reply;
            if (path != "/ADLogIn" && path != "/ADLogOut")
            {
                context.Response.StatusCode = 404;
                reply = "No such call: " + path;
            }
            else if (Hash(fields) != q["h"])
            {
                context.Response.StatusCode = 403;
                reply = "Wrong hash for " + who;
            }
            else if (path == "/ADLogIn")
            {
                loggedIn[who] = string.Format("at {0} with groups {1}", q["ip"], q["group"]);
                reply = who + " logged in " + loggedIn[who];
            }
            else if (loggedIn.ContainsKey(who))
            {
                reply = who + " logged out; was " + loggedIn[who];
                loggedIn.Remove(who);
            }
            else
            {
                reply = who + " was not logged in";
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static string Hash(string fields)
        {
            byte[] hash = SHA256.Create().ComputeHash(Encoding.Unicode.GetBytes(fields + "|HASH_SALT_PLACEHOLDER"));
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
    }
}
