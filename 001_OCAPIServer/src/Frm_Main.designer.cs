namespace OCAPIServer
{
    partial class Frm_Main
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.
        /// </param>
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
            this.m_LogTextBox = new System.Windows.Forms.TextBox();
            this.m_BtnExit = new System.Windows.Forms.Button();
            this.m_TmrHide = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // m_LogTextBox
            // 
            this.m_LogTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LogTextBox.BackColor = System.Drawing.SystemColors.MenuText;
            this.m_LogTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_LogTextBox.ForeColor = System.Drawing.Color.Lime;
            this.m_LogTextBox.Location = new System.Drawing.Point(10, 10);
            this.m_LogTextBox.Multiline = true;
            this.m_LogTextBox.Name = "m_LogTextBox";
            this.m_LogTextBox.ReadOnly = true;
            this.m_LogTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.m_LogTextBox.Size = new System.Drawing.Size(684, 435);
            this.m_LogTextBox.TabIndex = 0;
            // 
            // m_BtnExit
            // 
            this.m_BtnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnExit.BackColor = System.Drawing.SystemColors.HighlightText;
            this.m_BtnExit.Location = new System.Drawing.Point(700, 415);
            this.m_BtnExit.Name = "m_BtnExit";
            this.m_BtnExit.Size = new System.Drawing.Size(90, 30);
            this.m_BtnExit.TabIndex = 1;
            this.m_BtnExit.Text = "Exit";
            this.m_BtnExit.Click += new System.EventHandler(this.m_BtnExit_Click);
            // 
            // m_TmrHide
            // 
            this.m_TmrHide.Interval = 1;
            this.m_TmrHide.Tick += new System.EventHandler(this.tmr_Hide_Tick);
            // 
            // Frm_Main
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Desktop;
            this.ClientSize = new System.Drawing.Size(798, 455);
            this.ControlBox = false;
            this.Controls.Add(this.m_BtnExit);
            this.Controls.Add(this.m_LogTextBox);
            this.Name = "Frm_Main";
            this.Text = "OCAPIServer";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox m_LogTextBox;
        private System.Windows.Forms.Button m_BtnExit;
        private System.Windows.Forms.Timer m_TmrHide;
    }
}
