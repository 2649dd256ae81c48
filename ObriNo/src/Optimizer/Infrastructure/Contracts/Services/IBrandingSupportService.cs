namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface IBrandingSupportService
    {
        /// <summary>
        /// Gets or sets the address where the product is bought.
        /// </summary>
        string PurchaseUrl { get; set; }
    }
}
