/*
 * Wraps a CryptoLicense object as one shared MEF export that loads and refreshes the stored
 * license and exposes its status, activation, deactivation and removal. The constructor creates
 * the license with registry storage and calls LoadLicense. If nothing is stored, LoadLicense
 * installs a built-in trial code, then pings the license service; if an update succeeds and the
 * status is valid, it saves the license and publishes Activated. Activate accepts a serial or a
 * full license code, and on success it also stores the entered key, DPAPI-encrypted under HKLM,
 * for ProductKey to read back. Most members take the static syncRoot lock, so calls from several
 * threads are serialized.
 */
using Microsoft.Win32;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using ObriNo.Infrastructure.Events;
using Prism.Events;
using System;
using System.Collections;
using System.ComponentModel.Composition;
using System.Security.Cryptography;
using System.Text;
using LicenseStatus = LogicNP.CryptoLicensing.LicenseStatus;
using SerialValidationResult = LogicNP.CryptoLicensing.SerialValidationResult;

namespace LicensingService
{
  [Export(typeof(ILicensingService))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class LicensingService : ILicensingService
  {
    private const string FallbackLicense = "<trial-license-code>";
    private const string ValidationKey = "<validation-key>";
    private const LogicNP.CryptoLicensing.LicenseStorageMode StorageMode = LogicNP.CryptoLicensing.LicenseStorageMode.ToRegistry;

    /// <summary>
    /// Static, so one lock is shared across the whole process rather than per instance.
    /// </summary>
    private static object syncRoot = new object();

    private readonly LogicNP.CryptoLicensing.CryptoLicense cryptoLicense;
    private readonly ILogger logger;

    /// <summary>
    /// Every publish goes through ?., so a null aggregator just means no
    /// ActivationStatusChangeEvent is raised.
    /// </summary>
    private IEventAggregator eventAggregator { get; set; }

    public bool IsLicensed
    {
      get
      {
        lock (syncRoot)
          return cryptoLicense.Status == LicenseStatus.Valid;
      }
    }

    public bool IsEvaluation
    {
      get
      {
        lock (syncRoot)
          return cryptoLicense.IsEvaluationLicense();
      }
    }

    public DateTime Expiry
    {
      get
      {
        lock (syncRoot)
        {
          // IsLicensed takes syncRoot again, which does not block because Monitor locks are
          // reentrant on the same thread. It returns MinValue unless the status is exactly Valid.
          if (IsLicensed)
            return cryptoLicense.DateExpires;
          return DateTime.MinValue;
        }
      }
    }

    public string ProfileName
    {
      get
      {
        lock (syncRoot)
          return cryptoLicense.ProfileName;
      }
    }

    public string ProductKey
    {
      get
      {
        lock (syncRoot)
          return GetSavedKey();
      }
    }

    public int ActivationCount
    {
      get
      {
        lock (syncRoot)
          return cryptoLicense.GetCurrentActivationCount();
      }
    }

    public int RemainingActivations
    {
      get
      {
        lock (syncRoot)
          return cryptoLicense.GetRemainingActivationCount();
      }
    }
    public string MachineId
    {
      get
      {
        lock (syncRoot)
          return cryptoLicense.GetLocalMachineCodeAsString();
      }
    }

    public Hashtable UserDataValues
    {
      get
      {
        // Parsed on every access, with "#" as the delimiter.
        lock (syncRoot)
          return cryptoLicense.ParseUserData("#");
      }
    }

    [ImportingConstructor]
    public LicensingService(ILoggingService loggingService, IEventAggregator aggr)
    {
      eventAggregator = aggr;
      logger = loggingService.CreateLogger<LicensingService>();

      cryptoLicense = new LogicNP.CryptoLicensing.CryptoLicense(StorageMode, ValidationKey)
      {
        LicenseServiceURL = "https://api.seltatra.com/Service.asmx"
      };

      // Loading in the constructor means the status properties already reflect the stored or trial
      // license, plus any service refresh, once the instance is imported.
      LoadLicense();
    }

    private void InstallTrialLicense()
    {
      // The trial code is written only when no code is set, so an existing license, even an
      // invalid one, is never replaced by the trial.
      if (cryptoLicense.LicenseCode == null)
      {
        cryptoLicense.LicenseCode = FallbackLicense;
        if (!cryptoLicense.Save())
          logger.Error("Failed to install trial license.");
      }
    }

    private void LoadLicense()
    {
      lock (syncRoot)
      {
        try
        {
          // A failed load is not fatal: the trial is installed and execution continues to the
          // service ping with that code.
          if (!cryptoLicense.Load())
          {
            logger.Debug("No license loaded.");
            InstallTrialLicense();
          }
          logger.Debug("Loaded License, Expires:" + cryptoLicense.DateExpires);

          // This inner try keeps a service or network failure from being logged as a load failure,
          // and the loaded or trial license stays in place.
          try
          {
            // Ping to validate current license status
            var pingResult = cryptoLicense.PingLicenseService();
            // A null ping result means no error. Because && short-circuits, UpdateLicense is
            // attempted only after a successful ping.
            if (pingResult == null    // no error
                && cryptoLicense.UpdateLicense(string.Empty)
               )
            {
              // The status is reset before the Valid check so that it reflects the updated
              // license, not the status left from Load.
              cryptoLicense.ResetStatus();
              if (cryptoLicense.Status == LicenseStatus.Valid)
              {
                logger.Debug("Validated License, Expires:" + cryptoLicense.DateExpires);
                if (!cryptoLicense.Save())
                  logger.Error("Failed to save license!");

                eventAggregator?.GetEvent<ActivationStatusChangeEvent>().Publish(ActivationStatus.Activated);
              }
            }
          }
          catch (Exception ex)
          {
            logger.Error("Failed to ping/reset status.", ex);
          }
        }
        catch (LogicNP.CryptoLicensing.LicenseServiceException ex)
        {
          logger.Error("Cryptolicense exception.", ex);
        }
        catch (Exception ex)
        {
          logger.Error("Failed to load license.", ex);
        }
      }
    }

    public bool PingService()
    {
      lock (syncRoot)
        return cryptoLicense.PingLicenseService() == null;
    }

    public bool HasFeature(int feature)
    {
      lock (syncRoot)
        return cryptoLicense.IsFeaturePresentEx(feature, false);
    }

    /// <summary>
    /// Returns true only when the license ends Valid and is saved. A null key returns false, with
    /// licenseUsedOnAnotherMachine left false.
    /// </summary>
    public bool Activate(string licenseKey, out bool licenseUsedOnAnotherMachine)
    {
      lock (syncRoot)
      {
        licenseUsedOnAnotherMachine = false;

        if (licenseKey == null)
          return false;

        try
        {
          if (LogicNP.CryptoLicensing.CryptoLicense.IsSerial(licenseKey))
          {
            cryptoLicense.LicenseCode = null;
            SerialValidationResult serialStatus = cryptoLicense.GetLicenseFromSerial(licenseKey);

            if (serialStatus != SerialValidationResult.Success)
            {
              var he = cryptoLicense.GetStatusException(cryptoLicense.Status) as LogicNP.CryptoLicensing.LicenseServiceException;
              logger.Error("Error: Serial is invalid.", he);
              // HasFlag detects MachineCodeInvalid even when it is combined with other status
              // flags. The later check for non-serial codes compares for equality instead.
              if (cryptoLicense.Status.HasFlag(LicenseStatus.MachineCodeInvalid))
                licenseUsedOnAnotherMachine = true;
              return false;
            }
          }
          else
          {
            cryptoLicense.LicenseCode = licenseKey;
          }

          if (cryptoLicense.Status != LicenseStatus.Valid)
          {
            if (cryptoLicense.Status == LicenseStatus.MachineCodeInvalid)
              licenseUsedOnAnotherMachine = true;
            logger.Debug("Failed license activation. {0}", cryptoLicense.Status);
            cryptoLicense.GetStatusException(LicenseStatus.ActivationFailed);
            return false;
          }

          // The key is stored and Activated is published only after the license itself saves. If
          // Save returns false, execution falls through to return false.
          if (cryptoLicense.Save())
          {
            SaveKey(licenseKey
                , DateTime.UtcNow
                );

            eventAggregator?.GetEvent<ActivationStatusChangeEvent>().Publish(ActivationStatus.Activated);
            // Rather than returning a literal true, this re-reads the status after saving.
            return IsLicensed;
          }
        }
        catch (Exception ex)
        {
          logger.Error("Error", ex);
          logger.Fatal("Failed to save license information. Status={0}", cryptoLicense.Status);
          logger.Error("GetStatusExeception", cryptoLicense.GetStatusException(cryptoLicense.Status));
        }
        return false;
      }
    }

    /// <summary>
    /// The current code is sent encrypted and the reply is decrypted. Any exception is logged and
    /// yields an empty string.
    /// </summary>
    private string GetUpdatedLicenseFromService()
    {
      try
      {
        var updatedLicense = cryptoLicense.QueryWebService("CheckForUpdatedLicense"
                                                   , new string[] { "licenseCode", "settingsFilePath" }
                                                   , new string[] { EncryptString(cryptoLicense.LicenseCode), string.Empty });
        return DecryptString(updatedLicense);

      }
      catch (LogicNP.CryptoLicensing.LicenseServiceException lhe)
      {
        logger.Error("Failed to get updated license from server.", lhe);
      }
      catch (Exception ex)
      {
        logger.Error("Failed to get updated license from server.", ex);
      }
      return string.Empty;
    }

    private void SaveKey(string key, DateTime? activationDateTime)
    {
      lock (syncRoot)
      {
        try
        {
          // The view matches the OS bitness, so a 32-bit process on 64-bit Windows uses the same
          // key as a 64-bit one instead of the redirected WOW6432Node path.
          var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
          using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
          {
            // The path comes from the assembly company and product names, and CreateSubKey creates
            // it if it is missing. A failure, such as lacking write access to HKLM, is caught and
            // logged.
            using (var software = hklm.CreateSubKey($@"SOFTWARE\{AssemblyHelpers.GetAssemblyCompanyName()}\{AssemblyHelpers.GetAssemblyProductName()}"))
            {
              if (software != null)
              {
                // With LocalMachine scope, any account on this machine can decrypt the value, but
                // the bytes cannot be decrypted on another machine. GetSavedKey reverses this.
                var encryptedKey = ProtectedData.Protect(Encoding.UTF8.GetBytes(key), null, DataProtectionScope.LocalMachine);
                software.SetValue("LicenseKey", encryptedKey);
              }
            }
          }
        }
        catch (Exception ex)
        {
          logger.Error("Failed to save key.", ex);
        }
      }
    }

    private string GetSavedKey()
    {
      lock (syncRoot)
      {
        try
        {
          var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
          using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
          {
            using (var software = hklm.OpenSubKey($@"SOFTWARE\{AssemblyHelpers.GetAssemblyCompanyName()}\{AssemblyHelpers.GetAssemblyProductName()}"))
            {
              if (software != null)
              {
                var encryptedKey = software.GetValue("LicenseKey", null) as byte[];
                if (encryptedKey != null)
                {
                  // If the bytes came from another machine or are damaged, Unprotect throws and
                  // the catch below handles it.
                  var key = ProtectedData.Unprotect(encryptedKey, null, DataProtectionScope.LocalMachine);
                  return Encoding.UTF8.GetString(key);
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          logger.Error("Failed to get stored key.", ex);
          // A readable message is returned instead of throwing, so ProductKey shows this text. A
          // missing key or value yields an empty string.
          return "Error: Key not readable.";
        }
        return string.Empty;
      }
    }

    public string Deactivate()
    {
      lock (syncRoot)
      {
        string result;

        // The deactivation result is passed to DeleteDeactivationRecord and then returned.
        // Deactivated is published whatever the result.
        result = cryptoLicense.Deactivate();
        cryptoLicense.DeleteDeactivationRecord(result);
        eventAggregator?.GetEvent<ActivationStatusChangeEvent>().Publish(ActivationStatus.Deactivated);
        return result;
      }
    }

    public bool RemoveLicenseData()
    {
      lock (syncRoot)
      {
        // Deactivated is published only when Remove succeeds. On failure, the status exception is
        // logged and false is returned.
        if (cryptoLicense.Remove())
        {
          eventAggregator?.GetEvent<ActivationStatusChangeEvent>().Publish(ActivationStatus.Deactivated);
          return true;
        }
        logger.Error("Failed to remove license information.", cryptoLicense.GetStatusException(cryptoLicense.Status));
        return false;
      }
    }

    /// <summary>
    /// These two helpers do not take syncRoot, unlike the other public members.
    /// </summary>
    public string EncryptString(string unencrypted)
    {
      return cryptoLicense.EncryptString(unencrypted);
    }

    public string DecryptString(string encrypted)
    {
      return cryptoLicense.DecryptString(encrypted);
    }
  }
}
