using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WG_Communication_Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WG_Communication_Server.Tests
{
    /// <summary>
    /// Each test works in a new folder, as the program works in its working directory, and talks
    /// to the service stand-in on a port of this machine.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        protected const int Port = 4599;
        private readonly List<Server> started = new List<Server>();

        protected Harness()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wgcs-" + Guid.NewGuid().ToString("N"))).FullName;
            Server.portNum = Port;
            Server.logtype = true;
            Server.m_FileTransmit = true;
        }

        public void Dispose()
        {
            // A started Server polls the service until the process ends; only one may poll at a time.
            foreach (Server server in started)
                Field<System.Windows.Forms.Timer>(server, "GetServerMsgTmr").Stop();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Server.ServerStop();
            Thread.Sleep(200);
            while (Server.GetServerStatus() != 0) { }
        }

        /// <summary>A started Server, as Program.Main runs it: shown, so its Load starts the service.</summary>
        protected Server StartServer()
        {
            Server server = new Server();
            started.Add(server);
            server.Show();
            WaitFor(() => Lines(server).Contains("Server Start"));
            return server;
        }

        protected static string[] Lines(Server server)
        {
            return Field<ListBox>(server, "History_List").Items.Cast<string>().ToArray();
        }

        /// <summary>Connects to the service and sends one line; the connection stays open until disposed.</summary>
        protected static TcpClient Connect(string line)
        {
            TcpClient client = new TcpClient("127.0.0.1", Port);
            byte[] data = System.Text.Encoding.ASCII.GetBytes(line + "\n");
            client.GetStream().Write(data, 0, data.Length);
            return client;
        }

        /// <summary>Pumps the window messages until the condition holds, or fails after five seconds.</summary>
        protected static void WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>Runs act on the next shown form that fits, from inside the loop that shows it.</summary>
        protected static void When<T>(Action<T> act, Func<T, bool> fits = null) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (fits == null || fits(f)));
                if (form == null) return;
                timer.Stop();
                act(form);
            };
            timer.Start();
        }

        /// <summary>Answers the next message box that has a button of that text with it, and keeps its text.</summary>
        protected static void Answer(string button, Action<string> seen = null)
        {
            Func<Button, bool> named = b => b != null && b.Text.Replace("&", "") == button;
            When<Form>(box =>
            {
                if (seen != null) seen(Field<string>(box, "msgbox_text"));
                Field<Button[]>(box, "buttons").First(named).PerformClick();
            }, f => f.GetType().Name == "MessageBoxForm" && Field<Button[]>(f, "buttons").Any(named));
        }

        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>Calls an event handler of the form; the handlers read neither argument.</summary>
        protected static void Call(object owner, string name)
        {
            owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { null, null });
        }

        protected static void Click(Form form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }
    }
}
