// Stand-in for the servers outside the ClientAPI (see README), one HTTP listener on 127.0.0.1:
//   GET /token?name=...&role=...  the sign-in service: mints the JWT that the API accepts (HS256 with the key in
//                                 src/Web.config, one hour); each further query parameter becomes a claim of that name.
//   /licenses/...                 the licence service: refuses every request (403).
//   POST .../chat/completions     an OpenAI-compatible chat endpoint: answers a mapping request ("Headers: ..." and "Features: ...")
//                                 with the headers mapped to the features of the same name, any other prompt with a text made of it.
// Usage: mono Renraro.StubServers.exe <port> <path of the API's Web.config>
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Xml.Linq;

namespace Renraro.StubServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var signingKey = XDocument.Load(args[1]).Descendants("add")
                .First(setting => (string)setting.Attribute("key") == "RenraroJwtSigningKey").Attribute("value").Value;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"Stub servers listening on 127.0.0.1:{args[0]}");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    var path = context.Request.Url.AbsolutePath;
                    // This routes by path alone and never checks the method or any key. The OpenAI
                    // service refuses requests without an API key and answers through a model,
                    // while this answers by rule.
                    var (status, body) = path == "/token" ? (200, mintToken(context.Request, signingKey))
                        : path.StartsWith("/licenses/") ? (403, "No licence is issued to this installation.")
                        : path.EndsWith("/chat/completions") ? (200, chatCompletion(context.Request))
                        : (404, "Not found");
                    reply(context.Response, status, body);
                }
                catch (Exception e)
                {
                    reply(context.Response, 500, e.Message);
                }
            }
        }

        private static string mintToken(HttpListenerRequest request, string signingKey)
        {
            var query = request.QueryString;
            var claims = query.AllKeys.SelectMany(key => query.GetValues(key).Select(value => new Claim(key, value)));
            var token = new JwtSecurityToken(
                claims: claims,
                expires: DateTime.UtcNow.AddHours(1),
                signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(signingKey)), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        private static string chatCompletion(HttpListenerRequest request)
        {
            var prompt = (string)JObject.Parse(new StreamReader(request.InputStream).ReadToEnd())["messages"].Last()["content"];
            string line(string name) => prompt.Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);
            string[] items(string name) => line(name).Split(',').Select(item => item.Trim()).ToArray();
            string normalized(string name) => new string(name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
            var answer = line("Headers") != null && line("Features") != null
                ? new JObject(items("Headers").Select(header => new JProperty(header, items("Features").FirstOrDefault(feature => normalized(feature) == normalized(header))))).ToString()
                : $"Generated from the prompt \"{prompt}\": {string.Join(" ", Enumerable.Reverse(prompt.Split(' ')))}";
            return new JObject(new JProperty("choices", new JArray(new JObject(new JProperty("message", new JObject(new JProperty("role", "assistant"), new JProperty("content", answer))))))).ToString();
        }

        private static void reply(HttpListenerResponse response, int status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
