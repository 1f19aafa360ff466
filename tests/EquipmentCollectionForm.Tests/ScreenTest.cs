using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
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
            Port = FreePort();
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

        /// <summary>A loopback port that nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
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
    /// with Answer, keeping its text in Messages. An exception that reaches the message loop, as one
    /// thrown in an async void handler does, fails the test: Windows shows it as the program's crash,
    /// where Mono would drop it.
    /// </summary>
    [Collection("screens")]
    public abstract class ScreenTest : IDisposable
    {
        protected static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        protected readonly string Url;
        protected readonly List<string> Messages = new List<string>();
        protected DialogResult Answer = DialogResult.Yes;
        private readonly List<Form> forms = new List<Form>();
        private readonly List<Exception> unhandled = new List<Exception>();
        private HttpListener proxy;
        private readonly string database = Path.Combine(Path.GetTempPath(), "ecf-" + Guid.NewGuid().ToString("N"));
        private System.Windows.Forms.Timer boxCloser;

        protected ScreenTest(MonitorFixture monitor)
        {
            Url = "http://127.0.0.1:" + monitor.Port;
            Configure(Url);
            File.Delete(Path.Combine(Base, "Config", "LastCollectTime.json"));
        }

        /// <summary>Writes the screens' settings, with the service at serviceUrl.</summary>
        protected void Configure(string serviceUrl)
        {
            File.WriteAllText(Path.Combine(Base, "Config", "SQLAPI.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"sServer\" value=\"127.0.0.1\" /><add key=\"sDataBase\" value=\"" + database + "\" />" +
                "<add key=\"sUser\" value=\"sa\" /><add key=\"sPassword\" value=\"test\" />" +
                "<add key=\"sUrl\" value=\"" + serviceUrl + "\" /><add key=\"basePropIds\" value=\"28,31\" />" +
                "<add key=\"sApiUser\" value=\"admin\" /><add key=\"sApiPassword\" value=\"test\" />" +
                "</appSettings></configuration>");
        }

        /// <summary>
        /// Puts a proxy between the screens and the monitoring stand-in that answers HTTP 500 to
        /// the calls named (findAccessToken, findDeviceList ...) and passes on every other call.
        /// </summary>
        protected void Failing(params string[] calls)
        {
            string proxyUrl = "http://127.0.0.1:" + MonitorFixture.FreePort();
            proxy = new HttpListener();
            proxy.Prefixes.Add(proxyUrl + "/");
            proxy.Start();
            HttpListener listener = proxy;
            new Thread(() =>
            {
                HttpClient client = new HttpClient();
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    string call = context.Request.Url.AbsolutePath;
                    if (!calls.Any(call.EndsWith))
                    {
                        MemoryStream read = new MemoryStream();
                        context.Request.InputStream.CopyTo(read);
                        ByteArrayContent body = new ByteArrayContent(read.ToArray());
                        body.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType);
                        byte[] answer = client.PostAsync(Url + call, body).Result.Content.ReadAsByteArrayAsync().Result;
                        context.Response.ContentType = "application/json; charset=utf-8";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                    }
                    else
                        context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            Configure(proxyUrl);
        }

        /// <summary>Creates a screen on this thread, shown as the program shows it when show is true.</summary>
        protected T Open<T>(bool show = true) where T : Form, new()
        {
            if (boxCloser == null)
            {
                // Controls would put a context of their own in its place.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new CatchingContext(unhandled));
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

        /// <summary>The screens' UI context, keeping what each callback posted to it throws.</summary>
        private sealed class CatchingContext : SynchronizationContext
        {
            private readonly WindowsFormsSynchronizationContext screens = new WindowsFormsSynchronizationContext();
            private readonly List<Exception> caught;

            public CatchingContext(List<Exception> caught)
            {
                this.caught = caught;
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                screens.Send(d, state);
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                screens.Post(s =>
                {
                    try { d(s); } catch (Exception e) { caught.Add(e); }
                }, state);
            }
        }

        /// <summary>Pumps the screens' messages until done holds.</summary>
        protected void Until(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (unhandled.Count == 0 && !done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("still waiting after " + seconds + " s");
                Application.DoEvents();
                Thread.Sleep(20);
            }
            if (unhandled.Count > 0)
                throw new InvalidOperationException("unhandled in the screen", unhandled[0]);
        }

        protected void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            Until(() => DateTime.Now > end);
        }

        protected T Wait<T>(Task<T> task)
        {
            Until(() => task.IsCompleted);
            return task.Result;
        }

        /// <summary>Runs a handler of the screen, such as a timer's Tick, as its event would.</summary>
        protected static void Raise(Form form, string handler, EventArgs args = null)
        {
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, args ?? EventArgs.Empty });
        }

        /// <summary>Calls a private method of the screen.</summary>
        protected static T Call<T>(object target, string method, params object[] args)
        {
            return (T)target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>Raises a handler of the screen and waits until it has shown boxes message boxes.</summary>
        protected void RaiseUntilMessage(Form form, string handler, int boxes = 1)
        {
            int shown = Messages.Count;
            Raise(form, handler);
            Until(() => Messages.Count >= shown + boxes);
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
            proxy?.Close();
            File.Delete(database + ".db");
        }
    }
}
