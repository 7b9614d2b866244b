/*
 * Verifies a licence string against an RSA public key given as XML and keeps its terms on success.
 * Load first checks that there is text at all, then checks the signature over the decoded first
 * part, and only after that parses the terms through PimsLicense.Read, which also keeps the raw
 * text. Every failure inside Load leaves as a PimsLicenseException.
 */
using Newtonsoft.Json;
using Renraro.Lib.Exceptions.Pims;
using Renraro.Security;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Renraro.Lib.Security
{
    /// <summary>
    /// Loads a PIMS licence: "base64(json terms).base64(RSA SHA-256 signature of the terms)", verified with the given public key
    /// </summary>
    public class PimsLicenseManager
    {
        private readonly string publicKeyXml;

        public PimsLicenseManager(string publicKeyXml)
        {
            this.publicKeyXml = publicKeyXml;
        }

        /// <summary>
        /// The verified licence, set by Load
        /// </summary>
        public object Certificate { get; private set; }

        public void Load(string license)
        {
            if (string.IsNullOrEmpty(license))
            {
                throw new PimsLicenseException("No licence is installed.");
            }
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKeyXml);
                    var parts = license.Split('.');
                    var terms = Convert.FromBase64String(parts[0]);
                    // The length check runs before parts[1] is read, so a text with no dot ends in
                    // the signature error and never reaches an index error.
                    if (parts.Length != 2 || !rsa.VerifyData(terms, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(parts[1])))
                    {
                        throw new PimsLicenseException("The licence signature is not valid.");
                    }
                    Certificate = PimsLicense.Read(license);
                }
            }
            catch (Exception e) when (!(e is PimsLicenseException))
            {
                // Other exceptions, such as a bad Base64 part or unreadable key XML, are wrapped
                // with their message so callers need to catch only PimsLicenseException; a
                // PimsLicenseException passes through unchanged.
                throw new PimsLicenseException("The licence could not be verified: " + e.Message, e);
            }
        }
    }

    /// <summary>
    /// The terms of a licence
    /// </summary>
    public class PimsLicense : IPimsLicense
    {
        /// <summary>
        /// The terms of a licence text, not verified
        /// </summary>
        public static PimsLicense Read(string license)
        {
            // Only the part before the first dot is decoded, so the signature is neither read nor
            // checked here.
            var terms = JsonConvert.DeserializeObject<PimsLicense>(Encoding.UTF8.GetString(Convert.FromBase64String(license.Split('.')[0])));
            terms.LicenseText = license;
            return terms;
        }

        public string ID { get; set; }

        public string LicenseHolderName { get; set; }

        public string SystemIdentity { get; set; }

        /// <summary>
        /// Excluded from JSON so deserializing the terms never sets it; Read fills it from the
        /// whole text.
        /// </summary>
        [JsonIgnore]
        public string LicenseText { get; private set; }

        public Guid? ContentStoreTenantId { get; set; }

        public string ContentStoreTenantDomain { get; set; }

        public int NumberOfContentStores { get; set; }

        public bool UnlimitedContentStores { get; set; }

        public bool ERPAddInForAX { get; set; }

        public bool ERPAddInForD365BC { get; set; }

        public bool ERPAddInForD365FO { get; set; }

        public bool ERPAddInForSAP { get; set; }

        public bool ERPAddInForSAPB1 { get; set; }
    }
}
