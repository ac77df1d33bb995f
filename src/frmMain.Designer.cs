namespace DORNEVIK.G1000.XPControl
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.rawP195 = new System.Windows.Forms.TextBox();
            this.rawP194 = new System.Windows.Forms.TextBox();
            this.rawP193 = new System.Windows.Forms.TextBox();
            this.rawM195 = new System.Windows.Forms.TextBox();
            this.rawM194 = new System.Windows.Forms.TextBox();
            this.rawM193 = new System.Windows.Forms.TextBox();
            this.timerReadG1000 = new System.Windows.Forms.Timer(this.components);
            this.timerXPRead = new System.Windows.Forms.Timer(this.components);
            this.xpConsole = new System.Windows.Forms.TextBox();
            this.txtComNav = new System.Windows.Forms.TextBox();
            this.chkConnected = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.rawA194 = new System.Windows.Forms.TextBox();
            this.rawA193 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.statusXPlane = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusPFD = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusMFD = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusAudio = new System.Windows.Forms.ToolStripStatusLabel();
            this.button1 = new System.Windows.Forms.Button();
            this.txtNavFromTo = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.statusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // rawP195
            // 
            this.rawP195.Location = new System.Drawing.Point(13, 300);
            this.rawP195.Name = "rawP195";
            this.rawP195.Size = new System.Drawing.Size(159, 20);
            this.rawP195.TabIndex = 0;
            // 
            // rawP194
            // 
            this.rawP194.Location = new System.Drawing.Point(13, 274);
            this.rawP194.Name = "rawP194";
            this.rawP194.Size = new System.Drawing.Size(159, 20);
            this.rawP194.TabIndex = 0;
            // 
            // rawP193
            // 
            this.rawP193.Location = new System.Drawing.Point(13, 248);
            this.rawP193.Name = "rawP193";
            this.rawP193.Size = new System.Drawing.Size(159, 20);
            this.rawP193.TabIndex = 0;
            // 
            // rawM195
            // 
            this.rawM195.Location = new System.Drawing.Point(194, 300);
            this.rawM195.Name = "rawM195";
            this.rawM195.Size = new System.Drawing.Size(159, 20);
            this.rawM195.TabIndex = 0;
            // 
            // rawM194
            // 
            this.rawM194.Location = new System.Drawing.Point(194, 274);
            this.rawM194.Name = "rawM194";
            this.rawM194.Size = new System.Drawing.Size(159, 20);
            this.rawM194.TabIndex = 0;
            // 
            // rawM193
            // 
            this.rawM193.Location = new System.Drawing.Point(194, 248);
            this.rawM193.Name = "rawM193";
            this.rawM193.Size = new System.Drawing.Size(159, 20);
            this.rawM193.TabIndex = 0;
            // 
            // timerReadG1000
            // 
            this.timerReadG1000.Tick += new System.EventHandler(this.timerReadG1000_Tick);
            // 
            // timerXPRead
            // 
            this.timerXPRead.Interval = 5;
            this.timerXPRead.Tick += new System.EventHandler(this.timerXPRead_Tick);
            // 
            // xpConsole
            // 
            this.xpConsole.Location = new System.Drawing.Point(13, 13);
            this.xpConsole.Multiline = true;
            this.xpConsole.Name = "xpConsole";
            this.xpConsole.Size = new System.Drawing.Size(551, 205);
            this.xpConsole.TabIndex = 1;
            // 
            // txtComNav
            // 
            this.txtComNav.Location = new System.Drawing.Point(464, 224);
            this.txtComNav.Name = "txtComNav";
            this.txtComNav.Size = new System.Drawing.Size(100, 20);
            this.txtComNav.TabIndex = 2;
            // 
            // chkConnected
            // 
            this.chkConnected.AutoSize = true;
            this.chkConnected.Location = new System.Drawing.Point(403, 276);
            this.chkConnected.Name = "chkConnected";
            this.chkConnected.Size = new System.Drawing.Size(78, 17);
            this.chkConnected.TabIndex = 3;
            this.chkConnected.Text = "Connected";
            this.chkConnected.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 229);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "PDF";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(191, 229);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "MFD";
            // 
            // rawA194
            // 
            this.rawA194.Location = new System.Drawing.Point(13, 390);
            this.rawA194.Name = "rawA194";
            this.rawA194.Size = new System.Drawing.Size(159, 20);
            this.rawA194.TabIndex = 0;
            // 
            // rawA193
            // 
            this.rawA193.Location = new System.Drawing.Point(13, 364);
            this.rawA193.Name = "rawA193";
            this.rawA193.Size = new System.Drawing.Size(159, 20);
            this.rawA193.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 344);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Audio";
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusXPlane,
            this.statusPFD,
            this.statusMFD,
            this.statusAudio});
            this.statusBar.Location = new System.Drawing.Point(0, 500);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(576, 22);
            this.statusBar.TabIndex = 6;
            this.statusBar.Text = "statusStrip1";
            // 
            // statusXPlane
            // 
            this.statusXPlane.BackColor = System.Drawing.Color.Red;
            this.statusXPlane.ForeColor = System.Drawing.Color.White;
            this.statusXPlane.Name = "statusXPlane";
            this.statusXPlane.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.statusXPlane.Size = new System.Drawing.Size(103, 17);
            this.statusXPlane.Text = "X-Plane Status";
            // 
            // statusPFD
            // 
            this.statusPFD.BackColor = System.Drawing.Color.Red;
            this.statusPFD.ForeColor = System.Drawing.Color.White;
            this.statusPFD.Name = "statusPFD";
            this.statusPFD.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.statusPFD.Size = new System.Drawing.Size(48, 17);
            this.statusPFD.Text = "PFD";
            // 
            // statusMFD
            // 
            this.statusMFD.BackColor = System.Drawing.Color.Red;
            this.statusMFD.ForeColor = System.Drawing.Color.White;
            this.statusMFD.Name = "statusMFD";
            this.statusMFD.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.statusMFD.Size = new System.Drawing.Size(52, 17);
            this.statusMFD.Text = "MFD";
            // 
            // statusAudio
            // 
            this.statusAudio.BackColor = System.Drawing.Color.Red;
            this.statusAudio.ForeColor = System.Drawing.Color.White;
            this.statusAudio.Name = "statusAudio";
            this.statusAudio.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.statusAudio.Size = new System.Drawing.Size(59, 17);
            this.statusAudio.Text = "Audio";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(203, 334);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 7;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // txtNavFromTo
            // 
            this.txtNavFromTo.Location = new System.Drawing.Point(297, 334);
            this.txtNavFromTo.Name = "txtNavFromTo";
            this.txtNavFromTo.Size = new System.Drawing.Size(100, 20);
            this.txtNavFromTo.TabIndex = 8;
            this.txtNavFromTo.Text = "0";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(194, 363);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(253, 72);
            this.textBox2.TabIndex = 9;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(576, 522);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.txtNavFromTo);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkConnected);
            this.Controls.Add(this.txtComNav);
            this.Controls.Add(this.xpConsole);
            this.Controls.Add(this.rawM193);
            this.Controls.Add(this.rawM194);
            this.Controls.Add(this.rawP193);
            this.Controls.Add(this.rawM195);
            this.Controls.Add(this.rawA193);
            this.Controls.Add(this.rawP194);
            this.Controls.Add(this.rawA194);
            this.Controls.Add(this.rawP195);
            this.Name = "frmMain";
            this.Text = "DORNEVIK G1000 for X-Plane";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox rawP195;
        private System.Windows.Forms.TextBox rawP194;
        private System.Windows.Forms.TextBox rawP193;
        private System.Windows.Forms.TextBox rawM195;
        private System.Windows.Forms.TextBox rawM194;
        private System.Windows.Forms.TextBox rawM193;
        private System.Windows.Forms.Timer timerReadG1000;
        private System.Windows.Forms.Timer timerXPRead;
        private System.Windows.Forms.TextBox xpConsole;
        private System.Windows.Forms.TextBox txtComNav;
        private System.Windows.Forms.CheckBox chkConnected;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox rawA194;
        private System.Windows.Forms.TextBox rawA193;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.ToolStripStatusLabel statusXPlane;
        private System.Windows.Forms.ToolStripStatusLabel statusPFD;
        private System.Windows.Forms.ToolStripStatusLabel statusMFD;
        private System.Windows.Forms.ToolStripStatusLabel statusAudio;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox txtNavFromTo;
        private System.Windows.Forms.TextBox textBox2;
    }
}
