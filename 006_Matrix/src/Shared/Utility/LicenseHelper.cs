/*
 * Decides whether the app may run. When the internet is reachable it checks the license key
 * online; otherwise it checks encrypted files kept under a Licensing folder. The online path asks
 * the license API, binds the license to a hardware hash from ConsoleLinker, and refreshes the
 * stored last-online time. The first activation of a key writes the local files and registers the
 * user's details. The offline path accepts the key only if the files exist, the clock is set
 * automatically, the last online check is under 29 days old, the hardware hash still matches, and
 * for trial keys the 30-day trial has not run out.
 */
namespace Matrix.Shared.Utility
{
    using global::Matrix.Shared.Extensions;
    using global::Matrix.Shared.Models;
    using global::Matrix.Shared.ViewModels;
    using System;
    using System.Globalization;
    using System.Net;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Essentials;
    using Helpers;
    using Newtonsoft.Json;
    using Matrix.Shared.Services.Utility;

    public class LicenseHelper
    {

        /// <summary>
        /// Starts true and is set to true again at the start of LoginLicense, so it reads true
        /// until a check finishes. GetClearLicense also overwrites it.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        /// <summary>
        /// These initializers use the static BasePath, which is set before any instance exists.
        /// currentMachine.dat holds the hardware hash as plain text, and settings.dat holds the
        /// last online time encrypted with SettingsKey. license.lic holds the key in clear, while
        /// licenseType.dat and activatedAt.dat hold values encrypted with the license key itself.
        /// </summary>
        readonly string _currentMachinePath = $"{BasePath}\\currentMachine.dat";
        readonly string _settingsPath = $"{BasePath}\\settings.dat";
        readonly string _licensePath = $"{BasePath}\\license.lic";
        readonly string _licenseTypePath = $"{BasePath}\\licenseType.dat";
        readonly string _activatedAtPath = $"{BasePath}\\activatedAt.dat";

        /// <summary>
        /// The trial counts from the activation time. Offline use is allowed while fewer than 29
        /// days have passed since the last successful online check.
        /// </summary>
        private const int TrialDays = 30;
        private const int MaxOfflineDaysLimit = 29;
        private const string SettingsKey = "SETTINGS_KEY_PLACEHOLDER";

        public async Task<bool> LoginLicense(string licenseKey, string name = null, string email = null, string city = null, string phone = null, string address = null, string zip = null, string nation = null)
        {
            isLicensed = true;
            // With a connection the online result is returned, though OnlineLicenseCheck itself
            // falls back to the offline check when the API returns no license.
            if (FileDownloader.CheckForInternetConnection())
            {
                isLicensed = await OnlineLicenseCheck(licenseKey, name, email, city, phone, address, zip, nation);
                return isLicensed;
            }
            
            isLicensed = await OfflineLicenseCheck(licenseKey);
            return isLicensed;


        }

        async Task<bool> OnlineLicenseCheck(string licenseKey, string name, string email, string city, string phone, string address, string zip, string nation)
        {
            var apiCaller = new APICaller();
            var (apiLicense, haveTrialExpired) = await apiCaller.LicenseExists(licenseKey);

            // An expired trial is checked before the license value, so it fails even when a
            // license came back.
            if (haveTrialExpired)
            {
                await ShowLicenseError("License", "TrialExpiredMessage");
                return false;
            }
            else if (apiLicense == default)
            {
                // Writes the literal text null as a marker. The folder is not created on this
                // path, so the write needs BasePath to exist already.
                System.IO.File.WriteAllText(BasePath + "\\licenseError.json", "null");

                return await OfflineLicenseCheck(licenseKey);
            }
            else
            {
                // A null key, or one that differs from the entered key, fails the login. The
                // returned license is serialized to licenseError.json first.
                if (apiLicense.Key == null || apiLicense.Key != licenseKey)
                {
                    string x = JsonConvert.SerializeObject(apiLicense);
                    System.IO.File.WriteAllText(BasePath + "\\licenseError.json", x);

                    return false;
                }
                else
                {
                    AppViewModel.App.CurrentLicenseType = apiLicense.LicenseType;
                    // No activation time means this key is being used for the first time. The
                    // registration details are attached, and HandleFirstTime writes the local
                    // files and sends them.
                    if (!apiLicense.ActivatedAt.HasValue)
                    {
                        apiLicense.Name = name;
                        apiLicense.Email = email;
                        apiLicense.City = city;
                        apiLicense.Phone = phone;
                        apiLicense.Address = address;
                        apiLicense.ZipCode = zip;
                        apiLicense.Nation = nation;

                        SaveClearLicense(licenseKey);

                        return await HandleFirstTime(apiLicense);
                    }

                    // Compares the server's stored hardware hash with one computed here. Only a
                    // match refreshes the last-online time, which keeps offline use open for
                    // another 29 days.
                    var verificationResult = await VerifyHWInfo(apiLicense);
                    if (verificationResult)
                        UpdateLastOnlineConnection();

                     // The license type file is rewritten whether or not the hardware check
                     // passed.
                     System.IO.File.WriteAllText(_licenseTypePath,  apiLicense.LicenseType.ToString().EncryptString(apiLicense.Key));

                    return verificationResult;
                }
            }
        }

