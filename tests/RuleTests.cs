/*
 * Checks the rules the jobs rest on. These include refusing bad hex input, reads that depend on
 * the module model and work mode, refusing a write or export before a read or import, stopping a
 * write at the first refused setting, and how the register data box converts between text and hex.
 * It shares the App fixture with JobTests. Module script options such as --model, --wmode and
 * --refuse steer the replies, and private fields and methods are reached by reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using EVDANOR;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
[Collection("App")]
public class RuleTests
{
    readonly App app;

    public RuleTests(App app)
    {
        this.app = app;
    }

    [Fact]
    public void HexSendRefusesOddOrNonHexInputAndStringToHexPacksNibbles()
    {
        app.Device();
        app.Ui(() => app.Get<CheckBox>("checkBoxHex").Checked = true);
        // The counters are zeroed so the check below shows that neither refused send was counted.
        app.Click("labelClear");
        foreach (string input in new[] { "123", "zz" })
        {
            app.Ui(() => app.Get<TextBox>("textBoxSend").Text = input);
            app.ClearLog();
            app.Click("buttonSend");
            // An odd length and non-hex text both give the same message, and nothing is sent.
            Assert.Equal("请输入偶数位16进制字符！\n", app.Log);
        }
        Assert.Equal("发送：0", app.Ui(() => app.Get<Label>("labelSendNum").Text));
        app.Ui(() => app.Get<CheckBox>("checkBoxHex").Checked = false);

        MethodInfo toHex = typeof(FormMain).GetMethod("StringToHex", BindingFlags.NonPublic | BindingFlags.Instance);
        // StringToHex packs two ASCII hex digits per byte in either case, so "1Fa09b" gives 1F A0
        // 9B.
        Assert.Equal(new byte[] { 0x1F, 0xA0, 0x9b }, (byte[])toHex.Invoke(app.Form, new object[] { Encoding.ASCII.GetBytes("1Fa09b"), 6 }));
        // With a count of 3 the result is one zero byte.
        Assert.Equal(new byte[] { 0 }, (byte[])toHex.Invoke(app.Form, new object[] { Encoding.ASCII.GetBytes("1F0"), 3 }));
    }

    [Fact]
    public void ReadLR401ShowsChannelModeRowAndReadsChmode()
    {
        // The L100 model hides the channel-mode row at height 0 and leaves DipSw false; the dial
        // option is then chosen so the LR401 read has to change it.
        app.Read("--model L100");
        TableLayoutPanel lora = app.Get<TableLayoutPanel>("tableLayoutPanelLoRa");
        Assert.Equal(0, app.Ui(() => lora.RowStyles[2].Height));
        Assert.False(app.Field<bool>("DipSw"));
        app.Ui(() => app.Get<RadioButton>("radioButtonChDial").Checked = true);

        app.Read("--model LR401");
        Assert.True(app.Field<bool>("DipSw"));
        // For LR401 the row gets the same height as row 1, and the read selects the soft channel
        // option.
        Assert.Equal(app.Ui(() => lora.RowStyles[1].Height), app.Ui(() => lora.RowStyles[2].Height));
        Assert.True(app.Ui(() => app.Get<RadioButton>("radioButtonChSoft").Checked));
    }

    [Fact]
    public void ReadMasterSlaveModeReadsTmode()
    {
        // --wmode MS makes the module report master mode, kept as MASTER in OldDevParam.
        app.Read("--wmode MS");
        Assert.True(app.Ui(() => app.Get<RadioButton>("radioButtonMaster").Checked));
        Assert.Equal("MASTER", (string)app.Field<JObject>("OldDevParam")["wmode"]);
        // Choosing slave, writing and reading back shows the work mode survives a write.
        app.Ui(() => app.Get<RadioButton>("radioButtonSlave").Checked = true);
        Assert.Contains("设置并保存参数成功", app.Run("buttonSetParam"));
        app.Run("buttonGetParam");
        Assert.True(app.Ui(() => app.Get<RadioButton>("radioButtonSlave").Checked));
    }

    [Fact]
    public void WriteAndExportAreRefusedBeforeAReadOrImport()
    {
        app.Device();
        // Both success flags are cleared so no earlier read or import counts.
        app.SetField("GetParamSuccess", false);
        app.SetField("ImportParamSuccess", false);
        Assert.Contains("请先正确读取设备参数或导入参数", app.Run("buttonSetParam"));
        Assert.DoesNotContain("设置并保存参数\n", app.Log);
        Form box = app.Modal("buttonSaveParam");
        Assert.Equal("提示", app.Ui(() => box.Text));
        app.Ui(() => box.Close());
        // Waiting until only the main window is open keeps later Modal calls from finding this
        // box.
        App.Until(() => app.Ui(() => Application.OpenForms.Count) == 1, 5000);
    }

    [Fact]
    public void WriteStopsAtTheFirstSettingTheModuleRefuses()
    {
        // --refuse ADDR makes the module answer the address command with an error.
        app.Read("--refuse ADDR");
        app.Ui(() => app.Get<NumericUpDown>("numericUpDownAddr").Value = 5);
        app.Ui(() => app.Get<NumericUpDown>("numericUpDownCh").Value = 9);
        string log = app.Run("buttonSetParam");
        Assert.Contains("CMD_FORMAT", log);
        Assert.Contains("设置本机地址失败", log);
        // Channel 9 is never sent and the read-back channel stays 0, so nothing after the refused
        // setting was written.
        Assert.DoesNotContain("AT+CH=", log);
        Assert.DoesNotContain("设置并保存参数成功", log);
        app.Run("buttonGetParam");
        Assert.Equal(0, app.Ui(() => app.Get<NumericUpDown>("numericUpDownCh").Value));
    }

    [Fact]
    public void RegisterHexBoxTurnsTextToHexAndBackDroppingAnOddDigit()
    {
        TextBox data = app.Get<TextBox>("textBoxRegData");
        CheckBox hex = app.Get<CheckBox>("checkBoxRegHex");
        app.Ui(() => app.Get<ComboBox>("comboBoxRegDataType").SelectedIndex = 1);
        // With data type 1 the surrounding spaces are dropped, so " AB1 " becomes 41 42 31.
        app.Ui(() => data.Text = " AB1 ");
        app.Ui(() => hex.Checked = true);
        Assert.Equal("414231", app.Ui(() => data.Text));
        app.Ui(() => data.Text = "41424");
        app.Ui(() => hex.Checked = false);
        // "41424" turns back into "AB": the odd last digit is dropped.
        Assert.Equal("AB", app.Ui(() => data.Text));

        // Text that is not hex is reported when the box turns back, and left as it is.
        app.Ui(() => hex.Checked = true);
        app.Ui(() => data.Text = "4G");
        app.ClearLog();
        app.Ui(() => hex.Checked = false);
        Assert.Contains("请输入16进制字符", app.Log);
        Assert.Equal("4G", app.Ui(() => data.Text));
    }

    [Fact]
    public void IccidDataTypeNeedsAQueryFirst()
    {
        // With no ICCID stored, switching to type 2 and back to type 0 logs the prompt to query
        // first.
        app.SetField("DevICCID", "");
        app.ClearLog();
        app.Ui(() => app.Get<ComboBox>("comboBoxRegDataType").SelectedIndex = 2);
        app.Ui(() => app.Get<ComboBox>("comboBoxRegDataType").SelectedIndex = 0);
        Assert.Contains("ICCID为空，请先查询设备ICCID", app.Log);
        // With an ICCID stored, going back to type 0 puts it in the data box and turns the hex box
        // off, even though hex was on before.
        app.SetField("DevICCID", "8986");
        app.Ui(() => app.Get<CheckBox>("checkBoxRegHex").Checked = true);
        app.Ui(() => app.Get<ComboBox>("comboBoxRegDataType").SelectedIndex = 1);
        app.Ui(() => app.Get<ComboBox>("comboBoxRegDataType").SelectedIndex = 0);
        Assert.Equal("8986", app.Ui(() => app.Get<TextBox>("textBoxRegData").Text));
        Assert.False(app.Ui(() => app.Get<CheckBox>("checkBoxRegHex").Checked));
    }
}
