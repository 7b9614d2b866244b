/*
 * Tests dashboards and their widgets. A counter widget is created and evaluated before and after a
 * row is written straight into ItemValues. Then a dashboard holding the widget is shared with one
 * user, renamed, read and deleted, and a non-admin is refused the administration listing.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class DashboardTests : IClassFixture<Site>
    {
        private readonly Site site;

        public DashboardTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void A_dashboard_with_a_widget_is_kept_and_the_widget_counts_the_items()
        {
            var admin = site.Token("name=admin&role=Admin");
            var settings = new { action = "CountItemsWithValue", baseFeatureIds = new[] { 1 }, featureId = 4 };
            var widget = (int)site.Json(HttpMethod.Post, "widgets?language=en", admin, new { title = "Priced", widgetType = "Counter", settings })["id"];
            Assert.Equal(1, (int)site.Json(HttpMethod.Get, $"widgets/{widget}/true?language=en", admin)["result"]["count"]);
            // The row gives item 2 the value 120 for feature 4 directly in the database, past the
            // API.
            site.Sql("insert into ItemValues (ItemID, FeatureID, String) values (2, 4, '120')");
            // After the insert, the false segment still counts 1 while true lists items 1 and 2,
            // so that segment decides whether the new row is seen.
            Assert.Equal(1, (int)site.Json(HttpMethod.Get, $"widgets/{widget}/false?language=en", admin)["result"]["count"]);
            Assert.Equal(new[] { 1, 2 }, site.Json(HttpMethod.Get, $"widgets/{widget}/true?language=en", admin)["result"]["itemIds"].Select(i => (int)i));
            // widgetData evaluates the settings without a stored widget; after the insert no item
            // of base feature 1 lacks feature 4, so the count is 0.
            Assert.Equal(0, (int)site.Json(HttpMethod.Post, "widgetData?language=en", admin, new { widgetType = "Counter", action = "CountItemsWithoutValue", baseFeatureIds = new[] { 1 }, featureId = 4 })["count"]);

            // Only the listed user editor sees the dashboard; any other user's list is empty.
            var dashboard = (int)site.Json(HttpMethod.Post, "dashboards?language=en", admin, new { name = "Home", widgetIds = new[] { widget }, userIds = new[] { "editor" } })["id"];
            Assert.Equal("Home", (string)site.Json(HttpMethod.Get, "dashboards?language=en", site.Token("name=editor")).Single()["name"]);
            Assert.Empty(site.Json(HttpMethod.Get, "dashboards?language=en", site.Token("name=other")));
            // The PATCH carries the id in the body and renames the dashboard to Start, as the read
            // below confirms.
            site.Json(new HttpMethod("PATCH"), "dashboards?language=en", admin, new { id = dashboard, name = "Start", widgetIds = new[] { widget } });
            Assert.Equal("Start", (string)site.Json(HttpMethod.Get, $"dashboards/{dashboard}?language=en", admin)["name"]);
            site.Json(HttpMethod.Delete, $"dashboards/{dashboard}?language=en", admin);
            site.Json(HttpMethod.Get, $"dashboards/{dashboard}?language=en", admin, expected: HttpStatusCode.NotFound);
        }

        [Fact]
        public void Only_an_admin_administers_dashboards()
        {
            site.Json(HttpMethod.Get, "dashboards?language=en&getForAdministration=true", site.Token("name=editor"), expected: HttpStatusCode.Forbidden);
        }
    }
}
