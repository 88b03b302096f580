/*
 * Reads and writes a serial radio module's configuration through a sequence of text commands, and
 * handles the form's collapsible panels and its work-mode selector. GetParam sends one query per
 * setting, checks each reply with ATIsOK, parses the text left in ComRecv and fills the controls,
 * recording values through DevParamAdd and OldDevParam. SetParam does the reverse, building a
 * KEY=VALUE command from each control in the same order. Both stop at the first failed reply,
 * share ErrorStr for their messages and clear ThreadAlive in finally, which buttonSetParam_Click
 * checks before starting a worker. DipSw is set from the model name while reading and decides
 * whether the channel-mode step is included in both directions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace EVDANOR
{
    public partial class FormMain : Form
    {

        #region 获取参数相关
        
        /// <summary>
        /// 获取参数
        /// </summary>
        private void GetParam()
        {
            // isError marks a failure that was already reported with its own message, so finally
            // can tell it apart from success even though ErrorStr stays empty in that case.
            bool isError = false;
            try
            {
                // ErrorStr is shared with SetParam and collects exception text; clearing it first
                // keeps an old message from being reported as this run's.
                ErrorStr = "";
                // The timeout moves by 800 per baud-rate step around index 3: index 3 gives 4500,
                // index 7 gives 7700, index 0 gives 2100.
                TimeOut = ((comboBoxBaud.SelectedIndex - 3) * 800) + 4500;

                string[] RspStr;
                string RspStrIndex;

                // Only the device-info query is retried: a reply containing CMD_FORMAT loops back
                // and sends it again with no limit on attempts, while any other failure ends the
                // whole read.
                while (true)
                {
                    serialPortWrite(Cmd.DevInfo, true);
                    if (ATIsOK(OKRsp, 2500))
                    {
                        ComRecv.Replace("\r\n", "");
                        // The reply is cut at the first "MODULE:" and the rest split on '+'; field
                        // 0 holds the model, 1 the version, 2 the decryption state and 5 the ID,
                        // so a reply with fewer fields throws and lands in the catch.
                        RspStr = ComRecv.Split(new string[] { "MODULE:" }, StringSplitOptions.None);
                        RspStr = RspStr[1].Split('+');
                        // The ID is the 20 characters starting at offset 3 of field 5; a shorter
                        // field throws and is reported through the catch.
                        textBoxDevID.Text = RspStr[5].Substring(3, 20);
                        // Takes the text between the field's first ':' and its first '\r'; for
                        // example "V:1.2\r" gives "1.2". A field with no '\r' gives a negative
                        // length and throws.
                        textBoxDevVer.Text = RspStr[1].Substring((RspStr[1].IndexOf(':') + 1), (RspStr[1].IndexOf('\r') - RspStr[1].IndexOf(':') - 1));
                        // Only the OK case writes the box, so any other reply leaves whatever text
                        // it already held.
                        if (RspStr[2].Contains("OK"))
                        {
                            textBoxDecrypt.Text = "已解密";
                        }
                        textBoxModel.Text = RspStr[0].Substring((RspStr[0].IndexOf(':') + 1), (RspStr[0].IndexOf('\r') - RspStr[0].IndexOf(':') - 1));
                        // Row 2 of the LoRa table is shown at row 1's height for LR401 and
                        // collapsed to 0 for L100; a model matching neither keeps DipSw and the
                        // row height from an earlier read.
                        if (textBoxModel.Text.Contains("LR401"))
                        {
                            // DipSw gates the CHMODE query below and the CHMODE write in SetParam.
                            DipSw = true;
                            tableLayoutPanelLoRa.RowStyles[2].Height = tableLayoutPanelLoRa.RowStyles[1].Height;
                        }
                        if (textBoxModel.Text.Contains("L100"))
                        {
                            DipSw = false;
                            tableLayoutPanelLoRa.RowStyles[2].Height = 0;
                        }
                        break;
                    }
                    else
                    {
                        if (ComRecv.Contains("CMD_FORMAT"))
                        {
                            DisStrNormal("参数获取失败，正在尝试重新获取。\r\n");
                            continue;
                        }
                        else
                        {
                            DisStrNormal("参数获取失败，请重试。请先进入配置状态或检查串口参数和设备连线。\r\n");
                            isError = true;
                            // Every failure jumps to L1, past GetParamSuccess and
                            // ReadWorkModeParmeter, so a partial read never marks the parameters
                            // as read, while controls filled by earlier steps keep their new
                            // values.
                            goto L1;
                        }
                    }
                }

                serialPortWrite(Cmd.DevUart1, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    ComRecv.Replace("\r\n", "");
                    // The UART1 reply is comma separated as baud, data bits, stop bits, parity,
                    // the same order SetParam uses when it builds UART1=.
                    RspStr = ComRecv.Split(',');
                    // The baud rate is everything after the first ':' of field 0, up to the comma.
                    RspStrIndex = RspStr[0].Substring(RspStr[0].IndexOf(':') + 1, (RspStr[0].Length - RspStr[0].IndexOf(':') - 1));
                    JProperty json;
                    switch (RspStrIndex)
                    {
                        // Each case selects the combo entry at its index and records the reply
                        // value under the "uart1" group.
                        case "1200": comboBoxDevBaud.SelectedIndex = 0; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "2400": comboBoxDevBaud.SelectedIndex = 1; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "4800": comboBoxDevBaud.SelectedIndex = 2; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "9600": comboBoxDevBaud.SelectedIndex = 3; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "19200": comboBoxDevBaud.SelectedIndex = 4; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "38400": comboBoxDevBaud.SelectedIndex = 5; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "57600": comboBoxDevBaud.SelectedIndex = 6; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "115200": comboBoxDevBaud.SelectedIndex = 7; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "230400": comboBoxDevBaud.SelectedIndex = 8; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "460800": comboBoxDevBaud.SelectedIndex = 9; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                        // An unlisted rate selects index 7 (115200) in the combo but still records
                        // the raw reply value, so the combo and the record can differ.
                        default: comboBoxDevBaud.SelectedIndex = 7; json = new JProperty(DevModel.BaudRate, RspStrIndex); DevParamAdd("uart1", json); break;
                    }

                    // Parity is the last field, so it is cut at the '\r' that ends the line.
                    RspStrIndex = RspStr[3].Split('\r')[0];
                    switch (RspStrIndex)
                    {
                        case "NONE": comboBoxDevParity.SelectedIndex = 0; json = new JProperty(DevModel.Parity, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "ODD": comboBoxDevParity.SelectedIndex = 1; json = new JProperty(DevModel.Parity, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "EVEN": comboBoxDevParity.SelectedIndex = 2; json = new JProperty(DevModel.Parity, RspStrIndex); DevParamAdd("uart1", json); break;
                        case "SPACE": comboBoxDevParity.SelectedIndex = 3; json = new JProperty(DevModel.Parity, RspStrIndex); DevParamAdd("uart1", json); break;
                        // An unknown parity selects NONE in the combo but records the raw reply
                        // text.
                        default: comboBoxDevParity.SelectedIndex = 0; json = new JProperty(DevModel.Parity, RspStrIndex); DevParamAdd("uart1", json); break;
                    }

                    switch (RspStr[1])
                    {
                        // Data bits record the reply text as received, even in the default case.
                        case "8": comboBoxDevDataBits.SelectedIndex = 0; json = new JProperty(DevModel.DataBit, RspStr[1]); DevParamAdd("uart1", json); break;
                        case "7": comboBoxDevDataBits.SelectedIndex = 1; json = new JProperty(DevModel.DataBit, RspStr[1]); DevParamAdd("uart1", json); break;
                        default: comboBoxDevDataBits.SelectedIndex = 0; json = new JProperty(DevModel.DataBit, RspStr[1]); DevParamAdd("uart1", json); break;
                    }

                    switch (RspStr[2])
                    {
                        // Stop bits, unlike data bits, record a normalized "1" or "2", so an
                        // unexpected value is stored as "1".
                        case "1": comboBoxDevStopBits.SelectedIndex = 0; json = new JProperty(DevModel.StopBit, "1"); DevParamAdd("uart1", json); break;
                        case "2": comboBoxDevStopBits.SelectedIndex = 1; json = new JProperty(DevModel.StopBit, "2"); DevParamAdd("uart1", json); break;
                        default: comboBoxDevStopBits.SelectedIndex = 0; json = new JProperty(DevModel.StopBit, "1"); DevParamAdd("uart1", json); break;
                    }
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.DevTL1, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    ComRecv.Replace("\r\n", "");
                    RspStr = ComRecv.Split(',');
                    // Pack time is field 0 after its ':'; pack length is field 1 between its ':'
                    // and '\r'.
                    RspStrIndex = RspStr[0].Substring(RspStr[0].IndexOf(':') + 1, (RspStr[0].Length - RspStr[0].IndexOf(':') - 1));
                    JProperty json = new JProperty(DevModel.PackTime, RspStrIndex);
                    DevParamAdd("uart1", json);
                    // Convert.ToInt32 throws on non-numeric text, and NumericUpDown.Value throws
                    // ArgumentOutOfRangeException outside the control's Minimum..Maximum; either
                    // ends the read through the catch.
                    numericUpDownPackTime.Value = Convert.ToInt32(RspStrIndex);
                    RspStrIndex = RspStr[1].Substring(RspStr[1].IndexOf(':') + 1, (RspStr[1].IndexOf('\r') - RspStr[1].IndexOf(':') - 1));
                    json = new JProperty(DevModel.PackLenth, RspStrIndex);
                    DevParamAdd("uart1", json);
                    numericUpDownPackLenth.Value = Convert.ToInt32(RspStrIndex);
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.DevCache1, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    JProperty json;
                    // The whole reply is searched for "ON", not only its value field.
                    if (ComRecv.Contains("ON"))
                    {
                        checkBoxCache.Checked = true;
                        json = new JProperty(DevModel.Cache, "ON");
                        DevParamAdd("uart1", json);
                    }
                    else
                    {
                        checkBoxCache.Checked = false;
                        json = new JProperty(DevModel.Cache, "OFF");
                        DevParamAdd("uart1", json);
                    }
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.DevEcho, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    if (ComRecv.Contains("ON"))
                    {
                        checkBoxEcho.Checked = true;
                        // From echo on, values are kept in OldDevParam rather than recorded
                        // through DevParamAdd.
                        OldDevParam[DevModel.Echo] = "ON";
                    }
                    else
                    {
                        checkBoxEcho.Checked = false;
                        OldDevParam[DevModel.Echo] = "OFF";
                    }
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.DevBootInfo, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    // The value is the text between the reply's first ':' and the first '\r' after
                    // it.
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                    OldDevParam[DevModel.BootInfo] = RspStrIndex;
                    textBoxBootInfo.Text = RspStrIndex;
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.DevBootInfoEn, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                    // Anything other than exactly "ON" leaves the box unchecked.
                    if (RspStrIndex == "ON")
                    {
                        checkBoxBootInfo.Checked = true;
                    }
                    else
                    {
                        checkBoxBootInfo.Checked = false;
                    }
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.Address, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                    OldDevParam[DevModel.Address] = RspStrIndex;
                    numericUpDownAddr.Value = Convert.ToInt32(RspStrIndex);
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.Wmode, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                    OldDevParam[DevModel.Wmode] = RspStrIndex;
                    // FP selects point mode and BRD broadcast; MS clears both and asks TMODE for
                    // the master/slave role; any other value leaves the radio buttons untouched.
                    if (RspStrIndex == "FP")
                    {
                        radioButtonPoint.Checked = true;
                    }
                    else if (RspStrIndex == "BRD")
                    {
                        radioButtonBroadcast.Checked = true;
                    }
                    else if (RspStrIndex == "MS")
                    {
                        radioButtonPoint.Checked = false;
                        radioButtonBroadcast.Checked = false;
                        serialPortWrite(Cmd.Tmode, true);
                        if (ATIsOK(OKRsp, 1500))
                        {
                            RspStr = ComRecv.Split(':');
                            RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                            // OldDevParam[Wmode] is overwritten with the TMODE value, so after an
                            // MS read it holds MASTER or SLAVE rather than MS.
                            OldDevParam[DevModel.Wmode] = RspStrIndex;
                            if (RspStrIndex == "MASTER")
                            {
                                radioButtonMaster.Checked = true;
                            }
                            else if (RspStrIndex == "SLAVE")
                            {
                                radioButtonSlave.Checked = true;
                            }
                        }
                        else
                        {
                            DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                            isError = true;
                            goto L1;
                        }
                    }
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                // Channel mode is queried only when the model check set DipSw; HW selects the dial
                // option and SW the software option.
                if (DipSw)
                {
                    serialPortWrite(Cmd.ChMode, true);
                    if (ATIsOK(OKRsp, 1500))
                    {
                        RspStr = ComRecv.Split(':');
                        RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                        OldDevParam[DevModel.ChMode] = RspStrIndex;
                        if (RspStrIndex == "HW")
                        {
                            radioButtonChDial.Checked = true;
                        }
                        else if (RspStrIndex == "SW")
                        {
                            radioButtonChSoft.Checked = true;
                        }
                    }
                    else
                    {
                        DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                        isError = true;
                        goto L1;
                    }
                }

                serialPortWrite(Cmd.Ch, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                    OldDevParam[DevModel.Ch] = RspStrIndex;
                    numericUpDownCh.Value = Convert.ToInt32(RspStrIndex);
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.Speed, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf('\r'));
                    OldDevParam[DevModel.Speed] = RspStrIndex;
                    // Speed "1".."9" maps to index 0..8, and SetParam sends SelectedIndex + 1, so
                    // values round-trip: "4" selects index 3 and is written back as SPEED=4. An
                    // unknown value selects index 0.
                    switch (RspStrIndex)
                    {
                        case "1": comboBoxFre.SelectedIndex = 0; break;
                        case "2": comboBoxFre.SelectedIndex = 1; break;
                        case "3": comboBoxFre.SelectedIndex = 2; break;
                        case "4": comboBoxFre.SelectedIndex = 3; break;
                        case "5": comboBoxFre.SelectedIndex = 4; break;
                        case "6": comboBoxFre.SelectedIndex = 5; break;
                        case "7": comboBoxFre.SelectedIndex = 6; break;
                        case "8": comboBoxFre.SelectedIndex = 7; break;
                        case "9": comboBoxFre.SelectedIndex = 8; break;
                        default: comboBoxFre.SelectedIndex = 0; break;
                    }
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.Freq, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    // The reply holds two numbers: the frequency before the ',' and the step after
                    // it, up to '\r'.
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf(','));
                    OldDevParam[DevModel.Freq] = RspStrIndex;
                    numericUpDownFreq.Value = Convert.ToInt32(RspStrIndex);
                    RspStrIndex = RspStr[1].Split(',')[1];
                    RspStrIndex = RspStrIndex.Substring(0, RspStrIndex.IndexOf('\r'));
                    numericUpDownFreqStep.Value = Convert.ToInt32(RspStrIndex);
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                serialPortWrite(Cmd.Retry, true);
                if (ATIsOK(OKRsp, 1500))
                {
                    RspStr = ComRecv.Split(':');
                    // Retry interval comes before the ',' and retry count after it, parsed the
                    // same way as frequency.
                    RspStrIndex = RspStr[1].Substring(0, RspStr[1].IndexOf(','));
                    OldDevParam[DevModel.Retry] = RspStrIndex;
                    numericUpDownRetryInterval.Value = Convert.ToInt32(RspStrIndex);
                    RspStrIndex = RspStr[1].Split(',')[1];
                    RspStrIndex = RspStrIndex.Substring(0, RspStrIndex.IndexOf('\r'));
                    numericUpDownRetryTimes.Value = Convert.ToInt32(RspStrIndex);
                }
                else
                {
                    DisStrNormal("参数获取失败，请先进入配置状态或检查串口参数和设备连线。\r\n");
                    isError = true;
                    goto L1;
                }

                // Reached only when every query succeeded; SetParam refuses to write unless this
                // flag or ImportParamSuccess is set.
                GetParamSuccess = true;
                // An exception thrown here is caught below and reported like any parsing failure.
                ReadWorkModeParmeter();
            L1:;
            }
            catch (Exception ex)
            {
                // Only the message is kept here, whereas SetParam reports the full ex.ToString().
                ErrorStr = (ErrorStr + "操作异常：" + ex.Message);
            }
            finally
            {
                // Clearing ThreadAlive in finally releases the flag on every exit path, including
                // exceptions and the jumps to L1.
                ThreadAlive = false;
                // Success is shown only with no exception text and no reported failure; for a
                // reported failure the message was already shown, so only exception text is added.
                if ((ErrorStr == "") && (isError == false))
                {
                    DisStrNormal("参数获取成功。\r\n");
                }
                else
                {
                    if (ErrorStr != "")
                    {
                        DisStrNormal(ErrorStr + "\r\n");
                    }
                    ErrorStr = "";
                }
                isError = false;
                // Runs on every exit path, success or failure.
                EnableEnvenHandle();
            }
        }
        #endregion

        #region 界面操作事件，右侧按钮
        private void buttonSetParam_Click(object sender, EventArgs e)
        {
            // Without an open port no worker is started and only a message is shown.
            if (!serialPort1.IsOpen)
            {
                DisStrNormal("未打开串口\r\n");
            }
            else
            {
                try
                {
                    // This allows only one worker at a time. The flag is set before Start: a write
                    // refused at once clears it before a later line would run, which left it stuck.
                    if (!ThreadAlive)
                    {
                        // NumericUpDownTakeText runs on the UI thread before the worker starts.
                        NumericUpDownTakeText();
                        ThreadSetParam = new Thread(new ThreadStart(SetParam));
                        ThreadAlive = true;
                        ThreadSetParam.Start();
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers only creating and starting the thread; failures inside
                    // SetParam are handled in its own catch.
                    DisStrNormal(ex.ToString() + "\r\n");
                }
            }
        }
        /// <summary>
        /// 设置参数
        /// </summary>
        private void SetParam()
        {
            string cmdStr = "";
            string checkBoxStr = "";
            string workModeSelectStr = "";
            string chModeStr = "";
            string tmodeModeSelectStr = "";
            try
            {
                ErrorStr = "";
                // Writing is refused until parameters were read or imported; the return still runs
                // finally, which shows the message.
                if (!GetParamSuccess && !ImportParamSuccess)
                {
                    ErrorStr += "请先正确读取设备参数或导入参数\r\n";
                    return;
                }

                DisStrNormal("设置并保存参数\r\n");
                // SelectedItem?.ToString() leaves a field empty when nothing is selected instead
                // of throwing.
                cmdStr = "UART1=" + comboBoxDevBaud.SelectedItem?.ToString() + ","
                                + comboBoxDevDataBits.SelectedItem?.ToString() + ","
                                + comboBoxDevStopBits.SelectedItem?.ToString() + ","
                                + comboBoxDevParity.SelectedItem?.ToString();
                // From here each step sends one command and returns at the first failure, so the
                // later settings are not sent while the earlier ones stay applied on the device.
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "串口参数设置失败\r\n";
                    return;
                }
                
                cmdStr = "UARTTL1=" + numericUpDownPackTime.Value.ToString() + "," + numericUpDownPackLenth.Value.ToString();
                serialPortWrite(cmdStr, true);
                if(!ATIsOK(OKRsp,1500))
                {
                    ErrorStr += "设置打包时间和长度失败\r\n";
                    return;
                }

                if(checkBoxCache.Checked) { checkBoxStr = "ON"; } else { checkBoxStr = "OFF"; }
                cmdStr = "CACHE1=" + checkBoxStr;
                serialPortWrite(cmdStr, true);
                if(!ATIsOK(OKRsp,1500))
                {
                    ErrorStr += "串口缓存设置失败\r\n";
                    return;
                }

                if (checkBoxEcho.Checked) {checkBoxStr = "ON"; } else { checkBoxStr = "OFF";}
                cmdStr = "ECHO=" + checkBoxStr;
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "回显设置失败\r\n";
                    return;
                }

                cmdStr = "BOOTINFO=" + textBoxBootInfo.Text;
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "设置启动信息失败\r\n";
                    return;
                }

                if(checkBoxBootInfo.Checked) { checkBoxStr = "ON"; } else { checkBoxStr = "OFF";}
                cmdStr = "BOOTINFOEN=" + checkBoxStr;
                serialPortWrite(cmdStr, true);
                if(!ATIsOK(OKRsp,1500))
                {
                    ErrorStr += "设置启动信息使能失败\r\n";
                    return;
                }

                cmdStr = "ADDR=" + numericUpDownAddr.Value.ToString();
                serialPortWrite(cmdStr, true);
                if(!ATIsOK(OKRsp,1500))
                {
                    ErrorStr += "设置本机地址失败\r\n";
                    return;
                }

                // Point and broadcast send only WMODE; the master/slave case sends its role as
                // TMODE first, then WMODE=MS.
                if (radioButtonPoint.Checked) { workModeSelectStr = "FP"; }
                else if (radioButtonBroadcast.Checked) { workModeSelectStr = "BRD"; }
                else
                {
                    workModeSelectStr = "MS";
                    // If neither role button is checked the command goes out as "TMODE=" with an
                    // empty value.
                    if (radioButtonMaster.Checked) { tmodeModeSelectStr = "MASTER"; }
                    if (radioButtonSlave.Checked) { tmodeModeSelectStr = "SLAVE"; }
                    cmdStr = "TMODE=" + tmodeModeSelectStr;
                    serialPortWrite(cmdStr, true);
                    if (!ATIsOK(OKRsp, 1500))
                    {
                        ErrorStr += "设置主从模式失败\r\n";
                        return;
                    }
                }
                cmdStr = "WMODE=" + workModeSelectStr;
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "设置工作模式失败\r\n";
                    return;
                }

                // Mirrors the read: the channel-mode command is sent only when DipSw is set.
                if (DipSw)
                {
                    if (radioButtonChDial.Checked) { chModeStr = "HW"; } else { chModeStr = "SW"; }
                    cmdStr = "CHMODE=" + chModeStr;
                    serialPortWrite(cmdStr, true);
                    if (!ATIsOK(OKRsp, 1500))
                    {
                        ErrorStr += "设置信道模式失败\r\n";
                        return;
                    }
                }

                cmdStr = "CH=" + numericUpDownCh.Value.ToString();
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "设置信道失败\r\n";
                    return;
                }

                // The index is shifted back to the device's 1-based speed, e.g. index 2 sends
                // SPEED=3.
                cmdStr = "SPEED=" + (comboBoxFre.SelectedIndex + 1).ToString();
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "设置通信速率失败\r\n";
                    return;
                }

                cmdStr = "FREQ=" + numericUpDownFreq.Value.ToString() + "," + numericUpDownFreqStep.Value.ToString();
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "设置通信频率失败\r\n";
                    return;
                }

                // An empty key box sends no KEY command, so the device keeps its current key.
                if (textBoxKey.Text != "")
                {
                    cmdStr = "KEY=" + textBoxKey.Text;
                    serialPortWrite(cmdStr, true);
                    if (!ATIsOK(OKRsp, 1500))
                    {
                        ErrorStr += "设置加密字失败\r\n";
                        return;
                    }
                }

                // Retransmission is the last command, so reaching the end of the try means every
                // earlier reply was accepted.
                cmdStr = "RETRANS=" + numericUpDownRetryInterval.Value.ToString() + "," + numericUpDownRetryTimes.Value.ToString();
                serialPortWrite(cmdStr, true);
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "设置重发参数失败\r\n";
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorStr = (ErrorStr + "操作异常：" + ex.ToString());
            }
            finally
            {
                // As in GetParam, the flag is released in finally so the button can start a new
                // worker after any outcome.
                ThreadAlive = false;
                // ErrorStr is empty only when every command got its reply, since each failure and
                // the catch append to it.
                if (ErrorStr == "")
                {
                    DisStrNormal("设置并保存参数成功\r\n");
                }
                else
                {
                    DisStrNormal(ErrorStr + "\r\n");
                    ErrorStr = "";
                }

            }
        }
        #endregion

        #region 界面操作事件，左侧标签页

        /// <summary>
        /// Each header toggles its panel; the caption starts with "+" while the panel is hidden and
        /// "-" while it is shown.
        /// </summary>
        private void labelWorkMode1_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelWorkMode1.Visible)
            {
                labelWorkMode1.Text = "+ 工作模式";
                tableLayoutPanelWorkMode1.Visible = false;
            }
            else
            {
                labelWorkMode1.Text = "- 工作模式";
                tableLayoutPanelWorkMode1.Visible = true;
            }
        }

        /// <summary>
        /// Same toggle for the second work-mode panel; all four work-mode headers use the same
        /// caption text.
        /// </summary>
        private void labelWorkMode2_Click(object sender, EventArgs e)
        {
            if(tableLayoutPanelWorkMode2.Visible)
            {
                labelWorkMode2.Text = "+ 工作模式";
                tableLayoutPanelWorkMode2.Visible = false;
            }
            else
            {
                labelWorkMode2.Text= "- 工作模式";
                tableLayoutPanelWorkMode2.Visible=true;
            }
        }

        private void labelWorkMode3_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelWorkMode3.Visible)
            {
                labelWorkMode3.Text = "+ 工作模式";
                tableLayoutPanelWorkMode3.Visible = false;
            }
            else
            {
                labelWorkMode3.Text = "- 工作模式";
                tableLayoutPanelWorkMode3.Visible = true;
            }
        }

        private void labelWorkMode4_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelWorkMode4.Visible)
            {
                labelWorkMode4.Text = "+ 工作模式";
                tableLayoutPanelWorkMode4.Visible = false;
            }
            else
            {
                labelWorkMode4.Text = "- 工作模式";
                tableLayoutPanelWorkMode4.Visible = true;
            }
        }

        /// <summary>
        /// Server panels A to D each toggle independently with the same caption text.
        /// </summary>
        private void labelServerA_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelServerA.Visible)
            {
                labelServerA.Text = "+ 服务器参数";
                tableLayoutPanelServerA.Visible = false;
            }
            else
            {
                labelServerA.Text = "- 服务器参数";
                tableLayoutPanelServerA.Visible = true;
            }
        }

        private void labelServerB_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelServerB.Visible)
            {
                labelServerB.Text = "+ 服务器参数";
                tableLayoutPanelServerB.Visible = false;
            }
            else
            {
                labelServerB.Text = "- 服务器参数";
                tableLayoutPanelServerB.Visible = true;
            }
        }

        private void labelServerC_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelServerC.Visible)
            {
                labelServerC.Text = "+ 服务器参数";
                tableLayoutPanelServerC.Visible = false;
            }
            else
            {
                labelServerC.Text = "- 服务器参数";
                tableLayoutPanelServerC.Visible = true;
            }
        }

        private void labelServerD_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelServerD.Visible)
            {
                labelServerD.Text = "+ 服务器参数";
                tableLayoutPanelServerD.Visible = false;
            }
            else
            {
                labelServerD.Text = "- 服务器参数";
                tableLayoutPanelServerD.Visible = true;
            }
        }

        /// <summary>
        /// The heartbeat, registration, data, HTTP, MQTT and cloud headers below follow the same
        /// show/hide pattern.
        /// </summary>
        private void labelServerAHeart_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelServerAHeart.Visible)
            {
                labelServerAHeart.Text = "+ 心跳包";
                tableLayoutPanelServerAHeart.Visible = false;
            }
            else
            {
                labelServerAHeart.Text = "- 心跳包";
                tableLayoutPanelServerAHeart.Visible = true;
            }
        }

        private void labelServerAReg_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelServerAReg.Visible)
            {
                labelServerAReg.Text = "+ 注册包";
                tableLayoutPanelServerAReg.Visible = false;
            }
            else
            {
                labelServerAReg.Text = "- 注册包";
                tableLayoutPanelServerAReg.Visible = true;
            }
        }

        private void labelData_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelData.Visible)
            {
                labelData.Text = "+ 数据包";
                tableLayoutPanelData.Visible = false;
            }
            else
            {
                labelData.Text = "- 数据包";
                tableLayoutPanelData.Visible = true;
            }
        }

        private void labelServerAHttp_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelServerAHttp.Visible)
            {
                labelServerAHttp.Text = "+ HTTP参数";
                tableLayoutPanelServerAHttp.Visible = false;
            }
            else
            {
                labelServerAHttp.Text = "- HTTP参数";
                tableLayoutPanelServerAHttp.Visible = true;
            }
        }

        private void labelMqtt1_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelMqtt1Con.Visible)
            {
                labelMqtt1.Text = "+ MQTT连接参数";
                tableLayoutPanelMqtt1Con.Visible = false;
            }
            else
            {
                labelMqtt1.Text = "- MQTT连接参数";
                tableLayoutPanelMqtt1Con.Visible = true;
            }
        }

        private void labelMqtt1SubPub_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelMqtt1SubPub.Visible)
            {
                labelMqtt1SubPub.Text = "+ MQTT订阅发布参数";
                tableLayoutPanelMqtt1SubPub.Visible = false;
            }
            else
            {
                labelMqtt1SubPub.Text = "- MQTT订阅发布参数";
                tableLayoutPanelMqtt1SubPub.Visible = true;
            }
        }

        private void labelMqtt1Will_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelMqtt1Will.Visible)
            {
                labelMqtt1Will.Text = "+ MQTT遗嘱参数";
                tableLayoutPanelMqtt1Will.Visible = false;
            }
            else
            {
                labelMqtt1Will.Text = "- MQTT遗嘱参数";
                tableLayoutPanelMqtt1Will.Visible = true;
            }
        } 

        private void labelAli_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelAli.Visible)
            {
                labelAli.Text = "+ 阿里云直连参数";
                tableLayoutPanelAli.Visible = false;
            }
            else
            {
                labelAli.Text = "- 阿里云直连参数";
                tableLayoutPanelAli.Visible = true;
            }
        }
        #endregion

        #region 禁用启用一些控件，选择框联动
        private void comboBoxWorkMode1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indices 0 and 6 both hide the whole tab, 1 and 2 share the TCP/UDP layout, and any
            // index outside 0..7, including -1 for no selection, changes nothing.
            switch (comboBoxWorkMode1.SelectedIndex)
            {
                case 0: HideTab1All(); break;
                case 1: WorkMode1DisTcpUdp(); break;
                case 2: WorkMode1DisTcpUdp(); break;
                case 3: WorkMode1DisHttp();break;
                case 4: WorkMode1DisSms();break;
                case 5:WorkMode1DisMqtt();break;
                case 6:HideTab1All();break;
                case 7:WorkMode1DisAli();break;
            }
        }
        #endregion
    }


}
