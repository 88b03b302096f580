/*
 * Runs a serial terminal that configures a module with AT commands. Button handlers open and close
 * the port, saving its settings into the OldDevParam JSON, and send typed text or hex, while
 * worker threads enter and leave command mode. Received bytes go from DataReceived into two places
 * under RecvLock: recvArray, a contiguous buffer that ATIsOK searches for replies, and Qrecv, a
 * queue of chunks that DisRev drains to the log. Timer1 is pushed back on every arrival, so
 * CheckStatus shows data after a quiet gap unless a worker has set Waiting. Workers call
 * serialPortWrite and then ATIsOK, ThreadAlive allows one worker at a time, and ErrorStr collects
 * messages that are shown when the worker ends.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Management;

namespace EVDANOR
{
    public partial class FormMain : Form
    {
        // Modbus CRC-16 lookup tables walked by CRC16: aucCRCHi supplies the next low register
        // byte and aucCRCLo the next high register byte.
        private static readonly byte[] aucCRCHi = new byte[]
        {
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40,
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40,
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40, 0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41,
            0x00, 0xC1, 0x81, 0x40, 0x01, 0xC0, 0x80, 0x41, 0x01, 0xC0, 0x80, 0x41, 0x00, 0xC1, 0x81, 0x40
        };

        private static readonly byte[] aucCRCLo = new byte[]
        {
            0x00, 0xC0, 0xC1, 0x01, 0xC3, 0x03, 0x02, 0xC2, 0xC6, 0x06, 0x07, 0xC7, 0x05, 0xC5, 0xC4, 0x04,
            0xCC, 0x0C, 0x0D, 0xCD, 0x0F, 0xCF, 0xCE, 0x0E, 0x0A, 0xCA, 0xCB, 0x0B, 0xC9, 0x09, 0x08, 0xC8,
            0xD8, 0x18, 0x19, 0xD9, 0x1B, 0xDB, 0xDA, 0x1A, 0x1E, 0xDE, 0xDF, 0x1F, 0xDD, 0x1D, 0x1C, 0xDC,
            0x14, 0xD4, 0xD5, 0x15, 0xD7, 0x17, 0x16, 0xD6, 0xD2, 0x12, 0x13, 0xD3, 0x11, 0xD1, 0xD0, 0x10,
            0xF0, 0x30, 0x31, 0xF1, 0x33, 0xF3, 0xF2, 0x32, 0x36, 0xF6, 0xF7, 0x37, 0xF5, 0x35, 0x34, 0xF4,
            0x3C, 0xFC, 0xFD, 0x3D, 0xFF, 0x3F, 0x3E, 0xFE, 0xFA, 0x3A, 0x3B, 0xFB, 0x39, 0xF9, 0xF8, 0x38,
            0x28, 0xE8, 0xE9, 0x29, 0xEB, 0x2B, 0x2A, 0xEA, 0xEE, 0x2E, 0x2F, 0xEF, 0x2D, 0xED, 0xEC, 0x2C,
            0xE4, 0x24, 0x25, 0xE5, 0x27, 0xE7, 0xE6, 0x26, 0x22, 0xE2, 0xE3, 0x23, 0xE1, 0x21, 0x20, 0xE0,
            0xA0, 0x60, 0x61, 0xA1, 0x63, 0xA3, 0xA2, 0x62, 0x66, 0xA6, 0xA7, 0x67, 0xA5, 0x65, 0x64, 0xA4,
            0x6C, 0xAC, 0xAD, 0x6D, 0xAF, 0x6F, 0x6E, 0xAE, 0xAA, 0x6A, 0x6B, 0xAB, 0x69, 0xA9, 0xA8, 0x68,
            0x78, 0xB8, 0xB9, 0x79, 0xBB, 0x7B, 0x7A, 0xBA, 0xBE, 0x7E, 0x7F, 0xBF, 0x7D, 0xBD, 0xBC, 0x7C,
            0xB4, 0x74, 0x75, 0xB5, 0x77, 0xB7, 0xB6, 0x76, 0x72, 0xB2, 0xB3, 0x73, 0xB1, 0x71, 0x70, 0xB0,
            0x50, 0x90, 0x91, 0x51, 0x93, 0x53, 0x52, 0x92, 0x96, 0x56, 0x57, 0x97, 0x55, 0x95, 0x94, 0x54,
            0x9C, 0x5C, 0x5D, 0x9D, 0x5F, 0x9F, 0x9E, 0x5E, 0x5A, 0x9A, 0x9B, 0x5B, 0x99, 0x59, 0x58, 0x98,
            0x88, 0x48, 0x49, 0x89, 0x4B, 0x8B, 0x8A, 0x4A, 0x4E, 0x8E, 0x8F, 0x4F, 0x8D, 0x4D, 0x4C, 0x8C,
            0x44, 0x84, 0x85, 0x45, 0x87, 0x47, 0x46, 0x86, 0x82, 0x42, 0x43, 0x83, 0x41, 0x81, 0x80, 0x40
        };

        /// <summary>
        /// CRC校验函数
        /// </summary>
        /// <param name="pucFrame">校验的数组</param>
        /// <param name="usLen">校验的长度</param>
        /// <returns></returns>
        public static int CRC16(byte[] pucFrame, int usLen)
        {
            // The register starts as 0xFFFF, split into two bytes, and the result comes only from
            // table lookups with no bit loop. usLen must not exceed pucFrame.Length, or the
            // indexing throws. A zero or negative usLen skips the loop and returns 0xFFFF.
            int i = 0;
            byte ucCRCHi = 0xFF;
            byte ucCRCLo = 0xFF;
            UInt16 iIndex = 0x0000;
            while (usLen-- > 0)
            {
                // The low register byte XOR the next data byte is always 0..255, so the index is
                // always inside both 256-entry tables.
                iIndex = (UInt16)(ucCRCLo ^ pucFrame[i++]);
                ucCRCLo = (byte)(ucCRCHi ^ aucCRCHi[iIndex]);
                ucCRCHi = aucCRCLo[iIndex];
            }
            // The high register byte goes into bits 8..15 and the low byte into bits 0..7, so the
            // result is always in 0..0xFFFF.
            return ucCRCHi << 8 | ucCRCLo;
        }
        /// <summary>
        /// 参数添加，设置界面不对应参数传入参数文件
        /// </summary>
        /// <param name="name">添加name</param>
        /// <param name="prop">添加JProperty类型，name--value形式</param>
        private void DevParamAdd(string name, JProperty prop)
        {
            // OldDevParam holds one JObject section per name, for example "system". A missing
            // section is created holding just this property.
            if (OldDevParam.GetValue(name) == null)
            {
                OldDevParam.Add(name, new JObject(prop));
            }
            else
            {
                // An existing section is updated in place. A property that is already there is
                // overwritten, so calling twice with "baud" keeps only the last value. If the
                // value stored under name is not a JObject, the cast throws InvalidCastException.
                JObject tempJObject = (JObject)OldDevParam[name];
                tempJObject[prop.Name] = prop.Value;
            }
        }

        #region 将界面间隔相同的label设置成点击后触发table隐藏或展示的函数
        /// <summary>
        /// A leading "+" on the label means the table is collapsed and "-" means it is shown. Each
        /// click flips both the text and the visibility.
        /// </summary>
        private void labelPoll_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelPoll.Visible == true)
            {
                labelPoll.Text = @"+ 自定义轮询参数";
                tableLayoutPanelPoll.Visible = false;
            }
            else
            {
                labelPoll.Text = @"- 自定义轮询参数";
                tableLayoutPanelPoll.Visible = true;
            }
        }

        /// <summary>
        /// Same toggle as labelPoll_Click, applied to tableLayoutPanelIoAdc and its label.
        /// </summary>
        private void labelIoAdc_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelIoAdc.Visible == true)
            {
                labelIoAdc.Text = @"+ 数字量和模拟量参数";
                tableLayoutPanelIoAdc.Visible = false;
            }
            else
            {
                labelIoAdc.Text = @"- 数字量和模拟量参数";
                tableLayoutPanelIoAdc.Visible = true;
            }
        }

        /// <summary>
        /// Same toggle, applied to tableLayoutPanelLoRa and its label.
        /// </summary>
        private void labelLoRa_Click(object sender, EventArgs e)
        {
            if (tableLayoutPanelLoRa.Visible == true)
            {
                labelLoRa.Text = @"+ LoRa参数";
                tableLayoutPanelLoRa.Visible = false;
            }
            else
            {
                labelLoRa.Text = @"- LoRa参数";
                tableLayoutPanelLoRa.Visible = true;
            }
        }
        #endregion

        /// <summary>
        /// 进入AT配置模式
        /// </summary>
        private void buttonEnterAT_Click(object sender, EventArgs e)
        {
            // This runs on the UI thread, so it writes to the log box directly. With the port
            // closed it only prints a hint and starts no thread.
            if (!serialPort1.IsOpen)
            {
                if (checkBoxDisTime.Checked == true)
                {
                    richTextBoxRev.AppendText(DateTime.Now.ToString() + "\r\n");
                }
                richTextBoxRev.AppendText("请先打开串口！\r\n");
            }
            else
            {
                try
                {
                    // ThreadAlive is shared by the enter, exit and read-parameter threads, so only
                    // one of them can talk to the module at a time. It is set before Start, and the
                    // worker clears it in its finally block.
                    if (!ThreadAlive)      //线程不存在时才创建
                    {
                        // A click made while another worker holds ThreadAlive is ignored without
                        // any message.
                        ThreadGetParam = new Thread(EnterCMD);
                        ThreadAlive = true;
                        ThreadGetParam.Start();
                    }
                }
                catch (Exception ex)
                {
                    if (checkBoxDisTime.Checked == true)
                    {
                        richTextBoxRev.AppendText(DateTime.Now.ToString() + "\r\n");
                    }
                    richTextBoxRev.AppendText(ex.ToString() + "\r\n");
                }
            }
        }

        /// <summary>
        /// 进入AT命令模式
        /// </summary>
        private void EnterCMD()
        {
            try
            {
                // The handshake sends "+++", waits up to 500 ms for "a", answers "a", then waits
                // up to 500 ms for "ok". Waiting is set after each write so CheckStatus leaves the
                // reply in recvArray for ATIsOK to find. If CheckStatus flushed it, DisRev would
                // replace recvArray and the match would be lost.
                Waiting = false;

                // 进入配置模式
                serialPortWrite("+++", false);
                Waiting = true;
                if (ATIsOK("a", 500))
                {
                    serialPortWrite("a", false);
                    Waiting = true;
                    if (ATIsOK("ok", 500))
                    {
                        DisStrNormal("已经进入AT模式\r\n");
                        // IsATMode becomes true only after both replies arrive. The return still
                        // runs the finally block, so ThreadAlive is cleared.
                        IsATMode = true;
                        return;
                    }
                }
                // ErrorStr is appended to, not replaced, and the finally block empties it after
                // display.
                ErrorStr += " 未能进入配置模式或设备已经在配置模式 \r\n 尝试直接读取参数，如不能读取请检查串口设置信息和设备连线";
                IsATMode = false;
            }
            catch (Exception ex)
            {
                ErrorStr += "操作异常：" + ex.ToString();
            }
            finally
            {
                // ThreadAlive is cleared on every exit path, including exceptions. Without this,
                // the enter, exit and read buttons would never start another worker.
                ThreadAlive = false;
                if (ErrorStr != "")
                {
                    DisStrNormal(ErrorStr + "\r\n");
                    ErrorStr = "";
                }
            }
        }
        /// <summary>
        /// 将接收的字符串与比较的字符串匹配，判断命令响应
        /// </summary>
        /// <param name="cmpStr"></param>
        /// <param name="millisecond"></param>
        /// <returns></returns>
        private bool ATIsOK(string cmpStr, int millisecond)
        {
            // Polls at most millisecond/BaudWeight rounded up times. At 9600 baud BaudWeight is
            // 46, so a 500 ms budget gives 11 polls, about 506 ms.
            try
            {
                //根据发送的命令来确定最大等待的时长，
                while (millisecond > 0)
                {
                    Thread.Sleep(BaudWeight);
                    millisecond -= BaudWeight;
                    // The whole recvArray is decoded on every poll. The unused zero tail only adds
                    // '\0' characters, which do not affect the search. ComRecv keeps this last
                    // decoding, and ExitCMD reads it after a failed call.
                    ComRecv = Encoding.Default.GetString(recvArray);
                    if (ComRecv.IndexOf(cmpStr) >= 0)
                    {
                        // A match wins over the other checks. The reply is shown only when a
                        // worker is waiting, and Waiting is then cleared so CheckStatus resumes
                        // flushing.
                        if (Waiting == true)
                        {
                            DisRev();       //对接收区进行字符转换并显示
                            Waiting = false;
                        }
                        return true;
                    }
                    else if (ComRecv.Contains("CMD_FORMAT"))
                    {
                        // "CMD_FORMAT" ends the wait at once with false rather than using up the
                        // rest of the budget.
                        DisRev();       //对接收区进行字符转换并显示
                        Waiting = false;
                        return false;
                    }
                    else if (!serialPort1.IsOpen)
                    {
                        Waiting = false;
                        return false;
                    }
                }
                //循环结束后仍未发现，则表明接收的数据中没有该数据
                DisRev();               //对接收区进行字符转换并显示
                Waiting = false;
                return false;
            }
            catch (Exception ex)
            {
                // ATIsOK runs on worker threads, so the error text is marshalled to the UI thread.
                Invoke(new Action(() =>
                {
                    if (checkBoxDisTime.Checked == true)
                    {
                        richTextBoxRev.AppendText(DateTime.Now.ToString() + "\r\n");
                    }
                    richTextBoxRev.AppendText(ex.ToString() + "\r\n");
                }));
                Waiting = false;
                return false;
            }
        }
        /// <summary>
        /// 退出AT命令模式
        /// </summary>
        private void buttonExitAT_Click(object sender, EventArgs e)
        {
            // Unlike entering AT mode, no timestamp is printed here and there is no try/catch. The
            // worker uses its own thread field but shares the ThreadAlive gate.
            if (!serialPort1.IsOpen)
            {
                richTextBoxRev.AppendText("未打开串口\r\n");
            }
            else
            {
                if (!this.ThreadAlive)      //线程不存在时才创建
                {
                    // ExitCMD runs on a new thread so the UI stays responsive while it polls for
                    // the reply.
                    ThreadGoToTrans = new System.Threading.Thread(this.ExitCMD);
                    this.ThreadAlive = true;
                    ThreadGoToTrans.Start();
                }
            }
        }

        private void ExitCMD()
        {
            try
            {
                // ErrorStr is reset here, so text left by an earlier worker is dropped and success
                // can be judged by ErrorStr staying empty.
                ErrorStr = "";
                // The exit command is resent while the module replies with "CMD_FORMAT", three
                // tries in all. Any other failure, or the third "CMD_FORMAT", stops the loop and
                // records an error.
                int tries = 3;
                while (true)
                {
                    // With isCmd true, serialPortWrite wraps the command as "AT+" + command +
                    // "\r\n" and sets Waiting.
                    serialPortWrite(Cmd.ExitCmd, true);
                    if (ATIsOK(OKRsp, 500) == true)
                    {
                        break;
                    }
                    else if (ComRecv.Contains("CMD_FORMAT") && --tries > 0)
                    {
                        DisStrNormal("退出命令模式失败，正在重试退出。\r\n");
                    }
                    else
                    {
                        ErrorStr = "设置不在配置状态或设备无响应。\r\n";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorStr += "操作异常：" + ex.ToString();
            }
            finally
            {
                this.ThreadAlive = false;
                // IsATMode is cleared only when the exit succeeded. On failure the module is still
                // treated as being in command mode.
                if (ErrorStr == "")
                {
                    Invoke(new Action(() =>
                    {
                        if (checkBoxDisTime.Checked == true)
                        {
                            richTextBoxRev.AppendText(DateTime.Now.ToString() + "[RX]\r\n");
                        }
                        richTextBoxRev.AppendText("已退出命令模式。\r\n");
                    }));
                    IsATMode = false;
                }
                else
                {
                    DisStrNormal(ErrorStr);
                    ErrorStr = "";
                }
            }
        }
        /// <summary>
        /// 获得串口参数，加入到配置文件，点击打开和关闭串口改变串口状态
        /// </summary>
        private void buttonOpenSerialPort_Click(object sender, EventArgs e)
        {
            // Opening the port applies each combo-box setting to serialPort1 and records it under
            // "system" through DevParamAdd, then opens the port and saves. Closing only closes the
            // port and re-enables the controls.
            try
            {
                if (comboBoxCOM.SelectedItem == null)
                {
                    MessageBox.Show("请先选择串口号", "提示");
                    return;
                }
                if (!serialPort1.IsOpen)
                {
                    // SelectedItem is known to be non-null at this point, so ToString cannot
                    // throw.
                    JProperty tempJProperty = new JProperty("COM", comboBoxCOM.SelectedItem.ToString());

                    //判断是否选择了串口号
                    if (comboBoxCOM.SelectedIndex < 0)
                    {
                        MessageBox.Show("请先选择和设备连接的串口号！", "提示");
                        return;
                    }
                    serialPort1.PortName = comboBoxCOM.SelectedItem.ToString();
                    DevParamAdd("system", tempJProperty);

                    serialPort1.BaudRate = Convert.ToInt32(comboBoxBaud.SelectedItem);
                    tempJProperty = new JProperty("baud", comboBoxBaud.SelectedItem.ToString());
                    DevParamAdd("system", tempJProperty);

                    // Indexes 0..4 map to None, Odd, Even, Mark and Space. Any other index keeps
                    // the port's current parity, which is what gets recorded.
                    if (comboBoxParity.SelectedIndex == 0)
                    {
                        serialPort1.Parity = Parity.None;
                    }
                    else if (comboBoxParity.SelectedIndex == 1)
                    {
                        serialPort1.Parity = Parity.Odd;
                    }
                    else if (comboBoxParity.SelectedIndex == 2)
                    {
                        serialPort1.Parity = Parity.Even;
                    }
                    else if (comboBoxParity.SelectedIndex == 3)
                    {
                        serialPort1.Parity = Parity.Mark;
                    }
                    else if (comboBoxParity.SelectedIndex == 4)
                    {
                        serialPort1.Parity = Parity.Space;
                    }
                    // Parity is stored as its upper-case enum name, so Parity.Even is saved as
                    // "EVEN".
                    tempJProperty = new JProperty("parity", serialPort1.Parity.ToString().ToUpper());
                    DevParamAdd("system", tempJProperty);

                    serialPort1.DataBits = Convert.ToInt32(comboBoxDataBits.SelectedItem);
                    tempJProperty = new JProperty("databits", comboBoxDataBits.SelectedItem.ToString());
                    DevParamAdd("system", tempJProperty);
                    // Only indexes 0 and 1 are handled. Any other index keeps the current StopBits
                    // and records no "stopbits" entry.
                    if (comboBoxStopBits.SelectedIndex == 0)
                    {
                        serialPort1.StopBits = StopBits.One;
                        tempJProperty = new JProperty("stopbits", "1");
                        DevParamAdd("system", tempJProperty);
                    }
                    else if (comboBoxStopBits.SelectedIndex == 1)
                    {
                        serialPort1.StopBits = StopBits.Two;
                        tempJProperty = new JProperty("stopbits", "2");
                        DevParamAdd("system", tempJProperty);
                    }
                    // The settings are applied before Open. If Open throws (port missing or busy),
                    // the catch resets the controls, but the "system" entries are already in
                    // OldDevParam and SaveParam is skipped.
                    serialPort1.Open();
                    buttonOpenSerialPort.Text = "关闭串口";

                    DisStrNormal(comboBoxCOM.SelectedItem.ToString() + "打开成功！\r\n");
                    comboBoxCOM.Enabled = false;
                    comboBoxBaud.Enabled = false;
                    comboBoxParity.Enabled = false;
                    comboBoxDataBits.Enabled = false;
                    comboBoxStopBits.Enabled = false;

                    SaveParam();        //将串口参数保存到本地

                    // BaudWeight uses integer division: 9600 gives 6+40=46 and 115200 gives
                    // 0+40=40. It is both ATIsOK's poll step and the quiet gap Timer1 waits before
                    // showing data.
                    BaudWeight = (60000 / Convert.ToInt32(comboBoxBaud.SelectedItem)) + 40;
                }
                else if (serialPort1.IsOpen)
                {
                    // Closing does not clear PackBytes, recvArray or Qrecv, so unshown bytes
                    // remain until the next DisRev.
                    serialPort1.Close();
                    buttonOpenSerialPort.Text = "打开串口";
                    comboBoxCOM.Enabled = true;
                    comboBoxBaud.Enabled = true;
                    comboBoxParity.Enabled = true;
                    comboBoxDataBits.Enabled = true;
                    comboBoxStopBits.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure returns the controls to the closed-port state.
                MessageBox.Show(ex.Message, "error: 串口操作失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                buttonOpenSerialPort.Text = "打开串口";
                comboBoxCOM.Enabled = true;
                comboBoxBaud.Enabled = true;
                comboBoxParity.Enabled = true;
                comboBoxDataBits.Enabled = true;
                comboBoxStopBits.Enabled = true;
            }
        }

        /// <summary>
        /// Called from the UI thread and from worker threads, so messages to the log box go through
        /// Invoke. Returns false if the port is closed or writing throws.
        /// </summary>
        private bool serialPortWrite(string text, bool isCmd)
        {
            try
            {
                // Resets ComRecv before sending. ATIsOK fills it again when it polls.
                ComRecv = "";                //清空ATComRecv中的数据
                if (serialPort1.IsOpen == false)
                {
                    Invoke(new Action(() => richTextBoxRev.AppendText("请先打开串口！\r\n")));
                    return false;
                }
                if (isCmd)                                              //如果是AT指令
                {
                    // For example, text "ABC" is sent as "AT+ABC\r\n". Setting Waiting makes
                    // CheckStatus hold the reply for ATIsOK.
                    text = "AT+" + text + "\r\n";       //自动发送（添加AT+）
                    Waiting = true;                                  //等待命令响应
                }
                if (serialPort1.IsOpen)
                {
                    // Write(string) encodes with serialPort1.Encoding. The flag instead sends the
                    // text as UTF-8 bytes.
                    if (Utf8CodingFlag == false)
                    {
                        serialPort1.Write(text);
                    }
                    else
                    {
                        byte[] utf8Bytes = Encoding.UTF8.GetBytes(text);
                        serialPort1.Write(utf8Bytes, 0, utf8Bytes.Length);
                    }
                    // The counter adds the number of characters, so a multi-byte UTF-8 character
                    // counts as one.
                    SendBytes += text.Length;                         //发送的字节数
                    labelSendNum.Text = "发送：" + SendBytes.ToString();       //发送的字节数
                    // The echo is trimmed and CRLF is added back, then it is shown in the TX
                    // colour.
                    DisStr(text.Trim() + "\r\n", false);
                }
                else
                {
                    Thread.Sleep(300);
                }
                return true;
            }
            catch (Exception ex)
            {
                Invoke(new Action(() =>
                {
                    if (checkBoxDisTime.Checked == true)
                    {
                        richTextBoxRev.AppendText(DateTime.Now.ToString() + "\r\n");
                    }
                    richTextBoxRev.AppendText(ex.ToString() + "\r\n");
                }));
                return false;
            }
        }

        /// <summary>
        /// SerialPort raises this on a worker thread. CheckStatus also calls it with null args on
        /// Mono.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Pushing the one-shot timer back on every chunk means CheckStatus runs only after
                // BaudWeight ms with no new data. A reply that arrives in several pieces is
                // therefore shown as one block.
                Timer1.Change(BaudWeight, Timeout.Infinite);      //每次收到数据都重新计时
                // The count is taken under the lock too, and a count of 0 (an earlier reader took
                // the bytes) reads nothing: Read would otherwise wait for new data while holding
                // the lock.
                lock (RecvLock)
                {
                    SerialPort sp = (SerialPort)sender;
                    bytesToRead = sp.BytesToRead;
                    if (bytesToRead == 0) return;
                    byte[] tempBytesToRead = new byte[bytesToRead];
                    // Each chunk goes into two places: appended to recvArray at offset PackBytes
                    // for ATIsOK's text search, and queued in Qrecv for DisRev. The strict "<"
                    // keeps PackBytes below bytesMaxRecv.
                    if ((bytesToRead + PackBytes) < bytesMaxRecv)   //接收缓冲区尚未满
                    {
                        sp.Read(tempBytesToRead, 0, bytesToRead);
                        Array.Copy(tempBytesToRead, 0, recvArray, PackBytes, bytesToRead);
                        RecBytes += bytesToRead;
                        PackBytes += bytesToRead;
                        Qrecv.Enqueue(tempBytesToRead);
                    }
                    else            //接收缓冲区已满，立即处理
                    {
                        // When the buffer is full nothing is read, so the bytes stay in the port's
                        // input buffer, and the timer fires at once so CheckStatus can flush.
                        Timer1.Change(0, Timeout.Infinite);
                    }
                }
            }
            catch (Exception ex)
            {
                Invoke(new Action(() => richTextBoxRev.AppendText(ex.Message + "\r\n")));
            }
        }

        public void CheckStatus(object stateInfo)
        {
            // Stopping the timer first keeps it from firing again while this call runs. Every path
            // below re-arms it, so the timer keeps ticking every BaudWeight ms even when idle.
            Timer1.Change(Timeout.Infinite, Timeout.Infinite);
            // Mono never raises DataReceived, so there the timer reads the port itself; the read
            // re-arms the timer.
            if (Type.GetType("Mono.Runtime") != null && serialPort1.IsOpen && serialPort1.BytesToRead > 0 && serialPort1.BytesToRead + PackBytes < bytesMaxRecv)
            {
                serialPort1_DataReceived(serialPort1, null);
                return;
            }
            // An empty queue shows nothing. While Waiting is set the queue is left for the
            // worker's ATIsOK to display. Only otherwise is it flushed here.
            if (Qrecv.Count == 0)
            {
                Timer1.Change(BaudWeight, Timeout.Infinite);      //重新计时
            }
            else if (Waiting == true)
            {
                Timer1.Change(BaudWeight, Timeout.Infinite);      //重新计时
            }
            else
            {
                DisRev();
                Timer1.Change(BaudWeight, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Shows queued data and then resets the receive buffers. Invoke is synchronous, so a
        /// worker calling this blocks until the text is displayed.
        /// </summary>
        private void DisRev()
        {
            // The workers and the receive timer hand their output to the UI thread: Mono's X11
            // driver deadlocks when another thread appends to the log box.
            if (richTextBoxRev.InvokeRequired)
            {
                richTextBoxRev.Invoke(new Action(DisRev));
                return;
            }
            lock (RecvLock)
            {
                if (checkBoxHex.Checked == true)
                {
                    // Twice the capacity is enough: each queued chunk is shorter than
                    // bytesMaxRecv, and the drain stops once the total reaches bytesMaxRecv.
                    // Chunks still queued after that are shown by the next call.
                    byte[] bufferRec = new byte[bytesMaxRecv * 2];
                    int tempPackBytes = 0;
                    while (Qrecv.Count != 0 && tempPackBytes < bytesMaxRecv)
                    {
                        byte[] array_rcv = Qrecv.Dequeue();
                        Array.Copy(array_rcv, 0, bufferRec, tempPackBytes, array_rcv.Length);
                        tempPackBytes += array_rcv.Length;
                    }

                    if (checkBoxDisTime.Checked == true)
                    {
                        richTextBoxRev.AppendText(DateTime.Now.ToString() + " [RX HEX]\r\n");
                    }
                    richTextBoxRev.SelectionColor = Color.Green;
                    string buf = "";
                    // The hex dump covers PackBytes bytes, each as two upper-case hex digits and a
                    // space. For example, bytes 0x4F 0x4B show as "4F 4B ".
                    for (int i = 0; i < PackBytes; i++)
                    {
                        buf += bufferRec[i].ToString("X2") + " "; //窗体显示收到数据
                    }
                    richTextBoxRev.AppendText(buf + "\r\n");
                    richTextBoxRev.SelectionColor = Color.Black;
                }
                else
                {
                    if (Utf8CodingFlag == false)
                    {
                        byte[] bufferRec = new byte[bytesMaxRecv * 2];
                        int tempPackBytes = 0;
                        while (Qrecv.Count != 0 && tempPackBytes < bytesMaxRecv)
                        {
                            byte[] array_rcv = Qrecv.Dequeue();
                            Array.Copy(array_rcv, 0, bufferRec, tempPackBytes, array_rcv.Length);
                            tempPackBytes += array_rcv.Length;
                        }
                        // The oversized buffer is decoded in full, and only text before the first
                        // NUL is kept. "OK" followed by zeros shows as "OK\r\n" once the missing
                        // CRLF is added.
                        string str = Encoding.Default.GetString(bufferRec);
                        string tempString = str.Trim().Split('\0')[0];
                        if (tempString != "")
                        {
                            if (!tempString.EndsWith("\r\n"))
                            {
                                tempString += "\r\n";
                            }
                            DisStr(tempString, true);
                        }
                    }
                    else
                    {
                        Encoding gbk = Encoding.GetEncoding("gb2312");
                        byte[] bufferRec = new byte[bytesMaxRecv * 2];
                        int tempPackBytes = 0;
                        while (Qrecv.Count != 0 && tempPackBytes < bytesMaxRecv)
                        {
                            byte[] array_rcv = Qrecv.Dequeue();
                            Array.Copy(array_rcv, 0, bufferRec, tempPackBytes, array_rcv.Length);
                            tempPackBytes += array_rcv.Length;
                        }
                        // Only tempPackBytes bytes are converted. They are read as UTF-8,
                        // re-encoded to GB2312 and then decoded with the system default encoding.
                        byte[] gb_array = Encoding.Convert(Encoding.UTF8, gbk, bufferRec, 0, tempPackBytes);

                        string str = Encoding.Default.GetString(gb_array);
                        string tempString = str.Trim().Split('\0')[0];
                        if (tempString != "")
                        {
                            if (!tempString.EndsWith("\r\n"))
                            {
                                tempString += "\r\n";
                            }
                            DisStr(tempString, true);
                        }
                    }
                }
                // Resetting PackBytes and replacing recvArray with a zeroed array drops the data
                // from ATIsOK's view as well. That is why workers hold the timer off with Waiting
                // until they have matched their reply.
                labelReceiveNum.Text = "接收：" + RecBytes.ToString();
                PackBytes = 0;
                recvArray = new byte[bytesMaxRecv];
            }
        }

        /// <summary>
        /// 显示字符串
        /// </summary>
        public void DisStr(string strInput, bool StrRx)
        {
            // Marshals to the UI thread. StrRx selects the label and colour: received text is
            // green, sent text is blue.
            if (richTextBoxRev.InvokeRequired)
            {
                richTextBoxRev.Invoke(new Action<string, bool>(DisStr), strInput, StrRx);
                return;
            }
            Color tempColor = new Color();
            if (checkBoxDisTime.Checked == true)
            {
                if (StrRx)
                {
                    richTextBoxRev.AppendText(DateTime.Now.ToString() + " [RX ASCII]\r\n");
                }
                else
                {
                    richTextBoxRev.AppendText(DateTime.Now.ToString() + " [TX ASCII]\r\n");
                }
            }
            if (StrRx)
            {
                tempColor = Color.Green;
            }
            else
            {
                tempColor = Color.Blue;
            }
            // SelectionColor set at the end of the box applies to the text appended next.
            // Resetting it to black keeps later plain messages uncoloured.
            richTextBoxRev.SelectionColor = tempColor;
            richTextBoxRev.AppendText(strInput);
            richTextBoxRev.SelectionColor = Color.Black;
        }
        /// <summary>
        /// 显示黑色的字符串
        /// </summary>
        public void DisStrNormal(string strInput)
        {
            // Same marshalling as DisStr, but the text is left in the default colour and the
            // optional timestamp is tagged "[提示]".
            if (richTextBoxRev.InvokeRequired)
            {
                richTextBoxRev.Invoke(new Action<string>(DisStrNormal), strInput);
                return;
            }
            if (checkBoxDisTime.Checked == true)
            {
                richTextBoxRev.AppendText(DateTime.Now.ToString() + " [提示]\r\n");
            }
            richTextBoxRev.AppendText(strInput);
        }

        /// <summary>
        /// 清空接收框
        /// </summary>
        private void buttonRecvClear_Click(object sender, EventArgs e)
        {
            richTextBoxRev.Clear();
        }

        /// <summary>
        /// 发送数据：16进制，或按发送方式加"AT+"的文本
        /// </summary>
        private void buttonSend_Click(object sender, EventArgs e)
        {
            if (!serialPort1.IsOpen)
            {
                DisStrNormal("未打开串口\r\n");
                return;
            }
            // Hex mode sends raw bytes. Text mode goes through serialPortWrite, and only send-mode
            // index 0 adds the "AT+" prefix and CRLF.
            if (checkBoxHex.Checked)
            {
                ButtonSendHexData();
            }
            else
            {
                serialPortWrite(textBoxSend.Text, comboBoxCMDSendMode.SelectedIndex == 0);
                // A typed command waits for no reply, so the receive timer shows it.
                Waiting = false;
            }
        }

        /// <summary>
        /// 发送16进制数
        /// </summary>
        private void ButtonSendHexData()
        {
            // Spaces are removed and the text is converted to GB2312 bytes. ASCII hex digits are
            // then one byte each, while any non-ASCII character produces bytes above 0x7F that
            // fail the digit check. For example, "01 A3" becomes 0x30 0x31 0x41 0x33 and then
            // {0x01, 0xA3}.
            Encoding gbk = Encoding.GetEncoding("GB2312");
            string mstrInput = textBoxSend.Text.Replace(" ", "");
            byte[] dat_1 = Encoding.Convert(Encoding.UTF8, gbk, Encoding.UTF8.GetBytes(mstrInput));
            // The same message is shown for an odd digit count and for an invalid character.
            if (dat_1.Length % 2 != 0)                               //如果输入的字符不是偶数对，出现错误
            {
                richTextBoxRev.AppendText("请输入偶数位16进制字符！\r\n");
            }
            else
            {
                for (int i = 0; i < dat_1.Length; i++)               //判断输入的16进制字符中是否包含非法字符，如果包含出现提示
                {
                    if ((dat_1[i] < 0x30 || dat_1[i] > 0x39) &&
                        (dat_1[i] < 0x41 || dat_1[i] > 0x46) &&
                        (dat_1[i] < 0x61 || dat_1[i] > 0x66))
                    {
                        richTextBoxRev.AppendText("请输入偶数位16进制字符！\r\n");
                        return;
                    }
                }
                byte[] dat = StringToHex(dat_1, dat_1.Length);       //将16进制字符转化为16进制数值字符
                // The bytes are written straight to the port, so Utf8CodingFlag, the AT+ prefix
                // and Waiting play no part here.
                serialPort1.Write(dat, 0, dat.Length);               //调用SerialPort类的发送函数
                if (checkBoxDisTime.Checked == true)
                {
                    richTextBoxRev.AppendText(DateTime.Now.ToString() + " [TX HEX]\r\n");
                }
                richTextBoxRev.SelectionColor = Color.Blue;
                for (int i = 0; i < dat.Length; i++)
                {
                    richTextBoxRev.AppendText(dat[i].ToString("X2"));
                    richTextBoxRev.AppendText(" ");
                }
                richTextBoxRev.AppendText("\r\n");
                richTextBoxRev.SelectionColor = Color.Black;
                // Here the counter adds real bytes: "01A3" adds 2.
                SendBytes += dat.Length;
                labelSendNum.Text = "发送：" + SendBytes.ToString();  //更新窗体底部串口发送状态栏
            }
        }
        /// <summary>
        /// 字符串转为16进制数
        /// </summary>
        private byte[] StringToHex(byte[] src, int src_len)
        {
            // The output length is src_len/2 and is computed before the checks, so null or odd
            // input returns an all-zero array of that length.
            int value = 0;
            byte[] hex = new byte[src_len / 2];                     //设定hex数组
            if (src == null)                      //首先判定是不是为空，为空的话，返回全零数组
            {
                return hex;
            }
            if (src_len % 2 != 0)                                   //判定是不是偶数个字符，不是的话返回全零数组
            {
                return hex;
            }
            for (int i = 0; i < src_len; i++)                      //逐个字符进行转换
            {
                value = i / 2;
                if ((src[i] >= 0x30) && (src[i] <= 0x39))          //如果是0到9的数值
                {
                    // An even index shifts by 4 (high nibble) and an odd index by 0 (low nibble).
                    // For "A3", 'A' adds 0xA0 and '3' adds 0x03, giving 0xA3.
                    hex[value] += (byte)((src[i] - 0x30) << (4 * ((i + 1) % 2)));
                }
                else if ((src[i] >= 0x41) && (src[i] <= 0x46))     //如果是A到F
                {
                    hex[value] += (byte)((src[i] - 0x41 + 10) << (4 * ((i + 1) % 2)));
                }
                else if ((src[i] >= 0x61) && (src[i] <= 0x66))     //如果是a到f
                {
                    hex[value] += (byte)((src[i] - 0x61 + 10) << (4 * ((i + 1) % 2)));
                }
                else
                {
                    // A non-hex character zeroes its whole output byte, including a high nibble
                    // already set by the first character of the pair.
                    hex[value] = 0x00;
                }
            }
            return hex;
        }

        private void buttonGetParam_Click(object sender, EventArgs e)
        {
            if (!serialPort1.IsOpen)
            {
                if (checkBoxDisTime.Checked == true)
                {
                    richTextBoxRev.AppendText(DateTime.Now.ToString() + "[RX]\r\n");
                }
                richTextBoxRev.AppendText("请先打开串口！\r\n");
            }
            else
            {
                try
                {
                    // The preparation steps run on the UI thread before the worker starts: the
                    // four 150 ms sleeps alone block the UI for about 600 ms.
                    if (!ThreadAlive)      //线程不存在时才创建
                    {
                        NumericUpDownTakeText();
                        ShowTab1All();
                        Thread.Sleep(150);
                        ShowTab2All();
                        Thread.Sleep(150);
                        ShowTab3All();
                        Thread.Sleep(150);
                        ShowTab4All();
                        Thread.Sleep(150);
                        // DisabledEnvenHandle runs before the thread starts. If anything here
                        // throws, the catch calls EnableEnvenHandle to undo it.
                        DisabledEnvenHandle();
                        // GetParam reuses the ThreadGetParam field that entering AT mode also
                        // uses, and the same ThreadAlive gate applies.
                        ThreadGetParam = new Thread(GetParam);
                        ThreadAlive = true;
                        ThreadGetParam.Start();
                    }
                }
                catch (Exception ex)
                {
                    if (checkBoxDisTime.Checked == true)
                    {
                        richTextBoxRev.AppendText(DateTime.Now.ToString() + "[RX]\r\n");
                    }
                    richTextBoxRev.AppendText(ex.ToString() + "\r\n");
                    EnableEnvenHandle();
                }
            }
        }
    }
}
