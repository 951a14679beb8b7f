using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The program keeps its state in statics (the main form, the settings, the switches), so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dBadgeFirmwareUpgrade.Tests
{
    internal static class Wait
    {
        public static void Until(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("Waited in vain for " + what);
                }
                Thread.Sleep(50);
            }
        }

        public static T For<T>(Func<T> find, string what, int seconds = 30) where T : class
        {
            T found = null;
            Until(() => (found = find()) != null, what, seconds);
            return found;
        }
    }

    internal static class Reflect
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object owner, string name)
        {
            Type type = owner as Type ?? owner.GetType();
            object target = owner is Type ? null : owner;
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any);
                if (field != null)
                {
                    return (T)field.GetValue(target);
                }
                PropertyInfo property = type.GetProperty(name, Any);
                if (property != null)
                {
                    return (T)property.GetValue(target);
                }
            }
            throw new MissingMemberException(name);
        }

        /// <summary>
        /// Sets an instance field, or a static field when the owner is a Type.
        /// </summary>
        public static void Set(object owner, string name, object value)
        {
            Type type = owner as Type ?? owner.GetType();
            type.GetField(name, Any).SetValue(owner is Type ? null : owner, value);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, Any).Invoke(owner, args);
        }
    }

    /// <summary>
    /// A settings folder of its own for one test, picked with the /env switch.
    /// </summary>
    internal sealed class SettingsFolder : IDisposable
    {
        public readonly string Env = "test-" + Guid.NewGuid().ToString("N");

        public string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dBadgeFirmwareUpgrade", "dBadgeFirmwareUpgrade", Env); }
        }

        public string File
        {
            get { return Path.Combine(Folder, "dBadgeFirmwareUpgrade.xml"); }
        }

        public string Switch
        {
            get { return "/env:" + Env; }
        }

        /// <summary>
        /// Writes a settings file of the given version and entries, each "section/entry=value".
        /// </summary>
        public void Write(string version, params string[] entries)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<settings/>");
            if (version != null)
            {
                entries = new[] { "thisFile/version=" + version }.Concat(entries).ToArray();
            }
            foreach (string entry in entries)
            {
                string[] parts = entry.Split(new[] { '/', '=' }, 3);
                XmlElement section = document.CreateElement("section");
                section.SetAttribute("name", parts[0]);
                XmlElement element = document.CreateElement("entry");
                element.SetAttribute("name", parts[1]);
                element.InnerText = parts[2];
                section.AppendChild(element);
                document.DocumentElement.AppendChild(section);
            }
            Directory.CreateDirectory(Folder);
            document.Save(File);
        }

        public string Read(string section, string entry)
        {
            XmlDocument document = new XmlDocument();
            document.Load(File);
            XmlNode node = document.SelectSingleNode("/*/section[@name='" + section + "']/entry[@name='" + entry + "']");
            return node == null ? null : node.InnerText;
        }

        public void Dispose()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }

    /// <summary>
    /// A pseudo-terminal pair made by socat: the program opens Port; at the other end is the badge
    /// stand-in, or nothing.
    /// </summary>
    internal sealed class Line : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "badge-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;

        /// <summary>
        /// With badge options the badge stand-in answers at the other end and writes the code it
        /// receives into Folder; without, nothing answers.
        /// </summary>
        public Line(params string[] badgeOptions)
        {
            Directory.CreateDirectory(Folder);
            string badge = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Badge.exe");
            string otherEnd = badgeOptions == null
                ? "pty,raw,echo=0"
                : "EXEC:\"mono " + badge + " --out " + Folder + " " + string.Join(" ", badgeOptions) + "\"";
            // The badge's lines go to badge.log.
            socat = Process.Start(new ProcessStartInfo("sh", "-c 'exec socat pty,raw,echo=0,link=" + Port + " " + otherEnd + " 2>" + Folder + "/badge.log'") { UseShellExecute = false });
            Wait.Until(() => File.Exists(Port), "the pseudo-terminal");
        }

        public static Line Silent()
        {
            return new Line(null);
        }

        public string Port
        {
            get { return Path.Combine(Folder, "COM1"); }
        }

        public string Settings
        {
            get { return "communications/settings=" + Port + ",N"; }
        }

        public void Dispose()
        {
            if (!socat.HasExited)
            {
                socat.Kill();
                socat.WaitForExit();
            }
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The one thread on which the tests run the program's windows, one job after another. Windows
    /// Forms hands background work back to the thread that first made a control, so it must
    /// always be this one.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();

        /// <summary>
        /// A window of this thread that lives as long as the tests.
        /// </summary>
        private static Control keeper;

        static UiThread()
        {
            Thread thread = new Thread(() =>
            {
                keeper = new Control();
                keeper.CreateControl();
                foreach (Action job in jobs.GetConsumingEnumerable())
                {
                    job();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Ends the message loop of a disposed main form. Mono posts the loop's quit message to
        /// the main form's window and drops it when that window is gone before the message is
        /// read, so the loop can outlive its form. The check runs on this thread after that quit
        /// message, so a loop that it ended gets no second quit.
        /// </summary>
        public static void Quit(Task loop)
        {
            keeper.BeginInvoke((Action)(() =>
            {
                if (!loop.IsCompleted)
                {
                    MethodInfo post = typeof(Application).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Single(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
                    post.Invoke(null, new object[] { keeper.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, 0x12), IntPtr.Zero, IntPtr.Zero });
                }
            }));
        }

        public static Task<T> Run<T>(Func<T> function)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            jobs.Add(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task;
        }
    }

    /// <summary>
    /// The program started as its users start it: Program.Main on the UI thread.
    /// </summary>
    internal sealed class RunningProgram : IDisposable
    {
        private readonly Task<object> main;

        public RunningProgram(params string[] args)
        {
            // Each start makes a new main form, as a new process would.
            Reflect.Set(typeof(MainForm), "instance", null);
            main = UiThread.Run(() =>
            {
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
                try
                {
                    return typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { args });
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = uiCulture;
                }
            });
        }

        /// <summary>
        /// The main form, once it has been shown.
        /// </summary>
        public MainForm Form
        {
            get
            {
                return Wait.For(() =>
                {
                    MainForm form = Reflect.Get<MainForm>(typeof(MainForm), "instance");
                    return form != null && Reflect.Get<EventHandler>(form, "idleEventHandler") != null ? form : null;
                }, "the main window");
            }
        }

        public bool Ended
        {
            get { return main.IsCompleted; }
        }

        public T Ui<T>(Func<T> function)
        {
            MainForm form = Form;
            return (T)form.Invoke(function);
        }

        /// <summary>
        /// Runs an action from the UI thread's own message loop, as a user's click runs, without
        /// waiting for it. An action run through Invoke would carry the test thread's culture and
        /// synchronisation context with it.
        /// </summary>
        public void OnMessageLoop(Action action)
        {
            Ui(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 1 };
                timer.Tick += (sender, e) =>
                {
                    timer.Dispose();
                    action();
                };
                timer.Start();
                return timer;
            });
        }

        public T FromMessageLoop<T>(Func<T> function)
        {
            T result = default(T);
            bool done = false;
            OnMessageLoop(() =>
            {
                result = function();
                done = true;
            });
            Wait.Until(() => done, "the message loop");
            return result;
        }

        public T Field<T>(string name)
        {
            return Ui(() => Reflect.Get<T>(Form, name));
        }

        /// <summary>
        /// Clicks without waiting, since a click may open a modal dialog.
        /// </summary>
        public void Click(Func<MainForm, ToolStripItem> item)
        {
            MainForm form = Form;
            OnMessageLoop(() => item(form).PerformClick());
        }

        public void Click(string control)
        {
            MainForm form = Form;
            OnMessageLoop(() => Reflect.Get<Button>(form, control).PerformClick());
        }

        /// <summary>
        /// Clicks a ribbon item: its page, group and caption.
        /// </summary>
        public void ClickMenu(string page, string group, string item)
        {
            Click(form =>
            {
                MenuStrip ribbon = form.Controls.OfType<MenuStrip>().Single();
                ToolStripMenuItem pageMenu = ribbon.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == page);
                ToolStripMenuItem groupMenu = pageMenu.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == group);
                return groupMenu.DropDownItems.OfType<ToolStripItem>().Single(m => m.Text == item);
            });
        }

        public string[] History
        {
            get { return Ui(() => Reflect.Get<Control>(Form, "statusHistory").Text).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public string[] WaitForHistory(string lastLine)
        {
            string[] history = null;
            Wait.Until(() => (history = History).LastOrDefault() == lastLine, "the history to end in " + lastLine, 60);
            return history;
        }

        public static T WaitForForm<T>() where T : Form
        {
            return Wait.For(() => OpenForms().OfType<T>().FirstOrDefault(Loaded), typeof(T).Name);
        }

        /// <summary>
        /// Mono makes a form visible before its Load runs, and may run an Invoke in between.
        /// </summary>
        public static bool Loaded(Form form)
        {
            return form.Visible && Reflect.Get<bool>(form, "IsLoaded");
        }

        /// <summary>
        /// Waits for a message box, answers it and returns its text.
        /// </summary>
        public static string Answer(DialogResult answer)
        {
            return Answer(Wait.For(MessageBox, "a message box"), answer);
        }

        /// <summary>
        /// Runs an action on the UI thread, answering OK to each message box it shows, and returns
        /// their texts.
        /// </summary>
        public static string[] AnsweringMessages(Action action)
        {
            Task<bool> task = UiThread.Run(() =>
            {
                action();
                return true;
            });
            List<string> texts = new List<string>();
            while (!task.Wait(50))
            {
                Form box = MessageBox();
                if (box != null)
                {
                    texts.Add(Answer(box, DialogResult.OK));
                }
            }
            return texts.ToArray();
        }

        private static Form MessageBox()
        {
            return OpenForms().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && Loaded(f));
        }

        private static string Answer(Form box, DialogResult answer)
        {
            string text = Reflect.Get<string>(box, "msgbox_text");
            box.Invoke((Action)(() => Reflect.Call(box, (answer == DialogResult.OK ? "Ok" : answer.ToString()) + "Click", null, EventArgs.Empty)));
            Wait.Until(() => !OpenForms().Contains(box), "the message box to close");
            return text;
        }

        public static Form[] OpenForms()
        {
            try
            {
                return Application.OpenForms.Cast<Form>().ToArray();
            }
            catch (InvalidOperationException)
            {
                return new Form[0];
            }
        }

        /// <summary>
        /// Closes the main window and whatever a failed test left open, until the program ends.
        /// </summary>
        public void Dispose()
        {
            MainForm form = Reflect.Get<MainForm>(typeof(MainForm), "instance");
            bool quit = false;
            for (int i = 0; i < 300 && !Ended; i++)
            {
                foreach (Form open in OpenForms().Where(f => f.Visible && f.IsHandleCreated))
                {
                    open.BeginInvoke((Action)open.Close);
                }
                if (!quit && form != null && form.IsDisposed)
                {
                    UiThread.Quit(main);
                    quit = true;
                }
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// A firmware image made for a test: the model and version line, the boot code address and
    /// size, the boot code and 49152 bytes of base code whose checksum areas sum to 0.
    /// </summary>
    internal sealed class FirmwareImage
    {
        public const int BootStart = 0x1A00;
        public readonly byte[] Boot = new byte[1024];
        public readonly byte[] Base = new byte[49152];
        public readonly string Path;

        public FirmwareImage(string folder, string firstLine = "0350,V 3.12", int checksumError = 0, int cutOff = 0)
        {
            Random random = new Random(7);
            random.NextBytes(Boot);
            random.NextBytes(Base);
            int sum = Sum(0, 2) + Sum(4, 126) + Sum(512, 49152) - Sum(0, 2);
            int word = (0x10000 - sum % 0x10000 + checksumError) & 0xFFFF;
            Base[0] = (byte)word;
            Base[1] = (byte)(word >> 8);

            Path = System.IO.Path.Combine(folder, "image.bin");
            using (FileStream file = File.Create(Path))
            {
                byte[] header = System.Text.Encoding.ASCII.GetBytes(firstLine + "\r\n" + BootStart + "," + Boot.Length + "\r\n");
                file.Write(header, 0, header.Length);
                file.Write(Boot, 0, Boot.Length);
                file.Write(Base, 0, Base.Length - cutOff);
            }
        }

        private int Sum(int start, int end)
        {
            int sum = 0;
            for (int i = start; i < end; i += 2)
            {
                sum += Base[i] | Base[i + 1] << 8;
            }
            return sum;
        }
    }
}
