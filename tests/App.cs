using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EVDANOR;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One window for all tests, started as Program starts it, on its own UI thread, with the
/// stand-in module (stubs/lora_module.py) on a pty linked as Port.
/// </summary>
public sealed class App : IDisposable
{
    public const string Port = "/dev/ttyUSB7";
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public static readonly string ConfigPath = AppDomain.CurrentDomain.BaseDirectory + "Config.json";
    public readonly FormMain Form;
    Process module;

    public App()
    {
        // Saved serial settings that LoadParam restores at start.
        File.WriteAllText(ConfigPath, "{\"system\":{\"COM\":\"" + Port + "\",\"baud\":\"9600\",\"parity\":\"EVEN\",\"databits\":\"8\",\"stopbits\":\"1\"}}");
        StartModule("");
        Thread ui = new Thread(() => typeof(FormMain).Assembly.EntryPoint.Invoke(null, null));
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Until(() => Application.OpenForms.OfType<FormMain>().Any(f => f.IsHandleCreated && f.Visible), 20000);
        Form = Application.OpenForms.OfType<FormMain>().First();
    }

    void StartModule(string args)
    {
        module = Process.Start(new ProcessStartInfo("python3", "stubs/lora_module.py " + Port + " " + args)
        {
            WorkingDirectory = Root,
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        Assert.StartsWith("ready", module.StandardOutput.ReadLine());
    }

    /// <summary>A fresh stand-in module started with these options, and the port open on it.</summary>
    public void Device(string args = "")
    {
        if (Field<System.IO.Ports.SerialPort>("serialPort1").IsOpen)
        {
            Click("buttonOpenSerialPort");
        }
        module.Kill();
        module.WaitForExit();
        StartModule(args);
        Ui(() => Get<ComboBox>("comboBoxCOM").SelectedItem = Port);
        Click("buttonOpenSerialPort");
        Assert.True(Field<System.IO.Ports.SerialPort>("serialPort1").IsOpen);
        Until(() => Field<int>("BaudWeight") > 0, 1000);
    }

    /// <summary>A fresh module in configuration mode, with its parameters read into the window.</summary>
    public string Read(string args = "")
    {
        Device(args);
        Assert.Contains("已经进入AT模式", Run("buttonEnterAT"));
        string log = Run("buttonGetParam");
        Assert.Contains("参数获取成功", log);
        return log;
    }

    public void Ui(Action action) => Form.Invoke(action);

    public T Ui<T>(Func<T> func) => (T)Form.Invoke(func);

    public T Get<T>(string name) where T : Control => (T)Form.Controls.Find(name, true).Single();

    public T Field<T>(string name) => (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);

    public void SetField(string name, object value) => typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);

    /// <summary>Raises a control's Click event as a mouse click would, through the form's wiring.</summary>
    public void Click(string name) => Ui(() => Raise(Get<Control>(name), "OnClick", EventArgs.Empty));

    public static void Raise(object target, string method, object args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null).Invoke(target, new[] { args });

    public string Log => Ui(() => Get<RichTextBox>("richTextBoxRev").Text.Replace("\r", ""));

    public void ClearLog() => Ui(() => Get<RichTextBox>("richTextBoxRev").Clear());

    /// <summary>Clicks a device button on an empty log and waits for its worker thread to end.</summary>
    public string Run(string button)
    {
        ClearLog();
        Click(button);
        Until(() => !Form.ThreadAlive, 20000);
        Thread.Sleep(300);
        return Log;
    }

    /// <summary>Clicks a control that opens a modal dialog, and returns that dialog once it shows.</summary>
    public Form Modal(string name)
    {
        Form.BeginInvoke(new Action(() => Raise(Get<Control>(name), "OnClick", EventArgs.Empty)));
        return Shown(f => true);
    }

    /// <summary>Waits for a dialog that fits, over the window, and returns it.</summary>
    public Form Shown(Func<Form, bool> fits)
    {
        Form dialog = null;
        Until(() => (dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Visible && fits(f)))) != null, 10000);
        return dialog;
    }

    public static void Until(Func<bool> condition, int ms, Func<string> what = null)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < ms, "timed out: " + what?.Invoke());
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        module.Kill();
        // Killed, the stand-in leaves its link behind, which would show in a later port list.
        File.Delete(Port);
        Ui(() => Form.Close());
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<App> { }
