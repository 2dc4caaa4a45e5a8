/*
 * Exercises the trial, device-id and cipher parts of the licence check against a throwaway
 * configuration folder. The static constructor points XDG_CONFIG_HOME at a fresh temp folder and
 * the ping host at the local machine before it builds the single VWLicense that all tests share.
 * As a result, storage and server lookups reach only that folder and 127.0.0.1. The trial test
 * expects that storage to hold no trial entry when it starts.
 */
using System;
using System.IO;
using CommonFiles;
using VMCommon;
using VWChecker;
using Xunit;

namespace CoreTests
{
    public class LicenseTests
    {
        static readonly VWLicense license;
        static readonly string trialKey = productNameForReg.getstring("Revit OBJ_Converter");

        static LicenseTests()
        {
            // A user of its own, so the test starts the trial of a first use and touches no other.
            string home = Path.Combine(Path.GetTempPath(), "license-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("VWCHECKER_PING_HOST", "127.0.0.1");
            license = VWLicense.License(ProductInfocs.AppliactionName.Revit.ToString(), ProductInfocs.ProductName.OBJ_Converter.ToString());
        }

        [Fact]
        public void FirstUseStartsATrialThatExpiresAndNeedsItsStore()
        {
            // A file where the store's folder should be: the trial cannot be kept, so none starts.
            string home = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string blocked = Directory.CreateDirectory(home + "-blocked").FullName;
            File.WriteAllText(Path.Combine(blocked, "VMCommon"), "");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", blocked);
            Assert.False(license.IsLicense());
            // Restores the fresh folder before the next asserts, which expect it to be still
            // empty.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);

            // There is no entry before the first successful IsLicense call and there is one after
            // it, so that call is what starts and stores the trial.
            Assert.Null(new LicenseStorage().bli5HqZfo(trialKey));
            Assert.True(license.IsLicense());
            Assert.Equal(VWLicense.licenseType.Trial, license.LicenseType);
            Assert.NotNull(new LicenseStorage().bli5HqZfo(trialKey));
            Assert.True(license.IsLicense());
            Assert.Equal(15, license.No_of_days_left);
            Assert.True(license.clo());

            // Rewrites the stored entry as a start sixteen days back with a length of 15,
            // encrypted with # as separator. Because 16 > 15, the trial is over and IsLicense
            // refuses.
            new LicenseStorage().zQj2rNExe(trialKey, VMStringCipher.Encrypt(DateTime.Now.AddDays(-16).ToString() + "#15", "#"));
            Assert.False(license.IsLicense());
        }

        [Fact]
        public void LicenceOfAnotherDeviceOrWithoutServerIsRefused()
        {
            string own = VMStringCipher.Decrypt(VMDeviceId.getDeviceId(), "$");
            // Ids are compared against each other later, so each call must give the same value.
            Assert.Equal(VMDeviceId.getDeviceId(), VMDeviceId.getDeviceId());
            Assert.True(license.ValidateDeviceId(VMStringCipher.Encrypt(own, "$")));
            // Keeps the second and third $-separated fields of this machine's id and swaps only
            // the first, so a mismatch in that field alone must be refused.
            Assert.False(license.ValidateDeviceId(VMStringCipher.Encrypt("other$" + own.Split('$')[1] + "$" + own.Split('$')[2], "$")));
            // With the ping host on the local machine no licence server answers, so any key is
            // refused.
            Assert.False(license.ActivateLicense("ANY-KEY"));
        }

        [Fact]
        public void CipherRoundTripsWithoutSeparators()
        {
            string text = "2026-01-01 10:00#15$x";
            string cipher = VMStringCipher.Encrypt(text, "#");
            Assert.DoesNotContain("#", cipher);
            Assert.DoesNotContain("$", cipher);
            Assert.Equal(text, VMStringCipher.Decrypt(cipher, "#"));
            // The separator takes part in the cipher: the same text gives another result with $
            // than with #.
            Assert.NotEqual(cipher, VMStringCipher.Encrypt(text, "$"));
        }

        [Theory]
        [InlineData("OBJ_Converter", "VWOBJConv")]
        [InlineData("Revit", "REVIT_OBJ_CONV")]
        [InlineData("Revit OBJ_Converter", "")]
        public void RegistryNamesOfProductsAndHosts(string name, string key)
        {
            Assert.Equal(key, productNameForReg.getstring(name));
        }
    }
}
