using Newtonsoft.Json;
using Renraro.Lib.Exceptions.Pims;
using Renraro.Lib.Security;
using Renraro.Security;
using System;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Renraro.Lib.License
{
    /// <summary>
    /// The client of the Renraro licence service, at the address of the appSetting RenraroLicenseServiceUrl
    /// (environment variables in it, %NAME%, are expanded)
    /// </summary>
    public static class RenraroLicenseServiceClient
    {
        /// <summary>
        /// Asks the licence service for the licence of this installation; its answer is not verified here
        /// </summary>
        public static async Task<IPimsLicense> DownloadLicense(string systemIdentity, string licenseId, string licenseHolderName)
        {
            var url = Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings["RenraroLicenseServiceUrl"]);
            var request = JsonConvert.SerializeObject(new { systemIdentity, licenseId, licenseHolderName });
            using (var client = new HttpClient())
            using (var response = await client.PostAsync(url.TrimEnd('/') + "/licenses/download", new StringContent(request, Encoding.UTF8, "application/json")))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new PimsLicenseException($"The licence service refused the licence: {body}");
                }
                return PimsLicense.Read(body);
            }
        }
    }
}
