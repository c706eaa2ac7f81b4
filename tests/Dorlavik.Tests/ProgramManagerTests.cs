/*
 * Tests ProgramManager and MainWindow against real entries under the Windows uninstall registry
 * key. Each test writes its own subkeys, named with the prefix dorlavikTest, through AddProgram;
 * xUnit calls Dispose after every test, and Dispose deletes those subkeys and the temporary
 * folder. Uninstall commands point at shell scripts from WriteUninstaller that record the
 * arguments they were started with, so Ran shows how the command line was split into a file and
 * its arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dorlavik.Properties;
using Microsoft.Win32;
using Xunit;

namespace Dorlavik.Tests
{
    public class ProgramManagerTests : IDisposable
    {
        private const String UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Each test instance gets its own folder; the GUID in N format has no dashes or braces.
        /// </summary>
        private readonly String folder = Path.Combine(Path.GetTempPath(), "dorlavik-tests-" + Guid.NewGuid().ToString("N"));

        public ProgramManagerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The prefix match ignores case, and only subkeys with this prefix are deleted.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey, true))
                foreach (String name in key.GetSubKeyNames().Where(name => name.StartsWith("dorlavikTest", StringComparison.OrdinalIgnoreCase)))
                    key.DeleteSubKeyTree(name);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// namesAndValues is read in pairs, a value name followed by its value; SetValue stores
        /// Int32 values such as EstimatedSize as DWORDs and strings as strings.
        /// </summary>
        private static void AddProgram(String keyName, params Object[] namesAndValues)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + @"\" + keyName))
                for (Int32 i = 0; i < namesAndValues.Length; i += 2)
                    key.SetValue((String)namesAndValues[i], namesAndValues[i + 1]);
        }

        /// <summary>
        /// A script that writes its arguments to the file "ran" in the test's folder.
        /// </summary>
        private String WriteUninstaller(String fileName)
        {
            String path = Path.Combine(folder, fileName);
            // The script writes all its arguments on one line to ran and overwrites any earlier
            // run.
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > '" + Path.Combine(folder, "ran") + "'\n");
            // chmod +x lets the script be started directly, and WaitForExit ensures the mode is
            // set before any test runs the script.
            System.Diagnostics.Process.Start("chmod", "+x '" + path + "'").WaitForExit();
            return path;
        }

        private String Ran()
        {
            return File.ReadAllText(Path.Combine(folder, "ran")).Trim();
        }

        [Fact]
        public void TheMainWindowListsTheInstalledProgramsAndTheLicence()
        {
            // EstimatedSize is in KB and InstallDate is in yyyyMMdd form; the expected row shows
            // them as 500 KB and 01/15/2024.
            AddProgram("dorlavikTestEditor", "DisplayName", "Dorlavik Test Editor", "Publisher", "Test Publisher",
                "EstimatedSize", 500, "InstallDate", "20240115", "DisplayVersion", "2.1");
            // The licence label is expected to start with "Trial version: 5 days remaining"; the
            // Reload after the window closes drops this change.
            Settings.Default.ActDaysRemaining = 5;
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                ListView list = (ListView)window.Controls.Find("listViewPrograms", true)[0];
                ListViewItem row = list.Items.Cast<ListViewItem>().Single(item => item.Text == "Dorlavik Test Editor");

                Assert.Equal(new[] { "Dorlavik Test Editor", "Test Publisher", "01/15/2024", "500 KB", "2.1" },
                    row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(item => item.Text));
                Assert.StartsWith("Trial version: 5 days remaining", window.Controls.Find("labelLicence", true)[0].Text);
            }
            Settings.Default.Reload();
        }

        [Fact]
        public void UninstallRunsTheCommandQuotedOrWithSpacesUnquoted()
        {
            // The first command quotes its path, and the second has spaces in an unquoted path; in
            // both cases only the trailing switch may reach the script.
            AddProgram("dorlavikTestTool", "DisplayName", "Dorlavik Test Tool",
                "UninstallString", "\"" + WriteUninstaller("uninstall.sh") + "\" /S");
            AddProgram("dorlavikTestSpaces", "DisplayName", "Dorlavik Test Spaces",
                "UninstallString", WriteUninstaller("un install.exe") + " /quiet");

            // The lookup by display name succeeds with a lower-case name.
            Assert.True(ProgramManager.IsApplictionInstalled("dorlavik test tool"));
            Assert.True(ProgramManager.UninstallProgram("dorlavik test tool"));
            Assert.Equal("/S", Ran());
            Assert.True(ProgramManager.IsApplictionInstalled("Dorlavik Test Spaces"));
            Assert.True(ProgramManager.UninstallProgram("Dorlavik Test Spaces"));
            Assert.Equal("/quiet", Ran());
        }

        [Fact]
        public void AnMsiExecCommandIsSplitAtItsFirstSpace()
        {
            // The script named MsiExec.exe must receive everything after the first space, here
            // /X{12345678-ABCD}, as its arguments.
            AddProgram("dorlavikTestMsi", "DisplayName", "Dorlavik Test Msi",
                "UninstallString", WriteUninstaller("MsiExec.exe") + " /X{12345678-ABCD}");

            Assert.True(ProgramManager.IsApplictionInstalled("Dorlavik Test Msi"));
            Assert.True(ProgramManager.UninstallProgram("Dorlavik Test Msi"));
            Assert.Equal("/X{12345678-ABCD}", Ran());
        }

        [Fact]
        public void SizesAndDatesAreShownInTheirFormsAndUpdatesAndComponentsAreHidden()
        {
            // 3072 KB is expected as 3.00 MB, and a 14-digit date that includes a time is expected
            // as its date part alone; the day-first date is expected to show as empty.
            AddProgram("dorlavikTestLarge", "DisplayName", "Dorlavik Test Large", "EstimatedSize", 3072, "InstallDate", "20231231235959");
            AddProgram("dorlavikTestOddDate", "DisplayName", "Dorlavik Test Odd Date", "InstallDate", "31/12/2023");
            // SystemComponent 1, ReleaseType Update and a ParentDisplayName each keep an entry out
            // of the list.
            AddProgram("dorlavikTestComponent", "DisplayName", "Dorlavik Test Component", "SystemComponent", 1);
            AddProgram("dorlavikTestUpdate", "DisplayName", "Dorlavik Test Update", "ReleaseType", "Update");
            AddProgram("dorlavikTestChild", "DisplayName", "Dorlavik Test Child", "ParentDisplayName", "Dorlavik Test Large");

            // This fills the static parallel lists NameList, SizeList and InstalledDateList, which
            // the assertions below read at the same index.
            ProgramManager.GetInstalledProgramsAttributes();

            Int32 large = ProgramManager.NameList.IndexOf("Dorlavik Test Large");
            // The expected text is built with the current culture's decimal separator, so it
            // matches the list's size text under any culture.
            Assert.Equal(3.ToString("0.00") + " MB", ProgramManager.SizeList[large]);
            Assert.Equal("12/31/2023", ProgramManager.InstalledDateList[large]);
            Assert.Equal("", ProgramManager.InstalledDateList[ProgramManager.NameList.IndexOf("Dorlavik Test Odd Date")]);
            Assert.DoesNotContain(ProgramManager.NameList, name => name == "Dorlavik Test Component" || name == "Dorlavik Test Update" || name == "Dorlavik Test Child");
        }
    }
}
