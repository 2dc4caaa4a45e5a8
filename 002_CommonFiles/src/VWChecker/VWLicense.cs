/*
 * Decides whether the current application and product may run under a license, and tells the user
 * the outcome through message boxes. One shared VWLicense is created by the two-argument License
 * call, which splits the decrypted device identifier into three values kept for later comparison;
 * the other methods reach that instance through the parameterless License(). checkProductLicense
 * runs verifyLicense, which calls IsLicense to look for a stored license, falls back to a trial
 * record created on first run, and then picks a message from the license type IsLicense set.
 * ActivateLicense sends a key to a web service and stores the reply as either a full, batch or SDK
 * license or a new trial record. The two-argument License call must come first, since every other
 * path goes through the stored instance and its names.
 */
using System;
using System.Text;
using VMCommon;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.IO.IsolatedStorage;
namespace VWChecker
{
    public class VWLicense
    {
        /// <summary>
        /// Limited is only compared by name in ActivateLicense, where it is stored as a trial, so
        /// _licenseType is never set to Limited by the code here.
        /// </summary>
        public enum licenseType
        {
            Unknown,
            Trial,
            Full,
            Batch,
            SDK,
            Limited
        };
        public static StringBuilder logStringBuilder = new StringBuilder();
        /// <summary>
        /// Default trial length written into a newly created trial record; IsLicense and
        /// ActivateLicense overwrite it with the day count read from a stored record or sent by the
        /// server.
        /// </summary>
        int NoOfdaysforTrail = 15;
        string SoftProductKey;
        string deviceId;
        string validationKey;
        /// <summary>
        /// Set only by IsLicense from an existing trial record and can go negative once the trial
        /// is over.
        /// </summary>
        int NoOfdaysLeft;
        string _applicationProductName;
        bool bFromBatch = false;
        /// <summary>
        /// Private, so the only way to get an instance is License(applicationName, productName).
        /// The decrypted device id is split on "$" into device id, validation key and soft product
        /// key, the three values ValidateDeviceId later compares against. Any failure here is
        /// swallowed, so a split with fewer than three parts leaves the remaining fields null and
        /// the object still usable.
        /// </summary>
        private VWLicense(string applicationName, string productName)
        {
            try
            {
                _applicationName = applicationName;
                _productName = productName;
                _applicationProductName = applicationName + " " + productName;
                _productVersion = AppVersions.getVersion(applicationName + " " + productName);
                string[] deviceInfoArray = VMStringCipher.Decrypt(VMDeviceId.getDeviceId(), "$").Split(new String[] { "$" }, StringSplitOptions.None);
                deviceId = deviceInfoArray[0];
                validationKey = deviceInfoArray[1];
                SoftProductKey = deviceInfoArray[2];
                _licenseType = licenseType.Unknown;
                bFromBatch = false;
            }
            catch
            {
            }
        }
        public bool FromBatch
        {
            get { return bFromBatch; }
            set { bFromBatch = value; }
        }
        /// <summary>
        /// The constructor fills this with the two names joined by a space, and showPurchaseMessage
        /// compares it against short codes, so those codes match only after a caller assigns one
        /// through this setter.
        /// </summary>
        public string ApplicationProductName
        {
            get
            {
                return _applicationProductName;
            }
            set
            {
                _applicationProductName = value;
            }
        }
        public int No_of_days_left
        {
            // Clamps the negative remainder: a 15-day trial used for 17 days gives NoOfdaysLeft of
            // -2 and this returns 0.
            get { if (NoOfdaysLeft > 0) return NoOfdaysLeft; else return 0; }
        }
        string _applicationName;
        public string AppliactionName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }
        string _productName;
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        string _productVersion;
        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }
        licenseType _licenseType;
        public licenseType LicenseType
        {
            get { return _licenseType; }
        }
        /// <summary>
        /// One instance per process; once set it is never replaced.
        /// </summary>
        static VWLicense _License = null;
        /// <summary>
        /// Builds the instance only on the first call; names passed in later calls are ignored and
        /// the first instance is returned unchanged.
        /// </summary>
        public static VWLicense License(string applicationName, string productName)
        {
            if (_License == null)
            {
                _License = new VWLicense(applicationName, productName);
            }
            return _License;
        }
        /// <summary>
        /// Returns null until the two-argument overload has run, so callers that chain members on
        /// it depend on that order.
        /// </summary>
        public static VWLicense License()
        {
            return _License;
        }
        public bool checkProductLicense()
        {
            return verifyLicense();
        }
        /// <summary>
        /// For any license type other than Full, pings a host (taken from VWCHECKER_PING_HOST when
        /// set) with a one-second timeout and returns true at once when the ping does not succeed.
        /// Otherwise it sends the names, the current type and the decrypted device id to the
        /// validation service; only a reply of "1", compared case-insensitively, shows the messages
        /// and returns false. Every other reply and any exception inside the try return true.
        /// </summary>
        public bool clo()
        {
            licenseType currentLicenseType = License().LicenseType;
            try
            {
                if (currentLicenseType != licenseType.Full)
                {
                    Ping pingSender = new Ping();
                    string address = Environment.GetEnvironmentVariable("VWCHECKER_PING_HOST") ?? "203.0.113.10";
                    byte[] buffer = new byte[32];
                    int timeout = 1000;
                    PingOptions options = new PingOptions();
                    PingReply reply = pingSender.Send(address, timeout, buffer, options);
                    if (reply.Status != IPStatus.Success) return true;
                    WebClient webClient = new WebClient();
                    string appName_prodName = License().AppliactionName + " " + License().ProductName;
                    string appName_prodName2 = VMStringCipher.Decrypt(VMDeviceId.getDeviceId(), "$");
                    // These ServicePointManager settings are process-wide, so they stay in force
                    // for every later request in the process, not just this download.
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    if (webClient.DownloadString("https://rvt-validator.example/lver.html?appName=" + appName_prodName + "&prodName=" + currentLicenseType + "&prodName2=" + appName_prodName2).Equals("1", StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show("STION", "SUCCESS STION");
                        showPurchaseMessage();
                        return false;
                    }
                }
            }
            catch
            {
            }
            return true;
        }
        /// <summary>
        /// IsLicense must run first because it sets _licenseType and NoOfdaysLeft, which every
        /// branch below reads. Example: a trial with 2 days left shows the 2-day warning, then the
        /// purchase prompt because 2 &lt; 4, and still returns true.
        /// </summary>
        bool verifyLicense()
        {
            try
            {
                if (License().IsLicense())
                {
                    if (License().LicenseType == licenseType.Trial)
                    {
                        int daysLeft = License().No_of_days_left;
                        if (daysLeft == 3)
                        {
                            MessageBox.Show("Your trial license expires in 3 days.", "Contoso Tools ", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else if (daysLeft == 2)
                        {
                            MessageBox.Show("Your trial license expires in 2 days.", "Contoso Tools ", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else if (daysLeft == 1)
                        {
                            MessageBox.Show("Your trial license expires in 1 day.", "Contoso Tools ", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        if (daysLeft < 4)
                        {
                            showPurchaseMessage();
                        }
                        return true;
                    }
                    else if (License().LicenseType == licenseType.Full)
                    {
                        return true;
                    }
                    else if (License().LicenseType == licenseType.Batch)
                    {
                        return true;
                    }
                    else if (License().LicenseType == licenseType.SDK)
                    {
                        return true;
                    }
                    MessageBox.Show("Please Purchase a license", "Contoso Tools ");
                    return false;
                }
                else
                {
                    // Reached when IsLicense fails. A Trial type here means a trial record exists
                    // but has no days left. Because IsValidLicense checks the device first, Full,
                    // Batch or SDK can only be set here after the device matched and the key was
                    // recognised but the application or product name differed. Anything else,
                    // Unknown included, means no usable license.
                    if (License().LicenseType == licenseType.Trial)
                    {
                        MessageBox.Show("Trail Expired, Please purchase a license", "Contoso Tools ", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        showPurchaseMessage();
                        return false;
                    }
                    else if (License().LicenseType == licenseType.Full
                          || License().LicenseType == licenseType.Batch
                          || License().LicenseType == licenseType.SDK)
                    {
                        MessageBox.Show("Invalid License.", "Contoso Tools ");
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("Please Purchase a license", "Contoso Tools License file not found.");
                        return false;
                    }
                }
            }
            catch { }
            // Exceptions, such as a null instance when License() was never initialised, end here
            // with false and no message.
            return false;
        }
        /// <summary>
        /// On Yes, opens the product page chosen by the ApplicationProductName code; "mva" and
        /// "rspc" open nothing, and any unlisted value opens the default page. It reads _License
        /// directly, so a null instance throws into the outer catch and nothing is shown. Browser
        /// launch failures are swallowed one by one.
        /// </summary>
        public void showPurchaseMessage()
        {
            try
            {
                string str = _License.ApplicationProductName;
                DialogResult dr = MessageBox.Show("Do you want to purchase a license file ?", "Contoso Tools ", MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    if (str == "wod")
                    {
                        try
                        {
                            Process.Start("https://products.example/tekla-model-extractor/");
                        }
                        catch
                        {
                        }
                    }
                    else if (str != "mva")
                    {
                        if (str == "cmt")
                        {
                            try
                            {
                                Process.Start("https://products.example/bim360-translator/");
                            }
                            catch
                            {
                            }
                        }
                        else if (str == "rwt")
                        {
                            try
                            {
                                Process.Start("https://products.example/upgrades/");
                            }
                            catch
                            {
                            }
                        }
                        else if (str == "rvg")
                        {
                            try
                            {
                                Process.Start("https://products.example/revit-validator/");
                            }
                            catch
                            {
                            }
                        }
                        else if (str != "rspc")
                        {
                            if (str == "mv")
                            {
                                try
                                {
                                    Process.Start("https://products.example/materials-validator/");
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    Process.Start("https://boost.products.example/");
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// A stored license is tried first, and when present its result decides alone; the trial
        /// record is then never consulted. The stored text splits on "#" into the encrypted device
        /// info and the encrypted details, the same layout ActivateLicense writes.
        /// </summary>
        public bool IsLicense()
        {
            try
            {
                if (Readlicense() != null)
                {
                    string[] data = VMStringCipher.Decrypt(Readlicense(), "#").Split(new String[] { "#" }, StringSplitOptions.None);
                    return IsValidLicense(data);
                }
                // The trial record is looked up under a key derived from the joined application
                // and product names, the same key ActivateLicense writes a Limited license to.
                LicenseStorage storage = new LicenseStorage();
                string trialKey = CommonFiles.productNameForReg.getstring(License().AppliactionName + " " + License().ProductName);
                string trialData = null;
                trialData = storage.bli5HqZfo(trialKey);
                if (trialData != null)
                {
                    string[] trialValues = VMStringCipher.Decrypt(trialData, "#").Split(new String[] { "#" }, StringSplitOptions.None);
                    // The date is written with DateTime.ToString and read back with
                    // Convert.ToDateTime, both using the current culture, so both must run under
                    // the same culture. Convert.ToInt32 rounds TotalDays: started 10.6 days ago
                    // gives 11 days used, and a 15-day record leaves 4.
                    DateTime licApprovedDate = Convert.ToDateTime(trialValues[0]);
                    int daysUsed = Convert.ToInt32((DateTime.Now - licApprovedDate).TotalDays);
                    NoOfdaysforTrail = Convert.ToInt32(trialValues[1]);
                    NoOfdaysLeft = NoOfdaysforTrail - daysUsed;
                    _licenseType = licenseType.Trial;
                    // Exactly zero days left counts as expired and returns false.
                    if (NoOfdaysLeft > 0)
                    {
                        return true;
                    }
                    return false;
                }
                // With no stored license and no trial record, a trial starting now with the
                // default length is written and reported as valid, so the first run on a device
                // starts a trial.
                DateTime dt = DateTime.Now;
                string trialValue = dt.ToString() + "#" + NoOfdaysforTrail;
                storage.zQj2rNExe(trialKey, VMStringCipher.Encrypt(trialValue, "#"));
                _licenseType = licenseType.Trial;
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Called twice by IsLicense, once for the null test and once for the data; a throwing
        /// lookup returns an empty string rather than null.
        /// </summary>
        string Readlicense()
        {
            try
            {
                string productNme = License().AppliactionName + " " + License().ProductName;
                return new LicenseStorage().yH4WmK0cs(productNme);
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// The &amp;&amp; stops early, so licenseDetailsValidator, which sets _licenseType, runs
        /// only when the device part matches. Data with fewer than two parts throws, and IsLicense
        /// catches it and returns false.
        /// </summary>
        bool IsValidLicense(string[] licenseData)
        {
            return ValidateDeviceId(licenseData[0]) && licenseDetailsValidator(licenseData[1]);
        }
        /// <summary>
        /// All three decrypted parts must equal, in order, the values split from this machine's
        /// device id in the constructor; any difference returns false.
        /// </summary>
        public bool ValidateDeviceId(string deviceInfo)
        {
            string[] deviceInfoArray;
            deviceInfoArray = VMStringCipher.Decrypt(deviceInfo, "$").Split(new String[] { "$" }, StringSplitOptions.None);
            if ((deviceInfoArray[0] == deviceId)
                  && (deviceInfoArray[1] == validationKey)
                  && (deviceInfoArray[2] == SoftProductKey))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Decrypted details split on "$$$" into application name, product name, type key and, at
        /// index 3, a day count used by GetLicenseDays. The type is set before the name check, so
        /// it stays set even when the names do not match, which verifyLicense then reports as
        /// "Invalid License.".
        /// </summary>
        bool licenseDetailsValidator(string detailsChecker)
        {
            string[] detailsValidateArray;
            detailsValidateArray = VMStringCipher.Decrypt(detailsChecker, "$$$").Split(new String[] { "$$$" }, StringSplitOptions.None);
            string dCheck = detailsValidateArray[2];
            if (dCheck == "FULL_VALIDATION_KEY")
            {
                _licenseType = licenseType.Full;
            }
            else if (dCheck == "BATCH_VALIDATION_KEY")
            {
                _licenseType = licenseType.Batch;
            }
            else if (dCheck == "SDK_VALIDATION_KEY")
            {
                _licenseType = licenseType.SDK;
            }
            else
            {
                _licenseType = licenseType.Unknown;
            }
            if ((detailsValidateArray[0] == _applicationName) && (detailsValidateArray[1] == _productName))
            {
                return (detailsValidateArray[2] == "FULL_VALIDATION_KEY")
                    || (detailsValidateArray[2] == "BATCH_VALIDATION_KEY")
                    || (detailsValidateArray[2] == "SDK_VALIDATION_KEY");
            }
            return false;
        }
        string GetLicenseTypeName(string detailsChecker)
        {
            return VMStringCipher.Decrypt(detailsChecker, "$$$").Split(new String[] { "$$$" }, StringSplitOptions.None)[2];
        }
        /// <summary>
        /// Throws when the details have fewer than four parts; ActivateLicense catches that and
        /// returns false.
        /// </summary>
        string GetLicenseDays(string detailsChecker)
        {
            return VMStringCipher.Decrypt(detailsChecker, "$$$").Split(new String[] { "$$$" }, StringSplitOptions.None)[3];
        }
        /// <summary>
        /// Only a reply that contains "$$$" and is longer than 29 characters can activate anything.
        /// The text between the first and second "$$$" is kept as the encrypted details, and its
        /// type part is compared with the enum names. The replies "Invalid" and "Device Not
        /// Matched" get their own captions, and any other reply is shown in the caption as
        /// received.
        /// </summary>
        public bool ActivateLicense(string licenseKey)
        {
            try
            {
                string deviceIdEncrypted = VMDeviceId.getDeviceId();
                string deviceIdDecrypted = VMStringCipher.Decrypt(deviceIdEncrypted, "$");
                string appName_prodName = License().AppliactionName + " " + License().ProductName;
                WebClient webClient = new WebClient();
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                string validateKey = webClient.DownloadString("https://rvt-validator.example/lver.html?appName=" + appName_prodName + "&prodName=" + licenseKey + "&prodName2=" + deviceIdDecrypted);
                if (validateKey.Contains("$$$"))
                {
                    if (validateKey.Length > 29)
                    {
                        validateKey = validateKey.Split(new String[] { "$$$" }, StringSplitOptions.None)[1];
                        string licenseTypeName = GetLicenseTypeName(validateKey);
                        // Stored as encrypted device id, "#", encrypted details, which is the
                        // layout IsLicense splits and checks with IsValidLicense.
                        string licenseData = VMStringCipher.Encrypt(deviceIdEncrypted + "#" + validateKey, "#");
                        LicenseStorage storage = new LicenseStorage();
                        // A Limited license becomes a trial record stamped now with the server's
                        // day count, written under the key IsLicense reads, so the next check sees
                        // a fresh trial. A stored full license, when present, still takes
                        // precedence there.
                        if (licenseTypeName == licenseType.Limited.ToString())
                        {
                            NoOfdaysforTrail = 0;
                            string trialKey = CommonFiles.productNameForReg.getstring(appName_prodName);
                            // If the day count does not parse, the exception leaves
                            // NoOfdaysforTrail at 0 and the method returns false before anything
                            // is written.
                            NoOfdaysforTrail = Convert.ToInt32(GetLicenseDays(validateKey));
                            DateTime licApprovedDate = DateTime.Now;
                            string expireDate = licApprovedDate.ToString() + "#" + NoOfdaysforTrail;
                            storage.zQj2rNExe(trialKey, VMStringCipher.Encrypt(expireDate, "#"));
                            _licenseType = licenseType.Trial;
                            return true;
                        }
                        else if (licenseTypeName == licenseType.Full.ToString()
                              || licenseTypeName == licenseType.Batch.ToString()
                              || licenseTypeName == licenseType.SDK.ToString())
                        {
                            // Full, Batch and SDK licenses are handed to storage, and the result
                            // of that call is returned as the outcome of the activation.
                            return storage.vU1eGou9H(licenseData, appName_prodName);
                        }
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("Invalid License.", "Contoso Tools " + validateKey);
                        return false;
                    }
                }
                else if (validateKey == "Invalid")
                {
                    MessageBox.Show("Invalid License.", "Contoso Tools - Provided License Is Invalid.");
                    return false;
                }
                else if (validateKey == "Device Not Matched")
                {
                    MessageBox.Show("Invalid License.", "Contoso Tools - Device ID Not Matched.");
                    return false;
                }
                MessageBox.Show("Invalid License.", "Contoso Tools " + validateKey);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
