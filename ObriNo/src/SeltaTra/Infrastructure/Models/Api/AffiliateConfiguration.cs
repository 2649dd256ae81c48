namespace SeltaTra.Infrastructure.Models.Api
{
    /// <summary>
    /// The API server's configuration for an affiliate.
    /// </summary>
    public class AffiliateConfiguration
    {
        public string PurchaseUrl { get; set; }
    }
}