        public void SaveClearLicense(string license)
        {
            if (!System.IO.Directory.Exists(BasePath))
            {
                System.IO.Directory.CreateDirectory(BasePath);
            }

            // Stored unencrypted; GetClearLicense reads it back from here.
            System.IO.File.WriteAllText(_licensePath, license);
        }

        async Task<bool> OfflineLicenseCheck(string licenseKey)
        {
            // If any required file is missing the check ends here, before the clock and limit
            // tests that read those files.
            if (AreOfflineFilesMissing)
                return false;

            // The offline limit is measured with the local clock, so it is only relied on after
            // ConsoleLinker reports the time as set automatically.
            if (!await IsTimeAutomaticallySet())
            {
                await ShowLicenseError("License", "SystemTimeNotAutomaticMessage");
                return false;
            }

            if (!IsInsideOfflineTimeLimit())
            {
                await ShowLicenseError("License", "OfflinePeriodExpiredMessage");
                return false;
            }

            if (await VerifyHWInfoOffline(licenseKey))
            {
                if (licenseKey.StartsWith("trialKey_") && IsTrialExpiredOffline(licenseKey))
                {
                    await ShowLicenseError("License", "TrialExpiredMessage");
                    return false;
                }

                return GetLicenseTypeFromFile(licenseKey);
            }

            return false;
        }

        private bool IsTrialExpiredOffline(string licenseKey)
        {
            // A missing file, a failed decryption or an unparseable date all count as expired.
            if(!System.IO.File.Exists(_activatedAtPath))
                return true;
            var encryptedActivatedAt = System.IO.File.ReadAllText(_activatedAtPath);
            string activatedAtString;
            try
            {
                activatedAtString = encryptedActivatedAt.DecryptString(licenseKey);
            }
            catch (Exception)
            {
                return true;
            }

            if (DateTime.TryParse(activatedAtString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime activatedAt))
            {
                // For example, an activation 31 days ago gives 31 > 30 and counts as expired,
                // while exactly 30 days is still allowed. The stored text has no zone, and the
                // subtraction ignores DateTime kinds.
                return (DateTime.UtcNow - activatedAt).TotalDays > TrialDays;
            }

            return true; 
        }

