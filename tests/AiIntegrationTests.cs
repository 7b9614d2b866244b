using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Renraro.ClientAPI.Tests
{
    public class AiIntegrationTests : IClassFixture<Site>
    {
        private readonly Site site;
        private readonly string manager;

        public AiIntegrationTests(Site site)
        {
            this.site = site;
            // The manager token carries both Admin and ManageAiIntegration; the last fact shows
            // that Admin alone is refused settings and template changes.
            manager = site.Token("name=admin&role=Admin&role=ManageAiIntegration");
            site.Json(new HttpMethod("PATCH"), "ai-integration/settings", manager, new { endpoint = $"http://127.0.0.1:{site.StubsPort}/v1", model = "test", apiKey = "key" });
        }

        [Fact]
        public void Values_are_generated_from_prompts_and_templates_with_the_items_values()
        {
            Assert.Equal($"http://127.0.0.1:{site.StubsPort}/v1", (string)site.Json(HttpMethod.Get, "ai-integration/settings", manager)["endpoint"]);
            // The placeholders {Product} and {Price} are filled from item 1's values, so the
            // resolved prompt reads Describe Chair for 49.95.
            var request = new { baseFeatureId = 1, itemId = 1, featureId = 3, prompt = "Describe {Product} for {Price}" };
            Assert.Equal("Describe Chair for 49.95", (string)site.Json(HttpMethod.Post, "ai-integration/value-generation/resolved-prompt", manager, request)["prompt"]);
            // Only a substring of the generated value is checked, so the rest of the reply does
            // not matter.
            Assert.Contains("Chair Describe", (string)site.Json(HttpMethod.Post, "ai-integration/value-generation", manager, request)["value"]);

            var template = (int)site.Json(HttpMethod.Post, "ai-integration/value-generation/templates", manager, new { name = "Sku", baseFeatureId = 1, featureId = 3, prompt = "About {SKU}" })["id"];
            site.Json(HttpMethod.Put, "ai-integration/value-generation/templates", manager, new { id = template, name = "Sku", baseFeatureId = 1, featureId = 3, prompt = "All about {SKU}" });
            // Each listing holds exactly one template, whether unfiltered, for base feature 1, or
            // for base feature 1 and feature 3, so the PUT changed the template instead of adding
            // a second one.
            Assert.Single(site.Json(HttpMethod.Get, "ai-integration/value-generation/templates", manager));
            Assert.Single(site.Json(HttpMethod.Get, "ai-integration/value-generation/1/templates", manager));
            Assert.Single(site.Json(HttpMethod.Get, "ai-integration/value-generation/1/templates/3", manager));
            Assert.Equal("All about {SKU}", (string)site.Json(HttpMethod.Get, $"ai-integration/value-generation/templates/{template}", manager)["prompt"]);
            // With templateId instead of prompt, the prompt comes from the stored template, its
            // {SKU} filled from item 1 as CH-1.
            Assert.Equal("All about CH-1", (string)site.Json(HttpMethod.Post, "ai-integration/value-generation", manager, new { baseFeatureId = 1, itemId = 1, featureId = 3, templateId = template })["prompt"]);
            site.Json(HttpMethod.Delete, $"ai-integration/value-generation/templates/{template}", manager);
            site.Json(HttpMethod.Get, $"ai-integration/value-generation/templates/{template}", manager, expected: HttpStatusCode.NotFound);
        }

        [Fact]
        public void The_ai_mapper_maps_import_headers_to_the_selectable_features()
        {
            site.Json(HttpMethod.Get, "config/1/true?language=en", manager);
            site.Json(HttpMethod.Put, "config/updateConfigChoice?language=en", manager, new { configID = 4, configRefID = 4, configChoice = "IsSelectableInDerivedFeature" });
            // Only the header price finds a feature, 4, which the choice set just above made
            // selectable; SKU finds none, so its featureId comes back null.
            var mapped = site.Json(HttpMethod.Post, "import/ai-mapper?language=en", manager,
                new { settings = new { baseFeatureName = "Product", mappings = new[] { new { excelHeader = "price" }, new { excelHeader = "SKU" } } } });
            Assert.Equal(new int?[] { 4, null }, mapped["settings"]["mappings"].Select(m => (int?)m["featureId"]));
        }

        [Fact]
        public void Saving_the_settings_or_changing_templates_needs_the_role()
        {
            // Admin without ManageAiIntegration gets 403 both here and on the settings PATCH,
            // whose detail names the missing role.
            site.Json(HttpMethod.Delete, "ai-integration/value-generation/templates/1", site.Token("name=admin&role=Admin"), expected: HttpStatusCode.Forbidden);
            var refusal = site.Json(new HttpMethod("PATCH"), "ai-integration/settings", site.Token("name=admin&role=Admin"), new { model = "other" }, HttpStatusCode.Forbidden);
            Assert.Equal("This requires the role Manage AI integration.", (string)refusal["detail"]);
        }
    }
}
