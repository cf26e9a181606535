namespace RalriDex
{
    partial class TelritraPrintToolForm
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TelritraPrintToolForm));
            this.MPTTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.MPTContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.PrintTestPageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.URLMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.VersionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.CloseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MPTContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // MPTTrayIcon
            // 
            this.MPTTrayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.MPTTrayIcon.BalloonTipText = "RalriDex is now ready for printing.";
            this.MPTTrayIcon.BalloonTipTitle = "Started Successfully";
            this.MPTTrayIcon.ContextMenuStrip = this.MPTContextMenuStrip;
            this.MPTTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("MPTTrayIcon.Icon")));
            this.MPTTrayIcon.Text = "RalriDex";
            this.MPTTrayIcon.Visible = true;
            // 
            // MPTContextMenuStrip
            // 
            this.MPTContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PrintTestPageMenuItem,
            this.toolStripSeparator1,
            this.URLMenuItem,
            this.VersionMenuItem,
            this.toolStripSeparator2,
            this.CloseMenuItem});
            this.MPTContextMenuStrip.Name = "MPTContextMenuStrip";
            this.MPTContextMenuStrip.Size = new System.Drawing.Size(225, 104);
            // 
            // PrintTestPageMenuItem
            // 
            this.PrintTestPageMenuItem.Name = "PrintTestPageMenuItem";
            this.PrintTestPageMenuItem.Size = new System.Drawing.Size(224, 22);
            this.PrintTestPageMenuItem.Text = "Print Test Page";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(221, 6);
            // 
            // URLMenuItem
            // 
            this.URLMenuItem.Name = "URLMenuItem";
            this.URLMenuItem.Size = new System.Drawing.Size(224, 22);
            this.URLMenuItem.Text = "Host Url: from configuration";
            // 
            // VersionMenuItem
            // 
            this.VersionMenuItem.Name = "VersionMenuItem";
            this.VersionMenuItem.Size = new System.Drawing.Size(224, 22);
            this.VersionMenuItem.Text = "Version";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(221, 6);
            // 
            // CloseMenuItem
            // 
            this.CloseMenuItem.Name = "CloseMenuItem";
            this.CloseMenuItem.Size = new System.Drawing.Size(224, 22);
            this.CloseMenuItem.Text = "Close";
            this.CloseMenuItem.Click += new System.EventHandler(this.CloseMenuItem_Click);
            // 
            // TelritraPrintToolForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(120, 0);
            this.ControlBox = false;
            this.Name = "TelritraPrintToolForm";
            this.Text = "TelritraPrintToolForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TelritraPrintToolForm_FormClosing);
            this.Load += new System.EventHandler(this.TelritraPrintToolForm_Load);
            this.MPTContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NotifyIcon MPTTrayIcon;
        private System.Windows.Forms.ContextMenuStrip MPTContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem PrintTestPageMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem VersionMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem CloseMenuItem;
        private System.Windows.Forms.ToolStripMenuItem URLMenuItem;
    }
}
