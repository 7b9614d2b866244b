/*
 * Talks to the content store service over HTTP. ContentStoreApiConnection reads the endpoint and
 * the key from a connection string. ContentStoreClient holds one HttpClient with that base address
 * and an X-Api-Key header. ContentStoreApi and TenantSettingsApi map each operation to a verb and
 * a relative path, all through Send. Send writes a FileParameter as multipart and any other body
 * as JSON. It turns an error answer into ApiException<ProblemDetails>, and an empty success body
 * gives default(T).
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Renraro.ContentStore
{
    /// <summary>
    /// Where the content store service is: a connection string "Endpoint=...;ApiKey=..."
    /// </summary>
    public class ContentStoreApiConnection
    {
        public ContentStoreApiConnection(string connectionString)
        {
            // The builder splits the text into key=value pairs separated by semicolons, and its
            // keys are matched without regard to case.
            var parts = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Endpoint is required, because the builder's indexer throws when the key is missing.
            Endpoint = parts["Endpoint"].ToString();
            // A missing ApiKey leaves the key null.
            ApiKey = parts.TryGetValue("ApiKey", out var key) ? key.ToString() : null;
        }

        public string Endpoint { get; }

        public string ApiKey { get; }
    }

    /// <summary>
    /// A file sent to the content store service
    /// </summary>
    public class FileParameter
    {
        /// <summary>
        /// Send wraps Data in a StreamContent, which reads it from its current position.
        /// </summary>
        public FileParameter(Stream data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public Stream Data { get; }

        public string FileName { get; }

        public string ContentType { get; }
    }

    /// <summary>
    /// A content store of a tenant, as the content store service keeps it
    /// </summary>
    public class ContentStoreDto
    {
        public Guid? Id { get; set; }

        public Guid TenantId { get; set; }

        public string Name { get; set; }

        public string Subdomain { get; set; }

        /// <summary>The address of the PIM's API that the store reads from</summary>
        public string PimEndpoint { get; set; }
    }

    public class TenantSettingsDto
    {
        public string DisplayName { get; set; }

        public string PrimaryColor { get; set; }
    }

    /// <summary>
    /// A client of the content store service: JSON requests with the API key; an error answer throws ApiException&lt;ProblemDetails&gt;
    /// </summary>
    public abstract class ContentStoreClient
    {
        private readonly HttpClient http;

        protected ContentStoreClient(ContentStoreApiConnection connection)
        {
            http = new HttpClient { BaseAddress = new Uri(connection.Endpoint.TrimEnd('/') + "/") };
            // Set once here, the key goes with every request this client sends.
            http.DefaultRequestHeaders.Add("X-Api-Key", connection.ApiKey);
        }

        /// <summary>
        /// Every call of both APIs goes through this method. The body decides the content: a file,
        /// JSON, or nothing at all for a null body.
        /// </summary>
        protected async Task<T> Send<T>(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            // A file is sent as the multipart form field "file", with its own file name and
            // content type.
            if (body is FileParameter file)
            {
                var fileContent = new StreamContent(file.Data);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
                request.Content = new MultipartFormDataContent { { fileContent, "file", file.FileName } };
            }
            else if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            using (var response = await http.SendAsync(request))
            {
                // The body is read before the status check so that an error answer can be parsed
                // into ProblemDetails.
                var text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    ProblemDetails problem;
                    try
                    {
                        // Text that is not JSON, such as an HTML error page, throws JsonException
                        // and is kept as Detail below. Empty text deserializes to null.
                        problem = JsonConvert.DeserializeObject<ProblemDetails>(text);
                    }
                    catch (JsonException)
                    {
                        problem = new ProblemDetails { Title = response.ReasonPhrase, Detail = text };
                    }
                    // This covers the null that an empty error body gives.
                    problem = problem ?? new ProblemDetails { Title = response.ReasonPhrase };
                    // A Status missing from the body is filled from the HTTP code, so a 404 with
                    // the body {"title":"Not found"} gets Status 404.
                    problem.Status = problem.Status ?? (int)response.StatusCode;
                    throw new ApiException<ProblemDetails>($"The content store service answered {(int)response.StatusCode} to {method} {path}.", problem);
                }
                // An empty success body gives default(T), for example Guid.Empty from
                // CreateContentStore or null from GetContentStore.
                return text.Length == 0 ? default : JsonConvert.DeserializeObject<T>(text);
            }
        }

        /// <summary>
        /// The untyped variant parses the answer as object and discards it.
        /// </summary>
        protected Task Send(HttpMethod method, string path, object body = null) => Send<object>(method, path, body);
    }

    /// <summary>
    /// The store's images live at the logo, header and background subpaths: POST uploads one file
    /// and DELETE removes it.
    /// </summary>
    public class ContentStoreApi : ContentStoreClient
    {
        public ContentStoreApi(ContentStoreApiConnection connection) : base(connection)
        {
        }

        public Task<ICollection<ContentStoreDto>> GetAll() => Send<ICollection<ContentStoreDto>>(HttpMethod.Get, "content-stores");

        public Task<ContentStoreDto> GetContentStore(Guid contentStoreId) => Send<ContentStoreDto>(HttpMethod.Get, $"content-stores/{contentStoreId}");

        public Task<Guid> CreateContentStore(ContentStoreDto contentStore) => Send<Guid>(HttpMethod.Post, "content-stores", contentStore);

        public Task UpdateContentStore(Guid contentStoreId, ContentStoreDto contentStore) => Send(HttpMethod.Put, $"content-stores/{contentStoreId}", contentStore);

        public Task DeleteContentStore(Guid contentStoreId) => Send(HttpMethod.Delete, $"content-stores/{contentStoreId}");

        public Task SaveContentStoreLogoImage(Guid contentStoreId, FileParameter file) => Send(HttpMethod.Post, $"content-stores/{contentStoreId}/logo", file);

        public Task DeleteContentStoreLogoImage(Guid contentStoreId) => Send(HttpMethod.Delete, $"content-stores/{contentStoreId}/logo");

        public Task SaveContentStoreHeaderImage(Guid contentStoreId, FileParameter file) => Send(HttpMethod.Post, $"content-stores/{contentStoreId}/header", file);

        public Task DeleteContentStoreHeaderImage(Guid contentStoreId) => Send(HttpMethod.Delete, $"content-stores/{contentStoreId}/header");

        public Task SaveContentStoreBackgroundImage(Guid contentStoreId, FileParameter file) => Send(HttpMethod.Post, $"content-stores/{contentStoreId}/background", file);

        public Task DeleteContentStoreBackgroundImage(Guid contentStoreId) => Send(HttpMethod.Delete, $"content-stores/{contentStoreId}/background");
    }

    /// <summary>
    /// All of a tenant's settings and images sit under tenants/{tenantId}/settings.
    /// </summary>
    public class TenantSettingsApi : ContentStoreClient
    {
        public TenantSettingsApi(ContentStoreApiConnection connection) : base(connection)
        {
        }

        public Task<TenantSettingsDto> GetTenantSettings(Guid tenantId) => Send<TenantSettingsDto>(HttpMethod.Get, $"tenants/{tenantId}/settings");

        public Task CreateTenantSettings(Guid tenantId, TenantSettingsDto settings) => Send(HttpMethod.Post, $"tenants/{tenantId}/settings", settings);

        public Task UpdateTenantSettings(Guid tenantId, TenantSettingsDto settings) => Send(HttpMethod.Put, $"tenants/{tenantId}/settings", settings);

        public Task DeleteTenantSettings(Guid tenantId) => Send(HttpMethod.Delete, $"tenants/{tenantId}/settings");

        public Task SaveLogo(Guid tenantId, FileParameter file) => Send(HttpMethod.Post, $"tenants/{tenantId}/settings/logo", file);

        public Task DeleteLogo(Guid tenantId) => Send(HttpMethod.Delete, $"tenants/{tenantId}/settings/logo");

        public Task SaveFavIcon(Guid tenantId, FileParameter file) => Send(HttpMethod.Post, $"tenants/{tenantId}/settings/favicon", file);

        public Task DeleteFavIcon(Guid tenantId) => Send(HttpMethod.Delete, $"tenants/{tenantId}/settings/favicon");

        public Task SaveBackground(Guid tenantId, FileParameter file) => Send(HttpMethod.Post, $"tenants/{tenantId}/settings/background", file);

        public Task DeleteBackground(Guid tenantId) => Send(HttpMethod.Delete, $"tenants/{tenantId}/settings/background");
    }
}