        private bool GetLicenseTypeFromFile(string key)
        {
            try
            {
                var decryptStr = System.IO.File.ReadAllText(_licenseTypePath).DecryptString(key);
                // The parse result is not checked. If the text is not a LicenseType name, type is
                // the enum's default and the method still returns true; only a read or decryption
                // exception gives false.
                var parseSucessful = Enum.TryParse(decryptStr, out LicenseType type);
                AppViewModel.App.CurrentLicenseType = type;
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// license.lic and activatedAt.dat are not required here. The trial check treats a missing
        /// activatedAt.dat as expired by itself.
        /// </summary>
        bool AreOfflineFilesMissing =>
            !System.IO.File.Exists(_currentMachinePath) ||
                !System.IO.File.Exists(_settingsPath) ||
                    !System.IO.File.Exists(_licenseTypePath);

        bool IsInsideOfflineTimeLimit()
        {
            // Decryption and parse failures are not caught here; they propagate out through
            // LoginLicense.
            var settingsString = System.IO.File.ReadAllText(_settingsPath).DecryptString(SettingsKey);
            var settings = DateTime.Parse(settingsString, CultureInfo.InvariantCulture);
            var lastTime = DateTime.Now.Subtract(settings);
            var differenceToDays = lastTime.TotalDays;
            // For example, a last online check 28.9 days ago passes, while one 29.0 days ago
            // fails.
            return differenceToDays < MaxOfflineDaysLimit;
        }

        void UpdateLastOnlineConnection()
        { 
            var time = GetInternetTime();
            // Written in the invariant culture, so IsInsideOfflineTimeLimit parses it the same way
            // on any locale.
            System.IO.File.WriteAllText(_settingsPath, time.ToString(CultureInfo.InvariantCulture).EncryptString(SettingsKey));
        }

        DateTime GetInternetTime()
        {
            try
            {
                // Uses the HTTP Date header of a public web server as a clock source that does not
                // depend on the local setting.
                var myHttpWebRequest = WebRequest.Create("http://www.google.com");
                using (var response = myHttpWebRequest.GetResponse())
                {
                    var todaysDates = response.Headers["date"];
                    // The Date header is given in GMT. DateTime.Parse converts it to local time,
                    // which matches the DateTime.Now it is later compared with.
                    return DateTime.Parse(todaysDates, CultureInfo.InvariantCulture);
                }
            }
            catch (WebException)
            {
                // Only a WebException falls back to the local clock. A missing header makes Parse
                // throw, and that exception propagates.
                return DateTime.Now;
            }

        }

        async Task<bool> VerifyHWInfoOffline(string licenseKey)
        {
            
            var savedCode = System.IO.File.ReadAllText(_currentMachinePath);
            // Trial keys are hashed with an empty string and other keys with the key itself. The
            // result must equal the saved hash exactly.
            if (IsLicenseTrial(licenseKey))
            {
                var systemInfoCode = await GetCodeHash("");
                var ret = savedCode == systemInfoCode;
                return ret;
            }
            else
            {
                var systemInfoCode = await GetCodeHash(licenseKey);
                var ret = savedCode == systemInfoCode;
                return ret;
            }
        }

        async Task<bool> VerifyHWInfo(License license)
        {
            if (IsLicenseTrial(license.Key))
            {
                var trialHash = await GetCodeHash("");
                // Same rule as VerifyHWInfoOffline, but the hash is compared with the one the
                // server holds.
                return trialHash == license.HardwareInfo;
            }
            else
            {
                var apiHash = await GetCodeHash(license.Key);
                return apiHash == license.HardwareInfo;
            }
        }

        public async Task<bool> HandleFirstTime(License apiLicense, string hardwareInfo = null)
        {
            if (!System.IO.Directory.Exists(BasePath))
            {
                 System.IO.Directory.CreateDirectory(BasePath);
            }

            // Without a given hash, one is computed from the key and saved; with one, that value
            // is saved as is. Either way the hash is set on the license before registration.
            if (hardwareInfo is null)
            {
                apiLicense.HardwareInfo = await SaveLicenseInfo(apiLicense.Key);
            }
            else
            {
                System.IO.File.WriteAllText(_currentMachinePath, hardwareInfo);
                apiLicense.HardwareInfo = hardwareInfo;

            }

            System.IO.File.WriteAllText(_licenseTypePath, apiLicense.LicenseType.ToString().EncryptString(apiLicense.Key));
            // On the first-activation path from OnlineLicenseCheck, ActivatedAt has no value.
            // activatedAt.dat is therefore only written when the license passed in already carries
            // an activation time.
            if (apiLicense.Key.StartsWith("trialKey_"))
            {
                if (apiLicense.ActivatedAt.HasValue)

                    System.IO.File.WriteAllText(_activatedAtPath, apiLicense.ActivatedAt.Value.ToString(CultureInfo.InvariantCulture).EncryptString(apiLicense.Key));
            }

            // Registration is sent before the online time is recorded. The method always returns
            // true; failures surface only as exceptions.
            UpdateLicenseInfo(apiLicense);
            UpdateLastOnlineConnection();

            return true;
        }

        void UpdateLicenseInfo(License license)
        {
            var apiCaller = new APICaller();
            apiCaller.SetRegisterInfo(license);
        }

        async Task<string> SaveLicenseInfo(string license)
        {
            var sytemInfoCode = await GetCodeHash(license);


            System.IO.File.WriteAllText(_currentMachinePath, sytemInfoCode);

            return sytemInfoCode;
        }

        public async Task<string> GetCodeHash(string license)
        {
            // The hash comes entirely from ConsoleLinker. The same input must give the same value
            // across runs, or the stored comparisons fail.
            return await ConsoleLinker.Instance.GetSystemInfo(license);
        }

        async Task<bool> IsTimeAutomaticallySet()
        {
            var isTimeAutomatic = await ConsoleLinker.Instance.IsTimeAutomaticallySet();

            return isTimeAutomatic;
        }

        public void DeleteLicensingFolderIfPresent()
        {
            if (System.IO.Directory.Exists(BasePath))
            {
                // The recursive delete removes every stored file, so offline checks fail until an
                // online login writes them again.
                System.IO.Directory.Delete(BasePath, true);
            }
        }

        public string GetClearLicense()
        {
            string license = null;
            try
            {
                // Any read error, including a missing file or folder, leaves license null.
                license = System.IO.File.ReadAllText(_licensePath);
            }
            catch (Exception)
            {
            }
            // Sets isLicensed to whether a non-empty stored key exists, without validating it.
            isLicensed = !string.IsNullOrEmpty(license);
            return license;
        }

        public static bool IsLicenseTrial(string licenseKey)
        {
            // A case-sensitive prefix test; a null key throws.
            return licenseKey.StartsWith("trialKey_");
        }

        /// <summary>
        /// Plain concatenation with no separator, so AppViewModel.Folder must end with a path
        /// separator.
        /// </summary>
        private static readonly string BasePath = $"{AppViewModel.Folder}Licensing";

        public static async Task ShowLicenseError(string title, string text)
        {
            var converter = (Application.Current.Resources["TranslateConverter"] as TranslateConverter);
            // Needs the TranslateConverter resource and a MainPage. The title, message and button
            // text are all translated through the converter.
            await Application.Current.MainPage.DisplayAlert(converter.Convert(title, null, null, null).ToString(), converter.Convert(text, null, null, null).ToString(), converter.Convert("Ok", null, null, null).ToString());
        }
    }
}
