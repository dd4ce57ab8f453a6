/*
 * Runs the server replacement in this process and calls the phone's Program.Main on the calling
 * thread. It swaps Console, so a Script of lines becomes the phone's input and whatever the phone
 * prints becomes the result. Console and XDG_DATA_HOME are process-wide, which is why the assembly
 * attribute turns parallel tests off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TordaNex.Tests
{
    // The server replacement in this process, on a free port, with its own copy of data.json; the phone started
    // as `dotnet run --project stubs/Phone` starts it, with its local data folder in a temporary directory.
    public sealed class Session : IDisposable
    {
        public static readonly string[] Login = { "type 1 pharma1", "type 2 1234", "tap 3" };

        readonly string _folder = Path.Combine(Path.GetTempPath(), "tordanex-" + Guid.NewGuid().ToString("N"));
        WebApplication _server;
        readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Port 0 lets the first start pick a free port; the constructor then keeps the real
        /// address, so a restart binds the same one again.
        /// </summary>
        public string Url { get; private set; } = "http://127.0.0.1:0";

        public Session()
        {
            // The server serves /uploads from this folder, so the folder must exist before the
            // first start.
            Directory.CreateDirectory(Path.Combine(_folder, "uploads"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), Path.Combine(_folder, "data.json"));
            StartServer();
            Url = _server.Urls.First();
            // On Linux, .NET puts LocalApplicationData under XDG_DATA_HOME, so the phone's saved
            // data stays inside this session's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_folder, "phone"));
        }

        // Runs the phone on these lines of input; an Action runs when the phone asks for the line after it.
        // Returns everything the phone printed.
        public string Phone(params object[] input)
        {
            var output = new StringWriter();
            var (stdout, stdin) = (Console.Out, Console.In);
            Console.SetOut(output);
            Console.SetIn(new Script(input));
            try
            {
                // The fixed position 3.85,11.50 is where the tests' distances and the answer's
                // latitude come from.
                Program.Main(new[] { "--api", Url, "--location", "3.85,11.50" });
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetIn(stdin);
            }
            return output.ToString();
        }

        /// <summary>
        /// Cuts the output at its last "== " header, which is the screen shown when the run ended;
        /// output with no header makes Substring throw.
        /// </summary>
        public static string LastScreen(string output) => output.Substring(output.LastIndexOf("== ", StringComparison.Ordinal));

        public JsonNode Post(string path, string json, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.Add("Authorization", "Bearer " + token);
            return JsonNode.Parse(_client.Send(request).EnsureSuccessStatusCode().Content.ReadAsStream());
        }

        public JsonArray Requests()
        {
            var token = (string)Post("/api/Account/token", "{\"Username\":\"pharma1\",\"Password\":\"1234\"}")["token"];
            var request = new HttpRequestMessage(HttpMethod.Get, Url + "/api/RequestLocations");
            request.Headers.Add("Authorization", "Bearer " + token);
            return JsonNode.Parse(_client.Send(request).Content.ReadAsStream()).AsArray();
        }

        public void StopServer() => _server.StopAsync().Wait();

        public void StartServer()
        {
            // Each start builds a new server that reads data.json again, dropping requests posted
            // or answered before the stop.
            _server = EvmetiaServer.Create(new[] { "--urls", Url, "--Logging:LogLevel:Default=Warning" }, _folder);
            _server.StartAsync().Wait();
        }

        public void Dispose()
        {
            StopServer();
            Directory.Delete(_folder, true);
        }

        class Script : TextReader
        {
            readonly Queue<object> _lines;

            public Script(IEnumerable<object> lines) { _lines = new Queue<object>(lines); }

            public override string ReadLine()
            {
                // Runs the Actions queued before the next string, so an Action placed after "tap
                // 3" runs when the phone asks for its next line; an empty queue gives null, the
                // end of input.
                while (_lines.Count > 0 && _lines.Peek() is Action action)
                {
                    _lines.Dequeue();
                    action();
                }
                return _lines.Count > 0 ? (string)_lines.Dequeue() : null;
            }
        }
    }
}
