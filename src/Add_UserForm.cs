/*
 * Lets an operator manage the server's accounts and file-transfer settings, all held in static
 * fields on Server. The constructor fills the list box from Server.User_AccountList, shows the
 * stored port, and disables the account editors until a row is chosen. Choosing a row copies that
 * account into the editors. Apply writes them back at the same index, so list box row i and
 * User_AccountList[i] always describe the same account. Key generation opens only after an Apply,
 * and OK stores the typed port on Server once it passes a range check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace WG_Communication_Server
{
    public class Add_UserForm : Form
    {
        public Add_UserForm()
        {
            InitializeComponent();
            // Adds names in list order, which sets up the index pairing between list box rows and
            // User_AccountList that every handler below relies on.
            GetUserList();   //Get user account list from server
            Port_NumText.Text = Server.portNum.ToString();
            //Reset controls
            Usr_NameTxt.Enabled = false;
            Usr_Pswd.Enabled = false;
            Root_dir_label.Enabled = false;
            Root_DirBtn.Enabled = false;
            Set_UserButton.Enabled = false;
            GenerateUsrKey_Btn.Enabled = false;

            //Set file transmition radio button state
            if (Server.m_FileTransmit) {
                EnableFTPCheck.Checked = true;
                Port_NumText.Enabled = true;
            }
            else
            {
                EnableFTPCheck.Checked = false;
                Port_NumText.Enabled = false;
            }
            // The handlers are attached after the initial Checked assignment above. Opening the
            // form therefore neither calls ServerSetPorts nor shows the restart prompt.
            EnableFTPCheck.CheckedChanged += new EventHandler(this.EnableFTPCheck_CheckedChanged);
            Radio_HisLogByDay.CheckedChanged += new EventHandler(this.HisLogChecked_Change);
            Radio_HisLogByMon.CheckedChanged += new EventHandler(this.HisLogChecked_Change);
        }

        #region // variable setting

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set by a successful Apply and cleared when the selection changes or the root folder
        /// cannot be created. GenerateUsrKey_Btn_Click does nothing while it is false.
        /// </summary>
        private bool m_Already_Apply = false;
        public bool Radio_LogType = true;   //true for generating history log by day, false for generating history log by month 
        
        #region // Windows handle

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button Add_UserButton;
        private System.Windows.Forms.Button Remove_Btn;
        private System.Windows.Forms.ListBox User_List;
        private System.Windows.Forms.TextBox Usr_NameTxt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox Usr_Pswd;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button Root_DirBtn;
        private System.Windows.Forms.Label Root_dir_label;
        private System.Windows.Forms.Button OK_Button;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button Set_UserButton;
        private System.Windows.Forms.TextBox Port_NumText;
        private System.Windows.Forms.Label Log_SettingLabel;
        private System.Windows.Forms.RadioButton Radio_HisLogByMon;
        private System.Windows.Forms.RadioButton Radio_HisLogByDay;
        private System.Windows.Forms.Button GenerateUsrKey_Btn;
        private System.Windows.Forms.CheckBox EnableFTPCheck;

        #endregion // windows handle

        //Global-Dll library function
        #region // External Method

        [DllImport("WinGraf_Server.dll", EntryPoint = "Generate_UserKey", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Generate_UserKey(StringBuilder str, int len);
        /// <summary>
        /// Receives 0 when file transfer is switched off, otherwise Server.portNum. No calling
        /// convention is given, so the platform default applies, unlike the Cdecl declared for
        /// Generate_UserKey.
        /// </summary>
        [DllImport("WinGraf_Server.dll", EntryPoint = "ServerSetPorts")]
        public static extern bool ServerSetPorts(int val);

        #endregion //external method

        #endregion // variable setting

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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.User_List = new System.Windows.Forms.ListBox();
            this.Remove_Btn = new System.Windows.Forms.Button();
            this.Add_UserButton = new System.Windows.Forms.Button();
            this.Usr_NameTxt = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Usr_Pswd = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.Root_DirBtn = new System.Windows.Forms.Button();
            this.Root_dir_label = new System.Windows.Forms.Label();
            this.OK_Button = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.GenerateUsrKey_Btn = new System.Windows.Forms.Button();
            this.Set_UserButton = new System.Windows.Forms.Button();
            this.Port_NumText = new System.Windows.Forms.TextBox();
            this.Log_SettingLabel = new System.Windows.Forms.Label();
            this.Radio_HisLogByMon = new System.Windows.Forms.RadioButton();
            this.Radio_HisLogByDay = new System.Windows.Forms.RadioButton();
            this.EnableFTPCheck = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.User_List);
            this.groupBox1.Controls.Add(this.Remove_Btn);
            this.groupBox1.Controls.Add(this.Add_UserButton);
            this.groupBox1.Location = new System.Drawing.Point(14, 108);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(177, 238);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "User List";
            // 
            // User_List
            // 
            this.User_List.FormattingEnabled = true;
            this.User_List.ItemHeight = 14;
            this.User_List.Location = new System.Drawing.Point(7, 24);
            this.User_List.Name = "User_List";
            this.User_List.Size = new System.Drawing.Size(163, 172);
            this.User_List.TabIndex = 3;
            this.User_List.SelectedIndexChanged += new System.EventHandler(this.User_List_SelectedIndexChanged);
            // 
            // Remove_Btn
            // 
            this.Remove_Btn.Location = new System.Drawing.Point(90, 204);
            this.Remove_Btn.Name = "Remove_Btn";
            this.Remove_Btn.Size = new System.Drawing.Size(80, 27);
            this.Remove_Btn.TabIndex = 2;
            this.Remove_Btn.Text = "Remove";
            this.Remove_Btn.UseVisualStyleBackColor = true;
            this.Remove_Btn.Click += new System.EventHandler(this.Remove_Btn_Click);
            // 
            // Add_UserButton
            // 
            this.Add_UserButton.Location = new System.Drawing.Point(0, 204);
            this.Add_UserButton.Name = "Add_UserButton";
            this.Add_UserButton.Size = new System.Drawing.Size(80, 27);
            this.Add_UserButton.TabIndex = 1;
            this.Add_UserButton.Text = "Add";
            this.Add_UserButton.UseVisualStyleBackColor = true;
            this.Add_UserButton.Click += new System.EventHandler(this.Add_UserButton_Click);
            // 
            // Usr_NameTxt
            // 
            this.Usr_NameTxt.Location = new System.Drawing.Point(77, 21);
            this.Usr_NameTxt.Name = "Usr_NameTxt";
            this.Usr_NameTxt.Size = new System.Drawing.Size(116, 22);
            this.Usr_NameTxt.TabIndex = 3;
            this.Usr_NameTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Usr_NameTxt_KeyPress);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(7, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 14);
            this.label1.TabIndex = 4;
            this.label1.Text = "Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(7, 83);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 14);
            this.label2.TabIndex = 6;
            this.label2.Text = "Password";
            // 
            // Usr_Pswd
            // 
            this.Usr_Pswd.Location = new System.Drawing.Point(77, 79);
            this.Usr_Pswd.Name = "Usr_Pswd";
            this.Usr_Pswd.Size = new System.Drawing.Size(116, 22);
            this.Usr_Pswd.TabIndex = 5;
            this.Usr_Pswd.UseSystemPasswordChar = true;
            this.Usr_Pswd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Usr_Pswd_KeyPress);
            // 
            // label3
      // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(7, 136);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(154, 14);
            this.label3.TabIndex = 8;
            this.label3.Text = "Root Dir for File Transmition";
            // 
            // Root_DirBtn
            // 
            this.Root_DirBtn.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Root_DirBtn.Location = new System.Drawing.Point(187, 131);
            this.Root_DirBtn.Name = "Root_DirBtn";
            this.Root_DirBtn.Size = new System.Drawing.Size(33, 27);
            this.Root_DirBtn.TabIndex = 9;
            this.Root_DirBtn.Text = "..";
            this.Root_DirBtn.UseVisualStyleBackColor = true;
            this.Root_DirBtn.Click += new System.EventHandler(this.Root_DirBtn_Click);
            // 
            // Root_dir_label
            // 
            this.Root_dir_label.AutoSize = true;
            this.Root_dir_label.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Root_dir_label.Location = new System.Drawing.Point(26, 167);
            this.Root_dir_label.Name = "Root_dir_label";
            this.Root_dir_label.Size = new System.Drawing.Size(23, 14);
            this.Root_dir_label.TabIndex = 10;
            this.Root_dir_label.Text = "----";
            // 
            // OK_Button
            // 
            this.OK_Button.Location = new System.Drawing.Point(414, 355);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(87, 27);
            this.OK_Button.TabIndex = 11;
            this.OK_Button.Text = "OK";
            this.OK_Button.UseVisualStyleBackColor = true;
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.GenerateUsrKey_Btn);
            this.groupBox2.Controls.Add(this.Set_UserButton);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.Usr_NameTxt);
            this.groupBox2.Controls.Add(this.Root_dir_label);
            this.groupBox2.Controls.Add(this.Usr_Pswd);
            this.groupBox2.Controls.Add(this.Root_DirBtn);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Location = new System.Drawing.Point(198, 108);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(303, 238);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Account Setting";
            // 
            // GenerateUsrKey_Btn
            // 
            this.GenerateUsrKey_Btn.Location = new System.Drawing.Point(10, 204);
            this.GenerateUsrKey_Btn.Name = "GenerateUsrKey_Btn";
            this.GenerateUsrKey_Btn.Size = new System.Drawing.Size(132, 27);
            this.GenerateUsrKey_Btn.TabIndex = 12;
            this.GenerateUsrKey_Btn.Text = "Generate User Key";
            this.GenerateUsrKey_Btn.UseVisualStyleBackColor = true;
            this.GenerateUsrKey_Btn.Click += new System.EventHandler(this.GenerateUsrKey_Btn_Click);
            // 
            // Set_UserButton
            // 
            this.Set_UserButton.Location = new System.Drawing.Point(209, 204);
            this.Set_UserButton.Name = "Set_UserButton";
            this.Set_UserButton.Size = new System.Drawing.Size(87, 27);
            this.Set_UserButton.TabIndex = 11;
            this.Set_UserButton.Text = "Apply";
            this.Set_UserButton.UseVisualStyleBackColor = true;
            this.Set_UserButton.Click += new System.EventHandler(this.Set_UserButton_Click);
            // 
            // Port_NumText
            // 
            this.Port_NumText.Location = new System.Drawing.Point(220, 14);
            this.Port_NumText.MaxLength = 6;
            this.Port_NumText.Name = "Port_NumText";
            this.Port_NumText.Size = new System.Drawing.Size(59, 22);
            this.Port_NumText.TabIndex = 14;
            // 
            // Log_SettingLabel
            // 
            this.Log_SettingLabel.AutoSize = true;
            this.Log_SettingLabel.Location = new System.Drawing.Point(19, 52);
            this.Log_SettingLabel.Name = "Log_SettingLabel";
            this.Log_SettingLabel.Size = new System.Drawing.Size(197, 14);
            this.Log_SettingLabel.TabIndex = 17;
            this.Log_SettingLabel.Text = "History Log File for File Transmition :";
            // 
            // Radio_HisLogByMon
            // 
            this.Radio_HisLogByMon.AutoSize = true;
            this.Radio_HisLogByMon.Location = new System.Drawing.Point(189, 70);
            this.Radio_HisLogByMon.Name = "Radio_HisLogByMon";
            this.Radio_HisLogByMon.Size = new System.Drawing.Size(170, 18);
            this.Radio_HisLogByMon.TabIndex = 16;
            this.Radio_HisLogByMon.TabStop = true;
            this.Radio_HisLogByMon.Text = "generate one file per month";
            this.Radio_HisLogByMon.UseVisualStyleBackColor = true;
            // 
            // Radio_HisLogByDay
            // 
            this.Radio_HisLogByDay.AutoSize = true;
            this.Radio_HisLogByDay.Location = new System.Drawing.Point(21, 70);
            this.Radio_HisLogByDay.Name = "Radio_HisLogByDay";
            this.Radio_HisLogByDay.Size = new System.Drawing.Size(155, 18);
            this.Radio_HisLogByDay.TabIndex = 15;
            this.Radio_HisLogByDay.TabStop = true;
            this.Radio_HisLogByDay.Text = "generate one file per day";
            this.Radio_HisLogByDay.UseVisualStyleBackColor = true;
            // 
            // EnableFTPCheck
            // 
            this.EnableFTPCheck.AutoSize = true;
            this.EnableFTPCheck.Location = new System.Drawing.Point(30, 16);
            this.EnableFTPCheck.Name = "EnableFTPCheck";
            this.EnableFTPCheck.Size = new System.Drawing.Size(172, 18);
            this.EnableFTPCheck.TabIndex = 18;
            this.EnableFTPCheck.Text = "TCP port for file transmition";
            this.EnableFTPCheck.UseVisualStyleBackColor = true;
            // 
            // Add_UserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(506, 399);
            this.Controls.Add(this.EnableFTPCheck);
            this.Controls.Add(this.Log_SettingLabel);
            this.Controls.Add(this.Radio_HisLogByMon);
            this.Controls.Add(this.Radio_HisLogByDay);
            this.Controls.Add(this.Port_NumText);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(522, 437);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(522, 437);
            this.Name = "Add_UserForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Account Manager";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion //preserve C# designer

        #region // event 

        //Add_User button click
        private void Add_UserButton_Click(object sender, EventArgs e)
        {
            Add_user addUserForm = new Add_user();
            DialogResult result = addUserForm.ShowDialog();

            if (result == DialogResult.OK)
            {
                // CheckAccount returns true when the name is not yet used, compared without case,
                // so "Bob" and "bob" count as the same account.
                bool isCorrect = CheckAccount(addUserForm.user_name);
                if (isCorrect)
                {
                    // A new account starts with an empty password. Its root folder is a fixed path
                    // on drive D followed by the name, so "bob" ends in "\bob". The folder is only
                    // created later, by Apply.
                    User_Account newUser = new User_Account();
                    newUser.user_name = addUserForm.user_name;
                    newUser.password = "";
                    newUser.root_dir = "D:\\FENRIREL-Communication-Server\\" + newUser.user_name;
                    Server.User_AccountList.Add(newUser);
                    // Appending to both lists keeps the row index and the account index equal.
                    User_List.Items.Add(newUser.user_name);
                }
                else
                {
                    MessageBox.Show("The Account already existed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        //Ok button action
        private void OK_Button_Click(object sender, EventArgs e)
        {
            try
            {
                // Non-numeric or empty text makes Convert.ToInt32 throw FormatException, and a
                // value too large for int throws OverflowException; both reach the catch below.
                int val = Convert.ToInt32(Port_NumText.Text);
                // Accepts 1000 through 9999. For example, "8080" passes, while "80" and "10000"
                // are rejected; the field allows up to 6 characters.
                if (val > 999 && val < 10000)
                {
                    if (Server.portNum != val)
                    {
                        MessageBox.Show("Port nummber will apply to server when you restart server", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // The value is only stored here, not sent to ServerSetPorts, so the
                        // running server keeps its old port.
                        Server.portNum = val;
                    }
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show("Port nummber value must set form 1000 to 9999.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Port_NumText.SelectAll();
                    // Returning skips Close, so the form stays open with the bad text selected for
                    // retyping.
                    return;
                }
            }
            catch
            {
                MessageBox.Show("Please enter correct port number !", "Port setting error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Port_NumText.SelectAll();
                return;
            }
            this.Close();
        }

        //Initioalize history log type dispaly.
        public void SettingLogType(bool type)
        {
            // The field is set before the radio button. When CheckedChanged fires,
            // HisLogChecked_Change sees that the field already matches and returns without
            // changing anything.
            Radio_LogType = type;
            if (Radio_LogType)
            {
                Radio_HisLogByDay.Checked = true;
            }
            else {
                Radio_HisLogByMon.Checked = true;
            }
        }

        //Apply the user setting
        private void Set_UserButton_Click(object sender, EventArgs e)
        {
            // Apply needs a selected row. With no selection the else branch only clears the
            // editors and blocks key generation.
            if (User_List.SelectedIndex >= 0)
            {
                DialogResult diaResult = MessageBox.Show("Are you sure to apply ?", "Apply setting",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Choosing No leaves the account and the editors untouched.
                if (diaResult == DialogResult.No)
                    return;
                // A changed name must not be used by another account, compared without case as
                // in Add.
                if (Usr_NameTxt.Text.ToLower() != Server.User_AccountList[User_List.SelectedIndex].user_name.ToLower() &&
                    !CheckAccount(Usr_NameTxt.Text))
                {
                    MessageBox.Show("The Account already existed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The edited account is stored back at the same index. This keeps the list correct
                // whether User_Account is a class or a struct.
                User_Account UsrAccount = Server.User_AccountList[User_List.SelectedIndex];
                UsrAccount.user_name = Usr_NameTxt.Text;
                UsrAccount.password = Usr_Pswd.Text;
                UsrAccount.root_dir = Root_dir_label.Text;
                Server.User_AccountList[User_List.SelectedIndex] = UsrAccount;    //Replace the data become the apply data
                User_List.Items[User_List.SelectedIndex] = UsrAccount.user_name;
                // The account just applied may now get a key; selecting another row clears this
                // again.
                m_Already_Apply = true;
                GenerateUsrKey_Btn.Enabled = true;
                //Create directory automatically.
                if (!Directory.Exists(UsrAccount.root_dir))
                {
                    // The folder is created only if missing. If creation fails, the account falls
                    // back to a folder named after the user under the working directory, e.g.
                    // ".\bob". It then needs another Apply before a key can be generated.
                    try
                    {
                        Directory.CreateDirectory(UsrAccount.root_dir);
                    }
                    catch {
                        MessageBox.Show("Cannot create dirctory" + UsrAccount.root_dir + 
                            "\nRoot dir folder will be created in your directory of main program.",
                            "Can't Create Directory", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        UsrAccount.root_dir = ".\\" + UsrAccount.user_name;
                        Server.User_AccountList[User_List.SelectedIndex] = UsrAccount;
                        Root_dir_label.Text = UsrAccount.root_dir;
                        Directory.CreateDirectory(UsrAccount.root_dir);
                        m_Already_Apply = false;
                        GenerateUsrKey_Btn.Enabled = false;
                    }
                }
             }
            else
            {
                // Clearing the editors here does not touch any account in the list.
                Usr_NameTxt.Text = "";
                Usr_Pswd.Text = "";
                Root_dir_label.Text = "";
                m_Already_Apply = false;
                GenerateUsrKey_Btn.Enabled = false;
            }
        }

        //User list click
        private void User_List_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the selection raises this event with index -1, and the editors are then
            // left as they are.
            if (User_List.SelectedIndex >= 0)
            {
                Usr_NameTxt.Text = Server.User_AccountList[User_List.SelectedIndex].user_name;
                Usr_Pswd.Text = Server.User_AccountList[User_List.SelectedIndex].password;
                Root_dir_label.Text = Server.User_AccountList[User_List.SelectedIndex].root_dir;
                Usr_NameTxt.Enabled = true;
                Usr_Pswd.Enabled = true;
                Root_dir_label.Enabled = true;
                Root_DirBtn.Enabled = true;
                Set_UserButton.Enabled = true;
                // Moving to a row locks key generation until that row is applied.
                GenerateUsrKey_Btn.Enabled = false;
                m_Already_Apply = false;
            }
        }

        private void Remove_Btn_Click(object sender, EventArgs e)
        {
            User_Account account;
            // With nothing selected the index is -1. Any failure of this lookup makes the click do
            // nothing.
            try
            {
                account = Server.User_AccountList[User_List.SelectedIndex];
            }
            catch {
                return;
            }
            
            Server.User_AccountList.Remove(account);
            // Removing the same position from the list box keeps both lists aligned.
            User_List.Items.RemoveAt(User_List.SelectedIndex);
            // (Existing comment covers the refill through SelectedIndexChanged.)
            if (User_List.Items.Count > 0) {
                // Selecting row 0 refills the fields through SelectedIndexChanged; only with no
                // user left are they cleared and disabled below.
                User_List.SelectedIndex = 0;
                return;
            }
            // Runs only when the last account was removed; the editors are emptied and locked.
            Usr_NameTxt.Text = "";
            Usr_Pswd.Text = "";
            Root_dir_label.Text = "";
            Usr_NameTxt.Enabled = false;
            Usr_Pswd.Enabled = false;
            Root_dir_label.Enabled = false;
            Root_DirBtn.Enabled = false;
            GenerateUsrKey_Btn.Enabled = false;
        }

        //Button click for setting the dir for saving the transfer file.
        private void Root_DirBtn_Click(object sender, EventArgs e)
        {
            // Requires a selected row, because the index below is used directly.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            User_Account cur = Server.User_AccountList[User_List.SelectedIndex];
            // Browsing starts at the account's current root folder.
            folderBrowserDialog.SelectedPath = cur.root_dir;         //Record old path
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The new folder is stored in the account at once, without Apply. Apply later
                // reads the same label, so both paths save the same value.
                cur.root_dir = folderBrowserDialog.SelectedPath;
                Root_dir_label.Text = cur.root_dir;
                Server.User_AccountList[User_List.SelectedIndex] = cur;    //Replace the data become the apply data
            }
        }

        //Log type radio button checked change
        private void HisLogChecked_Change(object sender,EventArgs args) {
            // One click raises CheckedChanged on both radio buttons, one becoming checked and one
            // unchecked. The first event that finds the field out of step updates it. Any event
            // where the field already matches returns here, so the second event changes nothing.
            // Example: the field is true (by day) and the user picks "by month"; once "by day" is
            // unchecked, the field becomes false and the next event returns.
            if (Radio_LogType == Radio_HisLogByDay.Checked || !Radio_LogType == Radio_HisLogByMon.Checked) return;
            if (Radio_HisLogByDay.Checked)
            {
                Radio_LogType = true;
            }
            else {
                Radio_LogType = false;
            }
        }

        //Account password textbox input edit.
        private void Usr_Pswd_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keeps only letters, digits, '-', '_', '@' and '.'. Control characters such as
            // Backspace also pass; any other key is dropped by setting Handled.
            if (!char.IsLetterOrDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && 
                e.KeyChar != '-' && e.KeyChar != '_' && e.KeyChar != '@' && e.KeyChar !='.')
                e.Handled = true;
        }

        //Account name textbox input edit.
        private void Usr_NameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Uses the same character rule as the password box.
            if (!char.IsLetterOrDigit(e.KeyChar) && 
                !char.IsControl(e.KeyChar) && e.KeyChar != '-' && e.KeyChar != '_' && 
                e.KeyChar != '@' && e.KeyChar != '.')
                e.Handled = true;
        }
        #endregion // on event

        #region // private Method

        //Fill the user list with the server's accounts.
        private void GetUserList()
        {
            // The foreach keeps list order, which gives row i the account at index i.
            foreach (User_Account account in Server.User_AccountList)
            {
                User_List.Items.Add(account.user_name);
            }
        }

        //Checking the account if existed.
        private bool CheckAccount(string account_name)
        {
            // Returns false as soon as any stored name matches without regard to case, and true if
            // none does. For example, "Bob" against an existing "bob" gives false.
            string cur_name = account_name.ToLower();   //convert to lower case
            string cmp_name;
            foreach (User_Account account in Server.User_AccountList) {
                cmp_name = account.user_name.ToLower();
                if (cur_name == cmp_name)
                {
                    return false;
                }
            }
            return true;
        }

        //Generate the User-Key by Dll function
        private void GenerateUsrKey_Btn_Click(object sender, EventArgs e)
        {
            StringBuilder sb;
            // The button is enabled only after Apply on a selected row, so the index here points
            // at that account.
            User_Account account = Server.User_AccountList[User_List.SelectedIndex];
            string admonish = "To generate a new User-Key will make the old User-Key no work anymore.\n Are you sure to proceed ?";    //integration message
            //account warnning message.
            if (m_Already_Apply)
            {
                DialogResult diaResult = MessageBox.Show(admonish, "Warnning message",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (diaResult == DialogResult.No)
                {
                    return;
                }
                // The account name goes to the native call in a StringBuilder with capacity 32,
                // and that capacity is passed as the length.
                sb = new StringBuilder(account.user_name, 32);
                Generate_UserKey(sb, sb.Capacity);
                // The key file is looked for in the working directory as "<user>-key.bin", e.g.
                // "bob-key.bin". It is copied into the account's root folder, replacing any older
                // copy, and then the source is deleted. Explorer then opens that folder. If the
                // file is absent, nothing further happens.
                if (File.Exists(".\\" + account.user_name + "-key.bin"))
                {
                    string srcFile = ".\\" + account.user_name + "-key.bin";
                    string dstFile = account.user_name + "-key.bin";
                    File.Copy(srcFile, account.root_dir + "\\" + dstFile, true);
                    File.Delete(srcFile);
                    System.Diagnostics.Process.Start("explorer.exe", account.root_dir + "\\");
                }
            }
        }

        //Checked the file trsmit enable.
        private void EnableFTPCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Turning transfer off sends port 0. Turning it on sends the stored Server.portNum,
            // not the text box value, which only takes effect through OK.
            if (!EnableFTPCheck.Checked)
            {
                Port_NumText.Enabled = false;
                Server.m_FileTransmit = false;
                ServerSetPorts(0);
            }
            else
            {
                Port_NumText.Enabled = true;
                Server.m_FileTransmit = true;
                ServerSetPorts(Server.portNum);
            }
            // Shown on every change, in either direction.
            MessageBox.Show("Please restart the server to enable setting",
                "Restart server", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        #endregion // private method
    }
}
