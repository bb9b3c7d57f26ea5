/*
 * Checks the license lookup, the registration settings and the last-check record. Each test
 * instance points the static LicenseStore.DataFolder at a fresh temporary folder. Dispose restores
 * that folder, clears FrmRegistration.SqqGAXytcg and deletes the temporary folder.
 */
namespace HHGenerator.Tests
{
    using System;
    using System.IO;
    using BramebexHHGenerator;
    using Registration;
    using Xunit;

    /// <summary>
    /// Jobs 6 to 8: the license lookup, the registration settings and the recheck. No test makes
    /// an entry that passes the license check.
    /// </summary>
    public class LicenseStoreTests : IDisposable
    {
        /// <summary>
        /// Ends with a separator because file paths are built by plain concatenation, as in the
        /// license file write below.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Captured before the constructor overwrites the static value, so Dispose can put it back.
        /// </summary>
        private readonly string dataFolder = LicenseStore.DataFolder;

        public LicenseStoreTests()
        {
            Directory.CreateDirectory(this.folder);
            LicenseStore.DataFolder = this.folder;
        }

        public void Dispose()
        {
            LicenseStore.DataFolder = this.dataFolder;
            FrmRegistration.SqqGAXytcg = false;
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void TheLookupThrowsWithoutAFileAndFindsNothingWhileTheFlagIsSet()
        {
            // The folder is still empty here, so the lookup is expected to fail with an
            // IOException or a subtype.
            Assert.ThrowsAny<IOException>(() => LicenseStore.FindLicense("me"));

            // With the flag set, the same lookup returns null instead of throwing.
            FrmRegistration.SqqGAXytcg = true;
            Assert.Null(LicenseStore.FindLicense("me"));
        }

        [Fact]
        public void TheLookupRefusesAnUnknownNameAWrongFlagAndAnEntryThatIsNotAfterToday()
        {
            string entry = "<{0} name=\"{1}\"><a>{2}</a><b>f</b><c>{3}</c></{0}>";
            string tag = Strings.Resources.PepD9sAI71(25718);
            string flag = Strings.Resources.PepD9sAI71(1464);
            // Writes three entries into the file named by PepD9sAI71(25694): one for another name,
            // one for ME with a set to "no", and one for ME with the PepD9sAI71(1464) value in a
            // and c taken from MainForm.FQIeARJBUL(). Both lookups must refuse all of them.
            File.WriteAllText(
                this.folder + Strings.Resources.PepD9sAI71(25694),
                "<r>" + string.Format(entry, tag, "other", "no", 99991231) + string.Format(entry, tag, "ME", "no", 99991231)
                + string.Format(entry, tag, "ME", flag, MainForm.FQIeARJBUL()) + "</r>");

            Assert.Null(LicenseStore.FindLicense("nobody"));
            Assert.Null(LicenseStore.FindLicense("me"));
        }

        [Fact]
        public void ASettingWrittenIsReadBackAndAMissingOneGivesTheDefault()
        {
            // Round trip through LicenseStore; IsEnabledFor then treats the stored "True" as
            // enabled.
            LicenseStore.WriteRegistryValue(GameKind.Cash.ToString(), "True");
            Assert.Equal("True", LicenseStore.ReadRegistryValue(GameKind.Cash.ToString()));
            Assert.True(FrmRegistration.IsEnabledFor(GameKind.Cash));

            RegistrySettings.Delete(GameKind.Cash.ToString());
            // Deleting through RegistrySettings is expected to remove the same value, so the read
            // falls back to the default string.
            Assert.Equal(Strings.Resources.PepD9sAI71(25796), LicenseStore.ReadRegistryValue(GameKind.Cash.ToString()));
            Assert.False(FrmRegistration.IsEnabledFor(GameKind.Cash));
        }

        [Fact]
        public void TheRecheckStoresTodayAndStaysBehindTheLicenseCheck()
        {
            string name = Strings.Resources.PepD9sAI71(25804) + "me";
            RegistrySettings.Delete(name);
            Assert.False(LicenseStore.IsTrialExpired("me", true));

            LicenseStore.UpdateLastChecked("me");
            // UpdateLastChecked stores today's long date string under the prefixed name.
            Assert.Equal(DateTime.Now.ToLongDateString(), RegistrySettings.Get(name));
            Assert.False(LicenseStore.IsTrialExpired("me", true));
            Assert.False(LicenseStore.IsTrialExpired("me", false));
            RegistrySettings.Delete(name);
        }
    }
}
