/*
 * Tests how AppDataFactory loads, backs up and saves the settings file, plus two members of
 * AppData. The factory holds its paths and settings statically, so the constructor points all four
 * paths into a new temporary folder before each test (xUnit builds a new instance per test), and
 * Dispose deletes that folder with everything the test wrote. The tests read and write the
 * settings files with XmlSerializer, which pins the file format to XML-serialized AppData.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using VM.AppData;
using Xunit;

namespace Apps.Tests
{
    /// <summary>
    /// AppDataFactory keeps one settings object and its file paths in static fields: its tests
    /// share this one class (one collection), each with the paths in a fresh folder.
    /// </summary>
    public class AppDataFactoryTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own empty folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "appdata-" + Guid.NewGuid().ToString("N"));

        public AppDataFactoryTests()
        {
            Directory.CreateDirectory(folder);
            // The welcome animation file exists at the start of every test because load backs it
            // up; one test deletes it to show that its absence does not stop loading.
            File.WriteAllBytes(Path.Combine(folder, "WelcomePage.GIF"), new byte[] { 0x47, 0x49, 0x46 });
            AppDataFactory.AppDataFilePath = Path.Combine(folder, "AppData.dat");
            AppDataFactory.AppSavedDataFilePath = Path.Combine(folder, "SavedAppData.dat");
            AppDataFactory.AppDataGifPath = Path.Combine(folder, "WelcomePage.GIF");
            AppDataFactory.AppSavedDataGifPath = Path.Combine(folder, "SavedWelcomePage.GIF");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static AppData Read(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (AppData)new XmlSerializer(typeof(AppData)).Deserialize(stream);
        }

        static void Write(AppData data, string path)
        {
            using (FileStream stream = File.Create(path))
                new XmlSerializer(typeof(AppData)).Serialize(stream, data);
        }

        /// <summary>
        /// With no settings file, load writes the default settings (IsHideLogo false) and creates
        /// both backups.
        /// </summary>
        [Fact]
        public void AMissingFileIsWrittenWithTheDefaultsAndBackedUp()
        {
            AppDataFactory.LoadAppData();

            Assert.False(Read(AppDataFactory.AppDataFilePath).IsHideLogo);
            Assert.True(File.Exists(AppDataFactory.AppSavedDataFilePath));
            Assert.True(File.Exists(AppDataFactory.AppSavedDataGifPath));
            Assert.False(AppDataFactory.Instance().IsUseCustomName);
        }

        [Fact]
        public void AMissingWelcomeAnimationStillBacksUpAndLoadsTheSettings()
        {
            AppDataFactory.Instance(false);
            File.Delete(AppDataFactory.AppDataGifPath);
            // IsHideLogo true differs from the default, so the later assertion shows the file was
            // read rather than replaced.
            Write(new AppData { IsHideLogo = true }, AppDataFactory.AppDataFilePath);

            AppDataFactory.LoadAppData();

            Assert.True(File.Exists(AppDataFactory.AppSavedDataFilePath));
            Assert.True(AppDataFactory.Instance().IsHideLogo);
        }

        /// <summary>
        /// An empty file and truncated XML both fail to deserialize; load is expected to replace
        /// them with the defaults instead of throwing.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<AppData><IsHideLogo>")]
        public void AnEmptyOrCorruptFileIsRewritten(string text)
        {
            File.WriteAllText(AppDataFactory.AppDataFilePath, text);

            AppDataFactory.LoadAppData();

            Assert.False(Read(AppDataFactory.AppDataFilePath).IsHideLogo);
            Assert.NotNull(AppDataFactory.Instance());
        }

        [Fact]
        public void AnExistingBackupIsNotOverwritten()
        {
            // A backup written before load must keep its CustomName, so load may create a missing
            // backup but must not replace an existing one.
            Write(new AppData { IsUseCustomName = true, CustomName = "Kept" }, AppDataFactory.AppSavedDataFilePath);

            AppDataFactory.LoadAppData();

            Assert.True(File.Exists(AppDataFactory.AppDataFilePath));
            Assert.Equal("Kept", Read(AppDataFactory.AppSavedDataFilePath).CustomName);
        }

        [Fact]
        public void SaveWritesTheChangesButWithTheFileGoneWritesTheDefaults()
        {
            AppDataFactory.LoadAppData();
            AppDataFactory.Instance().IsHideLogo = true;
            AppDataFactory.SaveAppData();
            Assert.True(Read(AppDataFactory.AppDataFilePath).IsHideLogo);

            // Deleting the file and saving again shows that save then writes the defaults and also
            // resets the settings held in memory.
            File.Delete(AppDataFactory.AppDataFilePath);
            AppDataFactory.SaveAppData();

            Assert.False(Read(AppDataFactory.AppDataFilePath).IsHideLogo);
            Assert.False(AppDataFactory.Instance().IsHideLogo);
        }

        /// <summary>
        /// A custom name replaces the application name, and the two cfg file names are that name
        /// followed by ".cfg" and "Temp.cfg".
        /// </summary>
        [Fact]
        public void ACustomNameNamesTheApplicationAndItsCfgFiles()
        {
            AppData data = new AppData { IsUseCustomName = true, CustomName = "Line1" };

            Assert.Equal("Line1", data.AppName);
            Assert.Equal("Line1.cfg", data.AppCfgName);
            Assert.Equal("Line1Temp.cfg", data.AppCfgTempName);
        }

        [Fact]
        public void VersionIsReadFromVersionInfoConfigInTheProgramFolder()
        {
            // GetVersionInfo reads VersionInfo.config from the program folder; the test writes it
            // there and deletes it in finally so other tests don't see it.
            string path = Path.Combine(AppContext.BaseDirectory, "VersionInfo.config");
            AppData data = new AppData();
            try
            {
                File.WriteAllText(path, "<Versions><VersionInfo Key=\"VM\" Value=\"3.3-0@x\" /></Versions>");
                // The VM entry's value "3.3-0@x" is expected back as "3.30", and a key with no
                // entry gives the fallback "1111111".
                Assert.Equal("3.30", data.GetVersionInfo("VM"));
                Assert.Equal("1111111", data.GetVersionInfo("Algorithm"));
            }
            finally
            {
                File.Delete(path);
            }
            // With the file gone, the same AppData object gives the fallback for VM too, so the
            // file is read on each call rather than kept in the object.
            Assert.Equal("1111111", data.GetVersionInfo("VM"));
        }
    }
}
