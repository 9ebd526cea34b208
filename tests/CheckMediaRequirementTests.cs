/*
 * Runs the built CheckMediaRequirement program as a separate process against a throwaway folder
 * tree and checks the values it writes into a copied settings XML. The constructor builds a fresh
 * root with an image folder and the settings template. Each test then creates image files of
 * chosen sizes, calls Run, and parses the result with ReadSettings. Run passes the image folder,
 * the USB switch and the config home through environment variables, and it fails the test on a
 * timeout or a nonzero exit code. Dispose deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace RecoveryMedia.Tests
{
    /// <summary>
    /// Starts the built CheckMediaRequirement.exe as a user would (mono, MONO_IOMAP=all), with its
    /// application-data folder pointed at a temporary folder that holds the settings template, and
    /// reads the numbers it writes back from the file.
    /// </summary>
    public class CheckMediaRequirementTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps each test's files apart, because xUnit creates
        /// one instance per test and Dispose removes this root afterwards.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _image;
        private readonly string _settingsFile;

        public CheckMediaRequirementTests()
        {
            _image = Directory.CreateDirectory(Path.Combine(_root, "image")).FullName;
            // The folder that CheckMediaRequirementBL.WriteDataToXML appends to the application-data folder.
            string settingsFolder = Directory.CreateDirectory(Path.Combine(_root, "config", "Sony Corporation", "VAIO Care")).FullName;
            _settingsFile = Path.Combine(settingsFolder, "MediaRequirementInfo.xml");
            // The template must sit beside the test assembly; File.Copy throws if it is absent,
            // and that fails the test before Run.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaRequirementInfo.xml"), _settingsFile);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private void AddImageFile(string name, long size)
        {
            using (FileStream file = File.Create(Path.Combine(_image, name)))
            {
                // SetLength sets the size without writing data, so multi-gigabyte images cost
                // little disk where the file system keeps them sparse.
                file.SetLength(size);
            }
        }

        private void Run(bool usbSupported, string image = null)
        {
            // The quotes keep a base directory that contains spaces as one argument to mono.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckMediaRequirement.exe") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = _root
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Under mono, the application-data folder resolves to XDG_CONFIG_HOME, so the program
            // finds the settings file the constructor placed there.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_root, "config");
            // Null keeps this test's image folder; a caller can pass a path that was never created
            // to test the no-image case.
            start.EnvironmentVariables["RECOVERY_MEDIA_IMAGE"] = image ?? _image;
            start.EnvironmentVariables["RECOVERY_MEDIA_UFD_SUPPORTED"] = usbSupported ? "1" : "0";
            using (Process process = Process.Start(start))
            {
                // WaitForExit returns false after 60000 ms, which fails this assertion.
                Assert.True(process.WaitForExit(60000), "CheckMediaRequirement did not finish");
                Assert.Equal(0, process.ExitCode);
            }
        }

        private Dictionary<string, string> ReadSettings()
        {
            XmlDocument document = new XmlDocument();
            document.Load(_settingsFile);
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (XmlElement element in document.DocumentElement.ChildNodes)
            {
                // A repeated element name keeps the last value, and an element without a value
                // attribute gives an empty string.
                values[element.Name] = element.GetAttribute("value");
            }
            return values;
        }

        [Fact]
        public void WritesDiscCountsAndUsbSizeForTheRecoveryImage()
        {
            // Together the files hold 9,005,000,000 bytes, about 8.39 GiB or 9.005 decimal GB.
            AddImageFile("install.wim", 9000000000);
            AddImageFile("boot.sdi", 5000000);

            Run(usbSupported: false);

            Dictionary<string, string> settings = ReadSettings();
            Assert.Equal("2", settings["DVD"]);
            Assert.Equal("2", settings["DVDDL"]);
            Assert.Equal("1", settings["BD"]);
            Assert.Equal("1", settings["BDDL"]);
            Assert.Equal("True", settings["EnoughSpace"]);
            // 10 matches rounding the decimal 9.005 GB up, and the later case, where exactly 16 GB
            // gives 16, agrees with it; rounding GiB up would give 9 and 15.
            Assert.Equal("10", settings["UsbSpace"]);
        }

        [Fact]
        public void UsbSupportedWritesOnlyTheUsbSizeInWholeGigabytes()
        {
            AddImageFile("install.wim", 16000000000);

            Run(usbSupported: true);

            Dictionary<string, string> settings = ReadSettings();
            // With USB supported, the disc counts are expected to be written as 0.
            Assert.Equal("0", settings["DVD"]);
            Assert.Equal("0", settings["BDDL"]);
            Assert.Equal("True", settings["EnoughSpace"]);
            Assert.Equal("16", settings["UsbSpace"]);
        }

        [Fact]
        public void MissingRecoveryImageResetsTheCounts()
        {
            AddImageFile("install.wim", 9000000000);
            // The first run writes nonzero counts, so the zeros after the second run show that it
            // overwrote them rather than leaving the file as it was.
            Run(usbSupported: false);

            Run(usbSupported: false, image: Path.Combine(_root, "no-image"));

            Dictionary<string, string> settings = ReadSettings();
            Assert.Equal("0", settings["DVD"]);
            Assert.Equal("0", settings["DVDDL"]);
            Assert.Equal("0", settings["BD"]);
            Assert.Equal("0", settings["BDDL"]);
            // A missing image still counts as enough space.
            Assert.Equal("True", settings["EnoughSpace"]);
        }

        [Fact]
        public void ImageLargerThanTheFreeSpaceIsNotEnoughSpace()
        {
            // A sparse file: its size exceeds the free space of the temp folder's drive without using it.
            AddImageFile("install.wim", new DriveInfo(Path.GetTempPath()).AvailableFreeSpace + 1000000000);

            Run(usbSupported: false);

            Assert.Equal("False", ReadSettings()["EnoughSpace"]);
        }

        [Fact]
        public void MissingSettingsFileIsNotCreated()
        {
            // The program must exit with 0 here too, because Run asserts it, yet it must not
            // create the missing file.
            File.Delete(_settingsFile);
            AddImageFile("install.wim", 9000000000);

            Run(usbSupported: false);

            Assert.False(File.Exists(_settingsFile));
        }
    }
}
