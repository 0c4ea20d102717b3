/*
 * Tests the updater's Form1 and its entry point against a local update server from the class
 * fixture. Each test publishes a version record, and optionally a zip, through the fixture, then
 * installs the updater's own assembly as the application's exe. All forms run on one shared STA
 * thread through OnUiThread. While the body blocks in Application.Run, a modal box or a
 * synchronous update, a WinForms timer on that same thread lets the test read, click or answer the
 * open forms. Private reads non-public results by reflection. The server files and StartupPath are
 * shared by all tests, so each test publishes and installs what it needs.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace AppUpdater.Tests
{
    public class Form1Tests : IClassFixture<UpdateServerFixture>
    {
        /// <summary>
        /// One name for the installed exe, the process that gets ended and the server's folder, so
        /// all three agree.
        /// </summary>
        const string App = UpdateServerFixture.Application;
        // Application.StartupPath of this runner: where Form1 finds the application's exe and unpacks the zip
        static readonly string StartupPath = AppContext.BaseDirectory;
        /// <summary>
        /// Form1's local version comes from this file; deleting it makes GetLocalVersion return -1,
        /// as the version test checks.
        /// </summary>
        static readonly string AppExe = Path.Combine(StartupPath, App + ".exe");
        /// <summary>
        /// xUnit makes one fixture for the class and hands it to each test instance, so every test
        /// shares this server.
        /// </summary>
        readonly UpdateServerFixture server;

        public Form1Tests(UpdateServerFixture server)
        {
            this.server = server;
        }

        // the installed application at version 1.0.0.0: a copy of AppUpdater.exe
        static void InstallApplication()
        {
            File.Copy(typeof(Form1).Assembly.Location, AppExe, true);
        }

        // a running process under the application's name: a copy of sleep
        static Process StartApplication()
        {
            // A new GUID folder for each call keeps this copy apart from any earlier copy that may
            // still be running.
            string folder = Path.Combine(Path.GetTempPath(), "appupdater-app-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            // The copy has the application's name, so the process runs under that name; the
            // argument 60 keeps it alive long enough to see whether it was ended.
            File.Copy("/bin/sleep", Path.Combine(folder, App));
            return Process.Start(Path.Combine(folder, App), "60");
        }

        // one STA thread runs all windows, as Program.Main's thread does: Mono's WinForms keeps to one UI thread
        static readonly BlockingCollection<Action> UiWork = StartUiThread();

        /// <summary>
        /// A background thread does not keep the test host alive. GetConsumingEnumerable blocks
        /// between items, so queued actions run one at a time, in order.
        /// </summary>
        static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            // The apartment state must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        // runs body on the UI thread; meanwhile tick gets the open forms every 100 ms
        static void OnUiThread(Action body, Action<Form[]> tick = null)
        {
            // The exception is captured on the UI thread and rethrown on the test thread with its
            // original stack.
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            UiWork.Add(() =>
            {
                try
                {
                    // A WinForms timer raises Tick on the UI thread itself, so tick runs only
                    // while body is pumping messages, for example in Application.Run or a modal
                    // box. Disposing the timer stops it before the next queued action.
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        if (tick != null)
                        {
                            // OpenForms is copied to an array, so tick may close forms without
                            // changing the collection being read.
                            timer.Tick += (s, e) => tick(Application.OpenForms.Cast<Form>().ToArray());
                            timer.Start();
                        }
                        body();
                    }
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
                // done is set after a failure as well, so the test thread always wakes and
                // rethrows.
                done.Set();
            });
            // If the wait times out, the stuck action still holds the shared thread, and later
            // tests queue behind it.
            Assert.True(done.Wait(60000), "the UI thread did not end");
            error?.Throw();
        }

        // Form1 made on the UI thread: Mono's WinForms posts WebClient's events to the thread of the first control made
        static Form1 NewForm1()
        {
            Form1 form = null;
            OnUiThread(() => form = new Form1());
            return form;
        }

        // answers the message box with this caption, when it is open
        static bool Answer(Form[] forms, string caption, DialogResult result)
        {
            // This relies on the open message box being listed in OpenForms with its caption as
            // Text. Setting DialogResult on a modal form closes it with that result.
            Form box = forms.FirstOrDefault(f => f.Text == caption);
            if (box != null)
                box.DialogResult = result;
            return box != null;
        }

        static object Private(Form1 form, string name)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo field = typeof(Form1).GetField(name, flags);
            // With no field of that name, the parameterless method is invoked and its return value
            // is given back. If neither exists, GetMethod returns null and Invoke throws
            // NullReferenceException.
            return field != null ? field.GetValue(form) : typeof(Form1).GetMethod(name, flags).Invoke(form, null);
        }

        static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        [Fact]
        public void Main_ShowsForm1WithVersionsDateAndAnnouncementWhenTheServerIsNewer()
        {
            // Record fields are separated by ';': version, file size, release date and
            // announcement. Each '+' in the announcement becomes a "\r\n•" bullet in the expected
            // text.
            server.Publish("2.0.0.0;1234;2026-12-01;+Faster+Fixes");
            InstallApplication();
            string shown = null;
            // Main gets three arguments; the next test shows that two arguments end without a
            // window. The tick closes each Form1 after reading it, which ends Main's message loop
            // so OnUiThread returns.
            OnUiThread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "a", "b", "c" } }), forms =>
            {
                foreach (Form1 form in forms.OfType<Form1>())
                {
                    shown = form.Controls["label1"].Text;
                    form.Close();
                }
            });
            Assert.Equal("There is a new version of your software available. You have 1.0.0.0, on server found 2.0.0.0 "
                + "(Release date: 2026-12-01). Please Update Your Software\r\n•Faster\r\n•Fixes", shown);
        }

        [Theory]
        [InlineData("1.0.0.0", 3)]
        [InlineData("2.0.0.0", 2)]
        public void Main_EndsWithoutAWindowWhenTheServerIsNotNewerOrArgumentsAreFew(string version, int argumentCount)
        {
            server.Publish(version);
            InstallApplication();
            bool shown = false;
            // Any form that does appear is closed, so the test still ends and fails on shown.
            OnUiThread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { Enumerable.Repeat("a", argumentCount).ToArray() }), forms =>
            {
                foreach (Form form in forms)
                {
                    shown = true;
                    form.Close();
                }
            });
            Assert.False(shown);
        }

        [Fact]
        public void Update_DownloadsEndsTheApplicationMakesTheBackupFolderAndUnpacks()
        {
            // The zip entry has the exe's name, so unpacking replaces AppExe with SharpZipLib's
            // bytes. The file-version assert checks for exactly that.
            server.Publish("2.0.0.0", App + ".exe");
            InstallApplication();
            // An old backup folder is deleted first, so Assert.Single counts only the subfolder
            // made by this run.
            string backup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Backup" + App);
            if (Directory.Exists(backup))
                Directory.Delete(backup, true);
            Process application = null;
            bool updated = false;
            int progress = 0;
            OnUiThread(() =>
            {
                var form = new Form1();
                form.Show();
                Thread.Sleep(1000); // past the end of the application on show
                // The application starts only after the show-time ending is past, so its exit
                // shows that DoUpdate itself ended it.
                application = StartApplication();
                // DoUpdate runs synchronously on this thread, so progressBar1 holds its final
                // value when it is read next.
                updated = (bool)Private(form, "DoUpdate");
                progress = ((ProgressBar)form.Controls["progressBar1"]).Value;
                form.Close();
            });
            Assert.True(updated);
            Assert.Equal(100, progress);
            Assert.True(application.WaitForExit(1000));
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(ZipEntry).Assembly.Location).FileVersion, FileVersionInfo.GetVersionInfo(AppExe).FileVersion);
            Assert.False(File.Exists(Path.Combine(StartupPath, App + ".zip")));
            Assert.Single(Directory.GetDirectories(backup));
        }

        [Theory]
        [InlineData("../" + App + ".exe", "Archive entry is outside the target folder")]
        [InlineData(null, "The remote server returned an error: (404)")] // no zip on the server
        public void Update_FailsOnAnArchiveEntryOutsideTheFolderOrAFailedDownload(string zipEntry, string expectedError)
        {
            // In the first case, the "../" entry would unpack one folder above StartupPath. In the
            // second case no zip is published, so the download gets a 404.
            server.Publish("2.0.0.0", zipEntry);
            InstallApplication();
            // This is where the traversal entry would land; deleting it first lets the final
            // assert prove nothing was written there.
            string outside = Path.GetFullPath(Path.Combine(StartupPath, "..", App + ".exe"));
            File.Delete(outside);
            bool updated = true;
            string error = null;
            Form1 form = null;
            int ticks = 0;
            OnUiThread(() =>
            {
                form = new Form1();
                form.Show();
                updated = (bool)Private(form, "DoUpdate");
                error = (string)Private(form, "UpdateError");
                form.Close();
            }, forms => { if (++ticks == 150) Click(form, "button2"); }); // a download that never ends is canceled
            Assert.False(updated);
            // StartsWith, because the error text may go on past this prefix.
            Assert.StartsWith(expectedError, error);
            Assert.False(File.Exists(outside));
        }

        [Fact]
        public void Cancel_ClosesTheWindowWhenNoUpdateRuns()
        {
            bool closed = false;
            OnUiThread(() =>
            {
                var form = new Form1();
                form.FormClosed += (s, e) => closed = true;
                // Application.Run returns when the form closes; the first tick clicks Cancel.
                Application.Run(form);
            }, forms => Click(forms.OfType<Form1>().Single(), "button2"));
            Assert.True(closed);
        }

        [Fact]
        public void Cancel_DuringTheDownloadFailsTheUpdateWithUserCanceled()
        {
            server.Publish("2.0.0.0", App + ".exe");
            InstallApplication();
            Form1 form = null;
            bool clicked = false;
            bool errorShown = false;
            OnUiThread(() =>
            {
                form = new Form1();
                Application.Run(form);
            }, forms =>
            {
                // clicked makes sure the pair of clicks is posted only once; after that, ticks
                // only look for the error box to answer it.
                if (!clicked && form.Visible)
                {
                    clicked = true;
                    // off the tick, Update runs; the update's first wait for the download takes the Cancel click
                    form.BeginInvoke((Action)(() => Click(form, "button1")));
                    form.BeginInvoke((Action)(() => Click(form, "button2")));
                }
                else if (Answer(forms, "Update error", DialogResult.OK))
                    errorShown = true;
            });
            Assert.True(errorShown);
            Assert.Equal("User canceled", Private(form, "UpdateError"));
        }

        [Fact]
        public void Show_EndsTheRunningApplicationHalfASecondLater()
        {
            Process application = StartApplication();
            OnUiThread(() =>
            {
                var form = new Form1();
                form.Show();
                // The first sleep stays under half a second, and the total of 1.2 seconds goes
                // past it. Both sleeps block the UI thread, so the application must be ended
                // without this thread's message loop.
                Thread.Sleep(200);
                Assert.False(application.HasExited);
                Thread.Sleep(1000);
                form.Close();
            });
            Assert.True(application.WaitForExit(1000));
        }

        [Fact]
        public void DontCheckUpdateAgain_WarnsOnceAndIsSavedWhenForm1Closes()
        {
            // The saved value is reset, so the warning appears whatever an earlier run left
            // behind.
            Properties.Settings.Default.DontPerformAutoUpdate = false;
            Properties.Settings.Default.Save();
            bool declinedLeavesItUnchecked = false;
            OnUiThread(() =>
            {
                var form = new Form1();
                form.Show();
                var checkBox = (CheckBox)form.Controls["checkBox1"];
                // Setting Checked raises CheckedChanged at once, and that opens the modal warning,
                // which the tick answers No.
                checkBox.Checked = true; // the warning, answered No
                declinedLeavesItUnchecked = !checkBox.Checked;
                checkBox.Checked = true; // no second warning
                form.Close();
            }, forms => Answer(forms, "Disable autoupdates", DialogResult.No));
            Assert.True(declinedLeavesItUnchecked);
            // A new Settings instance reloads the saved user settings, so true here means Form1
            // saved the value rather than only holding it.
            Assert.True(new Properties.Settings().DontPerformAutoUpdate);
        }

        [Fact]
        public void NumericVersions_AreTheVersionsWithoutDotsOrMinusOneWhenThereIsNone()
        {
            server.Publish("2.0.1.0");
            InstallApplication();
            var form = NewForm1();
            Assert.Equal(2010, form.GetVersionOnServer());
            Assert.Equal(1000, form.GetLocalVersion());

            // No row on the server and no exe on disk leave both versions missing, so both are -1.
            server.Publish(null);
            File.Delete(AppExe);
            var none = NewForm1();
            Assert.Equal(-1, none.GetVersionOnServer());
            Assert.Equal(-1, none.GetLocalVersion());
        }

        [Theory]
        [InlineData("2.0.0.0", "1.9.9.9", true)]
        [InlineData("1.0.0.0", "1.0.1.0", false)]
        [InlineData("1.2.3.4", "1.2.3.4", false)]
        [InlineData("2.0.0", "1.0.0.0", false)]
        [InlineData("0.5.0.0", "0.4.0.0", false)]
        public void ServerVersionIsHigher_OnlyForAHigherVersionOfTheSameLengthAndANonZeroMajor(string server, string local, bool higher)
        {
            Assert.Equal(higher, Form1.ServerVersionIsHigher(server, local));
        }

        [Theory]
        [InlineData("2.0.0.0", 0, "", "")]
        [InlineData("2.0.0.0;1234", 1234, "", "")]
        [InlineData("2.0.0.0;1234;2026-12-01", 1234, "2026-12-01", "")]
        [InlineData("2.0.0.0;1234;2026-12-01;+Faster", 1234, "2026-12-01", "+Faster")]
        public void VersionValue_OneToFourFieldsFillWebVersionInfo(string value, int fileSize, string timeStamp, string announcement)
        {
            // Fields left out default to a size of 0 and empty strings; the version is the text
            // before the first ';'.
            server.Publish(value);
            var form = NewForm1();
            Assert.Equal("2.0.0.0", form.GetLatestVersionOnServer());
            Assert.Equal(fileSize, form.WebVersionInfo.FileSize);
            Assert.Equal(timeStamp, form.WebVersionInfo.TimeStamp);
            Assert.Equal(announcement, form.WebVersionInfo.Announcement);
        }
    }
}
