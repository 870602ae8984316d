/*
 * Drives the account dialog that ManageAccount_Click opens. Each dialog's handler is set before
 * the call that shows it. The results are checked in account.txt, config, the user folders and
 * Server's static account list. Message-box answers are queued with Answer, and its callback
 * captures the shown text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WG_Communication_Server.Tests
{
    public class AccountTests : Harness
    {
        private static void AddUser(Add_UserForm form, string name)
        {
            // The name prompt is handled before Add_UserButton is clicked, because that click is
            // what opens it.
            When<Add_user>(dialog =>
            {
                Field<TextBox>(dialog, "User_NameTxt").Text = name;
                Click(dialog, "OK_Button");
            });
            Click(form, "Add_UserButton");
        }

        private static void Apply(Add_UserForm form, string user)
        {
            // Yes is queued for the confirmation that Set_UserButton asks for.
            Field<ListBox>(form, "User_List").SelectedItem = user;
            Answer("Yes");
            Click(form, "Set_UserButton");
        }

        [Fact]
        public void ManageAccount_SavesOnOkAndCancelReloadsTheFile()
        {
            Server server = StartServer();
            string bobdir = Path.GetFullPath("bobdir"), warning = null;
            When<Add_UserForm>(form =>
            {
                AddUser(form, "bob");
                AddUser(form, "alice");
                Answer("OK", text => warning = text);
                // "BOB" is refused as a duplicate of "bob", so names are compared without regard
                // to case.
                AddUser(form, "BOB");
                Field<ListBox>(form, "User_List").SelectedIndex = 0;
                Field<TextBox>(form, "Usr_Pswd").Text = "pw";
                // The root folder comes from the label text. It exists on disk once the dialog has
                // saved.
                Field<Label>(form, "Root_dir_label").Text = bobdir;
                Apply(form, "bob");
                // Monthly logging is saved as 0 on the first config line. The second line stays 1
                // because file transmission was left on.
                Field<RadioButton>(form, "Radio_HisLogByMon").Checked = true;
                Click(form, "OK_Button");
            });
            Call(server, "ManageAccount_Click");

            Assert.Equal("The Account already existed.", warning);
            Assert.True(Directory.Exists(bobdir));
            // alice was never applied, so she is saved with an empty password and a default root
            // folder built from her name.
            Assert.Equal(new[] { "bob,pw," + bobdir, @"alice,,D:\FENRIREL-Communication-Server\alice" }, File.ReadAllLines("account.txt"));
            Assert.Equal("0\n1\n", File.ReadAllText("config"));
            // The new password works at once: the running server accepts a login with it.
            using (Connect("LOGIN bob pw"))
                WaitFor(() => Lines(server).Contains("Client Login"));

            // A new Server reloads account.txt. Removing alice and then closing without OK leaves
            // both names in the static list.
            Server restarted = new Server();
            When<Add_UserForm>(form =>
            {
                Field<ListBox>(form, "User_List").SelectedIndex = 1;
                Click(form, "Remove_Btn");
                form.Close();
            });
            Call(restarted, "ManageAccount_Click");

            Assert.Equal(new[] { "bob", "alice" }, Server.User_AccountList.Select(a => a.user_name));
        }

        [Fact]
        public void ApplyAndRemove_KeepTheListAndTheAccountsInStep()
        {
            string alice = "alice,pa," + Path.GetFullPath("alicedir"), warning = null;
            File.WriteAllText("account.txt", "bob,pw," + Path.GetFullPath("bobdir") + "\n" + alice + "\n");
            string[] listed = null, kept = null;
            bool enabledWithoutUser = true;
            When<Add_UserForm>(form =>
            {
                ListBox list = Field<ListBox>(form, "User_List");
                list.SelectedItem = "bob";
                // Renaming bob to "Alice" clashes with alice regardless of case, so it is refused
                // with the warning.
                Field<TextBox>(form, "Usr_NameTxt").Text = "Alice";
                Answer("OK", text => warning = text);
                Apply(form, "bob");
                Field<TextBox>(form, "Usr_NameTxt").Text = "carol";
                Apply(form, "bob");
                // The accepted rename shows at once, in bob's old position.
                listed = list.Items.Cast<string>().ToArray();
                Click(form, "Remove_Btn");
                Apply(form, "alice");
                // After carol is removed and alice applied, only alice's line is left, unchanged.
                kept = Server.User_AccountList.Select(a => a.user_name + "," + a.password + "," + a.root_dir).ToArray();
                Click(form, "Remove_Btn");
                // With no user left, both the key button and the root-folder button must be
                // disabled.
                enabledWithoutUser = Field<Button>(form, "GenerateUsrKey_Btn").Enabled || Field<Button>(form, "Root_DirBtn").Enabled;
                form.Close();
            });
            Call(new Server(), "ManageAccount_Click");

            Assert.Equal("The Account already existed.", warning);
            Assert.Equal(new[] { "carol", "alice" }, listed);
            Assert.Equal(new[] { alice }, kept);
            Assert.False(enabledWithoutUser);
        }

        [Fact]
        public void GenerateUserKey_AfterApplyPutsTheKeyInTheRootFolder()
        {
            File.WriteAllText("account.txt", "bob,pw," + Path.GetFullPath("bobdir") + "\n");
            Server server = StartServer();
            When<Add_UserForm>(form =>
            {
                Apply(form, "bob");
                Answer("Yes");
                // The explorer launch after the copy fails under Mono.
                try { Click(form, "GenerateUsrKey_Btn"); } catch (Win32Exception) { }
                form.Close();
            });
            Call(server, "ManageAccount_Click");

            // The key is a 32-byte file named after the user in the root folder, and no copy is
            // left in the working folder.
            Assert.Equal(32, new FileInfo(Path.Combine("bobdir", "bob-key.bin")).Length);
            Assert.False(File.Exists("bob-key.bin"));
        }

        [Fact]
        public void PortAndFileTransmit_OkTakesOnlyFourDigitPorts()
        {
            Server server = StartServer();
            List<string> seen = new List<string>();
            bool openAfterRefusals = false;
            When<Add_UserForm>(form =>
            {
                TextBox port = Field<TextBox>(form, "Port_NumText");
                // 999 is out of range and abc is not a number, so each is refused with its own
                // message and the dialog stays open. 5000 is accepted.
                foreach (string text in new[] { "999", "abc", "5000" })
                {
                    port.Text = text;
                    Answer("OK", seen.Add);
                    Click(form, "OK_Button");
                    openAfterRefusals |= text == "abc" && form.Visible;
                }
            });
            Call(server, "ManageAccount_Click");
            // The accepted port is stored in the static portNum at once, with a notice that it
            // takes effect after a restart.
            Assert.Equal(5000, Server.portNum);
            When<Add_UserForm>(form =>
            {
                Answer("OK", seen.Add);
                // Turning file transmission off saves 0 on the second config line. The first line
                // stays 1 because the logging choice was not changed.
                Field<CheckBox>(form, "EnableFTPCheck").Checked = false;
                Click(form, "OK_Button");
            });
            Call(server, "ManageAccount_Click");

            Assert.True(openAfterRefusals);
            Assert.Equal(new[] { "Port nummber value must set form 1000 to 9999.", "Please enter correct port number !",
                "Port nummber will apply to server when you restart server", "Please restart the server to enable setting" }, seen);
            Assert.False(Server.m_FileTransmit);
            Assert.Equal("1\n0\n", File.ReadAllText("config"));
        }
    }
}
