using System;
using System.Collections;

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface ILicensingService
    {
        bool IsLicensed { get; }

        bool IsEvaluation { get; }

        DateTime Expiry { get; }

        string ProfileName { get; }

        Hashtable UserDataValues { get; }

        bool HasFeature(int feature);

        bool Activate(string licenseKey, out bool licenseUsedOnAnotherMachine);
    }

    /// <summary>
    /// The licensed features, as given to <see cref="ILicensingService.HasFeature"/>.
    /// </summary>
    public static class LicenseFeature
    {
        public const int PrivacyProtector = 1;
    }
}
