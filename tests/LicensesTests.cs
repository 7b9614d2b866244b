/*
 * Checks the licence area of a site that holds no licence: counting still works, while licence
 * reads, licence updates and content stores are refused. The admin token carries only the Admin
 * role.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class LicensesTests : IClassFixture<Site>
    {
        private readonly Site site;
        private readonly string admin;

        public LicensesTests(Site site)
        {
            this.site = site;
            admin = site.Token("name=admin&role=Admin");
        }

        [Fact]
        public void The_restrictions_status_counts_what_the_database_holds()
        {
            // Items, users and active languages are written straight into the database. The six
            // expected numbers are compared in the order the array lists the fields, so changing
            // these inserts changes the expected counts.
            site.Sql("insert into Items (BaseFeatureID, SupplierItemStatus) values (1, 'INTERNAL'), (1, 'SUBMITTED'), (6, 'INTERNAL');" +
                "insert into Users (UserId, Role) values ('r1', 'Reader'), ('r2', 'Reader'), ('a2', 'Admin'); update Languages set IsActive = 1");
            var status = site.Json(HttpMethod.Get, "licenses/status", admin);
            Assert.Equal(new[] { 4, 1, 3, 2, 1, 2 }, new[] { (int)status["items"]["currentSkuCount"], (int)status["items"]["currentSupplierItemsCount"],
                (int)status["languages"]["activeLanguagesCount"], (int)status["users"]["activeAdministratorsCount"],
                (int)status["users"]["activeEditorsCount"], (int)status["users"]["activeReadersCount"] });
        }

        [Fact]
        public void No_licence_verifies_and_the_licence_service_refuses_to_issue_one()
        {
            // Without a token both licence reads are Forbidden. An update is Forbidden whether its
            // body is empty or names a licence, and for the second the problem detail mentions
            // that the licence service refused.
            site.Json(HttpMethod.Get, "licenses?language=en", null, expected: HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Get, "licenses/supplierportal?language=en", null, expected: HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Post, "licenses/update", admin, new { }, HttpStatusCode.Forbidden);
            var refusal = site.Json(HttpMethod.Post, "licenses/update", admin, new { id = "L-1", licenseHolderName = "Acme" }, HttpStatusCode.Forbidden);
            Assert.Contains("licence service refused", (string)refusal["detail"]);
        }

        [Fact]
        public void Content_stores_are_refused_without_a_licence()
        {
            // Even the Admin token is refused on both content-store routes.
            site.Json(HttpMethod.Get, "content-stores", admin, expected: HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Get, "content-stores/tenant/settings", admin, expected: HttpStatusCode.Forbidden);
        }
    }
}
