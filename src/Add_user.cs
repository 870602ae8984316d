/*
 * A small prompt that asks for a user name. The OK handler copies the text box into the public
 * user_name field and then sets DialogResult.OK. Cancel, or Escape through CancelButton, returns
 * Cancel and leaves user_name as it was.
 */
using System;
using System.Windows.Forms;

namespace WG_Communication_Server
{
    /// <summary>
    /// Asks for the name of a new account; on OK the typed name is in user_name.
    /// </summary>
    public class Add_user : Form
    {
        /// <summary>
        /// Starts empty and is written only by OK. It can still be empty after OK, because a blank
        /// box is not rejected.
        /// </summary>
        public string user_name = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox User_NameTxt;
        private System.Windows.Forms.Button OK_Button;
        private System.Windows.Forms.Button Cancel_Button;

        public Add_user()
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
            this.label1 = new System.Windows.Forms.Label();
            this.User_NameTxt = new System.Windows.Forms.TextBox();
            this.OK_Button = new System.Windows.Forms.Button();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 14);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name";
            // 
            // User_NameTxt
            // 
            this.User_NameTxt.Location = new System.Drawing.Point(62, 15);
            this.User_NameTxt.Name = "User_NameTxt";
            this.User_NameTxt.Size = new System.Drawing.Size(160, 22);
            this.User_NameTxt.TabIndex = 1;
            // 
            // OK_Button
            // 
            this.OK_Button.Location = new System.Drawing.Point(42, 52);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(87, 27);
            this.OK_Button.TabIndex = 2;
            this.OK_Button.Text = "OK";
            this.OK_Button.UseVisualStyleBackColor = true;
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // Cancel_Button
            // 
            this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_Button.Location = new System.Drawing.Point(135, 52);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Size = new System.Drawing.Size(87, 27);
            this.Cancel_Button.TabIndex = 3;
            this.Cancel_Button.Text = "Cancel";
            this.Cancel_Button.UseVisualStyleBackColor = true;
            // 
            // Add_user
            // 
            this.AcceptButton = this.OK_Button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel_Button;
            this.ClientSize = new System.Drawing.Size(236, 91);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.User_NameTxt);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.Cancel_Button);
            this.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Add_user";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add User";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion //preserve C# designer

        private void OK_Button_Click(object sender, EventArgs e)
        {
            user_name = User_NameTxt.Text;
            // Setting DialogResult is what ends the dialog when it was opened with ShowDialog.
            this.DialogResult = DialogResult.OK;
        }
    }
}
