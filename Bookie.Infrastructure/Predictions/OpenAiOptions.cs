namespace Bookie.Infrastructure.Predictions;

/// <summary>
/// Configuration for OpenAI integration. Bind from the "OpenAI" section:
/// <code>
/// {
///   "OpenAI": {
///     "ApiKey": "sk-...",
///     "Model": "gpt-5.6-luna"
///   }
/// }
/// </code>
/// </summary>
public class OpenAiOptions
{
    /// <summary>
    /// Must match the configuration key the options are bound from.
    /// </summary>
    public const string SectionName = "OpenAI";

    public string ApiKey { get; set; } = "";

    /// <summary>
    /// Used when the configuration section sets no Model.
    /// </summary>
    public string Model { get; set; } = "gpt-5.6-luna";

    /// <summary>API root.</summary>
    public string BaseUrl { get; set; } = "https://api.openai.com/v1";

    /// <summary>Sampling temperature.</summary>
    public double Temperature { get; set; } = 1.0;
}
