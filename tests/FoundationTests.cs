/*
 * Tests the language and user group endpoints and the refusals shared across the API: 401 without
 * a valid token, 403 without the Admin role, and 400 or 415 for bodies that cannot be read. Admin
 * builds a fresh admin token on each use.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class FoundationTests : IClassFixture<Site>
    {
        private readonly Site site;

        public FoundationTests(Site site)
        {
            this.site = site;
        }

        private string Admin => site.Token("name=admin&role=Admin");

        [Fact]
        public void Languages_are_listed_read_with_their_users_and_updated_only_under_a_licence()
        {
            // By default only the active languages en and nl are listed; includeInactive adds de.
            Assert.Equal(new[] { "en", "nl" }, site.Json(HttpMethod.Get, "languages", Admin).Select(l => (string)l["language"]));
            Assert.Contains("de", site.Json(HttpMethod.Get, "languages?includeInactive=true", Admin).Select(l => (string)l["language"]));

            var dutch = site.Json(HttpMethod.Get, "languages/nl", Admin);
            Assert.Equal("Dutch", (string)dutch["name"]);
            // A single language comes with its users, and nl has only editor.
            Assert.Equal(new[] { "editor" }, dutch["users"].Select(u => (string)u["userId"]));
            site.Json(HttpMethod.Get, "languages/xx", Admin, expected: HttpStatusCode.NotFound);

            // Updating a language is refused with 403, whose detail mentions the licence.
            var refusal = site.Json(new HttpMethod("PATCH"), "languages?uiLanguage=en", Admin, new { language = "de", name = "German", isActive = true }, HttpStatusCode.Forbidden);
            Assert.Contains("licence", (string)refusal["detail"]);
        }

        [Fact]
        public void User_groups_are_created_read_updated_and_deleted()
        {
            var created = site.Json(HttpMethod.Post, "usergroups", Admin, new { groupId = "buyers", name = "Buyers", isActive = true, users = new[] { new { userId = "admin" } } });
            // Creating a group returns it with its users; posting an existing groupId again
            // answers 400.
            Assert.Equal("admin", (string)created["users"][0]["userId"]);
            site.Json(HttpMethod.Post, "usergroups", Admin, new { groupId = "buyers" }, HttpStatusCode.BadRequest);

            site.Json(new HttpMethod("PATCH"), "usergroups", Admin, new { groupId = "buyers", name = "Old buyers", isActive = false, users = new[] { new { userId = "editor" } } });
            // A PATCH naming the unknown user nobody is refused with 400 and leaves the earlier
            // update in place, as the read below shows.
            site.Json(new HttpMethod("PATCH"), "usergroups", Admin, new { groupId = "buyers", name = "Refused", users = new[] { new { userId = "admin" }, new { userId = "nobody" } } }, HttpStatusCode.BadRequest);
            var read = site.Json(HttpMethod.Get, "usergroups/buyers", Admin);
            Assert.Equal("Old buyers", (string)read["name"]);
            Assert.Equal("editor", (string)read["users"].Single()["userId"]);
            // The update made the group inactive, so the default listing leaves it out and
            // includeInactive brings it back.
            Assert.DoesNotContain("buyers", site.Json(HttpMethod.Get, "usergroups", Admin).Select(g => (string)g["groupId"]));
            Assert.Contains("buyers", site.Json(HttpMethod.Get, "usergroups?includeInactive=true", Admin).Select(g => (string)g["groupId"]));

            site.Json(HttpMethod.Delete, "usergroups/buyers", Admin);
            site.Json(HttpMethod.Get, "usergroups/buyers", Admin, expected: HttpStatusCode.NotFound);
        }

        [Fact]
        public void A_caller_without_a_valid_token_is_refused_with_401()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send(HttpMethod.Get, "usergroups").StatusCode);
            // Cutting the last two characters off an admin token makes it invalid, which is
            // refused with 401 just like no token.
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send(HttpMethod.Get, "languages", Admin.Substring(0, Admin.Length - 2)).StatusCode);
        }

        [Fact]
        public void A_caller_without_the_admin_role_cannot_manage_user_groups()
        {
            site.Json(HttpMethod.Get, "usergroups", site.Token("name=editor"), expected: HttpStatusCode.Forbidden);
        }

        [Fact]
        public void An_invalid_body_is_answered_with_400()
        {
            // The text stops after the first key, so it cannot be read as a group and answers 400;
            // a multipart upload to the same endpoint answers 415.
            site.Json(HttpMethod.Post, "usergroups", Admin, "{\"groupId\":", HttpStatusCode.BadRequest);
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, site.Upload("usergroups", Admin, new byte[0], "groups.txt").StatusCode);
        }
    }
}
