namespace BelsaRen.Common
{
    /// <summary>
    /// The web campaign an install came from. Its ID identifies the user in events, and its
    /// properties are merged into every event's parameters.
    /// </summary>
    public class WebCampaign
    {
        public string? ID { get; set; }
    }
}
