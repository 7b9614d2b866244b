/*
 * Drives the import endpoints with two ImportData tokens, one for the user who uploads and one for
 * another user, so that ownership can be checked. Workbooks come from the data folder beside the
 * project. The JSON that an upload answers is sent back unchanged as sourceFile in the later
 * wizard calls, so each step depends on the upload before it. All tests of the class share one
 * Site and its database, so state that one test writes is visible to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class ImportTests : IClassFixture<Site>
    {
        private readonly Site site;
        private readonly string importer;
        private readonly string otherImporter;

        public ImportTests(Site site)
        {
            this.site = site;
            importer = site.Token("name=editor&role=ImportData");
            otherImporter = site.Token("name=other&role=ImportData");
        }

        /// <summary>
        /// Reads the file from data, three folders above the binary folder, and posts it as the
        /// importer. The answer is parsed without checking its status, and its fileId is what later
        /// calls use.
        /// </summary>
        private JToken upload(string file) => JToken.Parse(site.Upload("import/uploadsourcefile?language=en", importer,
            File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../data", file)), file).Content.ReadAsStringAsync().Result);

        [Fact]
        public void A_workbook_is_uploaded_read_through_the_wizard_and_validated()
        {
            // The base, key and full feature lists are read from the site's own data. An unknown
            // base feature name is answered with NotFound rather than with an empty list.
            Assert.Equal(new[] { "Product", "Brand", "View" }, site.Json(HttpMethod.Get, "import/getbasefeatures?language=en", importer).Select(f => (string)f["name"]));
            Assert.Equal("SKU", (string)site.Json(HttpMethod.Get, "import/getkeyfeatures?language=en", importer).Single()["name"]);
            Assert.Contains("Price", site.Json(HttpMethod.Get, "import/getallfeatures?language=en", importer).Select(f => (string)f["name"]));
            site.Json(HttpMethod.Get, "import/getconfiguredfeatures?language=en&baseFeatureNameOrId=Nothing", importer, expected: HttpStatusCode.NotFound);

            var file = upload("products.xlsx");
            // The site finds the layout itself: for products.xlsx the header is on row 3 and data
            // starts on row 4. These numbers are then sent back explicitly in the settings and
            // preview calls.
            var rows = site.Json(HttpMethod.Post, "import/getdefaultsteptwoparameters?language=en", importer, new { sourceFile = file });
            Assert.Equal(new[] { 3, 4 }, new[] { (int)rows["headerRow"], (int)rows["firstDataRow"] });
            var defaults = site.Json(HttpMethod.Post, "import/getdefaultsettings?language=en", importer, new { sourceFile = file, headerRow = 3, firstDataRow = 4 });
            Assert.Equal("SKU", (string)defaults["keyColumnNames"].Single());
            // Four columns are mapped by their header. The fourth matches no feature, so its
            // featureName is null.
            Assert.Equal(new[] { "SKU", "Description", "Price", null }, defaults["settings"]["mappings"].Select(m => (string)m["featureName"]));
            // ImportAnyway must be absent from the feature validation options this user may pick.
            Assert.DoesNotContain("ImportAnyway", site.Json(HttpMethod.Get, "import/get-allowed-options?language=en", importer)["featureValidations"].Select(o => (string)o));
            // rows[1] is the second preview row. Its four cells include a value from the column
            // that no feature maps, so the preview shows that column too.
            var preview = site.Json(HttpMethod.Post, "import/getimportpreview?language=en", importer, new { sourceFile = file, headerRow = 3, firstDataRow = 4 });
            Assert.Equal(new[] { "TA-2", "A table", "99", "blue" }, preview["rows"][1].Select(c => (string)c));

            // The settings derived for products.xlsx are reused for a second workbook, so only the
            // content differs: a non-numeric Price cell makes validation name the value, the type
            // and the feature in its message.
            Assert.Equal("Success", (string)site.Json(HttpMethod.Post, "import/validatemappedfile?language=en", importer, new { sourceFile = file, settings = defaults["settings"] })["status"]);
            var bad = site.Json(HttpMethod.Post, "import/validatemappedfile?language=en", importer, new { sourceFile = upload("bad-price.xlsx"), settings = defaults["settings"] });
            Assert.Contains("'cheap' is no valid Number value for Price", (string)bad["message"]);

            // This sourceFile names a path on the test machine instead of an uploaded file. Any
            // status other than OK passes.
            Assert.NotEqual(HttpStatusCode.OK, site.Send(HttpMethod.Post, "import/getimportpreview?language=en", importer,
                new { sourceFile = new { fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../data/products.xlsx") }, headerRow = 3 }).StatusCode);
            // The order matters: another ImportData user is refused, then the owner deletes the
            // file, and only after that does a preview of the same file fail with BadRequest,
            // showing the file is gone.
            site.Json(HttpMethod.Post, $"import/deletefile?language=en&fileId={file["fileId"]}", otherImporter, expected: HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Post, $"import/deletefile?language=en&fileId={file["fileId"]}", importer);
            site.Json(HttpMethod.Post, "import/getimportpreview?language=en", importer, new { sourceFile = file, headerRow = 3 }, HttpStatusCode.BadRequest);
        }

        [Fact]
        public void A_mapping_set_is_saved_applied_to_headers_and_deleted()
        {
            // Saves a set for base feature Product that maps the header Colour to feature 3 and
            // skips invalid values. The answer carries the new id used below.
            var set = site.Json(HttpMethod.Post, "import/importmappingsets?language=en", importer,
                new { baseFeature = "Product", name = "Colours", userName = "editor", mappings = new[] { new { excelHeader = "Colour", featureId = 3 } }, settings = new { featureValidation = "SkipValue" } });
            // Single holds because no other test of this class saves a set.
            Assert.Equal("Colours", (string)site.Json(HttpMethod.Get, "import/importmappingsets/Product?language=en", importer).Single()["name"]);

            // Applies the set to three headers. SKU keeps the feature it was sent with, Colour
            // takes 3 from the set, and Weight, matched by neither, stays null and is the only
            // header warned about. The set's settings come back as well.
            var applied = site.Json(HttpMethod.Post, "import/importmappingsets/Product?language=en", importer,
                new { importMappingSetId = set["id"], mappings = new object[] { new { excelHeader = "SKU", featureId = 2 }, new { excelHeader = "Colour" }, new { excelHeader = "Weight" } } });
            Assert.Equal(new int?[] { 2, 3, null }, applied["mappings"].Select(m => (int?)m["featureId"]));
            Assert.Equal("Weight", (string)applied["warnings"].Single()["excelHeader"]);
            Assert.Equal("SkipValue", (string)applied["settings"]["featureValidation"]);

            // A different user may neither overwrite nor delete the set. After the owner deletes
            // it, reading it by id gives NotFound.
            site.Json(HttpMethod.Put, "import/importmappingsets?language=en", otherImporter, new { id = set["id"], baseFeature = "Product", userName = "other", mappings = new object[0], settings = new { } }, HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Delete, $"import/importmappingsets/Product/{set["id"]}?language=en", otherImporter, expected: HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Delete, $"import/importmappingsets/Product/{set["id"]}?language=en", importer);
            site.Json(HttpMethod.Get, $"import/importmappingsets/Product/{set["id"]}?language=en", importer, expected: HttpStatusCode.NotFound);
        }

        [Fact]
        public void Files_that_are_no_workbook_or_no_zip_are_refused()
        {
            // Three arbitrary bytes are refused both as a workbook and as an asset archive.
            Assert.Equal(HttpStatusCode.BadRequest, site.Upload("import/uploadsourcefile?language=en", importer, new byte[] { 1, 2, 3 }, "list.xlsx").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Upload("import/uploadassetfile?language=en", importer, new byte[] { 1, 2, 3 }, "assets.zip").StatusCode);
            // A 22-byte buffer, with its first four bytes set here and the rest zero, is accepted.
            // Both asset uploads use the name assets.zip, so refusal depends on the content, not
            // on the name.
            var emptyZip = new byte[22];
            new byte[] { (byte)'P', (byte)'K', 5, 6 }.CopyTo(emptyZip, 0);
            Assert.Equal(HttpStatusCode.OK, site.Upload("import/uploadassetfile?language=en", importer, emptyZip, "assets.zip").StatusCode);
        }
    }
}
