/*
 * Searches one user's history lines through a HistorySearch and adds each match to the result list
 * as it arrives. The search's callbacks may come from another thread, so each one re-invokes
 * itself on the UI thread. The Search button stays disabled until either OnEndSearch fires or the
 * half-second timer finds an Error_Msg.
 */
using System;
using System.Windows.Forms;

namespace WG_Communication_Server
{
    /// <summary>
    /// 歷史紀錄搜尋對話方塊: one user's log lines, for all dates or for a date range.
    /// </summary>
    public class History_Form : Form
    {
        /// <summary>
        /// Replaced on every click, and the timer polls the newest instance only.
        /// </summary>
        private HistorySearch m_Search;

        /// <summary>
        /// Cached delegates let AddResult and EndSearch pass themselves to Invoke.
        /// </summary>
        private delegate void AddResultHandle(String res);
        private AddResultHandle m_AddResult;
        private AddResultHandle m_EndSearch;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox User_NameTxt;
        private System.Windows.Forms.RadioButton Radio_AllDate;
        private System.Windows.Forms.RadioButton Radio_DateRange;
        private System.Windows.Forms.DateTimePicker From_Date;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker To_Date;
        private System.Windows.Forms.Button Search_Btn;
        private System.Windows.Forms.ListBox Result_List;
        private System.Windows.Forms.Timer ErrorCheckTmr;

