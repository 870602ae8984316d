/*
 * Runs the real Server form against local files and a loopback port. A start writes config, loads
 * account.txt and hides the window. Clients that send LOGIN or PAC lines appear in the status
 * lines, in tmphis.txt and in the connection view. Tray-menu items are clicked directly, with
 * answers queued before any question is asked.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WG_Communication_Server.Tests
{
    public class ServerTests : Harness
    {
        [Fact]
        public void Start_WritesConfigLoadsAccountsAndStartsServiceHidden()
        {
            File.WriteAllText("account.txt", "bob,pw,bobdir\n");

            Server server = StartServer();

            // With no config file, a start writes the defaults: daily history and file
            // transmission both on.
            Assert.Equal("1\n1\n", File.ReadAllText("config"));
            Assert.Equal("bob", Server.User_AccountList.Single().user_name);
            Assert.False(server.Visible);
            Assert.Equal("Server Start", Lines(server)[4]);
            // The connection succeeds only if the listener is running, so it throws otherwise.
            using (new TcpClient("127.0.0.1", Port)) { }
        }

        [Fact]
        public void Config_OfAStartIsReadBack()
        {
            File.WriteAllText("config", "0\n0\n");

            new Server();

            // Both static flags come from the config lines, and 0 turns each of them off.
            Assert.False(Server.logtype);
            Assert.False(Server.m_FileTransmit);
        }

        [Fact]
        public void TrayIcon_RestoresWindowTellsStatusAndShowsAbout()
        {
            Server server = StartServer();
            NotifyIcon icon = Field<NotifyIcon>(server, "WG_ServerIcon");
            ContextMenu menu = icon.ContextMenu;

            // The mouse-move handler sets the tray tooltip to the service state. The double click
            // restores the hidden window to normal size.
            Call(server, "WG_ServerIcon_MouseMove");
            Call(server, "WG_ServerIcon_DoubleClick");
            Assert.Equal("Server Status: On", icon.Text);
            Assert.True(server.Visible);
            Assert.Equal(FormWindowState.Normal, server.WindowState);

            menu.MenuItems[0].PerformClick();
            Aboutsofgrf about = Application.OpenForms.OfType<Aboutsofgrf>().Single();
            Assert.Contains("WG-Communication-Server Ver. 1.0", Field<Label>(about, "About_Label").Text);
            Click(about, "OK_Button");
            Assert.True(about.IsDisposed);
        }

        [Fact]
        public void Exit_AsksAndOnlyYesStopsTheService()
        {
            Server server = StartServer();
            ContextMenu menu = Field<NotifyIcon>(server, "WG_ServerIcon").ContextMenu;

            // No keeps everything running. Only Yes disposes the form and closes the port, which
            // makes the later connect fail.
            Answer("No");
            menu.MenuItems[1].PerformClick();
            Assert.False(server.IsDisposed);

            Answer("Yes");
            menu.MenuItems[1].PerformClick();
            Assert.True(server.IsDisposed);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", Port));
        }

        [Fact]
        public void StatusMessages_ShowLoginAndLogoutOfAnAgent()
        {
            File.WriteAllText("account.txt", "bob,pw,bobdir\n");
            Server server = StartServer();
            int shown = Lines(server).Length;

            using (TcpClient wrong = Connect("LOGIN bob nope"))
                Assert.Equal(0, wrong.GetStream().Read(new byte[1], 0, 1));
            TcpClient agent = Connect("LOGIN bob pw");
            WaitFor(() => Lines(server).Length > shown);
            agent.Close();
            WaitFor(() => Lines(server).Length > shown + 1);

            Assert.Equal(new[] { "Client Login", "Client Logout" }, Lines(server).Skip(shown));
            // Each login and logout is appended as date, time, user and event, with the month and
            // day not padded.
            Assert.Matches(new Regex(@"^\d{4}/\d{1,2}/\d{1,2},\d\d:\d\d:\d\d,bob,Login\n.*,bob,Logout\n$", RegexOptions.Singleline), File.ReadAllText("tmphis.txt"));
        }

        [Fact]
        public void ResponseMsg_IsEmptyWhenNothingHappened()
        {
            // Codes 0 and 10 give empty text, while a failure code such as CREATEDIRFAIL does not.
            Assert.Equal("", Response.ResponseMsg(0));
            Assert.Equal("", Response.ResponseMsg(10));
            Assert.NotEqual("", Response.ResponseMsg((int)NetState.CREATEDIRFAIL));
        }

        [Fact]
        public void ViewConnections_ListsControllersAndAgentsUntilTheyLeave()
        {
            File.WriteAllText("account.txt", "bob,pw,bobdir\n");
            Server server = StartServer();
            // Only the PAC 12 connection is expected in the port grid; PAC 0 is never listed.
            TcpClient agent = Connect("LOGIN bob pw"), pac = Connect("PAC 12"), pac0 = Connect("PAC 0");
            WaitFor(() => Lines(server).Contains("Client Login"));
            // Before its window exists the dialog's grids are left alone, as only the UI thread fills them.
            using (ClientListView unshown = new ClientListView())
            {
                Thread.Sleep(300);
                // The sleep gives the list thread time for a pass before the test checks that the
                // grid is still empty.
                Assert.Equal(0, Field<DataGridView>(unshown, "PACPortView").Rows.Count);
            }
            string[] ports = null, agents = null, portsLater = null;
            Thread worker = null;

            When<ClientListView>(view =>
            {
                DataGridView portView = Field<DataGridView>(view, "PACPortView"), agentView = Field<DataGridView>(view, "AgentGridView");
                // The grids are filled asynchronously, so the test waits for the agent row before
                // reading them.
                WaitFor(() => agentView.Rows.Count > 0);
                ports = portView.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                agents = agentView.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                agent.Close();
                pac.Close();
                // Dropping the closed clients can take several seconds, hence the long timeout.
                WaitFor(() => agentView.Rows.Count == 0, 12000);
                portsLater = portView.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                // Closed while a pass waits for this thread in Invoke: the worker must still end.
                GetClientList lists = Field<GetClientList>(view, "m_ClientList");
                worker = Field<Thread>(lists, "m_GetClientTh");
                lists.SetManualEvent();
                Thread.Sleep(300);
                view.Close();
            });
            Call(server, "PORTIDStripBtn_Click");

            Assert.Equal(new[] { "12" }, ports);
            Assert.Equal(new[] { "bob" }, agents);
            Assert.Empty(portsLater);
            // A bounded Join confirms that the worker ended after the dialog closed.
            Assert.True(worker.Join(3000));
            pac0.Close();
        }
    }
}
