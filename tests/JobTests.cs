/*
 * Drives each job of the main window the way a user would, through the shared App fixture that
 * runs the real window on its own UI thread against the Python module script on a pty. Most tests
 * first restart the module with app.Device or app.Read. They then raise button clicks by
 * reflection and check the receive log, control values or private fields. One window and one
 * module process serve every test, and xunit runs them one at a time in no fixed order. Tests that
 * change shared settings such as hex mode, timestamps, the selected tab or Config.json set them
 * back before they end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EVDANOR;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>One test for each job the window offers, driven as a user would.</summary>
[Collection("App")]
public class JobTests
{
    /// <summary>
    /// The one fixture instance xunit injects for the "App" collection; RuleTests shares the same
    /// window and module process.
    /// </summary>
    readonly App app;

    /// <summary>
    /// xunit passes the collection fixture in here, so the window is started once for all tests
    /// rather than once per test.
    /// </summary>
    public JobTests(App app)
    {
        this.app = app;
    }

    [Fact]
    public void StartShowsTitleHelpPortsDefaultsAndSavedSerialSettings()
    {
        // The stand-in was up before the window, so the port list holds it; the rest of the
        // serial settings come from Config.json.
        Assert.Equal("LoRa配置工具V2.0.0", app.Ui(() => app.Form.Text));
        // The port list holds strings, so Cast<string> works, and the module's pty link is among
        // them because the module was running before the window built the list.
        Assert.Contains(App.Port, app.Ui(() => app.Get<ComboBox>("comboBoxCOM").Items.Cast<string>().ToArray()));
        // Parity and data bits equal the values App wrote to Config.json before start, so they
        // were restored from the file rather than left at defaults.
        Assert.Equal("EVEN", app.Ui(() => app.Get<ComboBox>("comboBoxParity").Text));
        Assert.Equal("8", app.Ui(() => app.Get<ComboBox>("comboBoxDataBits").Text));
        // At start the LoRa section is expanded and the device-info section collapsed;
        // SectionHeadersAndWorkModesShowTheirPanels collapses the latter again after opening it.
        Assert.True(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelLoRa").Visible));
        Assert.False(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelDevice").Visible));
        // SectionHeadersAndWorkModesShowTheirPanels sets this combo back to index 0 at its end, so
        // this holds whatever order the tests run in.
        Assert.Equal(0, app.Ui(() => app.Get<ComboBox>("comboBoxWorkMode1").SelectedIndex));
    }

    [Fact]
    public void OpenPortSavesSystemSettingsAndNoPortAsksForOne()
    {
        // Opening the port is what writes the chosen port name into Config.json under system.COM,
        // so the file is read straight after.
        app.Device();
        Assert.Equal(App.Port, (string)JObject.Parse(File.ReadAllText(App.ConfigPath))["system"]["COM"]);
        // A second click on the same button closes the port and the caption goes back to the
        // open-port text.
        app.Click("buttonOpenSerialPort");
        Assert.Equal("打开串口", app.Ui(() => app.Get<Button>("buttonOpenSerialPort").Text));
        // With no port selected, the click shows a message box instead; Modal raises the click
        // through BeginInvoke so this thread can wait for the box while it blocks the UI thread.
        app.Ui(() => app.Get<ComboBox>("comboBoxCOM").SelectedIndex = -1);
        Form box = app.Modal("buttonOpenSerialPort");
        Assert.Equal("提示", app.Ui(() => box.Text));
        app.Ui(() => box.Close());
        // Dismissing the box leaves the port closed.
        Assert.False(app.Field<System.IO.Ports.SerialPort>("serialPort1").IsOpen);
    }

    [Fact]
    public void EnterConfigMode()
    {
        // Device leaves the port open and waits until BaudWeight is set, so the AT entry below
        // starts on a ready port.
        app.Device();
        Assert.Contains("已经进入AT模式", app.Run("buttonEnterAT"));
        // The private mode flag changes as well as the log text.
        Assert.True(app.Field<bool>("IsATMode"));
    }

    [Fact]
    public void ReadParametersFillsTheControls()
    {
        // Read restarts the module with no options, enters config mode and reads, so each value
        // below is the module script's default reply.
        app.Read();
        Assert.Equal("LR401", app.Ui(() => app.Get<TextBox>("textBoxModel").Text));
        // Only the length of the device ID, 20 characters, is checked, not its digits.
        Assert.Equal(20, app.Ui(() => app.Get<TextBox>("textBoxDevID").Text).Length);
        Assert.Equal("115200", app.Ui(() => app.Get<ComboBox>("comboBoxDevBaud").Text));
        Assert.Equal(1024, app.Ui(() => app.Get<NumericUpDown>("numericUpDownPackLenth").Value));
        Assert.Equal(470000000, app.Ui(() => app.Get<NumericUpDown>("numericUpDownFreq").Value));
        Assert.Equal(3, app.Ui(() => app.Get<NumericUpDown>("numericUpDownRetryTimes").Value));
        // The frequency combo is checked by index, so the reply must map to the third entry of its
        // list.
        Assert.Equal(2, app.Ui(() => app.Get<ComboBox>("comboBoxFre").SelectedIndex));
        Assert.True(app.Ui(() => app.Get<RadioButton>("radioButtonPoint").Checked));
    }

    [Fact]
    public void WriteParametersThenReadThemBack()
    {
        app.Read();
        // Address and transmit mode are changed only in the window; the write pushes them to the
        // module.
        app.Ui(() => app.Get<NumericUpDown>("numericUpDownAddr").Value = 4321);
        app.Ui(() => app.Get<RadioButton>("radioButtonBroadcast").Checked = true);
        Assert.Contains("设置并保存参数成功", app.Run("buttonSetParam"));
        // Zeroing the box first means the 4321 seen after the read can only have come from the
        // module.
        app.Ui(() => app.Get<NumericUpDown>("numericUpDownAddr").Value = 0);
        Assert.Contains("参数获取成功", app.Run("buttonGetParam"));
        Assert.Equal(4321, app.Ui(() => app.Get<NumericUpDown>("numericUpDownAddr").Value));
        Assert.True(app.Ui(() => app.Get<RadioButton>("radioButtonBroadcast").Checked));

        // A box that rewrote its own text with the same text, as at start or after a read, then
        // typed into (or imported): the write sends the new number.
        app.Ui(() => { NumericUpDown ch = app.Get<NumericUpDown>("numericUpDownCh"); ch.Text = ch.Text; _ = ch.Value; ch.Text = "5"; });
        // After the text is set to "5" its Value is not read here again, so the write itself must
        // pick up the typed number; the read-back below shows the module stored 5.
        Assert.Contains("设置并保存参数成功", app.Run("buttonSetParam"));
        Assert.Contains("参数获取成功", app.Run("buttonGetParam"));
        Assert.Equal(5, app.Ui(() => app.Get<NumericUpDown>("numericUpDownCh").Value));
    }

    [Fact]
    public void ExitConfigMode()
    {
        app.Read();
        // After leaving config mode the module is back in data mode.
        Assert.Contains("已退出命令模式", app.Run("buttonExitAT"));
        // Back in data mode, a query is only echoed.
        Assert.Contains("参数获取失败", app.Run("buttonGetParam"));
    }

    [Fact]
    public void Reboot()
    {
        app.Read();
        Assert.Contains("设备重启命令发送成功", app.Run("buttonReboot"));
        // After a reboot the module is no longer in config mode, so asking it to leave config mode
        // gets the not-in-config message.
        Assert.Contains("设置不在配置状态", app.Run("buttonExitAT"));
    }

    [Fact]
    public void FactoryResetAfterConfirming()
    {
        app.Read();
        // Address 77 is written first so the factory reset has a non-default value to undo.
        app.Ui(() => app.Get<NumericUpDown>("numericUpDownAddr").Value = 77);
        Assert.Contains("设置并保存参数成功", app.Run("buttonSetParam"));
        // The log is emptied before the confirm box so the wait below sees only the reset's lines.
        app.ClearLog();
        Form box = app.Modal("buttonReload");
        // Setting DialogResult on a modal form closes it with that result, as pressing OK would.
        app.Ui(() => box.DialogResult = DialogResult.OK);
        // The reset runs on a worker thread, so the log is polled and then the worker's end is
        // awaited before the next click.
        App.Until(() => app.Log.Contains("设备恢复出厂参数命令发送成功"), 10000);
        App.Until(() => !app.Form.ThreadAlive, 5000);
        // After the reset, config mode must be entered again before a read; address 0 shows the
        // default came back.
        Assert.Contains("已经进入AT模式", app.Run("buttonEnterAT"));
        Assert.Contains("参数获取成功", app.Run("buttonGetParam"));
        Assert.Equal(0, app.Ui(() => app.Get<NumericUpDown>("numericUpDownAddr").Value));
    }

    [Fact]
    public void IccidWithAndWithoutSim()
    {
        app.Device();
        // Only the ICCID replies matter here, so the result of entering config mode is not
        // checked.
        app.Run("buttonEnterAT");
        Assert.Contains("查ICCID命令发送成功", app.Run("buttonICCID"));
        // The default module replies with this 20-digit ICCID, which the window keeps in its
        // private DevICCID field.
        Assert.Equal("89860012345678901234", app.Field<string>("DevICCID"));
        // --no-sim restarts the module reporting no SIM, so the same query logs an empty ICCID.
        app.Device("--no-sim");
        app.Run("buttonEnterAT");
        Assert.Contains("ICCID为空", app.Run("buttonICCID"));
    }

    [Fact]
    public void NetworkAttachWithAndWithoutSim()
    {
        app.Device();
        app.Run("buttonEnterAT");
        Assert.Contains("设备驻网成功", app.Run("buttonCgatt"));
        // Without a SIM the same network attach query reports failure.
        app.Device("--no-sim");
        app.Run("buttonEnterAT");
        Assert.Contains("设备驻网失败", app.Run("buttonCgatt"));
    }

    [Fact]
    public void SignalClosesThePortAndShowsTheUpdateWindow()
    {
        app.Device();
        // The signal button opens the upgrade window as a modal dialog, found by Modal like any
        // other dialog.
        Form update = app.Modal("buttonSignal");
        Assert.IsType<FormUpdate>(update);
        app.Ui(() => update.Close());
        // Closing the upgrade window leaves the serial port shut; the click closed it before the
        // window showed.
        Assert.False(app.Field<System.IO.Ports.SerialPort>("serialPort1").IsOpen);
    }

    [Fact]
    public void ExportThenImportRestoresTheControls()
    {
        app.Read();
        // A new GUID name in the temp folder keeps this file apart from any earlier run.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        // The key is set after the read so the export is shown to carry the box's current text.
        app.Ui(() => app.Get<TextBox>("textBoxKey").Text = "exported-key");
        // The export runs once the save dialog closes, so the log is polled for its success line.
        Dialog("buttonSaveParam", file);
        App.Until(() => app.Log.Contains("导出参数成功"), 5000);
        JObject saved = JObject.Parse(File.ReadAllText(file));
        // The export is a JSON object keyed by control name, numbers are stored as strings, and
        // the send box is left out.
        Assert.Equal("exported-key", (string)saved["textBoxKey"]);
        Assert.Equal("470000000", (string)saved["numericUpDownFreq"]);
        Assert.Null(saved["textBoxSend"]);

        // Both controls are changed before the import so the asserts below pass only if the import
        // set them back.
        app.Ui(() => app.Get<TextBox>("textBoxKey").Text = "");
        app.Ui(() => app.Get<ComboBox>("comboBoxDevBaud").SelectedIndex = 0);
        Dialog("buttonLoadParam", file);
        App.Until(() => app.Log.Contains("导入参数成功"), 5000);
        Assert.Equal("exported-key", app.Ui(() => app.Get<TextBox>("textBoxKey").Text));
        Assert.Equal("115200", app.Ui(() => app.Get<ComboBox>("comboBoxDevBaud").Text));

        // A malformed file, or no Config.json beside the exe, is reported and the import not marked done.
        string bad = file + ".bad";
        // Text that Newtonsoft.Json cannot parse as an object.
        File.WriteAllText(bad, "{ not json");
        string config = File.ReadAllText(App.ConfigPath);
        // The current Config.json is held in memory and written back once both passes are done.
        File.Delete(App.ConfigPath);
        foreach (string chosen in new[] { bad, file })
        {
            // The flag is cleared before each pass, so false after the error box means this import
            // did not set it.
            app.SetField("ImportParamSuccess", false);
            Dialog("buttonLoadParam", chosen);
            // The error box has an empty caption, which tells it apart from the file dialog that
            // has just closed.
            Form box = app.Shown(f => f.Text == "");
            app.Ui(() => box.Close());
            Assert.False(app.Field<bool>("ImportParamSuccess"));
        }
        File.WriteAllText(App.ConfigPath, config);
    }

    /// <summary>Answers the file dialog that a button opens with this file, as a user types it.</summary>
    void Dialog(string button, string file)
    {
        // Emptying the log first lets callers wait for a success line that only this job can have
        // written.
        app.ClearLog();
        // Modal waits for the file dialog, since the click is raised through BeginInvoke and the
        // dialog blocks the UI thread.
        Form dialog = app.Modal(button);
        app.Ui(() =>
        {
            // The file-name box is taken to be the one plain ComboBox with DropDown style; Single
            // throws if there is none or more than one. The dialog's AcceptButton then confirms
            // the typed path.
            dialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            ((Button)dialog.AcceptButton).PerformClick();
        });
    }

    [Fact]
    public void SendTextAtCommandAndHex()
    {
        app.Device();
        // Send mode 1 sends the box text as data, and the module script echoes it back.
        app.Ui(() => app.Get<ComboBox>("comboBoxCMDSendMode").SelectedIndex = 1);
        app.Ui(() => app.Get<TextBox>("textBoxSend").Text = "hello peer");
        app.ClearLog();
        app.Click("buttonSend");
        // If the wait times out, the whole log becomes the failure message.
        App.Until(() => app.Log.Contains("[RX ASCII]"), 5000, () => app.Log);
        // Log strips carriage returns, so the TX header and its data are joined by a bare newline.
        Assert.Contains("[TX ASCII]\nhello peer", app.Log);

        // In hex mode "41 42 0d" goes out as three bytes, and the echo is shown as upper-case hex.
        app.Ui(() => app.Get<CheckBox>("checkBoxHex").Checked = true);
        app.Ui(() => app.Get<TextBox>("textBoxSend").Text = "41 42 0d");
        app.ClearLog();
        app.Click("buttonSend");
        App.Until(() => app.Log.Contains("[RX HEX]"), 5000);
        // Only the text after the RX header is searched, so the match cannot come from the sent
        // line.
        Assert.Contains("41 42 0D", app.Log.Split(new[] { "[RX HEX]" }, StringSplitOptions.None)[1]);
        // Hex mode is switched off so later sends here and in other tests use text.
        app.Ui(() => app.Get<CheckBox>("checkBoxHex").Checked = false);

        // Enter in the send box sends an AT command, and the module answers it in config mode.
        app.Run("buttonEnterAT");
        // Mode 0 sends the box as an AT command, shown in the log as AT+ADDR; Enter is raised
        // through OnKeyDown.
        app.Ui(() => app.Get<ComboBox>("comboBoxCMDSendMode").SelectedIndex = 0);
        app.Ui(() => app.Get<TextBox>("textBoxSend").Text = "ADDR");
        app.ClearLog();
        app.Ui(() => App.Raise(app.Get<TextBox>("textBoxSend"), "OnKeyDown", new KeyEventArgs(Keys.Return)));
        // Device restarted the module just before, so the address it reports is the default 0.
        App.Until(() => app.Log.Contains("+ADDR:0"), 5000);
        Assert.Contains("AT+ADDR", app.Log);
    }

    [Fact]
    public void ReceiveCountersClearAndCoding()
    {
        app.Device();
        app.Ui(() => app.Get<ComboBox>("comboBoxCMDSendMode").SelectedIndex = 1);
        // Timestamps are turned off so the log holds only the data lines compared exactly below.
        app.Ui(() => app.Get<CheckBox>("checkBoxDisTime").Checked = false);
        // Clicking this label zeroes the send and receive counters.
        app.Click("labelClear");
        app.Ui(() => app.Get<TextBox>("textBoxSend").Text = "12345");
        app.ClearLog();
        app.Click("buttonSend");
        // Five ASCII bytes go out and the echo brings five back; the receive label is polled
        // because it changes only when the echo arrives.
        App.Until(() => app.Ui(() => app.Get<Label>("labelReceiveNum").Text) == "接收：5", 5000);
        Assert.Equal("发送：5", app.Ui(() => app.Get<Label>("labelSendNum").Text));
        // One line for the sent text and one for the echo, with no headers while timestamps are
        // off.
        Assert.Equal("12345\n12345\n", app.Log);
        // The label clears only the counters; the receive-clear button empties the log.
        app.Click("labelClear");
        Assert.Equal("接收：0", app.Ui(() => app.Get<Label>("labelReceiveNum").Text));
        app.Click("buttonRecvClear");
        Assert.Equal("", app.Log);

        // The stand-in echoes the bytes of 你好 written to the port: UTF-8 in UTF8 mode, GBK in ANSI(GBK) mode.
        foreach (var (mode, bytes) in new[] {
            ("uTF8ToolStripMenuItem", new byte[] { 0xE4, 0xBD, 0xA0, 0xE5, 0xA5, 0xBD }),
            ("aNSIGBKToolStripMenuItem", new byte[] { 0xC4, 0xE3, 0xBA, 0xC3 }) })
        {
            // The chosen coding item is marked with a leading check mark.
            app.Ui(() => app.Field<ToolStripMenuItem>(mode).PerformClick());
            Assert.StartsWith("√", app.Field<ToolStripMenuItem>(mode).Text);
            // Writing straight to the port skips the send box, so only the decoding of received
            // bytes is checked.
            app.Ui(() => app.Field<SerialPort>("serialPort1").Write(bytes, 0, bytes.Length));
            App.Until(() => app.Log != "", 5000);
            // The pause lets any remaining bytes arrive before the log is compared.
            Thread.Sleep(300);
            Assert.Equal("你好\n", app.Log);
            app.ClearLog();
        }
        // GBK was chosen last, so the flag is false; choosing UTF-8 again sets it and leaves UTF-8
        // in use for later tests.
        Assert.False(app.Field<bool>("Utf8CodingFlag"));
        app.Ui(() => app.Field<ToolStripMenuItem>("uTF8ToolStripMenuItem").PerformClick());
        Assert.True(app.Field<bool>("Utf8CodingFlag"));
        // Timestamps are turned back on for the tests that follow.
        app.Ui(() => app.Get<CheckBox>("checkBoxDisTime").Checked = true);
    }

    [Fact]
    public void ContextMenusClearTheBoxes()
    {
        // Each box has its own context-menu clear item, and PerformClick runs it without the menu
        // being shown.
        app.Ui(() => app.Get<TextBox>("textBoxSend").Text = "text");
        app.Ui(() => app.Field<ToolStripMenuItem>("toolStripMenuItemClear").PerformClick());
        Assert.Equal("", app.Ui(() => app.Get<TextBox>("textBoxSend").Text));
        app.Ui(() => app.Get<RichTextBox>("richTextBoxRev").AppendText("log"));
        app.Ui(() => app.Field<ToolStripMenuItem>("toolStripMenuItemRcvClear").PerformClick());
        Assert.Equal("", app.Log);
    }

    [Fact]
    public void SectionHeadersAndWorkModesShowTheirPanels()
    {
        // The header label toggles its panel and the sign at the front of its caption.
        app.Click("labelDevice");
        Assert.True(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelDevice").Visible));
        Assert.Equal("- 产品信息", app.Ui(() => app.Get<Label>("labelDevice").Text));
        app.Click("labelDevice");
        Assert.False(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelDevice").Visible));

        // The work-mode combo is on the second tab, so that tab is selected first.
        app.Ui(() => app.Get<TabControl>("tabControlMain").SelectedIndex = 1);
        // Mode 5 shows the MQTT connection panel and hides server A; mode 1 shows server A's
        // heartbeat panel and hides MQTT; mode 0 hides server A again.
        app.Ui(() => app.Get<ComboBox>("comboBoxWorkMode1").SelectedIndex = 5);
        Assert.True(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelMqtt1Con").Visible));
        Assert.False(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelServerA").Visible));
        app.Ui(() => app.Get<ComboBox>("comboBoxWorkMode1").SelectedIndex = 1);
        Assert.True(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelServerAHeart").Visible));
        Assert.False(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelMqtt1Con").Visible));
        app.Ui(() => app.Get<ComboBox>("comboBoxWorkMode1").SelectedIndex = 0);
        Assert.False(app.Ui(() => app.Get<TableLayoutPanel>("tableLayoutPanelServerA").Visible));
        // Mode 0 and the first tab are restored, which
        // StartShowsTitleHelpPortsDefaultsAndSavedSerialSettings expects.
        app.Ui(() => app.Get<TabControl>("tabControlMain").SelectedIndex = 0);
    }

    [Fact]
    public void HeartbeatDataTypeFillsDeviceIdAndHexBoxTurnsItBack()
    {
        app.Read();
        string id = app.Ui(() => app.Get<TextBox>("textBoxDevID").Text);
        // Heartbeat data type 2 fills the heartbeat text with the device ID just read.
        app.Ui(() => app.Get<ComboBox>("comboBoxHeartDataType").SelectedIndex = 2);
        Assert.Equal(id, app.Ui(() => app.Get<TextBox>("textBoxHeartData").Text));
        app.Ui(() => app.Get<CheckBox>("checkBoxHeartHex").Checked = true);
        // Hex mode turns each character into two upper-case hex digits, so "12" would become
        // "3132"; turning hex off gives the ID back.
        Assert.Equal(string.Concat(id.Select(c => ((int)c).ToString("X2"))), app.Ui(() => app.Get<TextBox>("textBoxHeartData").Text));
        app.Ui(() => app.Get<CheckBox>("checkBoxHeartHex").Checked = false);
        Assert.Equal(id, app.Ui(() => app.Get<TextBox>("textBoxHeartData").Text));

        // Text that is not hex is reported when the box turns back, and left as it is.
        app.Ui(() => app.Get<CheckBox>("checkBoxHeartHex").Checked = true);
        app.Ui(() => app.Get<TextBox>("textBoxHeartData").Text = "zz");
        app.ClearLog();
        app.Ui(() => app.Get<CheckBox>("checkBoxHeartHex").Checked = false);
        Assert.Contains("请输入16进制字符", app.Log);
        Assert.Equal("zz", app.Ui(() => app.Get<TextBox>("textBoxHeartData").Text));
    }

    [Fact]
    public void LinksShowSupportAndOpenSiteAndShop()
    {
        app.ClearLog();
        // The support link writes contact details into the log instead of opening anything.
        app.Ui(() => App.Raise(app.Get<LinkLabel>("linkLabelSupport"), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null)));
        Assert.Contains("技术支持联系方式", app.Log);

        // xdg-open hands each URL to the browser that BROWSER names, here a script that records it.
        string opened = Path.GetTempFileName();
        // The script appends its first argument, the URL, to the temp file, one line per call.
        File.WriteAllText(opened + ".sh", "echo \"$1\" >> " + opened + "\n");
        // Child processes started afterwards inherit this process's environment, so xdg-open sees
        // the variable.
        Environment.SetEnvironmentVariable("BROWSER", "sh " + opened + ".sh");
        foreach (string link in new[] { "linkLabelSite", "linkLabelShop" })
        {
            app.Ui(() => App.Raise(app.Get<LinkLabel>(link), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null)));
        }
        // Both calls must have landed; on timeout the file's contents become the failure message.
        App.Until(() => File.ReadAllLines(opened).Length == 2, 10000, () => File.ReadAllText(opened));
        // The two xdg-open processes run side by side, so the URLs may arrive in either order.
        Assert.Equal(new[] { "http://www.vendor-site.example/", "https://shop.vendor-store.example/" }, File.ReadAllLines(opened).OrderBy(url => url));
    }

    [Fact]
    public void ExeAloneLoadsNewtonsoftJsonFromItsResources()
    {
        // The new folder holds only the exe with no library beside it, so Newtonsoft.Json can only
        // be loaded from the exe's resources.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alone" + Guid.NewGuid())).FullName;
        File.Copy(typeof(FormMain).Assembly.Location, dir + "/EVDANOR.exe");
        // The exe runs under mono, and its error output is captured for the failure message.
        Process exe = Process.Start(new ProcessStartInfo("mono", dir + "/EVDANOR.exe") { UseShellExecute = false, RedirectStandardError = true });
        // Without DllLoad the window's constructor throws FileNotFoundException and the program ends.
        Thread.Sleep(8000);
        // After eight seconds the process must still be running; if it has exited, its error
        // output is shown.
        Assert.False(exe.HasExited, exe.HasExited ? exe.StandardError.ReadToEnd() : "");
        exe.Kill();

        // Asked again for a library that is loaded, the handler hands back that same copy.
        var resolve = typeof(FormMain).Assembly.GetType("EVDANOR.DllLoad").GetMethod("CurrentDomain_AssemblyResolve", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        // The handler is called with a null sender and the loaded library's full name, and it must
        // return that same Assembly object.
        Assert.Same(typeof(JObject).Assembly, resolve.Invoke(null, new object[] { null, new ResolveEventArgs(typeof(JObject).Assembly.FullName) }));
    }

    [Fact]
    public void Crc16OfAModbusFrame()
    {
        // A six-byte Modbus frame, then the usual nine-digit check string; the second argument is
        // how many bytes are included.
        Assert.Equal(0x0A84, FormMain.CRC16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 }, 6));
        Assert.Equal(0x4B37, FormMain.CRC16(System.Text.Encoding.ASCII.GetBytes("123456789"), 9));
    }
}
