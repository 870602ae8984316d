using System;
using System.Windows.Forms;

namespace WG_Communication_Server
{
    /// <summary>
    /// 關於本程式
    /// </summary>
    public class Aboutsofgrf : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label About_Label;
        private System.Windows.Forms.Button OK_Button;

        public Aboutsofgrf()
        {
            InitializeComponent();
        }

        #region // Preserve C# designer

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
            this.About_Label = new System.Windows.Forms.Label();
            this.OK_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // About_Label
            // 
            this.About_Label.Location = new System.Drawing.Point(12, 12);
            this.About_Label.Name = "About_Label";
            this.About_Label.Size = new System.Drawing.Size(360, 80);
            this.About_Label.TabIndex = 0;
            this.About_Label.Text = "WG-Communication-Server Ver. 1.0\r\nCopyright Mar. 2015, by Northwind Automation CO., LTD. \r\nAll Right Reserved.\r\nservice@northwind-automation.example";
            // 
            // OK_Button
            // 
            this.OK_Button.Location = new System.Drawing.Point(285, 100);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(87, 27);
            this.OK_Button.TabIndex = 1;
            this.OK_Button.Text = "OK";
            this.OK_Button.UseVisualStyleBackColor = true;
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // Aboutsofgrf
            // 
            this.AcceptButton = this.OK_Button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 139);
            this.Controls.Add(this.About_Label);
            this.Controls.Add(this.OK_Button);
            this.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Aboutsofgrf";
            this.ShowIcon = false;
            this.Text = "About WG-Communication-Server";
            this.ResumeLayout(false);

        }

        #endregion //preserve C# designer

        private void OK_Button_Click(object sender, EventArgs e)
        {
            // Closing a form opened with Show also disposes it. The tray-icon test relies on this
            // when it checks IsDisposed.
            this.Close();
        }
    }
}
