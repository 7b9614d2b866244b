/*
 * Sends a single user message to an OpenAI-compatible chat completions endpoint and returns the
 * text of the first choice. Each call serializes the model and the prompt to JSON and posts it
 * with a bearer key over a new HttpClient. A non-success answer throws, with its status and body
 * in the message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renraro.Model;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Renraro.Ai.OpenAi.Services
{
    public interface IOpenAIService
    {
        /// <summary>
        /// The model's answer to the prompt
        /// </summary>
        Task<string> GetChatCompletion(string prompt);
    }

    /// <summary>
    /// A client of an OpenAI-compatible chat completions endpoint ({Endpoint}/chat/completions)
    /// </summary>
    public class OpenAiService : IOpenAIService
    {
        private readonly OpenAiSettings settings;

        public OpenAiService(OpenAiSettings settings)
        {
            this.settings = settings;
        }

        public async Task<string> GetChatCompletion(string prompt)
        {
            // A null settings object or a blank endpoint fails here, before any request is made.
            if (string.IsNullOrWhiteSpace(settings?.Endpoint))
            {
                throw new ArgumentException("The AI integration has no OpenAI endpoint.");
            }
            var request = JsonConvert.SerializeObject(new { model = settings.Model, messages = new[] { new { role = "user", content = prompt } } });
            using (var client = new HttpClient())
            {
                // A null key still sends the Bearer scheme, with an empty token.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.ApiKey ?? "");
                using (var response = await client.PostAsync(settings.Endpoint.TrimEnd('/') + "/chat/completions", new StringContent(request, Encoding.UTF8, "application/json")))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new InvalidOperationException($"The OpenAI service answered {(int)response.StatusCode}: {body}");
                    }
                    // Only the first choice is used. A body without "choices" fails here with an
                    // exception instead of returning null.
                    return (string)JObject.Parse(body)["choices"][0]["message"]["content"];
                }
            }
        }
    }
}
