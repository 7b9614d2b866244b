/*
 * Tests the customized views of item 7: views are created and changed through one update endpoint,
 * nested with move and read back as a tree, and a request without a body is refused.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class CustomizedViewsTests : IClassFixture<Site>
    {
        private readonly Site site;

        public CustomizedViewsTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void Views_are_created_updated_moved_and_read_back_as_a_tree()
        {
            var admin = site.Token("name=admin&role=Admin");
            // Without itemId the update creates a view and returns its new itemId; with itemId, as
            // in the third call, it replaces that view's caption and features.
            var basics = (int)site.Json(HttpMethod.Post, "customizedViews/7/update?language=en", admin, new { caption = "Basics", features = new[] { new { id = 2 } } })["itemId"];
            var prices = (int)site.Json(HttpMethod.Post, "customizedViews/7/update?language=en", admin, new { caption = "Prices", features = new[] { new { id = 4 } } })["itemId"];
            var updated = site.Json(HttpMethod.Post, "customizedViews/7/update?language=en", admin, new { itemId = prices, caption = "Prices and images", features = new[] { new { id = 4 }, new { id = 5 } } });
            // Features come back named in the order sent, 4 as Price and 5 as Image.
            Assert.Equal(new[] { "Price", "Image" }, updated["features"].Select(f => (string)f["name"]));

            // Moving prices onto basics makes basics its parent; the full list keeps basics first,
            // and the read under basics returns only prices.
            site.Json(HttpMethod.Post, $"customizedViews/7/move/{prices}/{basics}", admin);
            var views = site.Json(HttpMethod.Get, "customizedViews/7?language=en", admin)["views"];
            Assert.Equal(new[] { basics, prices }, views.Select(v => (int)v["itemId"]));
            Assert.Equal(basics, (int)views[1]["parentId"]);
            Assert.Equal("Prices and images", (string)site.Json(HttpMethod.Get, $"customizedViews/7/{basics}?language=en", admin)["views"].Single()["caption"]);

            // A move without a target takes prices out again, so nothing is left in the context of
            // basics.
            site.Json(HttpMethod.Post, $"customizedViews/7/move/{prices}", admin);
            Assert.Empty(site.Json(HttpMethod.Get, $"customizedViews/7?language=en&inContextOf={basics}", admin)["views"]);
        }

        [Fact]
        public void A_view_missing_from_the_body_is_refused()
        {
            // Even a token without the Admin role gets 400 here, because the body is missing.
            site.Json(HttpMethod.Post, "customizedViews/7/update?language=en", site.Token("name=admin"), expected: HttpStatusCode.BadRequest);
        }
    }
}
