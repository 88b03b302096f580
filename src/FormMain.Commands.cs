/*
 * Switches which settings panels are visible for each channel's work mode, runs single device
 * commands on a background thread, and saves or loads every settings control as a JSON map of
 * control name to text. The reboot, factory reset, ICCID and network attach workers share
 * ErrorStr, ComRecv, ThreadAlive and IsATMode. Each worker clears ErrorStr, sends a command
 * through serialPortWrite, checks the reply with ATIsOK against OKRsp, and clears ThreadAlive in
 * finally. Export writes the chosen file plus Config.json from OldDevParam, and import reads both
 * back. ReadWorkModeParmeter replays the integer mode handlers so the panels match the current
 * selections.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EVDANOR
{
    public partial class FormMain : Form
    {
        #region Function
        #region Evens Function
        //通道1工作模式选项
        private void comboBoxWorkMode1_SelectedIndexChanged(int Index)
        {
            // Channel 1 index mapping: 0 and 6 hide every group, 1 and 2 share the TCP/UDP layout,
            // 3 is HTTP, 4 SMS, 5 MQTT and 7 the Ali layout. Any other index, including -1 when
            // nothing is selected, matches no case and leaves visibility as it was.
            switch (Index)
            {
                case 0:
                    HideTab1All();
                    break;
                case 1:
                    WorkMode1DisTcpUdp();
                    break;
                case 2:
                    WorkMode1DisTcpUdp();
                    break;
                case 3:
                    WorkMode1DisHttp();
                    break;
                case 4:
                    WorkMode1DisSms();
                    break;
                case 5:
                    WorkMode1DisMqtt();
                    break;
                case 6:
                    HideTab1All();
                    break;
                case 7:
                    WorkMode1DisAli();
                    break;
            }
        }
        //通道2工作模式选项
        private void comboBoxWorkMode2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Channel 2 handles only indexes 0 to 2. Index 0 hides server B, and 1 and 2 both show
            // it. Other indexes change nothing.
            switch (comboBoxWorkMode2.SelectedIndex)
            {
                case 0:
                    HideTab2All();
                    break;
                case 1:
                    WorkMode2DisTcpUdp();
                    break;
                case 2:
                    WorkMode2DisTcpUdp();
                    break;
            }
        }
        /// <summary>
        /// Integer overload with the same mapping as the event handler. ReadWorkModeParmeter calls
        /// it to apply a selection without raising an event.
        /// </summary>
        private void comboBoxWorkMode2_SelectedIndexChanged(int Index)
        {
            switch (Index)
            {
                case 0:
                    HideTab2All();
                    break;
                case 1:
                    WorkMode2DisTcpUdp();
                    break;
                case 2:
                    WorkMode2DisTcpUdp();
                    break;
            }
        }
        #region 暂时无用
        //通道3工作模式选项
        private void comboBoxWorkMode3_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Channel 3 uses the same three-case mapping as channel 2, applied to the server C
            // group.
            switch (comboBoxWorkMode3.SelectedIndex)
            {
                case 0:
                    HideTab3All();
                    break;
                case 1:
                    WorkMode3DisTcpUdp();
                    break;
                case 2:
                    WorkMode3DisTcpUdp();
                    break;
            }
        }

        /// <summary>
        /// Integer form of the channel 3 mapping, called by ReadWorkModeParmeter.
        /// </summary>
        private void comboBoxWorkMode3_SelectedIndexChanged(int Index)
        {
            switch (Index)
            {
                case 0:
                    HideTab3All();
                    break;
                case 1:
                    WorkMode3DisTcpUdp();
                    break;
                case 2:
                    WorkMode3DisTcpUdp();
                    break;
            }
        }
        //通道4工作模式选项
        private void comboBoxWorkMode4_SelectedIndexChanged(object sender,EventArgs e)
        {
            // Channel 4 uses the same three-case mapping, applied to the server D group.
            switch (comboBoxWorkMode4.SelectedIndex)
            {
                case 0:
                    HideTab4All();
                    break;
                case 1:
                    WorkMode4DisTcpUdp();
                    break;
                case 2:
                    WorkMode4DisTcpUdp();
                    break;
            }
        }
        /// <summary>
        /// Integer form of the channel 4 mapping, called by ReadWorkModeParmeter.
        /// </summary>
        private void comboBoxWorkMode4_SelectedIndexChanged(int Index)
        {
            switch (Index)
            {
                case 0:
                    HideTab4All();
                    break;
                case 1:
                    WorkMode4DisTcpUdp();
                    break;
                case 2:
                    WorkMode4DisTcpUdp();
                    break;
            }
        }

        
        #endregion
        #endregion

        #region 显示隐藏函数
        #region 服务器A
        //工作模式2
        private void WorkMode1DisTcpUdp()
        {
            // Shows the address, heartbeat and registration groups and hides the HTTP, MQTT, Ali
            // and SMS groups. labelData and tableLayoutPanelData are not touched here, so they
            // keep whatever the previous layout set.
            labelServerA.Visible = true;
            tableLayoutPanelServerA.Visible = true;
            labelServerAHeart.Visible = true;
            tableLayoutPanelServerAHeart.Visible = true;
            labelServerAReg.Visible = true;
            tableLayoutPanelServerAReg.Visible = true;
            labelServerAHttp.Visible = false;
            tableLayoutPanelServerAHttp.Visible = false;
            labelMqtt1.Visible = false;
            tableLayoutPanelMqtt1Con.Visible = false;
            labelMqtt1SubPub.Visible = false;
            tableLayoutPanelMqtt1SubPub.Visible = false;
            labelMqtt1Will.Visible = false;
            tableLayoutPanelMqtt1Will.Visible = false;
            labelAli.Visible = false;
            tableLayoutPanelAli.Visible = false;
            labelSMS.Visible = false;
            tableLayoutPanelSMS.Visible = false;
        }

        //工作模式1
        private void WorkMode1DisHttp()
        {
            // HTTP keeps the server address group and hides heartbeat, registration and data. It
            // shows the HTTP group in their place.
            labelServerA.Visible = true;
            tableLayoutPanelServerA.Visible = true;

            labelServerAHeart.Visible = false;
            tableLayoutPanelServerAHeart.Visible = false;
            labelServerAReg.Visible = false;
            tableLayoutPanelServerAReg.Visible = false;
            labelData.Visible = false;
            tableLayoutPanelData.Visible = false;

            labelServerAHttp.Visible = true;
            tableLayoutPanelServerAHttp.Visible = true;
            labelMqtt1.Visible = false;
            tableLayoutPanelMqtt1Con.Visible = false;
            labelMqtt1SubPub.Visible = false;
            tableLayoutPanelMqtt1SubPub.Visible = false;
            labelMqtt1Will.Visible = false;
            tableLayoutPanelMqtt1Will.Visible = false;
            labelAli.Visible = false;
            tableLayoutPanelAli.Visible = false;
            labelSMS.Visible = false;
            tableLayoutPanelSMS.Visible = false;
        }

        private void WorkMode1DisMqtt()
        {
            // Only the three MQTT groups (connection, subscribe/publish, will) are shown. Every
            // server and HTTP group is hidden.
            labelServerA.Visible = false;
            tableLayoutPanelServerA.Visible = false;

            labelServerAHeart.Visible = false;
            tableLayoutPanelServerAHeart.Visible = false;
            labelServerAReg.Visible = false;
            tableLayoutPanelServerAReg.Visible = false;
            labelData.Visible = false;
            tableLayoutPanelData.Visible = false;

            labelServerAHttp.Visible = false;
            tableLayoutPanelServerAHttp.Visible = false;

            labelMqtt1.Visible = true;
            tableLayoutPanelMqtt1Con.Visible = true;
            labelMqtt1SubPub.Visible = true;
            tableLayoutPanelMqtt1SubPub.Visible = true;
            labelMqtt1Will.Visible = true;
            tableLayoutPanelMqtt1Will.Visible = true;
            labelAli.Visible = false;
            tableLayoutPanelAli.Visible = false;
            labelSMS.Visible = false;
            tableLayoutPanelSMS.Visible = false;
        }

        private void WorkMode1DisSms()
        {
            // Every group is hidden except the SMS group.
            labelServerA.Visible = false;
            tableLayoutPanelServerA.Visible = false;

            labelServerAHeart.Visible = false;
            tableLayoutPanelServerAHeart.Visible = false;
            labelServerAReg.Visible = false;
            tableLayoutPanelServerAReg.Visible = false;
            labelData.Visible = false;
            tableLayoutPanelData.Visible = false;

            labelServerAHttp.Visible = false;
            tableLayoutPanelServerAHttp.Visible = false;
            labelMqtt1.Visible = false;
            tableLayoutPanelMqtt1Con.Visible = false;
            labelMqtt1SubPub.Visible = false;
            tableLayoutPanelMqtt1SubPub.Visible = false;
            labelMqtt1Will.Visible = false;
            tableLayoutPanelMqtt1Will.Visible = false;
            labelAli.Visible = false;
            tableLayoutPanelAli.Visible = false;
            labelSMS.Visible = true;
            tableLayoutPanelSMS.Visible = true;
        }

        private void WorkMode1DisAli()
        {
            // The Ali layout reuses the MQTT subscribe/publish group next to the Ali group. The
            // MQTT connection and will groups stay hidden.
            labelServerA.Visible = false;
            tableLayoutPanelServerA.Visible = false;

            labelServerAHeart.Visible = false;
            tableLayoutPanelServerAHeart.Visible = false;
            labelServerAReg.Visible = false;
            tableLayoutPanelServerAReg.Visible = false;
            labelData.Visible = false;
            tableLayoutPanelData.Visible = false;

            labelServerAHttp.Visible = false;
            tableLayoutPanelServerAHttp.Visible = false;

            labelMqtt1.Visible = false;
            tableLayoutPanelMqtt1Con.Visible = false;
            labelMqtt1SubPub.Visible = true;
            tableLayoutPanelMqtt1SubPub.Visible = true;
            labelMqtt1Will.Visible = false;
            tableLayoutPanelMqtt1Will.Visible = false;
            labelAli.Visible = true;
            tableLayoutPanelAli.Visible = true;
            labelSMS.Visible = false;
            tableLayoutPanelSMS.Visible = false;
        }

        //禁用tab1所有内容
        private void HideTab1All()
        {
            // Hides every channel 1 group, including the data group that the TCP/UDP layout does
            // not touch.
            labelServerA.Visible = false;
            tableLayoutPanelServerA.Visible = false;

            labelServerAHeart.Visible = false;
            tableLayoutPanelServerAHeart.Visible = false;
            labelServerAReg.Visible = false;
            tableLayoutPanelServerAReg.Visible = false;
            labelData.Visible = false;
            tableLayoutPanelData.Visible = false;

            labelServerAHttp.Visible = false;
            tableLayoutPanelServerAHttp.Visible = false;

            labelMqtt1.Visible = false;
            tableLayoutPanelMqtt1Con.Visible = false;
            labelMqtt1SubPub.Visible = false;
            tableLayoutPanelMqtt1SubPub.Visible = false;
            labelMqtt1Will.Visible = false;
            tableLayoutPanelMqtt1Will.Visible = false;
            labelAli.Visible = false;
            tableLayoutPanelAli.Visible = false;
            labelSMS.Visible = false;
            tableLayoutPanelSMS.Visible = false;

        }
        //tab1添加所有内容
        private void ShowTab1All()
        {
            // Makes every channel 1 group visible except the data group, which keeps its current
            // state.
            labelServerA.Visible = true;
            tableLayoutPanelServerA.Visible = true;

            labelServerAHeart.Visible = true;
            tableLayoutPanelServerAHeart.Visible = true;
            labelServerAReg.Visible = true;
            tableLayoutPanelServerAReg.Visible = true;


            labelServerAHttp.Visible = true;
            tableLayoutPanelServerAHttp.Visible = true;

            labelMqtt1.Visible = true;
            tableLayoutPanelMqtt1Con.Visible = true;
            labelMqtt1SubPub.Visible = true;
            tableLayoutPanelMqtt1SubPub.Visible = true;
            labelMqtt1Will.Visible = true;
            tableLayoutPanelMqtt1Will.Visible = true;
            labelAli.Visible = true;
            tableLayoutPanelAli.Visible = true;
            labelSMS.Visible = true;
            tableLayoutPanelSMS.Visible = true;
        }
        

        #endregion

        #region 服务器B
        //隐藏服务器B
        private void HideTab2All()
        {
            // Server B is a single label plus one table, so hiding both clears the whole channel.
            labelServerB.Visible = false;
            tableLayoutPanelServerB.Visible = false;
        }
        //显示服务器B
        private void ShowTab2All()
        {
            labelServerB.Visible = true;
            tableLayoutPanelServerB.Visible = true;
        }
        //工作模式2
        private void WorkMode2DisTcpUdp()
        {
            // Same effect as ShowTab2All. Modes 1 and 2 both end up here.
            labelServerB.Visible = true;
            tableLayoutPanelServerB.Visible = true;
        }

        #endregion

        #region 服务器C
        private void HideTab3All()
        {
            // Server C is one label and one table, hidden together.
            labelServerC.Visible = false;
            tableLayoutPanelServerC.Visible = false;
        }
        //显示服务器C
        private void ShowTab3All()
        {
            labelServerC.Visible = true;
            tableLayoutPanelServerC.Visible = true;
        }
        private void WorkMode3DisTcpUdp()
        {
            // Same effect as ShowTab3All.
            labelServerC.Visible = true;
            tableLayoutPanelServerC.Visible = true;
        }
        #endregion

        #region 服务器D
        //隐藏服务器D
        private void HideTab4All()
        {
            // Server D is one label and one table, hidden together.
            labelServerD.Visible = false;
            tableLayoutPanelServerD.Visible = false;
        }
        //显示服务器D
        private void ShowTab4All()
        {
            labelServerD.Visible = true;
            tableLayoutPanelServerD.Visible = true;
        }
        //工作模式2
        private void WorkMode4DisTcpUdp()
        {
            // Same effect as ShowTab4All.
            labelServerD.Visible = true;
            tableLayoutPanelServerD.Visible = true;
        }
        #endregion
        #endregion

        #region 按键处理函数
        private void buttonReboot_Click(object sender, EventArgs e)
        {
            // The port must be open before a worker starts. A click while another worker holds
            // ThreadAlive is ignored without any message.
            if (!serialPort1.IsOpen)
            {
                DisStrNormal("未打开串口\r\n");
                return;
            }
            else
            {
                try
                {
                    if (!ThreadAlive)
                    {
                        // ThreadAlive is set before Start, so a quick second click already sees
                        // the flag. Reboot clears it again in its finally block.
                        ThreadReboot = new Thread(Reboot);
                        ThreadAlive = true;
                        ThreadReboot.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Reports a failure to create or start the thread.
                    DisStrNormal(ex.ToString() + "\r\n");
                }
            }
        }

        //重启
        void Reboot()
        {
            // ErrorStr is shared by every worker. Clearing it first means the check in finally
            // sees only this run's errors.
            ErrorStr = "";
            serialPortWrite(Cmd.Reboot, true);
            try
            {
                // A false result from ATIsOK counts as the command not reaching the device. The
                // user is told to enter configuration state or check the link.
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "设备重启命令发送失败\r\n请先进入配置状态或检查串口参数和设备连线";
                }
            }
            catch (Exception ex)
            {
                ErrorStr += "操作异常：" + ex.ToString();
            }
            finally
            {
                // Cleared on every exit path, so the next button press can start a worker even
                // after an exception.
                ThreadAlive = false;
                if(ErrorStr == "")
                {
                    DisStrNormal("设备重启命令发送成功，请等待设备重启\r\n");
                    // IsATMode is reset after a successful reboot command.
                    IsATMode = false;
                }
                else
                {
                    // This error path writes to richTextBoxRev itself, on the UI thread, while the
                    // other workers go through DisStrNormal.
                    Invoke(new Action(() => richTextBoxRev.AppendText(ErrorStr + "\r\n")));
                    // Reset after display so this text does not show up in the next worker's
                    // check.
                    ErrorStr = "";
                }
            }
        }

        //重载参数
        private void buttonReload_Click(object sender, EventArgs e)
        {
            // A factory reset asks for confirmation first. Cancel returns before the port is
            // checked or touched.
            DialogResult result = MessageBox.Show("点击确定，设备恢复到出厂参数！", "提示!", MessageBoxButtons.OKCancel);
            if (result == DialogResult.OK)
            {
                if (!serialPort1.IsOpen)
                {
                    richTextBoxRev.AppendText("未打开串口\r\n");
                    return;
                }

                else
                {
                    // Same single-worker guard as reboot: nothing starts while ThreadAlive is set.
                    if (!ThreadAlive)
                    {
                        ThreadReloadParam = new Thread(Reload_Param);
                        ThreadAlive = true;
                        ThreadReloadParam.Start();
                    }
                }
            }
            else
            {
                return;
            }
        }

        void Reload_Param()
        {
            ErrorStr = "";
            // Same send-then-confirm sequence as Reboot, using ReloadCmd.
            serialPortWrite(Cmd.ReloadCmd, true);
            try
            {
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr+="恢复出厂参数命令发送失败\r\n请先进入配置状态或检查串口参数和设备连线";
                }
            }
            catch(Exception ex)
            {
                ErrorStr+="操作异常：" + ex.ToString();
            }
            finally
            {
                // Cleared in finally so a failed or thrown run still frees the worker slot.
                ThreadAlive = false;
                if (ErrorStr == "")
                {
                    DisStrNormal("设备恢复出厂参数命令发送成功，请等待设备重启\r\n");
                    IsATMode = false;
                }
                else
                {
                    // Unlike Reboot, the error path reports through DisStrNormal.
                    DisStrNormal(ErrorStr + "\r\n");
                    ErrorStr = "";
                }
            }
        }



        //查信号强度
        private void buttonSignal_Click(object sender, EventArgs e)
        {
            // While the port is open, this calls the serial-port button handler before showing the
            // dialog. It then shows FormUpdate as a modal dialog centred on this form.
            if (serialPort1.IsOpen)
            {
                this.buttonOpenSerialPort_Click(null, null);
            }
            FormUpdate formUpdate = new FormUpdate();
            formUpdate.StartPosition = FormStartPosition.CenterParent;
            formUpdate.ShowDialog();
            return;
        }

        void Signal_Function()
        {
            ErrorStr = "";
            // Sends the signal query. ATIsOK is given 5000 here, more than the 1500 the other
            // workers use.
            serialPortWrite(Cmd.Csq, true);
            try
            {
                if (!ATIsOK(OKRsp, 5000))
                {
                    ErrorStr += "查信号强度命令发送失败，请检查是否在配置状态或检查串口参数和连线\r\n建议在开机30秒后查询信号强度";
                }
                else
                {
                    // Takes the text after the first ':' up to the next '\r'. For example,
                    // "X:25\r\nOK" gives "25", which is above 20 and up to 31, so it reports good
                    // signal.
                    string val = ComRecv.Split(':')[1];
                    val = val.Substring(0, val.IndexOf('\r'));
                    if (val != "")
                    {
                        // "99" is checked as text before conversion and reported as no signal.
                        if (val == "99")
                        {
                            DisStrNormal("设备信号强度为：" + val + "\r\n设备无信号\r\n");
                        }
                        else
                        {
                            // Bands: up to 10 is poor, 11 to 20 is fair, 21 to 31 is good. A
                            // number above 31 prints nothing, and text that is not a number throws
                            // into the catch.
                            int strength = Convert.ToInt32(val);
                            if (strength <= 10)
                            {
                                DisStrNormal("设备信号强度为：" + val + "\r\n信号较差\r\n");
                            }
                            else if (10 < strength && strength <= 20)
                            {
                                DisStrNormal("设备信号强度为：" + val + "\r\n信号一般\r\n");
                            }
                            else if (20 < strength && strength <= 31)
                            {
                                DisStrNormal("设备信号强度为：" + val + "\r\n信号良好\r\n");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorStr += "操作异常：" + ex.ToString();
            }
            finally
            {
                // The worker slot is freed whatever the parse outcome.
                ThreadAlive = false;
                if (ErrorStr == "")
                {
                    IsATMode = false;
                }
                else
                {
                    DisStrNormal(ErrorStr + "\r\n");
                    ErrorStr = "";
                }
            }
        }

        //查ICCID
        private void buttonICCID_Click(object sender, EventArgs e)
        {
            if (!serialPort1.IsOpen)
            {
                richTextBoxRev.AppendText("未打开串口\r\n");
                return;
            }
            else
            {
                if (!ThreadAlive)
                {
                    ThreadIccid = new Thread(Iccid_Function);
                    ThreadAlive = true;
                    ThreadIccid.Start();
                }
            }
        }

        void Iccid_Function()
        {
            ErrorStr = "";
            // The ICCID query uses the same shared buffers and the same 1500 limit as reboot.
            serialPortWrite(Cmd.Iccid, true);
            try
            {
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "查ICCID命令发送失败，请检查是否在配置状态或检查串口参数和连线";
                }
                else
                {
                    // Cuts the reply at the first NUL and then takes the text after the first ':'.
                    // If that text starts with '\r', the ICCID field is empty and no card was
                    // read.
                    string val = ComRecv.Split('\0')[0].Split(':')[1];
                    if (val.IndexOf('\r') == 0)
                    {
                        DisStrNormal("ICCID为空，设备无法识别SIM卡，请检查SIM卡是否插好\r\n");
                    }
                    else
                    {
                        string[] strs = ComRecv.Split(':');
                        // Stores the text between the first ':' and the next '\r' in DevICCID.
                        // Heartbeat and registration data type 0 later copy this value.
                        DevICCID = strs[1].Substring(0, strs[1].IndexOf('\r'));
                        DisStrNormal("查ICCID命令发送成功\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorStr += "操作异常：" + ex.ToString();
            }
            finally
            {
                // Freed in finally like every other worker.
                ThreadAlive = false;
                if (ErrorStr == "")
                {
                    IsATMode = false;
                }
                else
                {
                    DisStrNormal(ErrorStr + "\r\n");
                    ErrorStr = "";
                }
            }

        }

        //查驻网状态
        private void buttonCgatt_Click(object sender, EventArgs e)
        {
            if (!serialPort1.IsOpen)
            {
                richTextBoxRev.AppendText("未打开串口\r\n");
                return;
            }
            else
            {
                if (!ThreadAlive)
                {
                    ThreadCgatt = new Thread(Cgatt_Function);
                    ThreadAlive = true;
                    ThreadCgatt.Start();
                }
            }
        }

        void Cgatt_Function()
        {
            ErrorStr = "";
            // The network attach query runs through the same send, confirm and report sequence.
            serialPortWrite(Cmd.Cgatt, true);
            try
            {
                if (!ATIsOK(OKRsp, 1500))
                {
                    ErrorStr += "查驻网状态命令发送失败，请检查是否在配置状态或检查串口参数和连线";
                }
                else
                {
                    // Any '1' anywhere in the received text counts as attached. Otherwise the
                    // check reports failure.
                    if (ComRecv.Contains("1"))
                    {
                        DisStrNormal("设备驻网成功\r\n");                       
                    }
                    else
                    {
                        DisStrNormal("设备驻网失败\r\n");                     
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorStr += "操作异常：" + ex.ToString();
            }
            finally
            {
                ThreadAlive = false;
                if (ErrorStr == "")
                {
                    IsATMode = false;
                }
                else
                {
                    DisStrNormal(ErrorStr + "\r\n");
                    ErrorStr = "";
                }
            }

        }

        //导出参数
        private void buttonSaveParam_Click(object sender, EventArgs e)
        {
            // Export needs a successful parameter read or import first. With neither, nothing is
            // written.
            if (GetParamSuccess == false && ImportParamSuccess == false)
            {
                MessageBox.Show("请先读取参数或导入参数！", "提示");
                return;
            }

            try
            {
                // Cancelling the dialog returns before anything is collected or written.
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FilePath = saveFileDialog1.FileName;
                }
                else
                {
                    return;
                }
                // Add throws on a duplicate control name. The catch then shows the message and no
                // file has been written yet.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                //textbox控件
                IEnumerable<Control> controls = GetAll(this, typeof(TextBox));
                String jsonStr;
                foreach (Control con in controls)
                {
                    // The free-typed send box is left out of the saved settings.
                    if (con.Name == "textBoxSend")
                    {
                        continue;
                    }
                    dict.Add(con.Name, con.Text);

                }
                //comboBox控件
                controls = GetAll(this, typeof(ComboBox));
                foreach (Control con in controls)
                {
                    // Serial port settings are skipped here. LoadParam restores them from the
                    // "system" section of Config.json instead.
                    if ((con.Name == "comboBoxCOM" || con.Name == "comboBoxBaud" || con.Name == "comboBoxParity" || con.Name == "comboBoxDataBits" || con.Name == "comboBoxStopBits"))
                    {
                        continue;
                    }
                    dict.Add(con.Name, con.Text);
                }
                //NumericUpDown控件
                controls = GetAll(this, typeof(NumericUpDown));
                foreach (Control con in controls)
                {
                    // A number box is saved by its Text, not its Value. Import writes the same
                    // text back.
                    dict.Add(con.Name, con.Text);
                }

                //checkBox控件
                controls = GetAll(this, typeof(CheckBox));
                foreach (Control con in controls)
                {
                    // Check boxes are stored as "True" or "False" from bool.ToString. Import
                    // compares against exactly "True".
                    dict.Add(con.Name, ((CheckBox)con).Checked.ToString());
                }
                //遍历存储json文件
                jsonStr = JsonConvert.SerializeObject(dict, Formatting.Indented);
                // The export file is written before Config.json. If the second write throws, the
                // first file stays on disk.
                File.WriteAllText(FilePath, jsonStr);
                // Config.json beside the executable is rewritten from OldDevParam so that a later
                // import can reload it.
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Config.json", OldDevParam.ToString());
                DisStrNormal("导出参数成功\r\n");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        //导入参数
        private void buttonLoadParam_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves every control unchanged.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                FilePath = openFileDialog1.FileName;
            }
            else
            {
                return;
            }
            try
            {
                //json为指定的json文件：
                var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath));

                //textbox控件
                IEnumerable<Control> controls = GetAll(this, typeof(TextBox));
                //textbox的name如果和json的key一致会赋值
                foreach (KeyValuePair<string, string> valuePair in json)
                {
                    // Each key is compared against every control of the type. A key matches only a
                    // control whose Name is equal.
                    foreach (Control con in controls)
                    {
                        if (con.Name == valuePair.Key)
                        {
                            con.Text = valuePair.Value;
                        }

                    }
                }
                //comboBox控件
                controls = GetAll(this, typeof(ComboBox));
                //comboBox的name如果和json的key一致会赋值
                foreach (KeyValuePair<string, string> valuePair in json)
                {
                    foreach (Control con in controls)
                    {
                        if (con.Name == valuePair.Key)
                        {
                            // Setting a combo box's text can change its selection and so raise its
                            // SelectedIndexChanged handler, for example the work mode layout
                            // handlers.
                            con.Text = valuePair.Value;
                        }

                    }

                }
                //NumericUpDown控件
                controls = GetAll(this, typeof(NumericUpDown));
                //NumericUpDown的name如果和json的key一致会赋值
                foreach (KeyValuePair<string, string> valuePair in json)
                {
                    foreach (Control con in controls)
                    {
                        if (con.Name == valuePair.Key)
                        {
                            // Only Text is set on the number box. Under Mono,
                            // NumericUpDownTakeText is what makes Value follow it.
                            con.Text = valuePair.Value;
                        }

                    }
                }

                //checkBox控件
                controls = GetAll(this, typeof(CheckBox));
                //checkBox的name如果和json的key一致会赋值
                foreach (KeyValuePair<string, string> valuePair in json)
                {
                    foreach (Control con in controls)
                    {
                        if (con.Name == valuePair.Key)
                        {
                            // Any value other than exactly "True", including "true", unchecks the
                            // box.
                            if (valuePair.Value == "True")
                            {
                                ((CheckBox)con).Checked = true;
                            }
                            else
                            {
                                ((CheckBox)con).Checked = false;
                            }
                        }
                    }
                }
                // Import requires Config.json beside the executable; it is marked successful only
                // once that is read too.
                OldDevParam = JObject.Parse(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "Config.json"));
                // Set only after both the settings file and Config.json have been read without an
                // exception.
                ImportParamSuccess = true;
                DisStrNormal("导入参数成功\r\n");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }        


        private void labelClear_Click(object sender, EventArgs e)
        {
            // Zeroes both byte counters and rewrites their labels at once.
            RecBytes = 0;
            SendBytes = 0;
            labelReceiveNum.Text = "接收：" + RecBytes.ToString();
            labelSendNum.Text = "发送：" + SendBytes.ToString();
        }


        //加载配置文件           
        void LoadParam()
        {
            try
            {
                // If Config.json is missing, the serial settings stay as they are. A missing
                // "system" section or key throws a null reference that the catch reports.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Config.json"))
                {
                    OldDevParam = JObject.Parse(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "Config.json"));
                    // Each setting is read as a string and used as the SelectedItem of the
                    // matching serial settings combo box.
                    comboBoxCOM.SelectedItem = (string)OldDevParam["system"]["COM"];
                    comboBoxDataBits.SelectedItem = (string)OldDevParam["system"]["databits"];
                    comboBoxStopBits.SelectedItem = (string)OldDevParam["system"]["stopbits"];
                    comboBoxParity.SelectedItem = (string)OldDevParam["system"]["parity"];
                    comboBoxBaud.SelectedItem = (string)OldDevParam["system"]["baud"];
                }

            }
            catch (Exception ex)
            {
                // The message is appended to the shared ErrorStr before it is shown.
                ErrorStr += "操作异常：" + ex.Message + "\r\n";
                DisStrNormal(ErrorStr);
            }


        }
        //保存配置文件
        void SaveParam()
        {

            try
            {
                // Writes the in-memory OldDevParam back to Config.json beside the executable.
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Config.json", OldDevParam.ToString());
            }
            catch (Exception ex)
            {
                ErrorStr += "操作异常：" + ex.Message + "\r\n";
                DisStrNormal(ErrorStr);
            }

        }

        private void toolStripMenuItemClear_Click(object sender, EventArgs e)
        {
            textBoxSend.Clear();
        }

        private void toolStripMenuItemRcvClear_Click(object sender, EventArgs e)
        {
            richTextBoxRev.Clear();
        }

        private void uTF8ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The check mark prefix shows which encoding is active, and Utf8CodingFlag stores the
            // same choice.
            uTF8ToolStripMenuItem.Text = "√ UTF8";
            aNSIGBKToolStripMenuItem.Text = "   ANSI(GBK)";
            Utf8CodingFlag = true;
        }

        private void aNSIGBKToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Moves the check mark to ANSI and clears the UTF-8 flag.
            uTF8ToolStripMenuItem.Text = "   UTF8";
            aNSIGBKToolStripMenuItem.Text = "√ ANSI(GBK)";
            Utf8CodingFlag = false;
        }

        private void linkLabelSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Appends a timestamp, switches SelectionColor to blue for the support lines and the
            // image, then sets it back to black for later text.
            richTextBoxRev.AppendText(DateTime.Now.ToString() + "\r\n");
            richTextBoxRev.SelectionColor = Color.Blue;
            richTextBoxRev.AppendText("技术支持联系方式：13800000000(微信同号)\r\n");
            richTextBoxRev.AppendText("扫码加微信，获取一对一技术支持\r\n");
            // The image is inserted through the clipboard by DisImage.
            DisImage();
            richTextBoxRev.AppendText("\r\n");
            richTextBoxRev.SelectionColor = Color.Black;
        }

        private void linkLabelSite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Mono's shell execute cannot open a URL, so there xdg-open hands it to the browser.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Under Mono the link is opened with xdg-open. Elsewhere the URL is passed
                // straight to Process.Start.
                System.Diagnostics.Process.Start("xdg-open", "http://www.vendor-site.example/");
                return;
            }
            System.Diagnostics.Process.Start("http://www.vendor-site.example/");
        }

        private void linkLabelShop_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Mono's shell execute cannot open a URL, so there xdg-open hands it to the browser.
            if (Type.GetType("Mono.Runtime") != null)
            {
                System.Diagnostics.Process.Start("xdg-open", "https://shop.vendor-store.example/");
                return;
            }
            System.Diagnostics.Process.Start("https://shop.vendor-store.example/");
        }
        #endregion

        #region Tools Function        
        private void DisabledEnvenHandle()
        {
            // Removing a handler that is not attached does nothing, so calling this twice is
            // harmless.
            this.comboBoxWorkMode1.SelectedIndexChanged -= new System.EventHandler(this.comboBoxWorkMode1_SelectedIndexChanged);
            this.comboBoxWorkMode2.SelectedIndexChanged -= new System.EventHandler(this.comboBoxWorkMode2_SelectedIndexChanged); ;
            this.comboBoxWorkMode3.SelectedIndexChanged -= new System.EventHandler(this.comboBoxWorkMode3_SelectedIndexChanged);
            this.comboBoxWorkMode4.SelectedIndexChanged -= new System.EventHandler(this.comboBoxWorkMode4_SelectedIndexChanged);
        }

        private void EnableEnvenHandle()
        {
            // Each call adds another copy of every handler. Calling this twice without a matching
            // disable makes each handler run twice per change.
            this.comboBoxWorkMode1.SelectedIndexChanged += new System.EventHandler(this.comboBoxWorkMode1_SelectedIndexChanged);
            this.comboBoxWorkMode2.SelectedIndexChanged += new System.EventHandler(this.comboBoxWorkMode2_SelectedIndexChanged);
            this.comboBoxWorkMode3.SelectedIndexChanged += new System.EventHandler(this.comboBoxWorkMode3_SelectedIndexChanged);
            this.comboBoxWorkMode4.SelectedIndexChanged += new System.EventHandler(this.comboBoxWorkMode4_SelectedIndexChanged);
        }
        void ReadWorkModeParmeter()
        {
            // Applies each channel's layout from its current selection through the integer
            // overloads, without needing the events.
            comboBoxWorkMode1_SelectedIndexChanged(comboBoxWorkMode1.SelectedIndex);
            comboBoxWorkMode2_SelectedIndexChanged(comboBoxWorkMode2.SelectedIndex);
            comboBoxWorkMode3_SelectedIndexChanged(comboBoxWorkMode3.SelectedIndex);
            comboBoxWorkMode4_SelectedIndexChanged(comboBoxWorkMode4.SelectedIndex);
        }
        void DisImage()
        {
            try
            {
                // Copies the resource bitmap to the clipboard and pastes it into the receive box.
                // Whatever the clipboard held before is replaced.
                Bitmap bmp = new Bitmap(Properties.Resources.wx);
                Clipboard.SetDataObject(bmp);//把图片写入粘贴板
                DataFormats.Format df = DataFormats.GetFormat(DataFormats.Bitmap);
                // The paste happens only when the rich text box accepts the bitmap format.
                // Otherwise nothing is inserted and no message is shown.
                if (richTextBoxRev.CanPaste(df))
                {
                    richTextBoxRev.Paste(df);//粘贴图片
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("图片插入失败。" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        int ErrorProcess(string str)
        {
            // Returns 0 only when the reply contains "+ERROR:" and the user picks No. Every other
            // case returns 1 so the caller keeps going.
            if (str.Contains("+ERROR:") == true)
            {
                DialogResult result = MessageBox.Show("参数获取失败"  + "\r\n点击是继续获取参数\r\n点击否退出此次操作", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.No)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 1;
            }
        }

        private void textBoxSend_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Enter is left to the text box. A plain Enter is suppressed and sends through
            // buttonSend_Click instead.
            if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Return)
            {
                return;
            }
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                buttonSend_Click(null, null);
            }
        }

        private void comboBoxHeartDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Heartbeat data type: 0 copies DevICCID (the ICCID must be queried first), 1 only
            // turns hex off, and 2 copies the device ID. Unchecking hex first raises its
            // CheckedChanged handler, which decodes the current text before it is overwritten.
            switch (comboBoxHeartDataType.SelectedIndex)
            {
                case 0:
                    if (DevICCID == "")
                    {
                        DisStrNormal("ICCID为空，请先查询设备ICCID\r\n");
                    }
                    else
                    {
                        checkBoxHeartHex.Checked = false;
                        textBoxHeartData.Text = DevICCID;
                    }
                    break;
                case 1:
                    checkBoxHeartHex.Checked = false;
                    break;
                case 2:
                    checkBoxHeartHex.Checked = false;
                    textBoxHeartData.Text = textBoxDevID.Text;
                    break;
            }
        }

        private void comboBoxRegDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Registration data type uses the same three cases as the heartbeat box, applied to
            // the registration fields.
            switch (comboBoxRegDataType.SelectedIndex)
            {
                case 0:
                    if (DevICCID == "")
                    {
                        DisStrNormal("ICCID为空，请先查询设备ICCID\r\n");
                    }
                    else
                    {
                        checkBoxRegHex.Checked = false;
                        textBoxRegData.Text = DevICCID;
                    }
                    break;
                case 1:
                    checkBoxRegHex.Checked = false;
                    break;
                case 2:
                    checkBoxRegHex.Checked = false;
                    textBoxRegData.Text = textBoxDevID.Text;
                    break;
            }
        }
        private void checkBoxHeartHex_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxHeartHex.Checked)
            {
                string strrec = "";
                if (textBoxHeartData.Text != "")
                {
                    // Each byte of the trimmed text under Encoding.Default becomes two uppercase
                    // hex digits. For example, "AB" becomes "4142".
                    byte[] bytes = Encoding.Default.GetBytes(textBoxHeartData.Text.Trim());
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        strrec += bytes[i].ToString("X2");
                    }
                    textBoxHeartData.Text = strrec;

                }
            }
            else
            {
                string strrec = "";
                if (textBoxHeartData.Text != "")
                {
                    // Hex back to text takes two characters per byte; an odd trailing character is
                    // dropped by the integer division (e.g. "41424" gives len 2, bytes 0x41 0x42).
                    int len = textBoxHeartData.Text.Trim().Length / 2;
                    byte[] bytes = new byte[len];
                    try
                    {
                        for (int i = 0; i < len * 2; i += 2)
                        {
                            bytes[i / 2] = Convert.ToByte(textBoxHeartData.Text.Trim().Substring(i, 2), 16);
                        }
                    }
                    catch (Exception)
                    {
                        // A non-hex pair leaves the text as it is.
                        DisStrNormal("请输入16进制字符！\r\n");
                        return;
                    }
                    // Decoded bytes are turned back into text with the same Encoding.Default used
                    // for encoding.
                    strrec = Encoding.Default.GetString(bytes);
                    textBoxHeartData.Text = strrec;
                }
            }
        }

        private void checkBoxRegHex_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxRegHex.Checked)
            {
                string strrec = "";
                if (textBoxRegData.Text != "")
                {
                    // Same text-to-hex step as the heartbeat box: "AB" becomes "4142".
                    byte[] bytes = Encoding.Default.GetBytes(textBoxRegData.Text.Trim());
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        strrec += bytes[i].ToString("X2");
                    }
                    textBoxRegData.Text = strrec;

                }
            }
            else
            {
                string strrec = "";
                if (textBoxRegData.Text != "")
                {
                    // Same two-characters-per-byte rule as the heartbeat box: "41424" decodes only
                    // "41" and "42".
                    int len = textBoxRegData.Text.Trim().Length / 2;
                    byte[] bytes = new byte[len];
                    try
                    {
                        for (int i = 0; i < len * 2; i += 2)
                        {
                            bytes[i / 2] = Convert.ToByte(textBoxRegData.Text.Trim().Substring(i, 2), 16);
                        }
                    }
                    catch (Exception)
                    {
                        // A non-hex pair leaves the text as it is.
                        DisStrNormal("请输入16进制字符！\r\n");
                        return;
                    }
                    // Decoded with Encoding.Default, matching the encode step above.
                    strrec = Encoding.Default.GetString(bytes);
                    textBoxRegData.Text = strrec;
                }
            }
        }

        private void checkBoxGpsEn_CheckedChanged(object sender, EventArgs e)
        {
            // The three GPS fields are enabled together, following the GPS check box.
            comboBoxGpsFormat.Enabled = checkBoxGpsEn.Checked;
            comboBoxGpsSendType.Enabled = checkBoxGpsEn.Checked;
            numericUpDownGpsFre.Enabled = checkBoxGpsEn.Checked;
        }

        private void checkBoxApn_CheckedChanged(object sender, EventArgs e)
        {
            // The APN selector, name, user and password are enabled only while the APN box is
            // checked.
            comboBoxApn.Enabled = checkBoxApn.Checked;
            textBoxApnName.Enabled = checkBoxApn.Checked;
            textBoxApnUser.Enabled = checkBoxApn.Checked;
            textBoxApnPassword.Enabled = checkBoxApn.Checked;
        }

        private void checkBoxPollEn_CheckedChanged(object sender, EventArgs e)
        {
            // Walks the poll table rather than the poll arrays, which UI_Init fills after calling this.
            foreach (Control con in tableLayoutPanelPoll.Controls)
            {
                // The toggling check box is skipped so it stays usable. Every other control in the
                // poll table follows its state.
                if (con != checkBoxPollEn)
                {
                    con.Enabled = checkBoxPollEn.Checked;
                }
            }
        }

        /// <summary>
        /// 获取控件下所有指定类型的控件；类型须完全相同，数字框和下拉框内部的编辑框不计入
        /// </summary>
        private IEnumerable<Control> GetAll(Control control, Type type)
        {
            // Searches descendants depth first, then adds the direct children. Filtering by exact
            // type leaves out subclasses of the requested type.
            IEnumerable<Control> controls = control.Controls.Cast<Control>();
            return controls.SelectMany(con => GetAll(con, type)).Concat(controls).Where(con => con.GetType() == type);
        }

        /// <summary>
        /// Under Mono, a NumericUpDown that rewrote its own text with the same text ignores the next
        /// text change, typed or set, and Value keeps the old number; setting the text to "" and
        /// back makes it take the text it shows.
        /// </summary>
        private void NumericUpDownTakeText()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Blanks and restores every number box's text, which makes Value follow the text
                // shown.
                foreach (Control con in GetAll(this, typeof(NumericUpDown)))
                {
                    string text = con.Text;
                    con.Text = "";
                    con.Text = text;
                }
            }
        }

        /// <summary>
        /// 禁止鼠标滚轮改变下拉框和数字框的值
        /// </summary>
        private void controlsDisableMouseWheel()
        {
            // The filter is registered for the whole application. Each call adds one more filter.
            Application.AddMessageFilter(new MouseWheelFilter());
        }

        /// <summary>
        /// Drops the wheel messages sent to a combo box or a number box, or to the edit box inside
        /// one, before those controls change their value.
        /// </summary>
        private class MouseWheelFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                Control target = Control.FromChildHandle(m.HWnd);
                // 0x020A is WM_MOUSEWHEEL, and returning true drops the message before it reaches
                // the control. A handle with no control gives null, which matches no test, so the
                // message passes through.
                return m.Msg == 0x020A && (target is ComboBox || target is NumericUpDown || target?.Parent is ComboBox || target?.Parent is NumericUpDown);
            }
        }

        private void comboBoxCOM_DropDown(object sender, EventArgs e)
        {
            // The port list is rebuilt on every drop-down, so newly attached ports appear.
            // Clearing Items also clears the current selection.
            string[] ports = SerialPort.GetPortNames();
            comboBoxCOM.Items.Clear();
            foreach (string port in ports)
                comboBoxCOM.Items.Add(port);
        }
        #endregion
        #endregion
    }
}
