/*
 * Checks both sides of the history store. HistoryDataMov moves the live log tmphis.txt into
 * year/month files under History, and History_Form searches those files together with the live
 * log. Search uses the dialog as a user would and treats the Search button's return as the end of
 * the search. WriteHistory lays out a monthly file whose first line is its own name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WG_Communication_Server.Tests
{
    public class HistoryTests : Harness
    {
        [Theory]
        [InlineData("1", "History/2026/11/History-2026-11-5.txt")]
        [InlineData("0", "History/2026/11/History-2026-11.txt")]
        public void Archive_MovesTheLiveLogAtStartAndEveryHour(string byDay, string file)
        {
            // The first config line chooses the layout: 1 gives one file per day and 0 one file
            // per month.
            File.WriteAllText("config", byDay + "\n1\n");
            // A blank or undated line in the live log is skipped; the dated lines are still moved.
            File.WriteAllText("tmphis.txt", "2026/11/5,10:00:00,bob,Login\n\nno date,bob\n");

            Server server = new Server();
            // The mover deletes its copy of the live log once it has closed the history file.
            WaitFor(() => !File.Exists("History/tmphis.txt"));
            Assert.Equal(Path.GetFileName(file) + "\n2026/11/5,10:00:00,bob,Login\n", File.ReadAllText(file));
            // After the move the live log is emptied, not deleted.
            Assert.Equal(0, new FileInfo("tmphis.txt").Length);

            File.AppendAllText("tmphis.txt", "2026/11/5,11:00:00,bob,Logout\n");
            HistoryDataMov mover = Field<HistoryDataMov>(server, "HisdataMove");
            // Right after a move the hourly check declines. Backdating the last move by 61 minutes
            // makes it move the appended line.
            Assert.False(mover.checkHisFile());
            // LastMoveTime is private and holds clock ticks as a TimeSpan, so it is set through
            // reflection.
            typeof(HistoryDataMov).GetField("LastMoveTime", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(mover, new TimeSpan(DateTime.Now.AddMinutes(-61).Ticks));
            Assert.True(mover.checkHisFile());
            WaitFor(() => !File.Exists("History/tmphis.txt"));
            Assert.EndsWith("bob,Logout\n", File.ReadAllText(file));
        }

        private static string[] Search(string user, DateTime from = default(DateTime), DateTime to = default(DateTime))
        {
            History_Form form = new History_Form();
            form.Show();
            Field<TextBox>(form, "User_NameTxt").Text = user;
            if (from != default(DateTime))
            {
                Field<RadioButton>(form, "Radio_DateRange").Checked = true;
                Field<DateTimePicker>(form, "From_Date").Value = from;
                Field<DateTimePicker>(form, "To_Date").Value = to;
            }
            Click(form, "Search_Btn");
            WaitFor(() => Field<Button>(form, "Search_Btn").Enabled);
            // Results are sorted because lines from several files and from the live log can arrive
            // in any order.
            string[] found = Field<ListBox>(form, "Result_List").Items.Cast<string>().OrderBy(line => line).ToArray();
            form.Close();
            return found;
        }

        private static void WriteHistory(string year, string month, params string[] lines)
        {
            Directory.CreateDirectory(Path.Combine("History", year, month));
            string name = "History-" + year + "-" + month + ".txt";
            File.WriteAllLines(Path.Combine("History", year, month, name), new[] { name }.Concat(lines));
        }

        [Fact]
        public void Search_FindsOneUsersLinesForAllDatesOrInsideTheRange()
        {
            // This line is in the live log only, yet both searches must still find it.
            File.WriteAllText("tmphis.txt", "2026/12/14,12:00:00,bob,Logout\n");
            WriteHistory("2025", "12", "2025/12/3,09:00:00,bob,Login");
            WriteHistory("2026", "11", "2026/11/5,10:00:00,bob,Login", "2026/11/5,10:00:00,alice,Login");
            WriteHistory("2026", "12", "2026/12/1,10:00:00,bob,Login", "2026/12/14,10:00:00,alice,Login", "2026/12/15,10:00:00,bob,Login");

            Assert.Equal(new[] { "2025/12/3,09:00:00,bob,Login", "2026/11/5,10:00:00,bob,Login", "2026/12/1,10:00:00,bob,Login",
                "2026/12/14,12:00:00,bob,Logout", "2026/12/15,10:00:00,bob,Login" }, Search("bob"));
            // The range includes both end days. Day 15 falls outside it, and other users' lines
            // are never returned.
            Assert.Equal(new[] { "2026/12/1,10:00:00,bob,Login", "2026/12/14,12:00:00,bob,Logout" },
                Search("bob", new DateTime(2026, 12, 1), new DateTime(2026, 12, 14)));
        }

        [Fact]
        public void Search_WithoutHistoryFolderShowsTheError()
        {
            // With no History folder the only line shown is the search's Error_Msg, which the
            // form's timer adds.
            Assert.Equal(new[] { " directory \"Histort\" not exist" }, Search("bob"));
        }
    }
}
