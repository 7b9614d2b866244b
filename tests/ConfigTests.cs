/*
 * Tests the configuration tree read from config/1/true. One fact builds nodes, moves them, sets a
 * choice and a default, adds a dependency and a relation, then reads everything back and deletes.
 * One fact checks which drops the area rules allow, and one checks the 400, 404 and 401 refusals.
 * tree reads the whole tree anew on each call, and node picks the single node of a name, throwing
 * unless there is exactly one.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class ConfigTests : IClassFixture<Site>
    {
        private readonly Site site;
        private readonly string admin;

        public ConfigTests(Site site)
        {
            this.site = site;
            admin = site.Token("name=admin&role=Admin");
        }

        private JToken tree() => site.Json(HttpMethod.Get, "config/1/true?language=en", admin);

        private JToken node(string name) => tree().Single(n => (string)n["name"] == name);

        [Fact]
        public void A_configuration_tree_is_created_changed_and_read_back()
        {
            var root = tree().Single(n => (bool)n["isRoot"]);
            var price = node("Price");
            // The new node's id is the whole response body; it is then moved under Price at
            // position 0, which the read-back checks through parentId.
            var added = (int)site.Json(HttpMethod.Post, $"config/create/{root["id"]}/3/updateOrder/0?language=en", admin);
            site.Json(HttpMethod.Put, $"config/{added}/move/{price["id"]}/0", admin);
            site.Json(HttpMethod.Put, "config/updateConfigChoice?language=en", admin, new { configID = price["id"], configRefID = 4, configChoice = "IsSelectableInDerivedFeature" });
            site.Json(HttpMethod.Put, "config/DefaultValue?language=en", admin, new[] { new { configId = price["id"], configRefId = 4, value = "12.5" } });
            // The default 12.5 is accepted for Price but cheap is refused with 400, so the stored
            // default stays 12.5.
            site.Json(HttpMethod.Put, "config/DefaultValue?language=en", admin, new[] { new { configId = price["id"], configRefId = 4, value = "cheap" } }, HttpStatusCode.BadRequest);
            site.Json(HttpMethod.Post, $"config/1/itemDependency/{root["id"]}/2?language=en", admin);
            var relation = (int)site.Json(HttpMethod.Post, $"config/create/{root["id"]}/6/updateOrder/0?language=en", admin);
            // Swapping the direction turns the relation node into a BackRelation, as the read-back
            // shows.
            site.Json(HttpMethod.Put, $"config/{relation}/swapRelationDirection/1/Relation?language=en", admin);

            var read = tree();
            Assert.Equal((int)price["id"], (int)read.Single(n => (int)n["id"] == added)["parentId"]);
            Assert.Equal("BackRelation", (string)read.Single(n => (int)n["id"] == relation)["nodeType"]);
            Assert.Equal(new[] { "IsSelectableInDerivedFeature", "12.5" }, new[] { (string)node("Price")["configChoice"], (string)node("Price")["defaultValue"] });
            // With the dependency on 2 added above, the ids 9 and 2 give true, while 1 alone gives
            // false.
            Assert.True((bool)site.Json(HttpMethod.Post, "config/isItemsInConfig", admin, new[] { 9, 2 }));
            Assert.False((bool)site.Json(HttpMethod.Post, "config/isItemsInConfig", admin, new[] { 1 }));

            // Delete answers one flag per id in order: Price is removed and 999 is not; the node
            // moved under Price disappears with it.
            Assert.Equal(new[] { true, false }, site.Json(HttpMethod.Delete, "config/delete?language=en", admin, new[] { (int)price["id"], 999 }).Select(b => (bool)b));
            Assert.DoesNotContain(tree(), n => (int)n["id"] == added || (string)n["name"] == "Price");
        }

        [Fact]
        public void A_drop_is_allowed_only_where_the_rules_of_the_area_allow_it()
        {
            var root = (int)tree().Single(n => (bool)n["isRoot"])["id"];
            var sku = (int)node("SKU")["id"];
            // drop sends the feature id as a one-element body and returns whether the drop at that
            // area relative to the onto node is allowed; the false segment is the same in every
            // call.
            bool drop(int onto, string area, int feature) => (bool)site.Json(HttpMethod.Put, $"config/1/doDrop/{onto}/{area}/false?language=en", admin, new[] { feature });

            Assert.True(drop(sku, "Into", 3));
            Assert.True(drop(sku, "Below", 3));
            // Feature 3 may go into or below SKU but not above the root, and feature 6 may not go
            // into SKU.
            Assert.False(drop(root, "Above", 3));
            Assert.False(drop(sku, "Into", 6));
        }

        [Fact]
        public void Missing_ids_are_refused_with_400_and_a_non_admin_may_not_change_the_tree()
        {
            // Id 0 counts as missing and answers 400, while the unknown id 999 answers 404; an
            // empty id list is also 400.
            site.Json(HttpMethod.Post, "config/create/1/0/updateOrder/0?language=en", admin, expected: HttpStatusCode.BadRequest);
            site.Json(HttpMethod.Post, "config/create/1/999/updateOrder/0?language=en", admin, expected: HttpStatusCode.NotFound);
            site.Json(HttpMethod.Post, "config/isItemsInConfig", admin, new int[0], HttpStatusCode.BadRequest);
            site.Json(HttpMethod.Put, "config/0/swapRelationDirection/1/Relation?language=en", admin, expected: HttpStatusCode.BadRequest);
            // A token without the Admin role is refused here with 401 rather than 403.
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send(HttpMethod.Post, "config/create/1/3/updateOrder/0?language=en", site.Token("name=editor")).StatusCode);
        }
    }
}
