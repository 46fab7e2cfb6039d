/*
 * Calls the installer's after-install and after-uninstall handlers directly and checks the
 * shortcut files and settings they leave on disk. Each test runs through InScratchFolder, which
 * moves the working directory into a fresh temporary folder and wraps the action in a
 * TestEnvironment. Raise builds a new AppInstaller per call, so only what is on disk carries from
 * one call to the next.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace App.FontData.Tests
{
    /// <summary>
    /// Hosts AppInstaller as InstallUtil does, from a scratch working folder: the folders that are
    /// empty under Mono (startup, program list, System) leave the shortcuts there.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// These are relative paths, so they resolve against the current directory and land inside
        /// the scratch folder; index 2 is the entry whose lines are checked for arguments and icon.
        /// </summary>
        private static readonly string[] Shortcuts =
        {
            FontConstants.ResourceText24,
            Path.Combine(FontConstants.ResourceText27, FontConstants.ResourceText23),
            Path.Combine(FontConstants.ResourceText27, FontConstants.ResourceText25),
            Path.Combine(FontConstants.ResourceText27, FontConstants.ResourceText26)
        };

        private static void Raise(string method, params string[] parameters)
        {
            var installer = new AppInstaller { Context = new InstallContext(null, parameters) };
            // The handlers are protected virtual members of Installer, hence the non-public
            // lookup; invoking the base MethodInfo still runs AppInstaller's override, with an
            // empty Hashtable as saved state.
            typeof(Installer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { new Hashtable() });
        }

        private static void InScratchFolder(Action action)
        {
            string previous = Directory.GetCurrentDirectory();
            string scratch = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(scratch);
            try
            {
                Directory.SetCurrentDirectory(scratch);
                // The TestEnvironment is disposed while the scratch folder is still current,
                // before the finally block runs.
                using (new TestEnvironment()) action();
            }
            finally
            {
                // The previous directory is restored first so that the scratch folder is no longer
                // the working directory when it is deleted with its contents.
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(scratch, true);
            }
        }

        [Fact]
        public void InstallWritesTheShortcutsAndTheDesktopOneOnlyWhenAsked()
        {
            InScratchFolder(() =>
            {
                Raise("OnAfterInstall", "version=2.5");
                Assert.All(Shortcuts, shortcut => Assert.True(File.Exists(shortcut), shortcut));
                Assert.False(File.Exists(TestEnvironment.DesktopShortcut));
                string[] task = File.ReadAllLines(Shortcuts[2]);
                Assert.Contains("Arguments=" + a.InstallerStrings.SchedulerArgumentPrefix() + "2.5", task);
                Assert.Contains("IconLocation=" + Path.Combine(FontConstants.ProgramFilesAppFolder, FontConstants.ResourceText17), task);

                // A second install with desktop=true runs over the same folder; only the new
                // desktop shortcut's target is checked.
                Raise("OnAfterInstall", "desktop=true", "version=2.5");
                Assert.Contains("TargetPath=" + Path.Combine(FontConstants.ProgramFilesAppFolder, FontConstants.ResourceText17), File.ReadAllLines(TestEnvironment.DesktopShortcut));
            });
        }

        /// <summary>
        /// The question is answered No as a person pressing Enter would: the dialog's default
        /// button. It needs a display (xvfb-run).
        /// </summary>
        [Fact]
        public void UninstallRemovesTheShortcutsAndMarksAFirstStart()
        {
            InScratchFolder(() =>
            {
                Raise("OnAfterInstall", "desktop=true", "version=2.5");
                // Starting from FirstStart false lets the final assertion show that the uninstall
                // set it.
                JsonFile.WriteJson(new AppSettings { FirstStart = false }, AppSettings.SettingsFilePath);
                var answer = new Thread(() =>
                {
                    Form box = null;
                    // Polls up to 200 times at 50 ms each, about ten seconds, for the first open
                    // form; if none appears, the thread ends without answering.
                    for (int i = 0; i < 200 && box == null; i++)
                    {
                        Thread.Sleep(50);
                        box = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    }
                    // Invoke runs the assignment on the dialog's own thread; setting DialogResult
                    // closes the modal box, which lets Raise return.
                    box?.Invoke((Action)(() => box.DialogResult = DialogResult.No));
                });
                answer.Start();

                Raise("OnAfterUninstall");
                answer.Join();

                // Passes only if none of the five shortcut paths still exists.
                Assert.DoesNotContain(Shortcuts.Append(TestEnvironment.DesktopShortcut), File.Exists);
                Assert.True(JsonFile.ReadJson<AppSettings>(AppSettings.SettingsFilePath).FirstStart);
            });
        }
    }
}
