/*
 * Starts the site as a bash child process running start.sh, with two free loopback ports and a new
 * temporary data folder, then waits until it answers. Each test class gets its own Site through
 * xUnit's class fixture, so all tests of a class share one process and one database. Requests go
 * through one HttpClient bound to the site's address. Send never throws for a failed connection,
 * while Json turns any unexpected status into an exception. Dispose stops the process and deletes
 * the folder.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Renraro.ClientAPI.Tests
{
    /// <summary>
    /// The site started the README way (start.sh) on free ports with a fresh database, and a client for it
    /// </summary>
    public sealed class Site : IDisposable
    {
        private readonly Process process;
        /// <summary>The port of the stub servers (README)</summary>
        public int StubsPort { get; } = freePort();
        private readonly HttpClient http = new HttpClient();

        public Site()
        {
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            Data = Path.Combine(Path.GetTempPath(), "renraro-test-" + Guid.NewGuid());
            // The site's port is given to start.sh as its argument and the token server's port
            // through STUBS_PORT, so both processes and this client agree on the ports.
            var port = freePort();
            var start = new ProcessStartInfo("bash", $"{root}/start.sh {port}") { UseShellExecute = false };
            start.EnvironmentVariables["RENRARO_DATA"] = Data;
            start.EnvironmentVariables["STUBS_PORT"] = StubsPort.ToString();
            process = Process.Start(start);
            http.BaseAddress = new Uri($"http://127.0.0.1:{port}/");
            // Each try checks first and sleeps one second after. The TimeoutException comes when
            // tries reaches 121, after about two minutes.
            for (var tries = 0; !isUp(); tries++)
            {
                if (tries > 120) throw new TimeoutException("The site did not start");
                Thread.Sleep(1000);
            }
        }

        /// <summary>Runs SQL on the site's database, e.g. to put in what no job of the site can; answers the first value it selects</summary>
        public object Sql(string sql, string file = "renraro.db")
        {
            // The provider is looked up by its invariant name. file is relative to Data, so a test
            // can reach another database file in the same folder. ExecuteScalar answers the first
            // column of the first row, or null when nothing is selected.
            using (var connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                connection.ConnectionString = $"Data Source={Path.Combine(Data, file)}";
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        /// <summary>The folder of the site's database</summary>
        public string Data { get; }

        /// <summary>A token of the sign-in stand-in, e.g. Token("name=admin&amp;role=Admin")</summary>
        public string Token(string query) =>
            new HttpClient().GetStringAsync($"http://127.0.0.1:{StubsPort}/token?{query}").Result;

        /// <summary>
        /// A string body is sent as it is. Any other object is serialized by Json.NET, so anonymous
        /// objects become JSON with their property names as written. Without a token no
        /// Authorization header is set.
        /// </summary>
        public HttpResponseMessage Send(HttpMethod method, string path, string token = null, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null) request.Content = new StringContent(body as string ?? JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            return Send(request);
        }

        /// <summary>Posts a file as multipart form data</summary>
        public HttpResponseMessage Upload(string path, string token, byte[] bytes, string fileName)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", fileName } } };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return Send(request);
        }

        /// <summary>
        /// Because of .Result, a failed send, such as a refused connection while the site starts,
        /// arrives wrapped in an AggregateException. It is answered as ServiceUnavailable, so
        /// callers get a status instead of an exception.
        /// </summary>
        public HttpResponseMessage Send(HttpRequestMessage request)
        {
            try
            {
                return http.SendAsync(request).Result;
            }
            catch (AggregateException)
            {
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }

        /// <summary>
        /// The body is read before the status check so that the exception message can carry the
        /// method, path, status code and the site's text. An empty body gives null, for calls that
        /// answer no JSON.
        /// </summary>
        public JToken Json(HttpMethod method, string path, string token, object body = null, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var response = Send(method, path, token, body);
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode != expected) throw new Exception($"{method} {path}: {(int)response.StatusCode} {text}");
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        /// <summary>
        /// kill sends TERM to the bash process started above. Waiting is capped at ten seconds, and
        /// then the data folder is deleted with every database in it.
        /// </summary>
        public void Dispose()
        {
            Process.Start(new ProcessStartInfo("kill", $"-TERM {process.Id}") { UseShellExecute = false }).WaitForExit();
            process.WaitForExit(10000);
            Directory.Delete(Data, true);
        }

        /// <summary>
        /// Send itself does not throw, but Token does while the token server is not listening yet,
        /// so both cases count as not up. A success status on languages with an admin token marks
        /// the site as ready.
        /// </summary>
        private bool isUp()
        {
            try
            {
                return Send(HttpMethod.Get, "languages", Token("name=admin")).IsSuccessStatusCode;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free loopback port. The listener is stopped at
        /// once so that the port can be handed to the site.
        /// </summary>
        private static int freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
