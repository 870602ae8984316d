/*
 * Runs a tray-resident Windows Forms front end for a native server library. The Server constructor
 * loads accounts through AccountRW, reads or creates a two-line config file (log-by-day flag, then
 * file-transmit flag) and sets up history logging; Server_Load then starts the native server
 * through ServerStripButton_Click. While the server runs, a 100 ms timer polls GetServerStatus,
 * turns each code into text with Response.ResponseMsg and appends it to the history list.
 * GetClientList runs a worker thread that walks two native linked lists, one of connected agents
 * and one of port IDs. ClientListView wakes that worker every 8 seconds through a ManualResetEvent
 * and redraws its two grids through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;



namespace WG_Communication_Server
{
    /// <summary>
    /// Main window. It is hidden to the tray while minimized and owns the native server's
    /// start/stop state and the shared account list.
    /// </summary>
    public class Server : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shows the designer's banner lines, then every non-empty status message polled from the
        /// native server, in arrival order.
        /// </summary>
        private System.Windows.Forms.ListBox History_List;
        
        private System.Windows.Forms.ToolStrip toolStrip1;
        
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton HistoryStripBtn;

        private System.Windows.Forms.NotifyIcon WG_ServerIcon;
        private System.Windows.Forms.ToolStripButton PORTIDStripBtn;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Entry points of the native server library. ServerSetPorts is given portNum, or 0 when
        /// file transmission is off.
        /// </summary>
        [DllImport("WinGraf_Server.dll", EntryPoint = "ServerStart")]
        public static extern void ServerStart();
        [DllImport("WinGraf_Server.dll", EntryPoint = "ServerStop")]
        public static extern void ServerStop();
        [DllImport("WinGraf_Server.dll", EntryPoint = "RefreshList")]
        public static extern void RefreshList();
        [DllImport("WinGraf_Server.dll", EntryPoint = "GetServerStatus")]
        public static extern int GetServerStatus();
        [DllImport("WinGraf_Server.dll", EntryPoint = "ServerSetPorts")]
        public static extern bool ServerSetPorts(int val);
        [DllImport("WinGraf_Server.dll", EntryPoint = "SetAgentIP")]
        public static extern void SetAgentIP(int val);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private extern static bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Enabled only while server_start is true; ServerStripButton_Click switches it together
        /// with the native server.
        /// </summary>
        private System.Windows.Forms.Timer GetServerMsgTmr;
        
        /// <summary>
        /// Static and shared. AddAccount fills it, and ManageAccount_Click clears it and rebuilds
        /// it from the file when the dialog is cancelled.
        /// </summary>
        public static List<User_Account> User_AccountList;
        
        private AccountRW accountobj;
        private HistoryDataMov HisdataMove;

        private SystemTray_ContexMenu MinimizeMenu;

        /// <summary>
        /// Default port. It is passed unchanged to ServerSetPorts unless m_FileTransmit is false,
        /// in which case 0 is sent.
        /// </summary>
        public static int portNum = 4567;
        /// <summary>
        /// True when the first config line is exactly "1". It is handed to HistoryDataMov and later
        /// becomes its RecordByDay.
        /// </summary>
        public static bool logtype = true;
        /// <summary>
        /// True when the second config line is exactly "1"; it picks between portNum and 0 when the
        /// server starts.
        /// </summary>
        public static bool m_FileTransmit = true;
        /// <summary>
        /// Flipped only by ServerStripButton_Click. It decides whether closing the window calls
        /// ServerStop and which status the tray tooltip shows.
        /// </summary>
        private bool server_start = false;
                
        
        
        private string envir_path = Application.StartupPath;
        
        private ClientListView m_client_list_view;
        /// <summary>
        /// Set by EndAdd once AccountRW reports the end of a load, and reset just before a reload.
        /// </summary>
        private bool load_Complete = false;
        private object StateLock = new object();

        /// <summary>
        /// These delegates let AddAccount and EndAdd re-enter themselves on the UI thread through
        /// Invoke.
        /// </summary>
        private delegate void delegateAddAccount(string[] arr);
        private delegateAddAccount m_AddAccountDelegate;
        private delegate void delegateEndAdd();
        private delegateEndAdd m_EndAddAccount;
        

        /// <summary>
        /// 清除任何正在使用的資源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Server));
            this.History_List = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.HistoryStripBtn = new System.Windows.Forms.ToolStripButton();
            this.PORTIDStripBtn = new System.Windows.Forms.ToolStripButton();
            this.WG_ServerIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // History_List
            // 
            this.History_List.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.History_List.FormattingEnabled = true;
            this.History_List.ItemHeight = 16;
            this.History_List.Items.AddRange(new object[] {
            "WG-Communication-Server Ver. 1.0",
            "Copyright Mar. 2015, by Northwind Automation CO., LTD. ",
            "All Right Reserved.",
            "service@northwind-automation.example"});
            this.History_List.Location = new System.Drawing.Point(0, 57);
            this.History_List.Name = "History_List";
            this.History_List.Size = new System.Drawing.Size(422, 388);
            this.History_List.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.HistoryStripBtn,
            this.PORTIDStripBtn});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(425, 39);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.AutoSize = false;
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(36, 36);
            this.toolStripButton2.Text = "toolStripButton2";
            this.toolStripButton2.ToolTipText = "Manage Account";
            this.toolStripButton2.Click += new System.EventHandler(this.ManageAccount_Click);
            // 
            // HistoryStripBtn
            // 
            this.HistoryStripBtn.AutoSize = false;
            this.HistoryStripBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.HistoryStripBtn.Image = ((System.Drawing.Image)(resources.GetObject("HistoryStripBtn.Image")));
            this.HistoryStripBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.HistoryStripBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.HistoryStripBtn.Name = "HistoryStripBtn";
            this.HistoryStripBtn.Size = new System.Drawing.Size(36, 36);
            this.HistoryStripBtn.Text = "History Search";
            this.HistoryStripBtn.Visible = false;
            this.HistoryStripBtn.Click += new System.EventHandler(this.HistorySearchBtn_Click);
            // 
            // PORTIDStripBtn
            // 
            this.PORTIDStripBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.PORTIDStripBtn.Image = ((System.Drawing.Image)(resources.GetObject("PORTIDStripBtn.Image")));
            this.PORTIDStripBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.PORTIDStripBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.PORTIDStripBtn.Name = "PORTIDStripBtn";
            this.PORTIDStripBtn.Size = new System.Drawing.Size(36, 36);
            this.PORTIDStripBtn.Text = "toolStripButton1";
            this.PORTIDStripBtn.ToolTipText = "View Connections";
            this.PORTIDStripBtn.Click += new System.EventHandler(this.PORTIDStripBtn_Click);
            // 
            // WG_ServerIcon
            // 
            this.WG_ServerIcon.Text = "WG-Commonnication-Server";
            this.WG_ServerIcon.Visible = true;
            this.WG_ServerIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this.WG_ServerIcon_MouseMove);
            this.WG_ServerIcon.DoubleClick += new System.EventHandler(this.WG_ServerIcon_DoubleClick);
            // 
            // Server
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(425, 469);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.History_List);
            this.Font = new System.Drawing.Font("Cambria", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(441, 507);
            this.MinimumSize = new System.Drawing.Size(441, 507);
            this.Name = "Server";
            this.ShowIcon = false;
            this.Text = "WG-Commonnication-Server";
            this.Load += new System.EventHandler(this.Server_Load);
            this.SizeChanged += new System.EventHandler(this.Server_SizeChanged);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion



        public Server()
        {
            InitializeComponent();

            User_AccountList = new List<User_Account>();//存放多個使用者account資料

           
            // Custom renderer for the toolbar; only its drawing changes, not the buttons'
            // behavior.
            toolStrip1.Renderer = new Server_ToolStrip();

            // Created here but left disabled; it starts polling only when the server is started.
            GetServerMsgTmr = new System.Windows.Forms.Timer();
            GetServerMsgTmr.Interval = 100;
            GetServerMsgTmr.Tick += new System.EventHandler(GetServerMsg);
            

            m_AddAccountDelegate = new delegateAddAccount(this.AddAccount);
            m_EndAddAccount = new delegateEndAdd(this.EndAdd);

            //accountobj
            accountobj = new AccountRW(".\\account.txt");
            // The handlers are attached before LoadAccountList, so every record that the load
            // reports reaches AddAccount and the end reaches EndAdd.
            accountobj.AddAccountList +=new AccountRW.AccountListUpdateHandle(this.AddAccount);
            accountobj.EndAddAccount += new AccountRW.EndListUpdateHandle(this.EndAdd);
             accountobj.LoadAccountList();            

            ////設定Port number
            // Sets the port before the config is read, so m_FileTransmit still has its default
            // here.
            ServerSetPorts(portNum);

            //讀取config
            if (!File.Exists(".\\config"))
            {
                // A missing config is created as "1" followed by the current m_FileTransmit flag;
                // logtype keeps its default of true in this case.
                StreamWriter sw = new StreamWriter(File.Create(".\\config"));
                sw.WriteLine("1");
                if (m_FileTransmit)
                    sw.WriteLine("1");
                else
                    sw.WriteLine("0");
                sw.Close();
            }
            else
            {
                // Any line other than exactly "1", including a missing line that reads as null,
                // gives false. Example: a file holding "1" then "0" gives logtype true and
                // m_FileTransmit false.
                StreamReader sr = new StreamReader(File.Open(".\\config", FileMode.Open, FileAccess.Read));

                String configline = sr.ReadLine();
                if (configline == "1")
                    logtype = true;
                else
                    logtype = false;
                configline = sr.ReadLine();
                if (configline == "1")               
                {
                    m_FileTransmit = true;
                }
                else                                
                {
                    m_FileTransmit = false;
                }
                sr.Close();
            }
            ////配置讀檔模組
            HisdataMove = new HistoryDataMov(logtype);
            // The history module is built after the config is read, so it receives the loaded
            // logtype and not the default.
            HisdataMove.checkHisWhileopen();

            // The tray menu's Exit item goes through Close, so the exit confirmation in
            // OnFormClosing still applies.
            MinimizeMenu = new SystemTray_ContexMenu();
            MinimizeMenu.OnExitItemClick += new SystemTray_ContexMenu.OnWGMenuItemClick(ExitItem_Click);
            MinimizeMenu.OnAboutItemClick += new SystemTray_ContexMenu.OnWGMenuItemClick(ShowAbout);
            WG_ServerIcon.ContextMenu = MinimizeMenu;
            WG_ServerIcon.Icon = Properties.Resources.Neige_File_Server;

            // The window starts minimized; Server_Load then also hides it, leaving only the tray
            // icon.
            this.WindowState = FormWindowState.Minimized;
        }
        
        private void Server_SizeChanged(object sender, EventArgs e)
        {
            // Minimizing swaps the window for the tray icon, and WG_ServerIcon_DoubleClick
            // reverses the swap.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Hide();
                WG_ServerIcon.Visible = true;
            }
        }

        private void WG_ServerIcon_DoubleClick(object sender, EventArgs e)
        {
            // Restores the window and hides the tray icon, so the icon is visible only while the
            // window is hidden.
            this.Show();
            this.WindowState = FormWindowState.Normal;
            WG_ServerIcon.Visible = false;
        }

        private void ExitItem_Click(Object sender, EventArgs args)
        {
            this.Close();
        }

        void ShowAbout(Object sender, EventArgs args)
        {
            Aboutsofgrf aboutgrf = new Aboutsofgrf();
            aboutgrf.StartPosition = FormStartPosition.CenterScreen;
            aboutgrf.Show();
        }

        /// <summary>
        /// Toggles the native server using server_start. The polling timer is enabled before the
        /// native start, so any status the server reports right away is picked up.
        /// </summary>
        private void ServerStripButton_Click(object sender, EventArgs e)
        {
            
           
            if (!server_start) //若是Server沒有執行則啟動
            {
                server_start = true;
                
                GetServerMsgTmr.Enabled = true;
                try
                {
                    // With file transmission off, 0 is sent instead of portNum.
                    if (m_FileTransmit)
                        ServerSetPorts(portNum);
                    else
                        ServerSetPorts(0);
                    ServerStart();
                }
                catch (Exception startException)
                {
                    // An exception thrown from the native calls, for example when the library
                    // cannot be loaded, is shown in the list. server_start stays true and the
                    // timer keeps running.
                    this.History_List.Items.Add("Server Start Fail");
                    System.Console.WriteLine(startException.GetType().ToString());
                }
            }
           
            else  //若是Server正在執行則停止
            {
                server_start = false;
                ServerStop();
                GetServerMsgTmr.Enabled = false;
            }
        }        
       private void GetServerMsg(Object sender, EventArgs args)//轉換Server端產生的訊息編號為訊息字串
                                                               //並更新成功送出與失敗訊息
        {
            // Called on every timer tick. An empty string from ResponseMsg means there is nothing
            // to show for this code, so nothing is added.
            int response_code = GetServerStatus();

            String response = Response.ResponseMsg(response_code);
            if (response != "")
            {                
                this.History_List.Items.Add(response);
                // Selecting the last item keeps the newest message in view.
                this.History_List.SelectedIndex = History_List.Items.Count - 1;
                
            }
            // Runs on every tick, whether or not a message arrived.
            HisdataMove.checkHisFile();
        }


        /// <summary>
        /// On OK, the account file is rewritten, the running server reloads accounts or the stopped
        /// one gets its port again, and the chosen log type is applied and saved. On Cancel, the
        /// in-memory list is rebuilt from the file so that it matches what is on disk.
        /// </summary>
        private void ManageAccount_Click(object sender, EventArgs e)//啟動設定使用者對話方塊
        {
            Add_UserForm addform = new Add_UserForm();

            addform.SettingLogType(logtype);
            DialogResult status = addform.ShowDialog();
            String accountpath = ".\\account.txt";
            if (status == DialogResult.OK) //確定
            {
                // File.Create empties the account file before WriteAccountList writes the list
                // out.
                File.Create(accountpath).Close();
                accountobj.WriteAccountList();
                if (server_start)
                {
                    RefreshList();
                }
                if (!server_start)
                {
                    ServerSetPorts(portNum);
                }
                // The log type is taken from the dialog only on OK, and HisLogTypeChange then
                // applies it and persists it.
                logtype = addform.Radio_LogType;
                HisLogTypeChange();
            }
            else //Canceled
            {
                load_Complete = false;
                // The list is cleared first so that the reload does not duplicate records through
                // AddAccount.
                User_AccountList.Clear();
                accountobj.LoadAccountList();
            }

        }
        

            



        private void HistorySearchBtn_Click(object sender, EventArgs e)//啟動歷史紀錄檢視對話方塊
        {
            History_Form form = new History_Form();
            form.ShowDialog();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Answering No cancels the close. Answering Yes stops a running native server and
            // hides the tray icon before the base handler finishes closing.
            DialogResult status = MessageBox.Show("Are you sure to exit ?\nThis will stop the WG-Communication-Server.", "Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question);


            if (status == DialogResult.No)
            {
                e.Cancel = true;

            }
            else
            {
                //If server is doing, then stop it. 
                if (server_start)
                {
                    ServerStop();

                }
                WG_ServerIcon.Visible = false;
                base.OnFormClosing(e);
            }

        }

        //////必須讓UI Thread 來操作畫面上元件////////////
        private void AddAccount(string[] strarr)
        {
            // Invoke blocks the loading thread until the UI thread has added the record, so
            // records are added one at a time and in order.
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_AddAccountDelegate, new object[] { strarr });
            }
            else
            {
                User_Account user = new User_Account();
                // The array must hold at least three entries: name, password and root directory,
                // in that order.
                user.user_name = strarr[0];
                user.password = strarr[1];
                user.root_dir = strarr[2];
                User_AccountList.Add(user);
            }
        }
        private void EndAdd()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_EndAddAccount, new object[] { });
            }
            else
            {
                // Marks the end of a load and runs on the UI thread, like AddAccount.
                load_Complete = true;
            }
        }
        
        /// <summary>
        /// RecordByDay follows logtype. The config is then rewritten from its start in the same
        /// two-line order the constructor reads.
        /// </summary>
        private void HisLogTypeChange()
        {
            HisdataMove.RecordByDay = logtype;
            HisdataMove.CreateDirByDate();
            // FileMode.Open needs the config to exist already; the constructor creates it when it
            // is missing.
            StreamWriter sw = new StreamWriter(File.Open(".\\config", FileMode.Open, FileAccess.Write));
            if (logtype)
                sw.WriteLine("1");
            else
                sw.WriteLine("0");
            if (m_FileTransmit)
                sw.WriteLine("1");
            else
                sw.WriteLine("0");

            sw.Close();
        }


        /// <summary>
        /// Hides the window to the tray and starts the server at once. The null arguments are fine
        /// because the click handler does not read them.
        /// </summary>
        private void Server_Load(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
            this.Hide();
            this.WG_ServerIcon.Visible = true;
            ServerStripButton_Click(null,null);
        }

        private void WG_ServerIcon_MouseMove(object sender, MouseEventArgs e)
        {
            // The tooltip is refreshed on each hover, so it follows server_start without any other
            // update path.
            if (server_start)
                WG_ServerIcon.Text = "Server Status: On";
            else
                WG_ServerIcon.Text = "Server Status: Off";
        }

        private void PORTIDStripBtn_Click(object sender, EventArgs e)
        {
            // A new dialog is made per click and disposed after ShowDialog returns, because a
            // modal form is not disposed when it closes.
            m_client_list_view = new ClientListView();
            m_client_list_view.ShowDialog();
            m_client_list_view.Dispose();
        }
    }

    #region ClientListView

    /// <summary>
    /// Polls the native library on its own thread for connected agents and port IDs, and raises
    /// onStart and onEnd around each refresh.
    /// </summary>
    public class GetClientList
    {
        /// <summary>
        /// Mirrors one node of the native agent list: two inline 32-character strings, a 16-bit ID
        /// and a pointer to the next node, which is zero at the end. Its field order and sizes must
        /// match the native layout.
        /// </summary>
        private struct Agent_DS
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String IP;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String login_name;
            public Int16 ID;
            public IntPtr pnext;
        }

        /// <summary>
        /// Mirrors one node of the native port list: a 16-bit port ID and a next pointer, which is
        /// zero at the end.
        /// </summary>
        private struct PACID_DS
        {
            public Int16 port_id;
            public IntPtr pnext;
        }

        /// <summary>
        /// Each call writes the head of a native linked list into the ref argument.
        /// </summary>
        [DllImport("WinGraf_Server.dll", EntryPoint = "GetPORTID_List")]
        public static extern bool GetPORTID_List(ref IntPtr list);
        [DllImport("WinGraf_Server.dll", EntryPoint = "GetAgentID_List")]
        public static extern bool GetAgentID_List(ref IntPtr list);
        [DllImport("WinGraf_Server.dll", EntryPoint = "GetPORTID_Amount")]
        public static extern int GetPORTID_Amount();
        [DllImport("WinGraf_Server.dll", EntryPoint = "GetAgent_Amount")]
        public static extern int GetAgent_Amount();


        /// <summary>
        /// Created once in the constructor. A thread cannot be started twice, so StartGetClient may
        /// be called only once per instance.
        /// </summary>
        private Thread m_GetClientTh;
        /// <summary>
        /// Written by the worker and read by AddDataGridView. The reads happen while the worker is
        /// blocked inside the Invoke made from onEnd.
        /// </summary>
        public List<AgentID> m_ListAgentID;
        public List<PACID> m_ListPACID;

        
        public void StartGetClient()
        {
            m_GetClientTh.Start();
        }
        /// <summary>
        /// onStart fires after the agent list head is fetched and before it is walked; onEnd fires
        /// after both lists are filled.
        /// </summary>
        public delegate void UpdateListHandler();
        public event UpdateListHandler onStart;
        public event UpdateListHandler onEnd;
        
        /// <summary>
        /// Set by the view's timer and on close. The worker resets it before each wait.
        /// </summary>
        private ManualResetEvent GetListEvent;

        public GetClientList()
        {
            m_GetClientTh = new Thread(new ThreadStart(_get_client));

            m_ListAgentID = new List<AgentID>();
            m_ListPACID = new List<PACID>();
            GetListEvent = new ManualResetEvent(false);
        }

        public void SetManualEvent()
        {
            GetListEvent.Set();
        }
        /// <summary>
        /// Volatile so that the worker loop sees a stop requested from the UI thread.
        /// </summary>
        private volatile bool _shouldStop = false;

        public void RequestStop()
        {
            _shouldStop = true;
        }

        public void AbortGetClient()
        {
            m_GetClientTh.Abort();
        }
        public void RequestJoin()
        {
            m_GetClientTh.Join();
        }

        /// <summary>
        /// Each pass rebuilds both lists from scratch, raises onStart and onEnd, then blocks until
        /// the next signal. An exception while copying nodes is appended to dumpbug.txt and ends
        /// the thread, after which the view stops updating.
        /// </summary>
        private void _get_client()
        {
            while (!_shouldStop)
            {
                // Both heads start at zero on each pass, so a list that the native side leaves
                // unset is walked as empty.
                IntPtr AgentID_ptr = IntPtr.Zero, PacID_ptr = IntPtr.Zero;
                m_ListAgentID.Clear();
                m_ListPACID.Clear();

                GetAgentID_List(ref AgentID_ptr);

                if (onStart != null && !_shouldStop)
                    onStart();

                
                try
                {
                    while (AgentID_ptr != IntPtr.Zero)
                    {
                        // Copies the current node into managed memory, then follows pnext. A zero
                        // pointer ends the walk.
                        Agent_DS client = (Agent_DS)Marshal.PtrToStructure(AgentID_ptr, typeof(Agent_DS));
                        AgentID AgentObj = new AgentID();

                        AgentObj.login_name = client.login_name;
                        AgentObj.IP = client.IP;
                        AgentObj.agentID = client.ID;
                        m_ListAgentID.Add(AgentObj);

                        AgentID_ptr = client.pnext;
                    }
                }
                catch (Exception e)
                {
                    File.AppendAllText(".\\dumpbug.txt",e.ToString());
                    return;
                }

                GetPORTID_List(ref PacID_ptr);
                try
                {

                    while (PacID_ptr != IntPtr.Zero)
                    {
                        // Same walk for port nodes. Only port_id is kept.
                        PACID_DS pac = (PACID_DS)Marshal.PtrToStructure(PacID_ptr, typeof(PACID_DS));
                        PACID PACobj = new PACID();

                        PACobj.port_id = pac.port_id;

                        m_ListPACID.Add(PACobj);

                        PacID_ptr = pac.pnext;
                    }
                }
                catch (Exception e)
                {
                    File.AppendAllText(".\\dumpbug.txt", e.ToString());
                    return;
                }

                // Skipped when a stop was requested during the walk, so a closing view is not
                // filled.
                if (onEnd != null && !_shouldStop)
                    onEnd();

                // Reset before waiting, so a signal that arrived during the walk is discarded and
                // the next pass waits for a fresh tick; a stop requested meanwhile ends the loop.
                GetListEvent.Reset();
                if (!_shouldStop)
                    GetListEvent.WaitOne();
                
            }
        }
    }

    /// <summary>
    /// Modal dialog that shows the connected ports and agents. It owns one GetClientList worker and
    /// wakes it on a timer.
    /// </summary>
    public class ClientListView : System.Windows.Forms.Form
    {
        private GetClientList m_ClientList;
        private System.Windows.Forms.Timer UpdateListTimer;
        
        /// <summary>
        /// These delegates let ClearView and AddDataGridView re-enter themselves on the UI thread
        /// when the worker raises them.
        /// </summary>
        private delegate void ClearViewHandle();
        private ClearViewHandle m_ClearView;

        private delegate void AddDataGridViewHandle();
        private AddDataGridViewHandle m_AddDataGridView;
        ///////////

        private System.Windows.Forms.TabControl ClientListTabCtrl;
        private System.Windows.Forms.TabPage PortIDTabPage;
        private System.Windows.Forms.TabPage AgentTabPage;
        private System.Windows.Forms.DataGridView PACPortView;
        private System.Windows.Forms.DataGridView AgentGridView;

        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ClientListView()
        {
            //
            // 此為 Windows Form 設計工具支援的必要項
            //
            InitializeComponent();

            // The handlers are attached before the worker is started in OnLoad, so its first pass
            // already reaches the grids.
            m_ClientList = new GetClientList();
            m_ClientList.onStart += new GetClientList.UpdateListHandler(ClearView);
            m_ClientList.onEnd += new GetClientList.UpdateListHandler(AddDataGridView);

            m_ClearView = new ClearViewHandle(this.ClearView);
            m_AddDataGridView = new AddDataGridViewHandle(this.AddDataGridView);

            // Both grids have two columns, a name or ID and a status, and sorting is off.
            PACPortView.ColumnCount = 2;
            PACPortView.AllowUserToAddRows = false;
            PACPortView.ColumnHeadersVisible = true;

            PACPortView.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            PACPortView.Columns[0].Name = "Port ID";
            PACPortView.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            PACPortView.Columns[1].Name = "Status";

            AgentGridView.ColumnCount = 2;
            AgentGridView.ColumnHeadersVisible = true;
            AgentGridView.AllowUserToAddRows = false;
            AgentGridView.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            AgentGridView.Columns[0].Name = "Login Name";
            AgentGridView.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            AgentGridView.Columns[1].Name = "Status";

            UpdateListTimer = new System.Windows.Forms.Timer();
            // Every 8 seconds the timer wakes the worker for a new pass. The first pass needs no
            // tick because the worker runs it as soon as it starts.
            UpdateListTimer.Interval = 8000;
            UpdateListTimer.Tick += new System.EventHandler(UpdateListTick);
            UpdateListTimer.Start();

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The worker starts only after the grids have their columns and the window handle
            // exists, because its first pass fills them right away through Invoke.
            m_ClientList.StartGetClient();
        }

        /// <summary>
        /// Only signals the worker; all the reading and drawing happens on the worker's side.
        /// </summary>
        private void UpdateListTick(object sender, EventArgs args)
        {
            m_ClientList.SetManualEvent();
            
        }
        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops new ticks and sets the stop flag, then signals the event so that a worker
            // blocked in WaitOne wakes, sees the flag and leaves its loop.
            UpdateListTimer.Stop(); 
            m_ClientList.RequestStop();
            m_ClientList.SetManualEvent();       
            
            PACPortView.Rows.Clear();
            AgentGridView.Rows.Clear();
            base.OnClosing(e);
            
            
        }

        /// <summary>
        /// Empties both grids before a refresh. Invoke blocks the worker until the grids are
        /// cleared.
        /// </summary>
        private void ClearView()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_ClearView);
            }
            else
            {
                PACPortView.Rows.Clear();
                AgentGridView.Rows.Clear();
            }
        }
        
        /// <summary>
        /// Appends one row per listed entry and colors its status cell green. rows_index counts
        /// only the rows added, so it points at the row just added because ClearView emptied the
        /// grid first. Example: ports 0, 5 and 7 give rows 0 and 1, holding "5" and "7"; port 0 is
        /// skipped.
        /// </summary>
        private void AddDataGridView()
        {
            int rows_index = 0;
            String[] Agent_Str = null;
            String[] PACID_Str = null;
            
            if (this.InvokeRequired)
            {
                this.Invoke(this.m_AddDataGridView);
            }
            else
            {
                if (m_ClientList.m_ListPACID.Count > 0)
                {
                    foreach (PACID node in m_ClientList.m_ListPACID)
                    {
                        PACID_Str = ConvertPortIDToStr(node);
                        if (PACID_Str != null)
                        {
                            this.PACPortView.Rows.Add(PACID_Str);
                            this.PACPortView.Rows[rows_index].Cells[1].Style.ForeColor = Color.Green;
                            rows_index++;
                        }
                    }

                }

                rows_index = 0;
                if (m_ClientList.m_ListAgentID.Count > 0)
                {
                    foreach (AgentID node in m_ClientList.m_ListAgentID)
                    {
                        Agent_Str = ConvertAgentToStr(node);
                        if (Agent_Str != null)
                        {
                            AgentGridView.Rows.Add(Agent_Str);
                            AgentGridView.Rows[rows_index].Cells[1].Style.ForeColor = Color.Green;
                            rows_index++;
                        }
                    }

                }
            }

        }
        /// <summary>
        /// Each agent becomes a row; there is no filtering here.
        /// </summary>
        private String[] ConvertAgentToStr(AgentID node)
        {
            String[] info = new String[2];
            info[0] = node.login_name;
            info[1] = "Connected";
            return info;
        }

        private String[] ConvertPortIDToStr(PACID node)
        {
            String[] info = null;
            // A port ID of 0 returns null, and AddDataGridView skips null.
            if (node.port_id == 0)
                return info;

            info = new String[2];
            info[0] = node.port_id.ToString();
            info[1] = "Connected";

            return info;
        }


        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼
        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.ClientListTabCtrl = new System.Windows.Forms.TabControl();
            this.PortIDTabPage = new System.Windows.Forms.TabPage();
            this.PACPortView = new System.Windows.Forms.DataGridView();
            this.AgentTabPage = new System.Windows.Forms.TabPage();
            this.AgentGridView = new System.Windows.Forms.DataGridView();
            this.ClientListTabCtrl.SuspendLayout();
            this.PortIDTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PACPortView)).BeginInit();
            this.AgentTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AgentGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // ClientListTabCtrl
            // 
            this.ClientListTabCtrl.Controls.Add(this.PortIDTabPage);
            this.ClientListTabCtrl.Controls.Add(this.AgentTabPage);
            this.ClientListTabCtrl.Location = new System.Drawing.Point(14, 14);
            this.ClientListTabCtrl.Name = "ClientListTabCtrl";
            this.ClientListTabCtrl.SelectedIndex = 0;
            this.ClientListTabCtrl.Size = new System.Drawing.Size(532, 329);
            this.ClientListTabCtrl.TabIndex = 0;
            // 
            // PortIDTabPage
            // 
            this.PortIDTabPage.Controls.Add(this.PACPortView);
            this.PortIDTabPage.Location = new System.Drawing.Point(4, 24);
            this.PortIDTabPage.Name = "PortIDTabPage";
            this.PortIDTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.PortIDTabPage.Size = new System.Drawing.Size(524, 301);
            this.PortIDTabPage.TabIndex = 0;
            this.PortIDTabPage.Text = "PAC Port ID";
            this.PortIDTabPage.UseVisualStyleBackColor = true;
            // 
            // PACPortView
            // 
            this.PACPortView.AllowUserToAddRows = false;
            this.PACPortView.AllowUserToDeleteRows = false;
            this.PACPortView.AllowUserToResizeColumns = false;
            this.PACPortView.AllowUserToResizeRows = false;
            this.PACPortView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.PACPortView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.PACPortView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.PACPortView.Location = new System.Drawing.Point(7, 7);
            this.PACPortView.Name = "PACPortView";
            this.PACPortView.RowTemplate.Height = 24;
            this.PACPortView.Size = new System.Drawing.Size(509, 286);
            this.PACPortView.TabIndex = 0;
            // 
            // AgentTabPage
            // 
            this.AgentTabPage.Controls.Add(this.AgentGridView);
            this.AgentTabPage.Location = new System.Drawing.Point(4, 24);
            this.AgentTabPage.Name = "AgentTabPage";
            this.AgentTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.AgentTabPage.Size = new System.Drawing.Size(524, 301);
            this.AgentTabPage.TabIndex = 1;
            this.AgentTabPage.Text = "Client Connections";
            this.AgentTabPage.UseVisualStyleBackColor = true;
            // 
            // AgentGridView
            // 
            this.AgentGridView.AllowUserToAddRows = false;
            this.AgentGridView.AllowUserToDeleteRows = false;
            this.AgentGridView.AllowUserToResizeColumns = false;
            this.AgentGridView.AllowUserToResizeRows = false;
            this.AgentGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.AgentGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.AgentGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.AgentGridView.Location = new System.Drawing.Point(7, 7);
            this.AgentGridView.Name = "AgentGridView";
            this.AgentGridView.RowTemplate.Height = 24;
            this.AgentGridView.Size = new System.Drawing.Size(509, 286);
            this.AgentGridView.TabIndex = 1;
            // 
            // ClientListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 357);
            this.Controls.Add(this.ClientListTabCtrl);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientListView";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connection state";
            this.ClientListTabCtrl.ResumeLayout(false);
            this.PortIDTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PACPortView)).EndInit();
            this.AgentTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AgentGridView)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
    #endregion

}