        public History_Form()
        {
            InitializeComponent();
            m_AddResult = new AddResultHandle(this.AddResult);
            m_EndSearch = new AddResultHandle(this.EndSearch);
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
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.User_NameTxt = new System.Windows.Forms.TextBox();
            this.Radio_AllDate = new System.Windows.Forms.RadioButton();
            this.Radio_DateRange = new System.Windows.Forms.RadioButton();
            this.From_Date = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.To_Date = new System.Windows.Forms.DateTimePicker();
            this.Search_Btn = new System.Windows.Forms.Button();
            this.Result_List = new System.Windows.Forms.ListBox();
            this.ErrorCheckTmr = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 14);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name";
            // 
            // User_NameTxt
            // 
            this.User_NameTxt.Location = new System.Drawing.Point(62, 12);
            this.User_NameTxt.Name = "User_NameTxt";
            this.User_NameTxt.Size = new System.Drawing.Size(140, 22);
            this.User_NameTxt.TabIndex = 1;
            // 
            // Radio_AllDate
            // 
            this.Radio_AllDate.AutoSize = true;
            this.Radio_AllDate.Checked = true;
            this.Radio_AllDate.Location = new System.Drawing.Point(15, 45);
            this.Radio_AllDate.Name = "Radio_AllDate";
            this.Radio_AllDate.Size = new System.Drawing.Size(70, 18);
            this.Radio_AllDate.TabIndex = 2;
            this.Radio_AllDate.TabStop = true;
            this.Radio_AllDate.Text = "All dates";
            this.Radio_AllDate.UseVisualStyleBackColor = true;
            // 
            // Radio_DateRange
            // 
            this.Radio_DateRange.AutoSize = true;
            this.Radio_DateRange.Location = new System.Drawing.Point(15, 73);
            this.Radio_DateRange.Name = "Radio_DateRange";
            this.Radio_DateRange.Size = new System.Drawing.Size(55, 18);
            this.Radio_DateRange.TabIndex = 3;
            this.Radio_DateRange.Text = "From";
            this.Radio_DateRange.UseVisualStyleBackColor = true;
            // 
            // From_Date
            // 
            this.From_Date.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.From_Date.Location = new System.Drawing.Point(80, 71);
            this.From_Date.Name = "From_Date";
            this.From_Date.Size = new System.Drawing.Size(120, 22);
            this.From_Date.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(210, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 14);
            this.label2.TabIndex = 5;
            this.label2.Text = "To";
            // 
            // To_Date
            // 
            this.To_Date.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.To_Date.Location = new System.Drawing.Point(240, 71);
            this.To_Date.Name = "To_Date";
            this.To_Date.Size = new System.Drawing.Size(120, 22);
            this.To_Date.TabIndex = 6;
            // 
            // Search_Btn
            // 
            this.Search_Btn.Location = new System.Drawing.Point(373, 68);
            this.Search_Btn.Name = "Search_Btn";
            this.Search_Btn.Size = new System.Drawing.Size(87, 27);
            this.Search_Btn.TabIndex = 7;
            this.Search_Btn.Text = "Search";
            this.Search_Btn.UseVisualStyleBackColor = true;
            this.Search_Btn.Click += new System.EventHandler(this.Search_Btn_Click);
            // 
            // Result_List
            // 
            this.Result_List.FormattingEnabled = true;
            this.Result_List.ItemHeight = 14;
            this.Result_List.Location = new System.Drawing.Point(12, 105);
            this.Result_List.Name = "Result_List";
            this.Result_List.Size = new System.Drawing.Size(448, 270);
            this.Result_List.TabIndex = 8;
            // 
            // ErrorCheckTmr
            // 
            this.ErrorCheckTmr.Interval = 500;
            this.ErrorCheckTmr.Tick += new System.EventHandler(this.ErrorCheckTmr_Tick);
            // 
            // History_Form
            // 
            this.AcceptButton = this.Search_Btn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 389);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.User_NameTxt);
            this.Controls.Add(this.Radio_AllDate);
            this.Controls.Add(this.Radio_DateRange);
            this.Controls.Add(this.From_Date);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.To_Date);
            this.Controls.Add(this.Search_Btn);
            this.Controls.Add(this.Result_List);
            this.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "History_Form";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "History Search";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion //preserve C# designer

        /// <summary>
        /// Starts a new search; the pattern is "USR" for all dates, or "USR,Y,M,D,Y1,M1,D1" for the
        /// range.
        /// </summary>
        private void Search_Btn_Click(object sender, EventArgs e)
        {
            String pattern = User_NameTxt.Text;
            if (Radio_DateRange.Checked)
            {
                // Month and day are not zero-padded, so bob searching from 3 March to 9 April of
                // year Y gives "bob,Y,3,3,Y,4,9".
                pattern += "," + From_Date.Value.Year + "," + From_Date.Value.Month + "," + From_Date.Value.Day +
                    "," + To_Date.Value.Year + "," + To_Date.Value.Month + "," + To_Date.Value.Day;
            }
            Result_List.Items.Clear();
            // Disabling the button blocks a second search until EndSearch or the timer turns it
            // back on.
            Search_Btn.Enabled = false;
            m_Search = new HistorySearch();
            m_Search.OnResultReturn += new HistorySearch.ReturnResultHandle(this.AddResult);
            m_Search.OnEndSearch += new HistorySearch.ReturnResultHandle(this.EndSearch);
            // The flag tells the search whether the pattern carries the six date fields after the
            // name.
            m_Search.SearchOption(pattern, Radio_DateRange.Checked);
            // The timer is the only thing that re-enables the button when a search ends with an
            // error.
            ErrorCheckTmr.Start();
        }

        /// <summary>
        /// A search that finds no History folder ends without OnEndSearch; its Error_Msg is shown.
        /// </summary>
        private void ErrorCheckTmr_Tick(object sender, EventArgs e)
        {
            if (m_Search.Error_Msg != null)
            {
                // Stopping first keeps the same message from being added again on the next tick.
                ErrorCheckTmr.Stop();
                Result_List.Items.Add(m_Search.Error_Msg);
                Search_Btn.Enabled = true;
            }
        }

        //////必須讓UI Thread 來操作畫面上元件////////////
        private void AddResult(String res)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks the search's thread until the UI thread has run this method, which
                // then takes the else branch.
                this.Invoke(this.m_AddResult, new object[] { res });
            }
            else
            {
                Result_List.Items.Add(res);
            }
        }

        private void EndSearch(String res)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_EndSearch, new object[] { res });
            }
            else
            {
                // Stopping the timer after a normal end keeps the button state from being changed
                // again by a late poll.
                ErrorCheckTmr.Stop();
                Search_Btn.Enabled = true;
            }
        }
    }
}
