/*
 * Tests the binaries endpoints. Files are uploaded as multipart by admin and checked against the
 * Data column read back through SQL. They are then copied, replaced and set as an item value, and
 * uploads that are not multipart or are empty are refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class BinariesTests : IClassFixture<Site>
    {
        private readonly Site site;
        private readonly string admin;

        public BinariesTests(Site site)
        {
            this.site = site;
            admin = site.Token("name=admin&role=Admin");
        }

        private HttpResponseMessage post(string path, byte[] bytes, string fileName = "f.bin") => site.Upload(path, admin, bytes, fileName);

        /// <summary>
        /// Guid.Parse throws on a malformed id, so the query text only ever holds a canonical GUID.
        /// </summary>
        private byte[] stored(string id) => (byte[])site.Sql($"select Data from Binaries where ID = '{Guid.Parse(id)}'");

        [Fact]
        public void Files_are_stored_copied_replaced_and_set_as_item_values()
        {
            var bytes = new byte[] { 0, 1, 2, 255, 10, 13 };
            var created = post("binaries/File", bytes);
            // The body is the new id as a JSON string, so its quotes are trimmed.
            var id = created.Content.ReadAsStringAsync().Result.Trim('"');
            // The Location header ends with the id in the N format, hex digits without hyphens.
            Assert.EndsWith(Guid.Parse(id).ToString("N"), created.Headers.Location.ToString());
            Assert.Equal(bytes, stored(id));

            // Of one existing id and one random id, a single copy comes back, holding the same
            // bytes; with no ids at all the call answers 400.
            var copies = site.Json(HttpMethod.Post, $"binaries/copyBinaries?ids={id}&ids={Guid.NewGuid()}&language=en", admin);
            Assert.Equal(bytes, stored((string)copies.Single()));
            site.Json(HttpMethod.Post, "binaries/copyBinaries?language=en", admin, expected: HttpStatusCode.BadRequest);

            Assert.Equal(HttpStatusCode.OK, post($"binaries/{id}/Image", Encoding.UTF8.GetBytes("new")).StatusCode);
            Assert.Equal("new", Encoding.UTF8.GetString(stored(id)));

            // Uploading to item 1's Image returns the new value: the file name as text and the
            // binary id as string, which ItemValues then holds for feature 5; Price takes no file
            // and answers 400.
            var value = Newtonsoft.Json.Linq.JToken.Parse(post("binaries/Product/1/Image?language=en", bytes, "chair.png").Content.ReadAsStringAsync().Result);
            Assert.Equal("chair.png", (string)value["text"]);
            Assert.Equal(bytes, stored((string)value["string"]));
            Assert.Equal((string)value["string"], (string)site.Sql("select String from ItemValues where ItemID = 1 and FeatureID = 5"));
            Assert.Equal(HttpStatusCode.BadRequest, post("binaries/Product/1/Price?language=en", bytes).StatusCode);
        }

        [Fact]
        public void A_post_that_is_not_multipart_is_refused_and_an_empty_file_reports_its_error()
        {
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, site.Send(HttpMethod.Post, "binaries/File", admin, new { }).StatusCode);
            var empty = post("binaries/File", new byte[0]);
            Assert.Contains("is empty", empty.Content.ReadAsStringAsync().Result);
        }
    }
}
