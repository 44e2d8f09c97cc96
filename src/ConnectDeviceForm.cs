/*
 * Shows a small fixed dialog that waits for the device while the main form keeps the connection
 * logic. Closing it without cancelling enables the main form's disconnect button and starts a
 * main-form timer whose ticks try to connect. Cancelling resets and disconnects the main form and
 * flags it as cancelled. While the dialog is open, R and Shift presses are passed to the owner
 * through its shared key field.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Media;

namespace LI_Communicator
{
    public class ConnectDeviceForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Button btn_OKInvisible;
        private Button btn_Cancel;
        private Label label1;
        private LI_Communicator parentForm;
        /// <summary>
        /// Set only by the cancel button, so the closing handler can tell a user cancel from a
        /// normal close.
        /// </summary>
        private bool canceled = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btn_OKInvisible = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btn_OKInvisible
            // 
            this.btn_OKInvisible.Location = new System.Drawing.Point(12, 80);
            this.btn_OKInvisible.Name = "btn_OKInvisible";
            this.btn_OKInvisible.Size = new System.Drawing.Size(133, 23);
            this.btn_OKInvisible.TabIndex = 0;
            this.btn_OKInvisible.Text = "Invisible button";
            this.btn_OKInvisible.UseVisualStyleBackColor = true;
            this.btn_OKInvisible.Visible = false;
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(343, 80);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 1;
            this.btn_Cancel.Text = "Stornieren";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(12, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(400, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "Bitte verbinden Sie\u00A0oder\u00A0neu starten\u00A0Laser Interceptor\u00A0Geräte";
            // 
            // ConnectDeviceForm
            // 
            this.AcceptButton = this.btn_OKInvisible;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(430, 118);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OKInvisible);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectDeviceForm";
            this.Text = "Warten auf\u00A0LI-Gerät";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConnectDeviceForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ConnectDeviceForm_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ConnectDeviceForm_KeyUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        //this function runs once upon startup
        public ConnectDeviceForm(LI_Communicator form)
        {
            InitializeComponent();

            this.StartPosition = FormStartPosition.CenterParent;
            parentForm = form;//form of main program
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Must be set before Close below, because Close raises FormClosing and that handler
            // picks its branch from this flag.
            canceled = true;
            parentForm.resetVariables();
            parentForm.btn_Disconnect_Click(null, null);
            this.Close();
        }

        private void ConnectDeviceForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Uses Owner rather than parentForm, so the dialog must be shown with an
            // LI_Communicator as owner for these casts to succeed.
            if (e.KeyCode == Keys.R)
            {
                ((LI_Communicator)this.Owner).keyPressed = 'R';
            }
            else if (e.KeyCode == Keys.Shift || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.RShiftKey || e.KeyCode == Keys.ShiftKey)
            {
                ((LI_Communicator)this.Owner).keyPressed = 'S';
            }
        }

        private void ConnectDeviceForm_KeyUp(object sender, KeyEventArgs e)
        {
            ((LI_Communicator)this.Owner).keyPressed = '\0';
        }

        private void ConnectDeviceForm_FormClosing(object sender, FormClosingEventArgs e)
        {            
            // Any other close, such as Close called from elsewhere with no dialog result, takes
            // this path and starts the connection timer.
            if (!canceled && this.DialogResult != DialogResult.Cancel)  //normal working mode
            {
                canceled = false;
                //enable disconnect ability
                parentForm.btn_Disconnect.Enabled = true;
                //starts the timer whose tick function tries to connect to devices
                parentForm.tm = new System.Windows.Forms.Timer();
                parentForm.tm.Interval = parentForm.ms;
                parentForm.tm.Tick += new EventHandler(parentForm.tm_Tick);
                parentForm.tm.Start();
                System.Threading.Thread.Sleep(10);
            }
            else 
            {
                parentForm.canceled = true;
            }
        }
    }
}
