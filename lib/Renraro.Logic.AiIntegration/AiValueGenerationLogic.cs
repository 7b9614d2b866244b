/*
 * Fills an item's values into a prompt and asks a chat model for a generated value, and asks the
 * model to map an import's Excel headers to features. ValueGeneration first resolves the prompt
 * through ValueGenerationResolvedPrompt, then sends the text to the chat completion service and
 * keeps the answer beside it. ImportAiMapper sends the headers and feature names in one request,
 * reads a JSON object out of the answer, and sets the feature of each mapping whose header the
 * object names.
 */
using Newtonsoft.Json.Linq;
using Pims;
using Pims.Api;
using Renraro.Ai.OpenAi.Services;
using Renraro.Api;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Model.ImporterStandardItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Renraro.Logic.AiIntegration
{
    public static class AiValueGenerationLogic
    {
        /// <summary>
        /// Asks the model the resolved prompt; its answer is the generated value
        /// </summary>
        public static async Task<AiIntegrationValueGenerationResult> ValueGeneration(ISesInfo sesInfo, IOpenAIService openAiService, AiIntegrationValueGeneration valueGeneration)
        {
            var result = ValueGenerationResolvedPrompt(sesInfo, valueGeneration);
            result.Value = await openAiService.GetChatCompletion(result.Prompt);
            return result;
        }

        /// <summary>
        /// The request's prompt, or its template's, with each {Feature name} replaced by the item's value in the request's language
        /// </summary>
        public static AiIntegrationValueGenerationResult ValueGenerationResolvedPrompt(ISesInfo sesInfo, AiIntegrationValueGeneration valueGeneration)
        {
            // A TemplateId takes precedence: the template's prompt is used and the request's own
            // Prompt is ignored.
            var prompt = valueGeneration.TemplateId.HasValue ? sesInfo.DAL.AiValueGenerationTemplates.Get(valueGeneration.TemplateId.Value).Prompt : valueGeneration.Prompt;
            // Checked before the item is queried, so a blank template prompt is caught here too.
            prompt.ThrowIfNullOrWhitespace(nameof(valueGeneration.Prompt));
            // Selects every feature of the one item, in the request's single language; no matching
            // row ends in NotFoundException.
            var row = new RenraroApi(sesInfo).ExecuteQuery($"<Query><Select languages='{valueGeneration.Language}'><Feature id='*' /></Select><From id='{valueGeneration.BaseFeatureId}' />" +
                $"<Where><Clause id='id' operator='=' value='{valueGeneration.ItemId}' /></Where></Query>").FindByID(valueGeneration.ItemId)
                ?? throw new NotFoundException($"The item {valueGeneration.ItemId} does not exist.");
            // Only the base feature and its child features are substituted, so a placeholder
            // naming any other feature stays as written. For example, "Describe {Color}" with
            // Color = "red" becomes "Describe red".
            foreach (var feature in sesInfo.Cache.Features.All.Where(f => f.ID == valueGeneration.BaseFeatureId || f.BaseFeatureID == valueGeneration.BaseFeatureId))
            {
                // A String value is used first, then Text, and otherwise an empty string.
                var value = (ValueSingle)row.GetValue(new Feature(feature));
                prompt = prompt.Replace("{" + feature.Name + "}", value.String ?? value.Text ?? "");
            }
            return new AiIntegrationValueGenerationResult { Prompt = prompt };
        }

        /// <summary>
        /// Asks the model to map the import's Excel headers to the features (an answer {"header": "feature name"}), and maps the headers it maps
        /// </summary>
        public static async Task<IImportStandardItemsSettings> ImportAiMapper(ISesInfo sesInfo, IOpenAIService openAiService, List<ICFeature> features, IImportStandardItemsSettings settings)
        {
            var answer = await openAiService.GetChatCompletion("Map each Excel header to one of the features. Answer only with a JSON object {\"header\": \"feature\"}.\n" +
                $"Headers: {string.Join(", ", settings.Mappings.Select(m => m.ExcelHeader))}\nFeatures: {string.Join(", ", features.Select(f => f.Name))}");
            // The answer may wrap the JSON in other text, so only the span from the first '{' to
            // the last '}' is parsed; with no '{' every mapping stays unchanged.
            var start = answer.IndexOf('{');
            var mapped = start < 0 ? new JObject() : JObject.Parse(answer.Substring(start, answer.LastIndexOf('}') - start + 1));
            foreach (var mapping in settings.Mappings)
            {
                // A header that is absent from the answer yields null and matches no feature, so
                // its mapping keeps its earlier values. Names compare ignoring case, and the
                // feature's own spelling is stored.
                var feature = features.FirstOrDefault(f => string.Equals(f.Name, (string)mapped[mapping.ExcelHeader], StringComparison.OrdinalIgnoreCase));
                if (feature != null)
                {
                    mapping.FeatureId = feature.ID;
                    mapping.FeatureName = feature.Name;
                }
            }
            // The settings object passed in is changed in place and returned.
            return settings;
        }
    }
}
