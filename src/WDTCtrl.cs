/*
 * A WinForms control that reads and writes a module's host watchdog settings through DIOProtocol
 * calls on a shared CIO object. The constructor picks a timeout range label by module ID. It then
 * loads the current timeout, the enable flag and, when a protocol is in use, the output-overwrite
 * flag into the controls. Checkbox and button handlers write changes back to the module. The
 * actived flag stays false while GetWDTConfig fills the controls, so the handlers do not echo
 * those values back to the module. UpdateWDT is the public polling entry: it may send a host-OK,
 * reads the timeout status and raises a warning event.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
//Project-----------
using Utility;
using LANNOTRA;
//------------------

namespace LANNOTRA
{
    /// <summary>
    /// Summary description for WDTCtrl.
    /// </summary>
    public class WDTCtrl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label lbWDTSec;
        private System.Windows.Forms.Button btnResetWDT;
        private System.Windows.Forms.CheckBox ckHostOK;
        private System.Windows.Forms.CheckBox ckWDTEnable;
        private System.Windows.Forms.TextBox txtWDTTime;
        private System.Windows.Forms.Label lbWDT;
        private System.Windows.Forms.Button btnSetWDT;
        private System.Windows.Forms.ComboBox cboEnWDT;
        private System.Windows.Forms.Button btnSetTimer;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.CheckBox ckEnOverwrite;

        /// <summary> Required designer variable. </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Shared I/O context. Module ID and useProtocol choose the behaviour here, and UpdateWDT
        /// writes the polled timeout flag back into it.
        /// </summary>
        private CIO gIO;
        /// <summary>
        /// Holds the last timeout written. It is in tenths of a second, except on WDT03, where it
        /// is in raw units. SetWDT overwrites it before every write.
        /// </summary>
        private short wdtTimeout = 255;
        /// <summary>
        /// Enable state as last read from the module. UpdateWDT clears it after a timeout, so the
        /// config re-read happens once rather than on every poll.
        /// </summary>
        private short wdtEnable = 0;
        /// <summary>
        /// Stays false while GetWDTConfig sets the checkboxes, so their CheckStateChanged handlers
        /// skip the write back.
        /// </summary>
        private bool actived = false;

        //global=============================
        public string assemName = string.Empty;
        public string assemVer = string.Empty;
        public string protoVer = string.Empty;
        //--------------------------------------

        //### OffLine
        private bool OffLineFlag = false;
        private AutoConfigStruct offlineConfig = new AutoConfigStruct();

        public WDTCtrl(CIO io
            , bool ifOffline)
        {
            //global=============================
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            AssemblyName myAssemblyName = myAssembly.GetName();
            assemName = myAssemblyName.Name;
            assemVer = myAssemblyName.Version.ToString();
            //---------------------------------

            InitializeComponent();
            gIO = io;
            OffLineFlag = ifOffline;
            // These modules accept 1..4095 tenths, shown as 0.1–409.5 sec. Other modules keep the
            // designer label of 0.1–25.5 sec, which is at most 255 tenths.
            if (gIO.module.ID == "8KE4"
                || gIO.module.ID == "8KE8"
                || gIO.module.ID == "8430"
                || gIO.module.ID == "8830"
                || gIO.module.ID == "8431"
                || gIO.module.ID == "8831"
                || gIO.module.ID == "iP-8441"
                || gIO.module.ID == "iP-8841"
                || gIO.module.ID == "8410"
                || gIO.module.ID == "8810"
                || gIO.module.ID == "8411"
                || gIO.module.ID == "8811"
                || gIO.module.ID == "iP-8411"
                || gIO.module.ID == "iP-8811")
            {
                this.lbWDTSec.Text = "(0.1 sec ~ 409.5 sec)";
            }
            else
            {
                if (gIO.module.ID == "WDT03")
                {
                    // WDT03 counts the timeout as an integer number of the units shown on this
                    // label.
                    this.lbWDTSec.Text = "*30ms";
                }
            }
            // This must run after InitializeComponent, because it writes into the controls. It
            // sets actived to true when it finishes.
            GetWDTConfig();

            // The Start button is turned off for auto-configured ru87K modules, except when the
            // I/O context is offline.
            if ((gIO.module.ru87K && gIO.module.autoConfig) && !gIO.isOffline)
            {
                btnSetWDT.Enabled = false;
            }

            // With a protocol in use, host-OK is never sent (see HostOK), so that box is hidden
            // and the overwrite option is shown instead.
            if (gIO.useProtocol > 0)
            {
                ckEnOverwrite.Visible = true;
                ckHostOK.Visible = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.lbWDTSec = new System.Windows.Forms.Label();
            this.btnResetWDT = new System.Windows.Forms.Button();
            this.ckHostOK = new System.Windows.Forms.CheckBox();
            this.ckWDTEnable = new System.Windows.Forms.CheckBox();
            this.txtWDTTime = new System.Windows.Forms.TextBox();
            this.lbWDT = new System.Windows.Forms.Label();
            this.btnSetWDT = new System.Windows.Forms.Button();
            this.cboEnWDT = new System.Windows.Forms.ComboBox();
            this.btnSetTimer = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.ckEnOverwrite = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // lbWDTSec
            //
            this.lbWDTSec.Location = new System.Drawing.Point(199, 73);
            this.lbWDTSec.Name = "lbWDTSec";
            this.lbWDTSec.Size = new System.Drawing.Size(126, 20);
            this.lbWDTSec.Text = "(0.1 ~ 25.5 sec)";
            //
            // btnResetWDT
            //
            this.btnResetWDT.Location = new System.Drawing.Point(10, 117);
            this.btnResetWDT.Name = "btnResetWDT";
            this.btnResetWDT.Size = new System.Drawing.Size(176, 28);
            this.btnResetWDT.TabIndex = 145;
            this.btnResetWDT.Text = "Reset Watchdog Status";
            this.btnResetWDT.Click += new System.EventHandler(this.btnResetWDT_Click);
            //
            // ckHostOK
            //
            this.ckHostOK.Location = new System.Drawing.Point(232, 127);
            this.ckHostOK.Name = "ckHostOK";
            this.ckHostOK.Size = new System.Drawing.Size(164, 18);
            this.ckHostOK.TabIndex = 144;
            this.ckHostOK.Text = "Auto Send Host OK";
            //
            // ckWDTEnable
            //
            this.ckWDTEnable.Location = new System.Drawing.Point(10, 33);
            this.ckWDTEnable.Name = "ckWDTEnable";
            this.ckWDTEnable.Size = new System.Drawing.Size(111, 16);
            this.ckWDTEnable.TabIndex = 143;
            this.ckWDTEnable.Text = "Enable WDT";
            this.ckWDTEnable.CheckStateChanged += new System.EventHandler(this.ckWDTEnable_CheckStateChanged);
            //
            // txtWDTTime
            //
            this.txtWDTTime.Location = new System.Drawing.Point(119, 70);
            this.txtWDTTime.Name = "txtWDTTime";
            this.txtWDTTime.Size = new System.Drawing.Size(74, 23);
            this.txtWDTTime.TabIndex = 142;
            this.txtWDTTime.Text = "0";
            //
            // lbWDT
            //
            this.lbWDT.Location = new System.Drawing.Point(10, 73);
            this.lbWDT.Name = "lbWDT";
            this.lbWDT.Size = new System.Drawing.Size(94, 20);
            this.lbWDT.Text = "WDT Timeout";
            //
            // btnSetWDT
            //
            this.btnSetWDT.Location = new System.Drawing.Point(90, 239);
            this.btnSetWDT.Name = "btnSetWDT";
            this.btnSetWDT.Size = new System.Drawing.Size(71, 28);
            this.btnSetWDT.TabIndex = 141;
            this.btnSetWDT.Text = "Start";
            this.btnSetWDT.Visible = false;
            this.btnSetWDT.Click += new System.EventHandler(this.btnSetWDT_Click);
            //
            // cboEnWDT
            //
            this.cboEnWDT.Items.Add("Disable WDT");
            this.cboEnWDT.Items.Add("Enable WDT");
            this.cboEnWDT.Location = new System.Drawing.Point(304, 244);
            this.cboEnWDT.Name = "cboEnWDT";
            this.cboEnWDT.Size = new System.Drawing.Size(123, 23);
            this.cboEnWDT.TabIndex = 147;
            this.cboEnWDT.Visible = false;
            //
            // btnSetTimer
            //
            this.btnSetTimer.Location = new System.Drawing.Point(304, 65);
            this.btnSetTimer.Name = "btnSetTimer";
            this.btnSetTimer.Size = new System.Drawing.Size(92, 28);
            this.btnSetTimer.TabIndex = 150;
            this.btnSetTimer.Text = "Set Timer";
            this.btnSetTimer.Click += new System.EventHandler(this.btnSetTimer_Click);
            //
            // btnStop
            //
            this.btnStop.Location = new System.Drawing.Point(199, 239);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(71, 28);
            this.btnStop.TabIndex = 151;
            this.btnStop.Text = "Stop";
            this.btnStop.Visible = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            //
            // ckEnOverwrite
            //
            this.ckEnOverwrite.Location = new System.Drawing.Point(127, 33);
            this.ckEnOverwrite.Name = "ckEnOverwrite";
            this.ckEnOverwrite.Size = new System.Drawing.Size(269, 16);
            this.ckEnOverwrite.TabIndex = 154;
            this.ckEnOverwrite.Text = "Enable Output When WDT Timeout";
            this.ckEnOverwrite.Visible = false;
            this.ckEnOverwrite.CheckStateChanged += new System.EventHandler(this.ckEnOverwrite_CheckStateChanged);
            //
            // WDTCtrl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.ckEnOverwrite);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnSetTimer);
            this.Controls.Add(this.cboEnWDT);
            this.Controls.Add(this.lbWDTSec);
            this.Controls.Add(this.btnResetWDT);
            this.Controls.Add(this.ckHostOK);
            this.Controls.Add(this.ckWDTEnable);
            this.Controls.Add(this.txtWDTTime);
            this.Controls.Add(this.lbWDT);
            this.Controls.Add(this.btnSetWDT);
            this.Name = "WDTCtrl";
            this.Size = new System.Drawing.Size(467, 283);
            this.ResumeLayout(false);

        }
        #endregion

        private void btnSetWDT_Click(object sender, System.EventArgs e)
        {
            SetWDT(1);
        }

        /// <summary>
        /// Clears the watchdog status first, then writes the timeout parsed from the text box
        /// together with the enable flag en, which is 1 or 0.
        /// </summary>
        private void SetWDT(short en)
        {
            CmdDebug cmdResetWDT = new CmdDebug("ResetWDT");
            DIOProtocol.ResetWDT(gIO, ref cmdResetWDT);

            // WDT03 takes the timeout as a raw integer in the field's own units, while the other
            // modules take tenths of a second, so 2.5 typed in becomes 25. Text that does not
            // parse (on WDT03 also a decimal or a value above 65535) is written as 0.
            if (gIO.module.ID == "WDT03")
            {
                ushort raw;
                ushort.TryParse(txtWDTTime.Text, out raw);
                // A raw value above 32767 is kept as a negative short with the same bits.
                // GetWDTConfig casts it back through ushort, so 40000 is shown again as 40000.
                wdtTimeout = (short)raw;
            }
            else
                wdtTimeout = (short)(Utility.Str2Float(txtWDTTime.Text) * 10);
            CmdDebug cmdSetWDT = new CmdDebug("SetWDTTimeoutStatus");
            DIOProtocol.SetWDTTimer(gIO
                , ref cmdSetWDT
                , wdtTimeout
                , en);
        }

        /// <summary>
        /// Fills the controls from the module. If a read returns nonzero, the controls for that
        /// read are left as they were.
        /// </summary>
        private void GetWDTConfig()
        {
            short ret = 0;
            short val = 0, valEn = 0, valOverwrite = 0;

            CmdDebug cmdGetWDT = new CmdDebug("GetWDTConfig");
            actived = false;

            ret = DIOProtocol.GetWDTTimer(gIO
                , ref cmdGetWDT
                , ref val
                , ref valEn);
            if (ret == 0)
            {
                if (gIO.module.ID == "WDT03")
                    txtWDTTime.Text = ((ushort)val).ToString();
                else
                    txtWDTTime.Text = Utility.Float2Str((float)val / 10, 1, 2);
                wdtEnable = valEn;
                if (valEn == 1)
                    ckWDTEnable.Checked = true;
                else
                    ckWDTEnable.Checked = false;
            }
            if (gIO.useProtocol > 0)
            {
                // This reuses the same CmdDebug object as the timer read.
                ret = DIOProtocol.GetWDTOverwrite(gIO, ref cmdGetWDT, ref valOverwrite);
                if (ret == 0)
                {
                    if (valOverwrite == 1)
                        ckEnOverwrite.Checked = true;
                    else
                        ckEnOverwrite.Checked = false;
                }
            }
            actived = true;
        }

        /// <summary>
        /// Returns true while the module reports a watchdog timeout. It also copies that flag into
        /// gIO.wdtTimeout for other code to see.
        /// </summary>
        public bool UpdateWDT()
        {
            bool timeout = false;

            if (ckHostOK.Checked) HostOK();
            
            CmdDebug cmdGetWDTStatus = new CmdDebug("GetWDTStatus");
            DIOProtocol.GetWDTStatus(gIO, ref cmdGetWDTStatus, ref timeout);

            if (timeout)
            {
                if (wdtEnable == 1)
                {
                    // Re-reads the settings after a timeout to show the module's current values.
                    // The following line forces wdtEnable to 0, so later polls skip this re-read
                    // until GetWDTConfig runs again.
                    GetWDTConfig();
                    wdtEnable = 0;
                }

                // This event is raised on every poll that reports a timeout, not only the first
                // one.
                EventCenter.ConfigEvent(EventCenter.ESource.WAIT,
                    "Warning,Host WDT Timeout!",
                    "Module Enter Safe Value,Clear WDT Status Before Output"); 
            }

            gIO.wdtTimeout = timeout;
            return timeout;
        }

        private void HostOK()
        {
            CmdDebug cmdHostOK = new CmdDebug("HostOK");

            // Host-OK is sent only when no protocol is in use.
            if (gIO.useProtocol == 0)
            {
                DIOProtocol.HostOK(gIO, ref cmdHostOK);
            }
        }

        private void btnResetWDT_Click(object sender, System.EventArgs e)
        {
            CmdDebug cmdResetWDT = new CmdDebug("ResetWDT");
            DIOProtocol.ResetWDT(gIO, ref cmdResetWDT);

            // If the enable box was unchecked, setting it here already calls SetWDT(1) through its
            // handler, so the module may be written twice.
            if (gIO.useProtocol <= 0) ckHostOK.Checked = true;
            ckWDTEnable.Checked = true;
            // The last write carries the enable the box was just set to, so the watchdog goes on.
            SetWDT(1);
        }

        /// <summary>
        /// Rewrites the timeout from the text box and keeps the enable state the checkbox shows.
        /// </summary>
        private void btnSetTimer_Click(object sender, System.EventArgs e)
        {
            if (ckWDTEnable.Checked) SetWDT(1);
            else SetWDT(0);
        }

        private void btnStop_Click(object sender, System.EventArgs e)
        {
            SetWDT(0);
        }

        /// <summary>
        /// Any user toggle writes the current timeout text along with the new enable state.
        /// </summary>
        private void ckWDTEnable_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (actived)
            {
                if (ckWDTEnable.Checked)
                    SetWDT(1);
                else
                    SetWDT(0);
            }
        }

        private void ckEnOverwrite_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (actived)
            {
                if (ckEnOverwrite.Checked)
                    SetWDTOverwrite(1);
                else
                    SetWDTOverwrite(0);
            }
        }
        /// <summary>
        /// status 1 asks the module to keep its outputs enabled on watchdog timeout, as the
        /// checkbox label says; 0 turns that off.
        /// </summary>
        private void SetWDTOverwrite(short status)
        {
            CmdDebug cmdSetWDTOverwrite = new CmdDebug("SetWDTOverwrite");

            DIOProtocol.SetWDTOverWrite(gIO, ref cmdSetWDTOverwrite, status);
        }

    }
}
