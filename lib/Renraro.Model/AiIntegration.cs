namespace Renraro.Model
{
    public class AiIntegrationSettings
    {
        public OpenAiSettings OpenAi { get; set; }
    }

    /// <summary>
    /// Where the OpenAI-compatible chat completions service is, its key and the model to ask
    /// </summary>
    public class OpenAiSettings
    {
        public string Endpoint { get; set; }

        public string ApiKey { get; set; }

        public string Model { get; set; }
    }

    /// <summary>
    /// A value to generate for an item's feature from a prompt, or from a template's prompt; {Feature name} in it stands for the item's value
    /// </summary>
    public class AiIntegrationValueGeneration
    {
        public int BaseFeatureId { get; set; }

        public int ItemId { get; set; }

        public int FeatureId { get; set; }

        public string Language { get; set; }

        public string Prompt { get; set; }

        public int? TemplateId { get; set; }
    }

    public class AiIntegrationValueGenerationResult
    {
        public string Prompt { get; set; }

        public string Value { get; set; }
    }

    public class AiValueGenerationTemplate
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int BaseFeatureId { get; set; }

        public int? FeatureId { get; set; }

        public string Prompt { get; set; }
    }
}
