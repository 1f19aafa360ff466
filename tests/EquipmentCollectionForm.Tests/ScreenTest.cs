using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EquipmentCollectionForm.Tests
{
    /// <summary>
    /// Starts the monitoring stand-in (stubs/monitor/monitor.py) once for all tests, on a free
    /// loopback port, with this folder's devices.json.
    /// </summary>
    public sealed class MonitorFixture : IDisposable
    {
        public readonly int Port;
        private readonly Process monitor;

        public MonitorFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "monitor", "monitor.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string script = Path.Combine(root, "stubs", "monitor", "monitor.py");
            string devices = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.json");
            monitor = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {Port} \"{devices}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in prints its address once it listens.
            monitor.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            monitor.Kill();
        }
    }

    [CollectionDefinition("screens")]
    public class Screens : ICollectionFixture<MonitorFixture>
    {
    }

    /// <summary>
    /// Each test runs on its own new database (the SQL Server stand-in's SQLite file), with the
    /// screens' settings pointing at the monitoring stand-in. The test thread is the screens' UI
    /// thread: it pumps their messages while their async work runs, and answers every message box
    /// with Answer, keeping its text in Messages.
    /// </summary>
    [Collection("screens")]
    public abstract class ScreenTest : IDisposable
    {
        protected static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        protected readonly string Url;
        protected readonly List<string> Messages = new List<string>();
        protected DialogResult Answer = DialogResult.Yes;
        private readonly List<Form> forms = new List<Form>();
        private readonly string database = Path.Combine(Path.GetTempPath(), "ecf-" + Guid.NewGuid().ToString("N"));
        private System.Windows.Forms.Timer boxCloser;

        protected ScreenTest(MonitorFixture monitor)
        {
            Url = "http://127.0.0.1:" + monitor.Port;
            File.WriteAllText(Path.Combine(Base, "Config", "SQLAPI.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"sServer\" value=\"127.0.0.1\" /><add key=\"sDataBase\" value=\"" + database + "\" />" +
                "<add key=\"sUser\" value=\"sa\" /><add key=\"sPassword\" value=\"test\" />" +
                "<add key=\"sUrl\" value=\"" + Url + "\" /><add key=\"basePropIds\" value=\"28,31\" />" +
                "</appSettings></configuration>");
            File.Delete(Path.Combine(Base, "Config", "LastCollectTime.json"));
        }

        /// <summary>Creates a screen on this thread, shown as the program shows it when show is true.</summary>
        protected T Open<T>(bool show = true) where T : Form, new()
        {
            if (boxCloser == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                boxCloser = new System.Windows.Forms.Timer { Interval = 100 };
                boxCloser.Tick += AnswerMessageBoxes;
                boxCloser.Start();
            }
            T form = new T();
            forms.Add(form);
            if (show)
                form.Show();
            return form;
        }

        /// <summary>Mono shows a message box as a MessageBoxForm that keeps its text in msgbox_text.</summary>
        private void AnswerMessageBoxes(object sender, EventArgs e)
        {
            foreach (Form box in new ArrayList(Application.OpenForms).Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm"))
            {
                Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                box.DialogResult = Answer;
            }
        }

        /// <summary>Pumps the screens' messages until done holds.</summary>
        protected static void Until(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("still waiting after " + seconds + " s");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        protected static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            Until(() => DateTime.Now > end);
        }

        protected static T Wait<T>(Task<T> task)
        {
            Until(() => task.IsCompleted);
            return task.Result;
        }

        /// <summary>Runs a handler of the screen, such as a timer's Tick, as its event would.</summary>
        protected static void Raise(Form form, string handler, EventArgs args = null)
        {
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, args ?? EventArgs.Empty });
        }

        protected static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        protected static Control Ctl(Form form, string name)
        {
            return form.Controls[name];
        }

        /// <summary>Reads the database through the program's own DBHelper.</summary>
        protected static DataRow[] Rows(string sql)
        {
            DBHelper db = new DBHelper();
            DataRow[] rows = db.RunProcReturn(sql, "t").Tables[0].Select();
            db.CnDispose();
            return rows;
        }

        protected static void Run(string sql)
        {
            DBHelper db = new DBHelper();
            db.RunProc(sql);
            db.CnDispose();
        }

        protected static DataRow[] Collected(string device, string parameter)
        {
            return Rows("select * from Sb_EquipMentCollectionTechParam_Temp where HSourceCode = '" + device + "' and HTechParamName = '" + parameter + "' order by HItemID");
        }

        protected static DateTime Minute
        {
            get { DateTime now = DateTime.Now; return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0); }
        }

        protected static string Text(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public void Dispose()
        {
            foreach (Form form in forms)
                form.Dispose();
            boxCloser?.Dispose();
            File.Delete(database + ".db");
        }
    }
}
