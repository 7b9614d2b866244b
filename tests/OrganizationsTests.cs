/*
 * Tests organizations and organization users with Admin tokens that differ only in their
 * organization permission, Full or Write. One test walks a single user through creation, mails,
 * activation, self-editing, password reset and deletion, and each step reads state the previous
 * step left.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class OrganizationsTests : IClassFixture<Site>
    {
        private readonly Site site;
        private readonly string full;
        private readonly string write;

        public OrganizationsTests(Site site)
        {
            this.site = site;
            full = site.Token("name=admin&role=Admin&CanManageOrganizationsAndOrganizationUsers=Full");
            write = site.Token("name=admin&role=Admin&CanManageOrganizationsAndOrganizationUsers=Write");
            // xUnit runs the constructor for each test. The insert or ignore keeps the repeated
            // seeding from failing on the existing ids, and it puts organization 3 back for any
            // test that runs after it was deleted.
            site.Sql("insert or ignore into Organizations (ID, Name, Abbreviation, IsActive) values (1, 'Acme', 'ACME', 1), (2, 'Old', 'OLD', 0), (3, 'Gone', 'GONE', 1)");
        }

        [Fact]
        public void Organizations_are_read_by_state_and_deleted_while_saving_needs_a_licence()
        {
            // The all route lists inactive organizations, the plain list does not, and
            // activityState=Deactivated yields only Old.
            Assert.Contains("Old", site.Json(HttpMethod.Get, "organizations/all", full).Select(o => (string)o["name"]));
            Assert.DoesNotContain("Old", site.Json(HttpMethod.Get, "organizations", full).Select(o => (string)o["name"]));
            Assert.Equal("Old", (string)site.Json(HttpMethod.Get, "organizations?activityState=Deactivated", full).Single()["name"]);
            Assert.Equal("ACME", (string)site.Json(HttpMethod.Get, "organizations/1", full)["abbreviation"]);
            // Creating an organization is Forbidden even with Full permission.
            site.Json(HttpMethod.Post, "organizations", full, new { name = "New", abbreviation = "NEW" }, HttpStatusCode.Forbidden);

            site.Json(HttpMethod.Delete, "organizations/3", full);
            site.Json(HttpMethod.Get, "organizations/3", full, expected: HttpStatusCode.NotFound);
        }

        [Fact]
        public void An_organization_user_is_inserted_mailed_activated_and_read_back_as_active()
        {
            // The user id is built from the organization's abbreviation, an underscore and the
            // orgUserId, as the expected value shows.
            var user = site.Json(HttpMethod.Post, "organizations/users?sendWelcomeMail=true", write, new { organizationId = 1, orgUserId = "john", email = "john@acme.test" });
            Assert.Equal("ACME_john", (string)user["userId"]);
            // Sending the welcome mail again replaces the activation guid, so from here on only
            // the guid read after the mail is used.
            var guid = (string)site.Json(HttpMethod.Get, $"organizations/users/{user["id"]}", write)["activationGuid"];
            site.Json(HttpMethod.Get, $"organizations/users/{user["id"]}/sendwelcomeemail", write);
            var mailed = (string)site.Json(HttpMethod.Get, $"organizations/users/{user["id"]}", write)["activationGuid"];
            Assert.NotEqual(guid, mailed);

            // Activation routes take no token; the guid alone finds the user. Retyped passwords
            // that differ give BadRequest, matching ones activate the user, and the user's status
            // becomes Active.
            Assert.Equal("john@acme.test", (string)site.Json(HttpMethod.Get, $"organizations/users/activation/{mailed}", null)["email"]);
            site.Json(HttpMethod.Post, $"organizations/users/activation/{mailed}/activate", null, new { newPassword = "secret123", newPasswordRetyped = "secret124" }, HttpStatusCode.BadRequest);
            site.Json(HttpMethod.Post, $"organizations/users/activation/{mailed}/activate", null, new { newPassword = "secret123", newPasswordRetyped = "secret123" });
            Assert.Equal("Active", (string)site.Json(HttpMethod.Get, "organizations/1/users", write).Single(u => (string)u["userId"] == "ACME_john")["status"]);

            // A token for the organization user itself, carrying its database id, may rename that
            // user but is refused for any other id.
            var self = site.Token($"name=ACME_john&organizationUser=ACME_john&organizationUserId={user["id"]}");
            Assert.Equal("Johnny", (string)site.Json(new HttpMethod("PATCH"), "organizations/users", self, new { id = user["id"], name = "Johnny" })["name"]);
            site.Json(new HttpMethod("PATCH"), "organizations/users", self, new { id = 999, name = "Other" }, HttpStatusCode.Forbidden);

            // The reset mail sets a guid whose expiry is then moved into the past straight in the
            // database, so a reset with that guid gives BadRequest. The update changes only the
            // expiry, so the guid read afterwards is still the mailed one.
            site.Json(HttpMethod.Get, $"organizations/users/{user["id"]}/sendresetpasswordmail", write);
            site.Sql($"update OrganizationUsers set ActivationGuidExpiry = '2020-01-01 00:00:00' where Id = {user["id"]}");
            var reset = site.Json(HttpMethod.Get, $"organizations/users/{user["id"]}", write)["activationGuid"];
            site.Json(HttpMethod.Post, $"organizations/users/activation/{reset}/resetpassword", null, new { newPassword = "secret456", newPasswordRetyped = "secret456" }, HttpStatusCode.BadRequest);

            // After deletion the user no longer appears in the list of all organization users.
            site.Json(HttpMethod.Delete, $"organizations/users/{user["id"]}", write);
            Assert.DoesNotContain(site.Json(HttpMethod.Get, "organizations/users", write), u => (string)u["userId"] == "ACME_john");
        }

        [Fact]
        public void A_caller_without_the_organizations_role_is_refused()
        {
            // Write permission is not enough to list organizations, and an Admin without the
            // organization permission may not list users.
            site.Json(HttpMethod.Get, "organizations", write, expected: HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Get, "organizations/users", site.Token("name=admin&role=Admin"), expected: HttpStatusCode.Forbidden);
        }
    }
}
