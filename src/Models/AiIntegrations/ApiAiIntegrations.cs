/*
 * API shapes for the AI integration settings, value generation and prompt templates.
 * ApiAiIntegrationSettings reads the endpoint and model from the stored settings, and ToPatchModel
 * lays the request over the current settings field by field. The other classes derive from the
 * model types, so their ToModel returns the same object typed as the base.
 */
using Renraro.Model;

namespace Renraro.ClientAPI.Models.AiIntegrations
{
    /// <summary>
    /// The OpenAI settings of the AI integration; the key is only written, never answered
    /// </summary>
    public class ApiAiIntegrationSettings
    {
        public ApiAiIntegrationSettings()
        {
        }

        public ApiAiIntegrationSettings(AiIntegrationSettings settings)
        {
            // Null-conditional reads make missing settings, or a missing OpenAi section, give
            // nulls instead of throwing.
            Endpoint = settings?.OpenAi?.Endpoint;
            Model = settings?.OpenAi?.Model;
        }

        public string Endpoint { get; set; }

        /// <summary>
        /// Example: a patch that sets only Model keeps the current endpoint and key.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// The copying constructor leaves this null, so the stored key is not sent back; in a
        /// patch, null keeps the current key.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// The current settings with what is given here
        /// </summary>
        public AiIntegrationSettings ToPatchModel(AiIntegrationSettings currentSettings) => new AiIntegrationSettings
        {
            OpenAi = new OpenAiSettings
            {
                Endpoint = Endpoint ?? currentSettings?.OpenAi?.Endpoint,
                Model = Model ?? currentSettings?.OpenAi?.Model,
                ApiKey = ApiKey ?? currentSettings?.OpenAi?.ApiKey,
            },
        };
    }

    public class ApiAiIntegrationValueGeneration : AiIntegrationValueGeneration
    {
        public AiIntegrationValueGeneration ToModel() => this;
    }

    public class ApiAiIntegrationValueGenerationResult : AiIntegrationValueGenerationResult
    {
        public ApiAiIntegrationValueGenerationResult(AiIntegrationValueGenerationResult result)
        {
            Prompt = result.Prompt;
            Value = result.Value;
        }
    }

    public class ApiAiValueGenerationTemplate : AiValueGenerationTemplate
    {
        public ApiAiValueGenerationTemplate()
        {
        }

        public ApiAiValueGenerationTemplate(AiValueGenerationTemplate template)
        {
            Id = template.Id;
            Name = template.Name;
            BaseFeatureId = template.BaseFeatureId;
            FeatureId = template.FeatureId;
            Prompt = template.Prompt;
        }

        public AiValueGenerationTemplate ToModel() => this;
    }
}
