/*
 * A Windows Forms window that keeps two file paths and a static-port choice in settings.ini, waits
 * for a serial device to appear, reads its version, date and settings, and writes edited settings
 * back. Connecting passes through three handlers in turn: btn_Connect_Click snapshots the port
 * list and opens a modal wait dialog, tmWatch_Tick closes that dialog once the awaited port is
 * listed, and tm_Tick polls the port until three reply lines arrive. Raw and decoded values sit in
 * the statically imported SerialDataContainer members, which the parse, show, read and sum steps
 * share. The 13 checklist items and four combo entries must keep one order in InitializeComponent,
 * ShowSettings and ReadSettings.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using static LI_Communicator.SerialDataContainer;

namespace LI_Communicator
{
    public class LI_Communicator : Form
    {
        /// <summary>
        /// Owns tmWatch, which is created with this container, so Dispose below also disposes that
        /// timer.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label lbl_Firmware;
        internal TextBox tb_Firmware;
        private Button btn_Firmware;
        private Label lbl_Voice;
        internal TextBox tb_Voice;
        private Button btn_Voice;
        internal CheckBox chk_Static;
        internal Button btn_Connect;
        public Button btn_Disconnect;
        internal Button btn_Write;
        internal Label lbl_Version;
        internal Label lbl_Date;
        internal CheckedListBox clb_Settings;
        private Label lbl_ParkingSwitch;
        internal ComboBox cmb_ParkingSwitch;
        private Label lbl_JamDuration;
        internal NumericUpDown nud_JamDuration;
        private Label lbl_nValue;
        internal NumericUpDown nud_nValue;
        private Label lbl_Sensitivity;
        internal NumericUpDown nud_Sensitivity;
        internal Label lbl_JamRestartTime;
        internal Label lbl_Status;
        internal System.Windows.Forms.Timer tmWatch;

        /// <summary>
        /// Not assigned anywhere in this class, so it stays null until other code sets it;
        /// btn_Disconnect_Click checks for that before stopping it.
        /// </summary>
        public System.Windows.Forms.Timer tm;
        /// <summary>
        /// Copied once into tmWatch.Interval inside InitializeComponent; changing it later does not
        /// change the timer.
        /// </summary>
        public int ms = 500;
        /// <summary>
        /// Cleared at each connect attempt and read only after the wait dialog has closed, to
        /// report an aborted attempt.
        /// </summary>
        public bool canceled = false;
        public char keyPressed;
        /// <summary>
        /// Folder of settings.ini; every Startup call here receives it, and the tests redirect it
        /// to make storing fail.
        /// </summary>
        internal string dir = Application.StartupPath;
        private ConnectDeviceForm connectForm;
        /// <summary>
        /// Port list seen on the previous check, so a port missing from it counts as newly plugged
        /// in.
        /// </summary>
        private string[] ports;
        /// <summary>
        /// Null unless static mode is on, in which case it holds the port name read from
        /// settings.ini.
        /// </summary>
        private string staticPort;
        private string portName;
        /// <summary>
        /// Replaced by a new SerialPort on every tm_Tick attempt; the latest one is what
        /// btn_Write_Click writes to and btn_Disconnect_Click closes.
        /// </summary>
        private SerialPort serialPort;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The item order in clb_Settings and cmb_ParkingSwitch is the index order ShowSettings and
        /// ReadSettings rely on; the NumericUpDown maxima of 31 and 7 bound what ShowSettings may
        /// assign.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lbl_Firmware = new System.Windows.Forms.Label();
            this.tb_Firmware = new System.Windows.Forms.TextBox();
            this.btn_Firmware = new System.Windows.Forms.Button();
            this.lbl_Voice = new System.Windows.Forms.Label();
            this.tb_Voice = new System.Windows.Forms.TextBox();
            this.btn_Voice = new System.Windows.Forms.Button();
            this.chk_Static = new System.Windows.Forms.CheckBox();
            this.btn_Connect = new System.Windows.Forms.Button();
            this.btn_Disconnect = new System.Windows.Forms.Button();
            this.btn_Write = new System.Windows.Forms.Button();
            this.lbl_Version = new System.Windows.Forms.Label();
            this.lbl_Date = new System.Windows.Forms.Label();
            this.clb_Settings = new System.Windows.Forms.CheckedListBox();
            this.lbl_ParkingSwitch = new System.Windows.Forms.Label();
            this.cmb_ParkingSwitch = new System.Windows.Forms.ComboBox();
            this.lbl_JamDuration = new System.Windows.Forms.Label();
            this.nud_JamDuration = new System.Windows.Forms.NumericUpDown();
            this.lbl_nValue = new System.Windows.Forms.Label();
            this.nud_nValue = new System.Windows.Forms.NumericUpDown();
            this.lbl_Sensitivity = new System.Windows.Forms.Label();
            this.nud_Sensitivity = new System.Windows.Forms.NumericUpDown();
            this.lbl_JamRestartTime = new System.Windows.Forms.Label();
            this.lbl_Status = new System.Windows.Forms.Label();
            this.tmWatch = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // lbl_Firmware
            this.lbl_Firmware.AutoSize = true;
            this.lbl_Firmware.Location = new System.Drawing.Point(12, 15);
            this.lbl_Firmware.Text = "Firmware-Datei:";
            // tb_Firmware
            this.tb_Firmware.Location = new System.Drawing.Point(110, 12);
            this.tb_Firmware.Size = new System.Drawing.Size(300, 20);
            this.tb_Firmware.TextChanged += new System.EventHandler(this.tb_Firmware_TextChanged);
            // btn_Firmware
            this.btn_Firmware.Location = new System.Drawing.Point(416, 10);
            this.btn_Firmware.Size = new System.Drawing.Size(30, 23);
            this.btn_Firmware.Text = "...";
            this.btn_Firmware.Click += new System.EventHandler(this.btn_Firmware_Click);
            // lbl_Voice
            this.lbl_Voice.AutoSize = true;
            this.lbl_Voice.Location = new System.Drawing.Point(12, 43);
            this.lbl_Voice.Text = "Sprachdatei:";
            // tb_Voice
            this.tb_Voice.Location = new System.Drawing.Point(110, 40);
            this.tb_Voice.Size = new System.Drawing.Size(300, 20);
            this.tb_Voice.TextChanged += new System.EventHandler(this.tb_Voice_TextChanged);
            // btn_Voice
            this.btn_Voice.Location = new System.Drawing.Point(416, 38);
            this.btn_Voice.Size = new System.Drawing.Size(30, 23);
            this.btn_Voice.Text = "...";
            this.btn_Voice.Click += new System.EventHandler(this.btn_Voice_Click);
            // chk_Static
            this.chk_Static.AutoSize = true;
            this.chk_Static.Location = new System.Drawing.Point(12, 68);
            this.chk_Static.Text = "Statischer Port";
            this.chk_Static.CheckedChanged += new System.EventHandler(this.chk_Static_CheckedChanged);
            // btn_Connect
            this.btn_Connect.Location = new System.Drawing.Point(12, 95);
            this.btn_Connect.Size = new System.Drawing.Size(100, 23);
            this.btn_Connect.Text = "Verbinden";
            this.btn_Connect.Click += new System.EventHandler(this.btn_Connect_Click);
            // btn_Disconnect
            this.btn_Disconnect.Enabled = false;
            this.btn_Disconnect.Location = new System.Drawing.Point(118, 95);
            this.btn_Disconnect.Size = new System.Drawing.Size(100, 23);
            this.btn_Disconnect.Text = "Trennen";
            this.btn_Disconnect.Click += new System.EventHandler(this.btn_Disconnect_Click);
            // btn_Write
            this.btn_Write.Enabled = false;
            this.btn_Write.Location = new System.Drawing.Point(224, 95);
            this.btn_Write.Size = new System.Drawing.Size(150, 23);
            this.btn_Write.Text = "Einstellungen schreiben";
            this.btn_Write.Click += new System.EventHandler(this.btn_Write_Click);
            // lbl_Version
            this.lbl_Version.AutoSize = true;
            this.lbl_Version.Location = new System.Drawing.Point(12, 127);
            // lbl_Date
            this.lbl_Date.AutoSize = true;
            this.lbl_Date.Location = new System.Drawing.Point(255, 127);
            // clb_Settings
            this.clb_Settings.CheckOnClick = true;
            this.clb_Settings.Items.AddRange(new object[] {
            "Laser Ally aktivieren",
            "Riegl aktivieren",
            "TrafficPatrol aktivieren",
            "Störsender blockieren",
            "Radarwarnung X",
            "Radarwarnung Ka",
            "Radarwarnung K",
            "Parksensor hohe Empfindlichkeit",
            "Warnung bei unbekannter Pistole",
            "Sensor 1 prüfen",
            "Sensor 2 prüfen",
            "Sensor 3 prüfen",
            "Sensor 4 prüfen"});
            this.clb_Settings.Location = new System.Drawing.Point(12, 150);
            this.clb_Settings.Size = new System.Drawing.Size(230, 214);
            // lbl_ParkingSwitch
            this.lbl_ParkingSwitch.AutoSize = true;
            this.lbl_ParkingSwitch.Location = new System.Drawing.Point(255, 150);
            this.lbl_ParkingSwitch.Text = "Parkschalter:";
            // cmb_ParkingSwitch
            this.cmb_ParkingSwitch.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_ParkingSwitch.Items.AddRange(new object[] {
            "Nur Parkmodus",
            "Offen",
            "Geschlossen",
            "Deaktiviert"});
            this.cmb_ParkingSwitch.Location = new System.Drawing.Point(255, 168);
            this.cmb_ParkingSwitch.Size = new System.Drawing.Size(190, 21);
            // lbl_JamDuration
            this.lbl_JamDuration.AutoSize = true;
            this.lbl_JamDuration.Location = new System.Drawing.Point(255, 198);
            this.lbl_JamDuration.Text = "Störzeit (0-31):";
            // nud_JamDuration
            this.nud_JamDuration.Location = new System.Drawing.Point(255, 216);
            this.nud_JamDuration.Maximum = 31;
            this.nud_JamDuration.Size = new System.Drawing.Size(60, 20);
            // lbl_nValue
            this.lbl_nValue.AutoSize = true;
            this.lbl_nValue.Location = new System.Drawing.Point(255, 244);
            this.lbl_nValue.Text = "n-Wert (0-7):";
            // nud_nValue
            this.nud_nValue.Location = new System.Drawing.Point(255, 262);
            this.nud_nValue.Maximum = 7;
            this.nud_nValue.Size = new System.Drawing.Size(60, 20);
            // lbl_Sensitivity
            this.lbl_Sensitivity.AutoSize = true;
            this.lbl_Sensitivity.Location = new System.Drawing.Point(255, 290);
            this.lbl_Sensitivity.Text = "Sensorempfindlichkeit (0-7):";
            // nud_Sensitivity
            this.nud_Sensitivity.Location = new System.Drawing.Point(255, 308);
            this.nud_Sensitivity.Maximum = 7;
            this.nud_Sensitivity.Size = new System.Drawing.Size(60, 20);
            // lbl_JamRestartTime
            this.lbl_JamRestartTime.AutoSize = true;
            this.lbl_JamRestartTime.Location = new System.Drawing.Point(255, 336);
            // lbl_Status
            this.lbl_Status.AutoSize = true;
            this.lbl_Status.Location = new System.Drawing.Point(12, 372);
            // tmWatch
            this.tmWatch.Interval = this.ms;
            this.tmWatch.Tick += new System.EventHandler(this.tmWatch_Tick);
            // LI_Communicator
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 395);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lbl_Firmware, this.tb_Firmware, this.btn_Firmware, this.lbl_Voice, this.tb_Voice, this.btn_Voice,
            this.chk_Static, this.btn_Connect, this.btn_Disconnect, this.btn_Write, this.lbl_Version, this.lbl_Date,
            this.clb_Settings, this.lbl_ParkingSwitch, this.cmb_ParkingSwitch, this.lbl_JamDuration, this.nud_JamDuration,
            this.lbl_nValue, this.nud_nValue, this.lbl_Sensitivity, this.nud_Sensitivity, this.lbl_JamRestartTime, this.lbl_Status});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Text = "LI Communicator";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public LI_Communicator()
        {
            // Must run first, because the lines below use the controls it creates.
            InitializeComponent();

            //reads settings.ini, written with the defaults on first start
            Startup ini = new Startup(dir);
            // Setting these texts fires the TextChanged handlers, which write the same values back
            // through Store.
            tb_Firmware.Text = ini.firmwarePath;
            tb_Voice.Text = ini.voicePath;
            // Only the exact string "Y" checks the box; any other stored value leaves it
            // unchecked.
            chk_Static.Checked = ini.useStaticChecked == "Y";
        }

        private void btn_Firmware_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // The chosen path reaches settings.ini through the text box's TextChanged handler; a
            // cancelled dialog changes nothing.
            if (ofd.ShowDialog(this) == DialogResult.OK) { tb_Firmware.Text = ofd.FileName; }
        }

        private void btn_Voice_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog(this) == DialogResult.OK) { tb_Voice.Text = ofd.FileName; }
        }

        /// <summary>
        /// Passing null for the other two values leaves their lines in settings.ini as they were,
        /// as the settings tests show.
        /// </summary>
        private void tb_Firmware_TextChanged(object sender, EventArgs e) { Store(() => new Startup(tb_Firmware.Text, null, null, dir)); }

        private void tb_Voice_TextChanged(object sender, EventArgs e) { Store(() => new Startup(null, tb_Voice.Text, null, dir)); }

        private void chk_Static_CheckedChanged(object sender, EventArgs e) { Store(() => new Startup(null, null, chk_Static.Checked ? "Y" : "N", dir)); }

        //writes to settings.ini; shows when that fails (file missing or locked)
        private void Store(Action write)
        {
            // Any exception ends only the store, with its message shown in lbl_Status; the caller
            // carries on, so a failed port store still lets the device be read.
            try { write(); }
            catch (Exception ex) { lbl_Status.Text = "Nicht gespeichert: " + ex.Message; }
        }

        private void btn_Connect_Click(object sender, EventArgs e)
        {
            // Clears the previous device's version, date and settings line so a failed attempt
            // doesn't show stale data.
            resetVariables();
            canceled = false;
            lbl_Status.Text = "";
            // Disabled so a second click cannot start another wait; btn_Disconnect_Click enables
            // it again.
            btn_Connect.Enabled = false;

            //with a static port the stored port is the device's, else the port that appears
            Startup ini = new Startup(dir);
            // With useStatic "Y" and comPort "/dev/ttyUSB9", staticPort becomes "/dev/ttyUSB9";
            // with "N" it is null and any new port is accepted.
            staticPort = ini.useStaticChecked == "Y" ? ini.comPort : null;
            // Taken before the timer starts, so in dynamic mode a port already present at the
            // click is never treated as the device.
            ports = new SerialPortList().GetPortList();
            tmWatch.Start();

            connectForm = new ConnectDeviceForm(this);
            // Blocks until the dialog closes, while timer ticks keep running in its message loop.
            connectForm.ShowDialog(this);
            if (canceled) { lbl_Status.Text = "Verbindung abgebrochen"; }
        }

        //closes the wait dialog normally as soon as the device's port is listed
        private void tmWatch_Tick(object sender, EventArgs e)
        {
            string[] now = new SerialPortList().GetPortList();
            // Dynamic mode: previous {A}, now {A, B} gives B. Static mode matches the stored name
            // even if it was listed before, so the first tick can already succeed.
            string found = staticPort != null ? now.FirstOrDefault(p => p == staticPort) : now.Except(ports).FirstOrDefault();
            // Updated on every tick, so a port that disappears and returns counts as new again.
            ports = now;
            if (found != null)
            {
                tmWatch.Stop();
                portName = found;
                // Setting DialogResult on the modal dialog closes it and lets ShowDialog in
                // btn_Connect_Click return.
                connectForm.DialogResult = DialogResult.OK;
            }
        }

        //asks the device for version, date and settings; tries again next tick until it answers
        public void tm_Tick(object sender, EventArgs e)
        {
            serialPort = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
            serialPort.NewLine = "\r\n";
            serialPort.ReadTimeout = 500;
            try
            {
                serialPort.Open();
                // Drops bytes left from earlier traffic so the three reads below belong to this
                // "?" request.
                serialPort.DiscardInBuffer();
                serialPort.WriteLine("?");
                version = serialPort.ReadLine();
                date = serialPort.ReadLine();
                tempSettings = serialPort.ReadLine();
            }
            catch (Exception)
            {
                // tm keeps running, so the next tick retries with a fresh SerialPort; a port where
                // nothing answers loops here.
                serialPort.Close();
                return;
            }
            // Stopped first, so later steps cannot start a second read of the same device.
            tm.Stop();
            Store(() => new Startup(portName, dir));
            // Both parse steps must run before the labels and ShowSettings, which display their
            // results rather than the raw lines.
            ParseVersionAndDate();
            ParseSettings();
            lbl_Version.Text = version;
            lbl_Date.Text = date;
            ShowSettings();
            btn_Write.Enabled = true;
        }

        public void btn_Disconnect_Click(object sender, EventArgs e)
        {
            tmWatch.Stop();
            // Both null checks let this run before any connection was made, as the tests' Dispose
            // does.
            if (tm != null) { tm.Stop(); }
            if (serialPort != null) { serialPort.Close(); }
            btn_Connect.Enabled = true;
            btn_Disconnect.Enabled = false;
            btn_Write.Enabled = false;
        }

        public void resetVariables()
        {
            version = null;
            date = null;
            revision = null;
            tempSettings = null;
            keyPressed = '\0';
            lbl_Version.Text = "";
            lbl_Date.Text = "";
        }

        private void btn_Write_Click(object sender, EventArgs e)
        {
            // ReadSettings must come before CalculateSum so SUM matches the values actually sent;
            // the device keeps them only when the eighth value fits.
            ReadSettings();
            CalculateSum();
            serialPort.WriteLine("W:" + string.Join(",", settings.SIAP, settings.SIArt, settings.psd, nk, nw, na, nb, SUM));
            // Shows the device's one-line reply, such as OK or ERR.
            lbl_Status.Text = serialPort.ReadLine();
        }

        //puts the decoded settings into the controls
        internal void ShowSettings()
        {
            // Each flag's position equals the index of its item in clb_Settings.
            bool[] switches = { enableLaserAllyValue(), enableRieglValue(), enableTrafficPatrolValue(), jammerBlockedValue(),
                RadarWarningEnableXValue(), RadarWarningEnableKaValue(), RadarWarningEnableKValue(), ParkingSensorSensitivityValue(),
                UnknownGunAlertValue(), CheckSensor1Value(), CheckSensor2Value(), CheckSensor3Value(), CheckSensor4Value() };
            for (int i = 0; i < switches.Length; i++) { clb_Settings.SetItemChecked(i, switches[i]); }
            int parking = ParkingSwitchValue();
            // ParkingSwitchValue returns 1 to 5; 1 to 4 select entries 0 to 3, and 5 (unknown)
            // gives -1, which clears the selection.
            cmb_ParkingSwitch.SelectedIndex = parking < 5 ? parking - 1 : -1;
            // Assigning outside the control's Minimum to Maximum range throws
            // ArgumentOutOfRangeException.
            nud_JamDuration.Value = JamDurationValue();
            nud_nValue.Value = nValueValue();
            nud_Sensitivity.Value = sensorSensitivityValue();
            lbl_JamRestartTime.Text = "Neustartzeit: " + JamRestartTimeValue();
        }

        //reads the controls back into the settings before writing; SIAP, SIArt and psd stay as read
        internal void ReadSettings()
        {
            Func<int, bool> on = clb_Settings.GetItemChecked;
            settings.enableLaserAlly = (int)(on(0) ? b.enableLaserAlly.ENABLED : b.enableLaserAlly.DISABLED);
            settings.enableRiegl = (int)(on(1) ? b.enableRiegl.ENABLED : b.enableRiegl.DISABLED);
            settings.enableTrafficPatrol = (int)(on(2) ? b.enableTrafficPatrol.ENABLED : b.enableTrafficPatrol.DISABLED);
            settings.blockJammer = (int)(on(3) ? w.blockJammer.ENABLED : w.blockJammer.DISABLED);
            settings.radarWarningEnableX = (int)(on(4) ? k.radarWarningEnableX.ENABLE : k.radarWarningEnableX.DISABLE);
            settings.radarWarningEnableKa = (int)(on(5) ? k.radarWarningEnableKa.ENABLE : k.radarWarningEnableKa.DISABLE);
            settings.radarWarningEnableK = (int)(on(6) ? k.radarWarningEnableK.ENABLE : k.radarWarningEnableK.DISABLE);
            settings.parkingSensorSensitivity = (int)(on(7) ? k.parkingSensorSensitivity.HIGH : k.parkingSensorSensitivity.MIDDLE);
            settings.unknownGunAlert = (int)(on(8) ? w.unknownGunAlert.ENABLED : w.unknownGunAlert.DISABLED);
            settings.checkSensor1 = (int)(on(9) ? w.checkSensor1.ENABLED : w.checkSensor1.DISABLED);
            settings.checkSensor2 = (int)(on(10) ? w.checkSensor2.ENABLED : w.checkSensor2.DISABLED);
            settings.checkSensor3 = (int)(on(11) ? w.checkSensor3.ENABLED : w.checkSensor3.DISABLED);
            settings.checkSensor4 = (int)(on(12) ? w.checkSensor4.ENABLED : w.checkSensor4.DISABLED);

            //1 parking mode only, 2 open, 3 closed, 4 disabled
            int parking = cmb_ParkingSwitch.SelectedIndex + 1;
            // With no entry selected, SelectedIndex -1 makes parking 0, which encodes the same as
            // entry 3 ("Deaktiviert"): detection-only off and switch DISABLED.
            settings.laserDetectOnly = (int)(parking == 1 ? w.laserDetectionOnly.ENABLED : w.laserDetectionOnly.DISABLED);
            settings.parkingSwitch_w = (int)(parking == 2 ? w.parkingSwitch.OPEN : parking == 3 ? w.parkingSwitch.CLOSED : w.parkingSwitch.DISABLED);
            settings.parkingSwitch_k = (int)(parking == 2 ? k.parkingSwitch.OPEN : parking == 3 ? k.parkingSwitch.CLOSED : k.parkingSwitch.DISABLED);

            settings.jamDuration = (int)nud_JamDuration.Value;
            settings.nValue = (int)nud_nValue.Value;
            // Written to b.sensorSensitivity, not to a field of settings.
            b.sensorSensitivity = (int)nud_Sensitivity.Value;
        }
    }
}
