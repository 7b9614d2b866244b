/*
 * Exercises comments on items and the mentions they create, using tokens made inside each test. A
 * comment lists the users it mentions in mentionedUserIds. Each mention can be read by its user,
 * filtered by status and date, and marked read, and it is moved or dropped when the comment's text
 * and mentions are updated. The tests share one Site, so each test comments on a different item
 * id.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class NotificationsTests : IClassFixture<Site>
    {
        private readonly Site site;

        public NotificationsTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void A_comment_mentions_a_user_who_reads_it_and_its_update_moves_the_mention()
        {
            var admin = site.Token("name=admin&role=Admin");
            var editor = site.Token("name=editor");
            // The comment is posted on item 5 and read back from that item below. Single holds
            // there because only this test comments on item 5.
            var comment = site.Json(HttpMethod.Post, "notifications/comments/items/5/2/en?uiLanguage=en", admin, new { text = "Look @editor", mentionedUserIds = new[] { "editor" } });
            // The editor sees the admin's comment under the display name Administrator, not under
            // the token's name admin.
            Assert.Equal("Administrator", (string)site.Json(HttpMethod.Get, "notifications/comments/items/5?language=en", editor).Single()["displayName"]);

            Assert.Contains("editor", site.Json(HttpMethod.Get, "notifications/mentions/users?language=en", admin).Select(u => (string)u["userId"]));
            var mention = site.Json(HttpMethod.Get, "notifications/mentions/editor?language=en&status=Unread", editor).Single();
            Assert.Equal("Look @editor", (string)mention["text"]);
            // The mention is marked read using the id taken from the unread list. Afterwards the
            // unread filter is empty, the read filter with an early from-date finds the mention,
            // and an early to-date finds nothing.
            site.Json(HttpMethod.Put, $"notifications/mentions/{mention["id"]}/read?language=en", editor);
            Assert.Empty(site.Json(HttpMethod.Get, "notifications/mentions/editor?language=en&status=Unread", editor));
            Assert.Single(site.Json(HttpMethod.Get, "notifications/mentions/editor?language=en&status=Read&fromdate=2020-01-01T00:00:00Z", editor));
            Assert.Empty(site.Json(HttpMethod.Get, "notifications/mentions/editor?language=en&todate=2020-01-01T00:00:00Z", editor));

            // The editor may not change the admin's comment. The admin's update replaces the
            // mentions, so the editor's list, read with no status filter, becomes empty and the
            // admin gains one mention with the new text.
            site.Json(HttpMethod.Put, $"notifications/comments/{comment["id"]}?language=en", editor, new { id = comment["id"], text = "Mine" }, HttpStatusCode.Forbidden);
            site.Json(HttpMethod.Put, $"notifications/comments/{comment["id"]}?language=en", admin, new { id = comment["id"], text = "Now @admin", mentionedUserIds = new[] { "admin" } });
            Assert.Empty(site.Json(HttpMethod.Get, "notifications/mentions/editor?language=en", editor));
            Assert.Equal("Now @admin", (string)site.Json(HttpMethod.Get, "notifications/mentions/admin?language=en", admin).Single()["text"]);

            // Deleting the comment leaves item 5 with no comments.
            site.Json(HttpMethod.Delete, $"notifications/comments/{comment["id"]}?language=en", admin);
            Assert.Empty(site.Json(HttpMethod.Get, "notifications/comments/items/5?language=en", admin));
        }

        [Fact]
        public void A_comment_of_a_deleted_user_shows_that_the_user_was_deleted()
        {
            // The commenter's token is named gone, and the created comment comes back with the
            // display name used for a deleted user.
            var comment = site.Json(HttpMethod.Post, "notifications/comments/items/6/2/en?uiLanguage=en", site.Token("name=gone"), new { text = "Bye" });
            Assert.Equal("The user was deleted", (string)comment["displayName"]);
        }

        [Fact]
        public void A_comment_update_whose_ids_differ_is_refused()
        {
            // The id in the path is 1 and the id in the body is 2, and the site refuses this as
            // BadRequest.
            site.Json(HttpMethod.Put, "notifications/comments/1?language=en", site.Token("name=admin"), new { id = 2, text = "x" }, HttpStatusCode.BadRequest);
        }
    }
}
