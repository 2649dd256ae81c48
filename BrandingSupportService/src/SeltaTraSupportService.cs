using Microsoft.Win32;
using Optimizer.Infrastructure.Contracts.Services;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace BrandingSupportService
{
    [Export(typeof(IBrandingSupportService))]
    public class SeltaTraSupportService : IBrandingSupportService
    {
        public string PurchaseUrl { get; set; }
        public string AffiliateId { get; set; }

        private readonly ILicensingService licensingService;
        private readonly IApiService apiService;
        private readonly ILogger logger;

        [ImportingConstructor]
        public SeltaTraSupportService(ILoggingService loggingService, ILicensingService licensingService, IApiService apiService)
        {
            this.licensingService = licensingService;
            this.apiService = apiService;
            this.logger = loggingService.CreateLogger<SeltaTraSupportService>();

            try
            {
                AffiliateId = GetAffiliateId();

                if (!PurchaseUrlExists())
                {
                    var purchaseUrl = Task.Run(() => GetInitialPurchaseUrl(AffiliateId));
                    SavePurchaseUrl(purchaseUrl.Result);
                    PurchaseUrl = purchaseUrl.Result;
                }
                else
                {
                    PurchaseUrl = GetPurchaseUrl();
                }
            }
            catch (Exception)
            {
                AffiliateId = string.Empty;
                PurchaseUrl = "https://safecart.com/seltatra/:prod-1pc";
            }
        }

        private async Task<string> GetInitialPurchaseUrl(string affiliateId)
        {
            if (String.IsNullOrWhiteSpace(affiliateId))
                return "https://safecart.com/seltatra/:prod-1pc";

            try
            {
                return (await apiService.GetAffiliateConfigurationAsync(affiliateId)).PurchaseUrl;

            }
            catch(Exception ex)
            {
                logger.Error($"Error getting initial purchase url from api: {ex.Message}");
            }

            return string.Empty;

        }

        private bool SavePurchaseUrl(string purchaseUrl)
        {
            if (String.IsNullOrWhiteSpace(purchaseUrl))
                throw new ArgumentException(purchaseUrl);

            try
            {

                var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var subkey = hklm.CreateSubKey(@"SOFTWARE\SeltaTra\SeltaTra"))
                {
                    subkey?.SetValue("PurchaseUrl", purchaseUrl);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Error saving purchase url: {ex.Message}");
            }

            return false;
        }
        private bool PurchaseUrlExists()
        {
            try
            {
                var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var subkey = hklm.OpenSubKey(@"SOFTWARE\SeltaTra\SeltaTra"))
                {
                    if (subkey != null)
                    {
                        return (subkey.GetValue("PurchaseUrl").ToString() != string.Empty) ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Error checking for purchase url: {ex.Message}");
            }

            return false;
        }

        private string GetPurchaseUrl()
        {
            try
            {
                var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var subkey = hklm.OpenSubKey(@"SOFTWARE\SeltaTra\SeltaTra"))
                {
                    if (subkey != null)
                        return subkey.GetValue("PurchaseUrl").ToString();
                    else
                        logger.Error($"Error getting PurchaseUrl");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Error getting affiliate id: {ex.Message}");
            }

            return "https://safecart.com/seltatra/:prod-1pc"; 
        }

        private string GetAffiliateId()
        {
            try
            {
                return licensingService.UserDataValues["affiliateId"].ToString();
            }
            catch (Exception ex)
            {
                logger.Error($"Affiliate Id not in licence or licence not installed: {ex.Message}");
            }

            return string.Empty;
        }
    }
}
