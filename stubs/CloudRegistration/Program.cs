// Stand-in for the cloud registration service that SelraNor's CloudApiService calls, written for
// this project (not the service itself). It listens on config.ini [Cloud] Url, keeps the users it
// registers and their tokens in memory, and serves the block lists from blocks.json beside it. It
// answers nothing about payment, licence or expiry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using IniParser;
using Newtonsoft.Json.Linq;

namespace CloudRegistration
{
    internal static class Program
    {
        /// <summary>Each registered user, under the token it was given.</summary>
        private static readonly Dictionary<string, JObject> users = new Dictionary<string, JObject>();

        /// <summary>
        /// Listens on the [Cloud] Url of the config.ini given as the argument, or of the one in the
        /// current folder, and answers one request at a time until the process is stopped.
        /// </summary>
        private static void Main(string[] args)
        {
            string configFile = args.Length > 0 ? args[0] : "config.ini";
            string url = new FileIniDataParser().ReadFile(configFile)["Cloud"]["Url"];
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine($"Cloud registration stand-in listening on {url}");

            string basePath = new Uri(url).AbsolutePath;
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                string route = request.HttpMethod + " " + request.Url.AbsolutePath.Substring(basePath.Length);
                int status;
                JToken body;
                try
                {
                    status = Answer(request, route, out body);
                }
                catch (Exception ex)
                {
                    // A body that is not JSON is refused; the service goes on.
                    status = 400;
                    body = new JObject { ["message"] = ex.Message };
                }
                Console.WriteLine($"{route} -> {status}");

                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The four calls the program makes, in the JSON shapes its models read.
        /// </summary>
        private static int Answer(HttpListenerRequest request, string route, out JToken body)
        {
            switch (route)
            {
                case "POST register":
                    var user = ReadBody(request);
                    user.Remove("password");
                    user["id"] = users.Count + 1;
                    string token = Guid.NewGuid().ToString("N");
                    users[token] = user;
                    body = new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["user"] = user };
                    return 200;
                case "POST cybers":
                    string authorization = request.Headers["Authorization"] ?? "";
                    if (!authorization.StartsWith("Bearer ") || !users.ContainsKey(authorization.Substring("Bearer ".Length)))
                    {
                        body = new JObject { ["message"] = "Unauthenticated." };
                        return 401;
                    }
                    body = new JObject { ["cyber"] = ReadBody(request) };
                    return 201;
                case "GET app-blocks":
                case "GET web-blocks":
                    body = new JObject { ["success"] = true, ["data"] = Blocks(route.Substring("GET ".Length)) };
                    return 200;
                default:
                    body = new JObject { ["message"] = "Not found." };
                    return 404;
            }
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>
        /// The list under the given key of blocks.json beside this program; an empty list when the
        /// file or the key is missing.
        /// </summary>
        private static JToken Blocks(string key)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blocks.json");
            var list = File.Exists(file) ? JObject.Parse(File.ReadAllText(file))[key] : null;
            return list ?? new JArray();
        }
    }
}
