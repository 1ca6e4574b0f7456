// Stand-in server for the VK API (wall.get) and Discord's webhook API, which can't be reached here.
// Usage: ApiServer <prefix, e.g. http://127.0.0.1:5080/> <wall file> <messages file>
// The wall file is a JSON array of posts in VK's item shape, read afresh on every request and
// answered with a pinned post first; each webhook message is printed and appended to the
// messages file as one line.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            int messages = 0;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string[] path = request.Url.AbsolutePath.Split('/');
                string answer;
                if (request.Url.AbsolutePath.EndsWith("/wall.get"))
                {
                    if (string.IsNullOrEmpty(request.QueryString["access_token"]))
                        answer = "{\"error\":{\"error_code\":5,\"error_msg\":\"User authorization failed: no access_token passed.\"}}";
                    else
                    {
                        var posts = JArray.Parse(File.ReadAllText(args[1]))
                            .Where(post => (string)post["owner_id"] == request.QueryString["owner_id"])
                            .OrderBy(post => post["is_pinned"] == null).ThenByDescending(post => (long)post["id"]).ToList();
                        answer = new JObject { ["response"] = new JObject { ["count"] = posts.Count,
                            ["items"] = new JArray(posts.Take(int.Parse(request.QueryString["count"]))) } }.ToString();
                    }
                }
                else if (path.Length == 6 && path[3] == "webhooks" && request.HttpMethod == "POST")
                {
                    string body = new StreamReader(request.InputStream).ReadToEnd();
                    Console.WriteLine(body);
                    File.AppendAllText(args[2], body + "\n");
                    answer = "{\"id\":\"" + ++messages + "\"}";
                }
                else if (path.Length == 6 && path[3] == "webhooks")
                    answer = "{\"id\":\"" + path[4] + "\",\"type\":1,\"token\":\"" + path[5] + "\"}";
                else
                {
                    context.Response.StatusCode = 404;
                    answer = "{}";
                }
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }
    }
}
