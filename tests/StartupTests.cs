/*
 * Checks the status hub through plain HTTP connect, poll and disconnect routes, and checks the
 * generated OpenAPI document and its UI page. The hub test connects as admin, then causes a
 * mention and a queued mail job, and looks for both in what the polls return.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class StartupTests : IClassFixture<Site>
    {
        private readonly Site site;

        public StartupTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void The_status_hub_sends_a_connected_user_its_new_mentions_and_jobs()
        {
            var admin = site.Token("name=admin&role=Admin&CanManageOrganizationsAndOrganizationUsers=Write");
            // Connecting is refused without access_token, and also with the token cut after its
            // last dot, which drops everything after that dot. The full token yields a connection
            // id.
            Assert.Equal(HttpStatusCode.Forbidden, site.Send(HttpMethod.Get, "signalR/connect?hub=status").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, site.Send(HttpMethod.Get, $"signalR/connect?hub=status&access_token={admin.Substring(0, admin.LastIndexOf('.') + 1)}").StatusCode);
            var connection = (string)site.Json(HttpMethod.Get, $"signalR/connect?hub=status&access_token={admin}", null)["connectionId"];

            // The user created below needs organization 1, and requesting that user's welcome mail
            // is what should queue the SendOrganizationUserEmail job.
            site.Sql("insert into Organizations (ID, Name, Abbreviation) values (1, 'Acme', 'ACME')");
            site.Json(HttpMethod.Post, "notifications/comments/items/1/2/en?uiLanguage=en", site.Token("name=editor"), new { text = "See @admin", mentionedUserIds = new[] { "admin" } });
            site.Json(HttpMethod.Post, "organizations/users?sendWelcomeMail=true", admin, new { organizationId = 1, orgUserId = "john" });

            // Five polls are made and all their messages flattened, so the two expected statuses
            // may arrive in any poll. Each message's first argument is taken as the status.
            // FirstOrDefault with ?. means a status with no mentions or no jobs simply does not
            // match.
            var statuses = Enumerable.Range(0, 5).SelectMany(_ => site.Json(HttpMethod.Get, $"signalR/poll?connectionId={connection}", null)).Select(m => m["args"][0]).ToList();
            Assert.Contains(statuses, s => (string)s["notificationMentionStatus"]["mentions"].FirstOrDefault()?["text"] == "See @admin");
            Assert.Contains(statuses, s => (string)s["jobs"].FirstOrDefault()?["name"] == "SendOrganizationUserEmail");

            // After the disconnect the connection id is unknown, and polling it gives NotFound.
            site.Json(HttpMethod.Get, $"signalR/disconnect?connectionId={connection}", null);
            Assert.Equal(HttpStatusCode.NotFound, site.Send(HttpMethod.Get, $"signalR/poll?connectionId={connection}").StatusCode);
        }

        [Fact]
        public void The_openapi_document_lists_the_routes_with_their_operation_ids_tags_and_bodies()
        {
            var document = site.Json(HttpMethod.Get, "swagger/v1/swagger.json", null);
            var paths = document["paths"].Cast<JProperty>().Select(p => p.Name).ToList();
            // The paths must already come in invariant-culture order; the assertion compares the
            // list with its sorted copy.
            Assert.Equal(paths.OrderBy(p => p, System.StringComparer.InvariantCulture), paths);
            // The post on /usergroups must have exactly one tag and one parameter, taken from the
            // body. The upload route's last parameter must be form data.
            var groups = document["paths"]["/usergroups"]["post"];
            Assert.Equal("UserGroups_CreateNewUserGroup", (string)groups["operationId"]);
            Assert.Equal("UserGroups", (string)groups["tags"].Single());
            Assert.Equal("body", (string)groups["parameters"].Single()["in"]);
            Assert.Equal("formData", (string)document["paths"]["/import/uploadsourcefile"]["post"]["parameters"].Last()["in"]);
            // The UI page served at swagger must contain the title Renraro Web Client.
            Assert.Contains("Renraro Web Client", site.Send(HttpMethod.Get, "swagger").Content.ReadAsStringAsync().Result);
        }
    }
}
