/*
 * Drives the real form through connecting, cancelling and writing, with a device process started
 * through bash so that it appears as /dev/ttyUSB9 while the wait dialog is open. Each test builds
 * a fresh form after deleting settings.ini and uses a new memory file, and Dispose disconnects
 * before killing that process. Two tests skip the device and call the decode and encode steps
 * directly on the shared static values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static LI_Communicator.SerialDataContainer;

namespace LI_Communicator.Tests
{
    //the connect and write jobs through the real form and the stand-in device in stubs/
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// Resolved from the test binaries' folder four levels up; it is called with the port
        /// number 9 and the memory file.
        /// </summary>
        private static readonly string plug = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/plug.sh"));
        /// <summary>
        /// A random file name that does not yet exist, so each test's device starts from its
        /// factory values.
        /// </summary>
        private readonly string memory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly LI_Communicator form;
        private Process device;

        public DeviceTests()
        {
            // Without settings.ini, useStatic is "N", so connecting waits for a newly listed port.
            File.Delete(Path.Combine(Application.StartupPath, "settings.ini"));
            form = new LI_Communicator();
            form.Show();
        }

        public void Dispose()
        {
            // Closes the port before the device process is killed.
            form.btn_Disconnect_Click(null, null);
            Unplug();
            form.Dispose();
        }

        //clicks Verbinden; the device is plugged in as /dev/ttyUSB9 while the wait dialog is up
        private void Connect(string device)
        {
            // The one-second sleep lets btn_Connect_Click snapshot the ports first, so the device
            // shows up as new; exec makes device.Id the device's own process, which Unplug kills.
            this.device = Process.Start("bash", "-c \"sleep 1; exec " + device + "\"");
            // Returns only after the wait dialog closes; WaitFor then pumps messages so tm_Tick
            // can finish the read.
            form.btn_Connect.PerformClick();
            WaitFor(() => form.btn_Write.Enabled, 5000);
        }

        private void Unplug()
        {
            if (device == null) { return; }
            Process.Start("kill", device.Id.ToString());
            device.WaitForExit();
        }

        private static void WaitFor(Func<bool> done, int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Timers fire on this thread, so DoEvents is what lets them run; on timeout it returns
            // quietly and the following asserts report the failure.
            while (!done() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private bool[] Switches() { return Enumerable.Range(0, 13).Select(form.clb_Settings.GetItemChecked).ToArray(); }

        [Fact]
        public void ConnectShowsVersionDateAndDecodedSettings()
        {
            Connect(plug + " 9 " + memory);
            // The device sends "Version 1.0 ..." and the parse step reformats it into this text.
            Assert.Equal("Software version: 1.0 Stand-in", form.lbl_Version.Text);
            Assert.Equal("Datum: 01.08.2026", form.lbl_Date.Text);
            //factory values 100,2,5,14,143,106,69
            Assert.Equal(new[] { false, true, true, false, true, true, true, false, true, true, true, true, true }, Switches());
            // Entry 2 is "Geschlossen".
            Assert.Equal(2, form.cmb_ParkingSwitch.SelectedIndex);
            Assert.Equal(new decimal[] { 10, 3, 5 }, new[] { form.nud_JamDuration.Value, form.nud_nValue.Value, form.nud_Sensitivity.Value });
            Assert.Equal("Neustartzeit: 50", form.lbl_JamRestartTime.Text);
            // The port is stored only after a successful read.
            Assert.Equal("/dev/ttyUSB9", new Startup(Application.StartupPath).comPort);
        }

        [Fact]
        public void CancelLeavesTheFormDisconnected()
        {
            // The dialog blocks this thread, so a timer ticking inside its message loop presses
            // Cancel; Single requires exactly one open wait dialog.
            System.Windows.Forms.Timer click = new System.Windows.Forms.Timer { Interval = 300 };
            click.Tick += (s, e) => { click.Stop(); Application.OpenForms.OfType<ConnectDeviceForm>().Single().CancelButton.PerformClick(); };
            click.Start();
            form.btn_Connect.PerformClick();
            Assert.Equal("Verbindung abgebrochen", form.lbl_Status.Text);
            Assert.False(form.tmWatch.Enabled);
            Assert.Null(form.tm);
            Assert.True(form.btn_Connect.Enabled);
            Assert.False(form.btn_Disconnect.Enabled);
        }

        [Fact]
        public void APortThatCannotBeStoredIsShownAndTheDeviceIsStillRead()
        {
            // A folder that doesn't exist, so storing the port fails.
            form.dir = Path.Combine(Application.StartupPath, "missing");
            Connect(plug + " 9 " + memory);
            Assert.Equal("Software version: 1.0 Stand-in", form.lbl_Version.Text);
            Assert.StartsWith("Nicht gespeichert: ", form.lbl_Status.Text);
        }

        [Fact]
        public void PortWhereNothingAnswersIsRetried()
        {
            // socat creates a terminal linked at /dev/ttyUSB9 with nothing answering, so every
            // read times out and WaitFor gives up after five seconds.
            Connect("socat PTY,link=/dev/ttyUSB9,raw,echo=0 PTY");
            Assert.True(form.tm.Enabled);
            Assert.False(form.btn_Write.Enabled);
            Assert.Equal("", form.lbl_Version.Text);
        }

        [Fact]
        public void WrittenSettingsComeBackAfterReconnecting()
        {
            Connect(plug + " 9 " + memory);
            form.clb_Settings.SetItemChecked(0, true);
            form.cmb_ParkingSwitch.SelectedIndex = 1;
            form.nud_JamDuration.Value = 20;
            form.nud_Sensitivity.Value = 2;
            form.btn_Write.PerformClick();
            Assert.Equal("OK", form.lbl_Status.Text);

            form.btn_Disconnect.PerformClick();
            Unplug();
            // The same memory file, so the device starts with the values written above.
            Connect(plug + " 9 " + memory);
            Assert.True(form.clb_Settings.GetItemChecked(0));
            Assert.Equal(1, form.cmb_ParkingSwitch.SelectedIndex);
            Assert.Equal(new decimal[] { 20, 2 }, new[] { form.nud_JamDuration.Value, form.nud_Sensitivity.Value });
        }

        [Fact]
        public void EveryChoiceComesBackAsSet()
        {
            // Uses each control's maximum to check the range edges survive encoding and decoding.
            form.nud_JamDuration.Value = 31;
            form.nud_nValue.Value = 7;
            form.nud_Sensitivity.Value = 7;
            for (int choice = 0; choice < 4; choice++)
            {
                form.cmb_ParkingSwitch.SelectedIndex = choice;
                form.ReadSettings();
                CalculateSum();
                form.ShowSettings();
                Assert.Equal(choice, form.cmb_ParkingSwitch.SelectedIndex);
            }
            for (int on = 0; on < 13; on++)
            {
                for (int i = 0; i < 13; i++) { form.clb_Settings.SetItemChecked(i, i == on); }
                form.ReadSettings();
                CalculateSum();
                form.ShowSettings();
                Assert.Equal(Enumerable.Range(0, 13).Select(i => i == on), Switches());
            }
            Assert.Equal(new decimal[] { 31, 7, 7 }, new[] { form.nud_JamDuration.Value, form.nud_nValue.Value, form.nud_Sensitivity.Value });
        }

        [Fact]
        public void RulesTheDisplayRestsOn()
        {
            //an empty settings line leaves the settings as they were
            settings.SIAP = 7;
            nk = 3;
            // An empty line must leave the earlier values, here 7 and 3, untouched.
            tempSettings = "";
            ParseSettings();
            Assert.Equal(new[] { 7, 3 }, new[] { settings.SIAP, nk });

            //parking mode only, open, closed, disabled, unknown
            int[,] nwnk = { { 0x20, 0 }, { 0x80, 0x10 }, { 0x80, 0 }, { 0, 0 }, { 0, 0x10 } };
            for (int result = 1; result <= 5; result++)
            {
                nw = nwnk[result - 1, 0];
                nk = nwnk[result - 1, 1];
                // Result 5 is what ShowSettings turns into no selection.
                Assert.Equal(result, ParkingSwitchValue());
            }
        }
    }
}
