/*
 * Builds and drives the main window of a serial-port configuration tool. The constructor creates
 * the designer controls, arms a one-shot System.Threading.Timer that calls CheckStatus, and then
 * runs UI_Init. UI_Init fills the COM port list, picks combo defaults, writes red help text into
 * the receive box, collapses most parameter sections, fills the poll control arrays, loads saved
 * parameters and turns off wheel scrolling. After startup, the header label handlers show or hide
 * their tables and keep the "+"/"-" prefix in step, while the resize handler keeps section headers
 * as wide as the flow panel. The fields hold worker thread references, status flags, byte
 * counters, a fixed receive buffer with its queue and lock, and the designer control references.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EVDANOR
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// One Thread reference per device operation, named after that operation. Each field is
        /// null until it is assigned, so any code that joins or checks one must test for null
        /// first.
        /// </summary>
        private Thread ThreadGetParam;
        private Thread ThreadSetParam;
        private Thread ThreadReloadParam;
        private Thread ThreadReboot;
        private Thread ThreadGoToTrans;
        private Thread ThreadCsq;
        private Thread ThreadIccid;
        private Thread ThreadCgatt;
        /// <summary>
        /// Public and initially false, so code outside the form can read or clear it.
        /// </summary>
        public bool ThreadAlive = false;

        /// <summary>
        /// These three status flags all start false.
        /// </summary>
        private bool IsATMode = false;
        private bool GetParamSuccess = false;
        private bool ImportParamSuccess = false;

        /// <summary>
        /// Byte counters that start at zero. As plain ints, they would wrap negative after about
        /// 2.1 billion bytes.
        /// </summary>
        private int RecBytes = 0;
        private int SendBytes = 0;
        private int PackBytes = 0;
        /// <summary>
        /// Fully qualified because both System.Threading and System.Windows.Forms are imported and
        /// each defines a Timer type, so a bare Timer would not compile.
        /// </summary>
        private System.Threading.Timer Timer1;
        /// <summary>
        /// Public and mutable, so other code can change this default before it is used.
        /// </summary>
        public int TimeOut = 1800;  // Default timeout
        /// <summary>
        /// Used as the timer's due time in the constructor. While it is 0, CheckStatus is scheduled
        /// at once.
        /// </summary>
        private int BaudWeight = 0;
        /// <summary>
        /// Public text field that starts empty rather than null, so string operations on it do not
        /// need a null check.
        /// </summary>
        public string ComRecv = "";
        /// <summary>
        /// Public default of 5. The unit and the range are not enforced here.
        /// </summary>
        public int PackTime = 5;
        private bool DipSw = false;
        /// <summary>
        /// Starts false, like the other status flags.
        /// </summary>
        private bool Waiting = false;
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        public string ErrorStr = "";
        
        /// <summary>
        /// Starts empty, so an empty value cannot be told apart from a value that has not been read
        /// yet.
        /// </summary>
        private string DevICCID = "";
        /// <summary>
        /// OK framed by CR LF on both sides. A match against this string needs the full line
        /// breaks, not just the two letters.
        /// </summary>
        public string OKRsp = "\r\nOK\r\n";

        /// <summary>
        /// The size of recvArray comes from this constant, so changing it resizes the receive
        /// buffer. Any copy into the buffer must stay within these 4096 bytes.
        /// </summary>
        const int bytesMaxRecv = 4096;  //接收缓冲区大小
        /// <summary>
        /// Starts at zero, so there are no pending bytes before anything has been received.
        /// </summary>
        int bytesToRead = 0;
        /// <summary>
        /// A fixed buffer allocated once with the form and shared through RecvLock, as the existing
        /// comment below notes.
        /// </summary>
        byte[] recvArray = new byte[bytesMaxRecv];

        /// <summary>
        /// Created with the form, so it is never null even before any parameters are read.
        /// </summary>
        private Device DevModel = new Device();
        /// <summary>
        /// Starts as an empty JObject rather than null, so lookups on it return nothing instead of
        /// throwing.
        /// </summary>
        private JObject OldDevParam = new JObject();
        private string FilePath = "";
        /// <summary>
        /// Declared as object although it holds a JObject. Code that uses it as JSON has to cast it
        /// first.
        /// </summary>
        private object Param = new JObject();
        private ATCMD Cmd = new ATCMD();
        /// <summary>
        /// Each of these three arrays has ten slots, one per poll string box. Index 0 belongs to
        /// box 1 and index 9 to box 10. UI_Init fills PollText and PollCrcCheck.
        /// </summary>
        private CheckBox[] PollEnCheck = new CheckBox[10];
        private TextBox[] PollText = new TextBox[10];
        private CheckBox[] PollCrcCheck = new CheckBox[10];
        /// <summary>
        /// A FIFO of received chunks, where each entry is its own byte array. Because Queue is not
        /// thread-safe, access goes through RecvLock.
        /// </summary>
        private Queue<byte[]> Qrecv = new Queue<byte[]>();
        // Guards Qrecv, recvArray and PackBytes, which the receive thread fills and DisRev empties.
        private object RecvLock = new object();
        /// <summary>
        /// Designer component container. It is null until designer code assigns it.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The control fields from here on are assigned by InitializeComponent. They stay null
        /// until it runs, which is why the constructor calls UI_Init only after it.
        /// </summary>
        private TableLayoutPanel tableLayoutPanelMain;
        private Label label1;
        private Label label2;
        private Panel panelTop;
        private ComboBox comboBoxCOM;
        private ComboBox comboBoxStopBits;
        private Label label6;
        private ComboBox comboBoxDataBits;
        private Label label5;
        private ComboBox comboBoxParity;
        private Label label4;
        private ComboBox comboBoxBaud;
        private Label label3;
        private LinkLabel linkLabelShop;
        private SplitContainer splitContainerMain;
        private Panel panel2;
        private TableLayoutPanel tableLayoutPanelRight;
        private Button buttonGetParam;
        private Button buttonEnterAT;
        private TabControl tabControlMain;
        private TabPage tabPageInfo;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label labelDevice;
        private TabPage tabPageSocketA;
        private TabPage tabPageSocketB;
        private TableLayoutPanel tableLayoutPanelDevice;
        private Label label8;
        private TextBox textBoxDevVer;
        private Label label7;
        private TextBox textBoxDevID;
        private Label labelDevSerial;
        private TableLayoutPanel tableLayoutPanelDevSerial;
        private ComboBox comboBoxDevParity;
        private Label label10;
        private Label label11;
        private ComboBox comboBoxDevBaud;
        private Label label12;
        private ComboBox comboBoxDevStopBits;
        private Label label9;
        private ComboBox comboBoxDevDataBits;
        private Label label16;
        private Label label15;
        private Label label14;
        private Label labelAPN;
        private TableLayoutPanel tableLayoutPanelAPN;
        private Label label45;
        private CheckBox checkBoxApn;
        private TextBox textBoxApnName;
        private TextBox textBoxApnUser;
        private TextBox textBoxApnPassword;
        private ComboBox comboBoxApn;
        private Label label43;
        private Label label44;
        private Label label42;
        private Label label17;
        private NumericUpDown numericUpDownPackTime;
        private TableLayoutPanel tableLayoutPanel5;
        private Label label18;
        private CheckBox checkBoxCache;
        private TableLayoutPanel tableLayoutPanel6;
        private Label label19;
        private NumericUpDown numericUpDownPackLenth;
        private Label labelSenior;
        private TableLayoutPanel tableLayoutPanelSenior;
        private CheckBox checkBoxEcho;
        private Label label23;
        private Label label26;
        private TextBox textBoxDecrypt;
        private TableLayoutPanel tableLayoutPanelControlButton;
        private Button buttonReload;
        private Button buttonExitAT;
        private Button buttonSetParam;
        private Button buttonReboot;
        private Button buttonSignal;
        private Button buttonSaveParam;
        private Label labelReceiveNum;
        private Label labelSendNum;
        private CheckBox checkBoxHex;
        private CheckBox checkBoxDisTime;
        private ComboBox comboBoxCMDSendMode;
        /// <summary>
        /// Designer-created SerialPort. The combos at the top of the form provide the COM name,
        /// baud rate, data bits, parity and stop bits choices.
        /// </summary>
        private SerialPort serialPort1;
        private Button buttonOpenSerialPort;
        private Button buttonRecvClear;
        private FlowLayoutPanel flowLayoutPanel2;
        private Label labelWorkMode1;
        private TableLayoutPanel tableLayoutPanelWorkMode1;
        private Label label28;
        private ComboBox comboBoxWorkMode1;
        private Label labelServerA;
        private TableLayoutPanel tableLayoutPanelServerA;
        private TextBox textBoxServerAPort;
        private Label label29;
        private Label label30;
        private TextBox textBoxServerAIP;
        private Label labelServerAHeart;
        private TableLayoutPanel tableLayoutPanelServerAHeart;
        private ComboBox comboBoxHeartDataType;
        private ComboBox comboBoxHeartSendType;
        private Label label36;
        private Label label32;
        private Label label33;
        private TableLayoutPanel tableLayoutPanel8;
        private TextBox textBoxHeartData;
        private CheckBox checkBoxHeartHex;
        private Label labelServerAReg;
        private TableLayoutPanel tableLayoutPanelServerAReg;
        private ComboBox comboBoxRegDataType;
        private ComboBox comboBoxRegSendType;
        private Label label34;
        private Label label35;
        private Label label37;
        private TableLayoutPanel tableLayoutPanel9;
        private TextBox textBoxRegData;
        private CheckBox checkBoxRegHex;
        private TableLayoutPanel tableLayoutPanel10;
        private NumericUpDown numericUpDownHeartTime;
        private Label label39;
        private Label label38;
        private Label labelServerAHttp;
        private TableLayoutPanel tableLayoutPanelServerAHttp;
        private TextBox textBoxServerAHttpHead;
        private Label label46;
        private Label label47;
        private ComboBox comboBoxServerAHttpReq;
        private Label label49;
        private TextBox textBoxServerAHttpUrl;
        private CheckBox checkBoxServerAHttpHeadFilter;
        private NumericUpDown numericUpDownServerAHttpTimeout;
        private Label label48;
        private Label labelMqtt1;
        private TableLayoutPanel tableLayoutPanelMqtt1Con;
        private Label labelMqtt1SubPub;
        private TableLayoutPanel tableLayoutPanelMqtt1SubPub;
        private Label label56;
        private Label labelMqtt1Will;
        private TableLayoutPanel tableLayoutPanelMqtt1Will;
        private Label label58;
        private TextBox textBoxMqttWillMessage;
        private Label label60;
        private TextBox textBoxMqttWillTopic;
        private CheckBox checkBoxMqttWillRetain;
        private Label labelClear;
        private LinkLabel linkLabelSite;
        private ContextMenuStrip contextMenuStripTextSend;
        private ToolStripMenuItem toolStripMenuItemClear;
        private ContextMenuStrip contextMenuStripTextRcv;
        private ToolStripMenuItem toolStripMenuItemRcvClear;
        private LinkLabel linkLabelSupport;
        private Button buttonICCID;
        private Button buttonCgatt;
        private FlowLayoutPanel flowLayoutPanel3;
        private Label labelWorkMode2;
        private TableLayoutPanel tableLayoutPanelWorkMode2;
        private Label label57;
        private ComboBox comboBoxWorkMode2;
        private Label labelServerB;
        private Label labelSMS;
        private TableLayoutPanel tableLayoutPanelSMS;
        private Label label22;
        private TextBox textBoxPhone;
        private CheckBox checkBoxSMSFilter;
        private ComboBox comboBoxMqttSSL;
        private TextBox textBoxMqttClientID;
        private TextBox textBoxMqttPassword;
        private TextBox textBoxMqttUser;
        private TableLayoutPanel tableLayoutPanel12;
        private TextBox textBoxMqttPort;
        private CheckBox checkBoxMqttClean;
        private TextBox textBoxMqttIP;
        private Label label67;
        private Label label31;
        private Label label51;
        private Label label50;
        private Label label40;
        private Label label41;
        private Label label52;
        private ComboBox comboBoxMqttVersion;
        private Label label53;
        private CheckBox checkBoxMqttSub;
        private TextBox textBoxMqttSub;
        private ComboBox comboBoxMqttPubQos;
        private Label label54;
        private TextBox textBoxMqttPub;
        private CheckBox checkBoxMqttPub;
        private ComboBox comboBoxMqttSubQos;
        private ComboBox comboBoxMqttWillQos;
        private CheckBox checkBoxMqttWillEn;
        private Label labelGps;
        private TableLayoutPanel tableLayoutPanelGps;
        private CheckBox checkBoxGpsEn;
        private ComboBox comboBoxGpsFormat;
        private Label label62;
        private Label label107;
        private Label label108;
        private Label label109;
        private ComboBox comboBoxGpsSendType;
        private TableLayoutPanel tableLayoutPanel21;
        private NumericUpDown numericUpDownGpsFre;
        private Label label59;
        private Label labelAli;
        private TableLayoutPanel tableLayoutPanelAli;
        private TextBox textBoxAli1Region;
        private TextBox textBoxAli1DeviceName;
        private Label label63;
        private Label label64;
        private ComboBox comboBoxAli1PassMode;
        private TextBox textBoxAli1ProductKey;
        private Label label65;
        private Label label66;
        private TextBox textBoxAli1DeviceSecret;
        private Label label61;
        private Label label110;
        private Label label111;
        private Label label112;
        private TextBox textBoxAli1Port;
        private TextBox textBoxAli1ServerIP;
        private ComboBox comboBoxAli1ServerType;
        private SplitContainer splitContainerText;
        private RichTextBox richTextBoxRev;
        private SplitContainer splitContainer2;
        private TextBox textBoxSend;
        private Button buttonSend;
        private Label labelData;
        private TableLayoutPanel tableLayoutPanelData;
        private Label label113;
        private Label label114;
        private ComboBox comboBoxDataID;
        private ComboBox comboBoxDataConvert;
        private Label labelPoll;
        private TableLayoutPanel tableLayoutPanelPoll;
        private Label label117;
        private Label label118;
        private TableLayoutPanel tableLayoutPanel22;
        private NumericUpDown numericUpDownPollPeriod;
        private Label label120;
        private Label label119;
        private CheckBox checkBoxPollEn;
        private TableLayoutPanel tableLayoutPanel3;
        private CheckBox checkBoxPollHex;
        private TableLayoutPanel tableLayoutPanel23;
        private NumericUpDown numericUpDownPollInterval;
        private Label label115;
        private TableLayoutPanel tableLayoutPanel31;
        private TextBox textBoxPollStr8;
        private CheckBox checkBoxPollStr8Crc;
        private TableLayoutPanel tableLayoutPanel30;
        private TextBox textBoxPollStr7;
        private CheckBox checkBoxPollStr7Crc;
        private TableLayoutPanel tableLayoutPanel29;
        private TextBox textBoxPollStr6;
        private CheckBox checkBoxPollStr6Crc;
        private TableLayoutPanel tableLayoutPanel28;
        private TextBox textBoxPollStr5;
        private CheckBox checkBoxPollStr5Crc;
        private TableLayoutPanel tableLayoutPanel27;
        private TextBox textBoxPollStr4;
        private CheckBox checkBoxPollStr4Crc;
        private TableLayoutPanel tableLayoutPanel26;
        private TextBox textBoxPollStr3;
        private CheckBox checkBoxPollStr3Crc;
        private TableLayoutPanel tableLayoutPanel25;
        private TextBox textBoxPollStr2;
        private CheckBox checkBoxPollStr2Crc;
        private TableLayoutPanel tableLayoutPanel24;
        private TextBox textBoxPollStr1;
        private CheckBox checkBoxPollStr1Crc;
        private TableLayoutPanel tableLayoutPanel32;
        private TextBox textBoxPollStr9;
        private CheckBox checkBoxPollStr9Crc;
        private TableLayoutPanel tableLayoutPanel33;
        private TextBox textBoxPollStr10;
        private CheckBox checkBoxPollStr10Crc;
        private TabPage tabPageSocketC;
        private FlowLayoutPanel flowLayoutPanel4;
        private Label labelWorkMode3;
        private TableLayoutPanel tableLayoutPanelWorkMode3;
        private Label label121;
        private ComboBox comboBoxWorkMode3;
        private Label labelServerC;
        private TableLayoutPanel tableLayoutPanelServerC;
        private TextBox textBoxServerCPort;
        private Label label123;
        private Label label124;
        private TextBox textBoxServerCIP;
        private TabPage tabPageSocketD;
        private FlowLayoutPanel flowLayoutPanel5;
        private Label labelWorkMode4;
        private TableLayoutPanel tableLayoutPanelWorkMode4;
        private Label label163;
        private ComboBox comboBoxWorkMode4;
        private Label labelServerD;
        private TableLayoutPanel tableLayoutPanelServerD;
        private TextBox textBoxServerDPort;
        private Label label165;
        private Label label166;
        private TextBox textBoxServerDIP;
        private Label label116;
        private Label label209;
        private Label label208;
        private Label label207;
        private Label label206;
        private Label label205;
        private Label label204;
        private Label label164;
        private Label label162;
        private Label label122;
        /// <summary>
        /// The coding submenu has two items. UI_Init marks the active one with a "√ " prefix and
        /// pads the other with spaces so the texts line up.
        /// </summary>
        private ToolStripMenuItem toolStripMenuItemCoding;
        private ToolStripMenuItem aNSIGBKToolStripMenuItem;
        private ToolStripMenuItem uTF8ToolStripMenuItem;
        private Label label210;
        private TableLayoutPanel tableLayoutPanel1;
        private NumericUpDown numericUpDownMqttKeepalive;
        private Label label55;
        private CheckBox checkBoxMqttPubRetain;
        private Label labelIoAdc;
        private TableLayoutPanel tableLayoutPanelIoAdc;
        private Label label214;
        private Label label215;
        private TableLayoutPanel tableLayoutPanel35;
        private NumericUpDown numericUpDownDi1Fre;
        private Label label216;
        private TextBox textBoxDi1Info;
        private Label label212;
        private Label label211;
        private TextBox textBox1;
        private TextBox textBox2;
        private TableLayoutPanel tableLayoutPanelServerB;
        private TextBox textBoxServerBPort;
        private Label label68;
        private Label label69;
        private TextBox textBoxServerBIP;
        private Button buttonLoadParam;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private Label labelLoRa;
        private TableLayoutPanel tableLayoutPanelLoRa;
        private Label label71;
        private Label label72;
        private Label label73;
        private Label label75;
        private NumericUpDown numericUpDownAddr;
        private Label label70;
        private Label label74;
        private Label label77;
        private NumericUpDown numericUpDownCh;
        private TableLayoutPanel tableLayoutPanel4;
        private NumericUpDown numericUpDownFreq;
        private Label label76;
        private Panel panel1;
        private RadioButton radioButtonBroadcast;
        private RadioButton radioButtonPoint;
        private Panel panel3;
        private RadioButton radioButtonChSoft;
        private RadioButton radioButtonChDial;
        private TextBox textBoxModel;
        private Label label27;
        private TableLayoutPanel tableLayoutPanel2;
        private TextBox textBoxBootInfo;
        private CheckBox checkBoxBootInfo;
        private Label label20;
        private TextBox textBoxKey;
        private TableLayoutPanel tableLayoutPanel7;
        private NumericUpDown numericUpDownFreqStep;
        private Label label21;
        private ComboBox comboBoxFre;
        private Label label24;
        private Label label13;
        private RadioButton radioButtonSlave;
        private RadioButton radioButtonMaster;
        private TableLayoutPanel tableLayoutPanel13;
        private NumericUpDown numericUpDownRetryTimes;
        private Label label78;
        private TableLayoutPanel tableLayoutPanel11;
        private NumericUpDown numericUpDownRetryInterval;
        private Label label25;

        /// <summary>
        /// Builds the form in a fixed order: controls first, then the status timer, then layout,
        /// then the defaults and saved values.
        /// </summary>
        public FormMain()
        {
            // Creates and lays out every designer control. Nothing that touches those controls may
            // run before this returns.
            InitializeComponent();
            // Lets the worker threads write to form controls directly; with the check on, any such
            // access from a non-UI thread throws InvalidOperationException in the debugger.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            // The timer is created disarmed (due time and period both Timeout.Infinite), so
            // CheckStatus cannot fire before the form and its fields are fully built.
            Timer1 = new System.Threading.Timer(CheckStatus, null, Timeout.Infinite, Timeout.Infinite);
            
            // Arms the timer as a one-shot: the period of Timeout.Infinite means CheckStatus runs
            // once after BaudWeight milliseconds, and with BaudWeight still 0 that is immediately.
            // Any repeat has to come from calling Change again.
            Timer1.Change(BaudWeight, Timeout.Infinite);
            // Collapses the main split area at startup.
            splitContainerMain.Height = 0;
            // Must stay after InitializeComponent, because UI_Init reads and sets controls that
            // only exist once the designer code has run.
            UI_Init();
        }

        /// <summary>
        /// Chooses between UTF8 and ANSI(GBK) text coding; UI_Init sets it to true again together
        /// with the menu check marks so the flag and the menu agree.
        /// </summary>
        bool Utf8CodingFlag = true; //默认UTF8编码

        /// <summary>
        /// Sets the defaults of the form: port list, combo selections, help text, collapsed
        /// sections, the poll control arrays and the coding menu. It then loads saved parameters
        /// and turns off mouse wheel scrolling on controls.
        /// </summary>
        private void UI_Init()
        {
            // Ports are listed only once, here; a device plugged in after startup does not appear
            // in the list. An empty result leaves the combo empty.
            string[] ports = SerialPort.GetPortNames();
            // Adds the port names in the order GetPortNames returns them, which is not guaranteed
            // to be sorted.
            foreach (string port in ports)
            {
                // No item is selected here, so the COM combo shows blank until the user picks a
                // port.
                comboBoxCOM.Items.Add(port);
            }

            // Index 7 picks the eighth entry in the designer's baud list, so reordering that list
            // changes the default baud rate.
            comboBoxBaud.SelectedIndex = 7;
            // Data bits, parity and stop bits all default to the first entry of their designer
            // lists.
            comboBoxDataBits.SelectedIndex = 0;
            comboBoxParity.SelectedIndex = 0;
            comboBoxStopBits.SelectedIndex = 0;

            // The work modes for the four socket tabs, A to D, all start at the first entry of
            // their lists.
            comboBoxWorkMode1.SelectedIndex = 0;
            comboBoxWorkMode2.SelectedIndex = 0;
            comboBoxWorkMode3.SelectedIndex = 0;
            comboBoxWorkMode4.SelectedIndex = 0;

            // The HTTP request type starts at the first entry of its list.
            comboBoxServerAHttpReq.SelectedIndex = 0;

            // Index 1 is the second MQTT version entry, unlike the other combos that start at 0.
            comboBoxMqttVersion.SelectedIndex = 1;
            // Publish, subscribe and will QoS all start at the first listed level.
            comboBoxMqttPubQos.SelectedIndex = 0;
            comboBoxMqttSubQos.SelectedIndex = 0;
            comboBoxMqttWillQos.SelectedIndex = 0;

            // The pass mode and the server type on the cloud section both start at their first
            // entries.
            comboBoxAli1PassMode.SelectedIndex = 0;
            comboBoxAli1ServerType.SelectedIndex = 0;

            // The data ID and data convert combos both start at their first entries.
            comboBoxDataID.SelectedIndex = 0;
            comboBoxDataConvert.SelectedIndex = 0;

            // SelectionColor applies to text appended after this point, so the help text below
            // comes out red and the black set after it covers later log output.
            richTextBoxRev.SelectionColor = Color.Red;

            // Six numbered steps: power and connect the device, pick settings and open the port,
            // enter configuration and read parameters, edit them, save them, and reboot so the new
            // values take effect. The last step ends with CR LF, while the others end with LF
            // only.
            richTextBoxRev.AppendText("操作流程:\n"
                + "1. 连接设备和电脑并上电;\n"
                + "2. 选择连接设置，打开串口;\n"
                + "3. 进入配置->读取参数;\n"
                + "4. 配置相关参数;\n"
                + "5. 保存参数;\n"
                + "6. 重启设备使新参数生效;\r\n");

            richTextBoxRev.SelectionColor = Color.Black;

            // Setting Checked to false does not raise CheckedChanged when the box is already
            // unchecked, so the handlers are then called by hand with null arguments to bring the
            // dependent controls into line. Those handlers must therefore not use sender or e.
            checkBoxGpsEn.Checked = false;
            checkBoxApn.Checked = false;
            checkBoxPollEn.Checked = false;
            checkBoxGpsEn_CheckedChanged(null, null);
            checkBoxApn_CheckedChanged(null, null);
            checkBoxPollEn_CheckedChanged(null, null);

            // Every collapsible section starts hidden except LoRa, which starts open. Its label is
            // given the "-" prefix to match; the others keep the text set in the designer.
            tableLayoutPanelDevice.Visible = false;
            tableLayoutPanelDevSerial.Visible = false;
            tableLayoutPanelAPN.Visible = false;
            tableLayoutPanelGps.Visible = false;
            tableLayoutPanelSMS.Visible = false;
            tableLayoutPanelSenior.Visible = false;
            tableLayoutPanelPoll.Visible = false;
            tableLayoutPanelIoAdc.Visible = false;

            tableLayoutPanelLoRa.Visible = true;
            labelLoRa.Text = "- LoRa参数";

            // The command send mode starts at its first entry.
            comboBoxCMDSendMode.SelectedIndex = 0;
            // Starts ticked. This does not go through the manual handler calls used for the three
            // boxes above.
            checkBoxDisTime.Checked = true;

            // 初始化数组
            PollCrcCheck[0] = checkBoxPollStr1Crc;
            // Maps each CRC box to an index. The order must match PollText, so that the same index
            // always refers to one poll string and its CRC option.
            PollCrcCheck[1] = checkBoxPollStr2Crc;
            PollCrcCheck[2] = checkBoxPollStr3Crc;
            PollCrcCheck[3] = checkBoxPollStr4Crc;
            PollCrcCheck[4] = checkBoxPollStr5Crc;
            PollCrcCheck[5] = checkBoxPollStr6Crc;
            PollCrcCheck[6] = checkBoxPollStr7Crc;
            PollCrcCheck[7] = checkBoxPollStr8Crc;
            PollCrcCheck[8] = checkBoxPollStr9Crc;
            PollCrcCheck[9] = checkBoxPollStr10Crc;

            // Maps each poll string box to the same index as its CRC box above. For example, index
            // 4 holds textBoxPollStr5 here and checkBoxPollStr5Crc in PollCrcCheck.
            PollText[0] = textBoxPollStr1;
            PollText[1] = textBoxPollStr2;
            PollText[2] = textBoxPollStr3;
            PollText[3] = textBoxPollStr4;
            PollText[4] = textBoxPollStr5;
            PollText[5] = textBoxPollStr6;
            PollText[6] = textBoxPollStr7;
            PollText[7] = textBoxPollStr8;
            PollText[8] = textBoxPollStr9;
            PollText[9] = textBoxPollStr10;

            // The √ on UTF8 and the blank padding on ANSI(GBK) show the default coding. Any
            // handler that switches coding has to swap both texts and the flag together.
            uTF8ToolStripMenuItem.Text = "√ UTF8";
            aNSIGBKToolStripMenuItem.Text = "   ANSI(GBK)";
            Utf8CodingFlag = true;

            // Runs after the arrays are filled, because loaded values may be written into the poll
            // controls.
            LoadParam();

            // Runs last, so it covers every control set up above.
            controlsDisableMouseWheel();
        }

        

        /// <summary>
        /// Stretches the section header labels across the flow panel's width so that each header
        /// sits on its own row and the panel under it wraps below. Controls are matched by exact
        /// type name, so a class derived from Label, or a LinkLabel, is not resized.
        /// </summary>
        private void splitContainer1_Panel1_Resize(object sender, EventArgs e)
        {
            // The device header is widened by name first. The loop below reaches it again only if
            // it is a direct child of this panel.
            labelDevice.Width = flowLayoutPanel1.Width;

            // Only direct children of the panel are visited. Labels nested inside the tables keep
            // their own widths.
            foreach (Control item in flowLayoutPanel1.Controls)
            {
                // For example, a LinkLabel reports "System.Windows.Forms.LinkLabel", so this
                // comparison fails and the LinkLabel is left at its width.
                if (item.GetType().ToString() == "System.Windows.Forms.Label")
                {
                    item.Width = flowLayoutPanel1.Width;
                }
            }
        }

        /// <summary>
        /// Each section header toggles the visibility of its table. The "+" or "-" prefix shows the
        /// state and has to be rewritten together with Visible so the two always match. The same
        /// pattern is repeated in the handlers that follow.
        /// </summary>
        private void labelDevice_Click(object sender, EventArgs e)
        {
            // The current Visible state decides the branch. This means the first click after
            // startup opens the section, because UI_Init hides it.
            if (tableLayoutPanelDevice.Visible)
            {
                // The label text is rewritten in full, so the section name is repeated in each
                // branch and must be edited in both places.
                labelDevice.Text = "+ 产品信息";
                tableLayoutPanelDevice.Visible = false;
            }
            else
            {
                labelDevice.Text = "- 产品信息";
                tableLayoutPanelDevice.Visible = true;
            }
        }

        /// <summary>
        /// The same toggle for the device serial settings table. It is hidden at startup, so the
        /// first click shows it.
        /// </summary>
        private void labelDevSerial_Click(object sender, EventArgs e)
        {
            // The branch depends only on Visible, so if the label text and the visibility ever
            // differ, the next click brings them back in line.
            if (tableLayoutPanelDevSerial.Visible)
            {
                labelDevSerial.Text = "+ 设备串口参数";
                tableLayoutPanelDevSerial.Visible = false;
            }
            else
            {
                labelDevSerial.Text = "- 设备串口参数";
                tableLayoutPanelDevSerial.Visible = true;
            }
        }

        /// <summary>
        /// The same toggle for the APN table. Showing the table does not change whether its inputs
        /// are enabled, since that is left to the checkbox handler called in UI_Init.
        /// </summary>
        private void labelAPN_Click(object sender, EventArgs e)
        {
            // The text in each branch must keep the same section name, or the header will change
            // its name on every click.
            if (tableLayoutPanelAPN.Visible)
            {
                labelAPN.Text = "+ APN参数";
                tableLayoutPanelAPN.Visible = false;
            }
            else
            {
                labelAPN.Text = "- APN参数";
                tableLayoutPanelAPN.Visible = true;
            }
        }

        /// <summary>
        /// The same toggle for the GPS table. It only shows or hides the table, so any enable state
        /// set by the GPS checkbox handler is kept.
        /// </summary>
        private void labelGps_Click(object sender, EventArgs e)
        {
            // The prefix must stay "+ " when hidden and "- " when shown, matching the convention
            // UI_Init uses for the LoRa header.
            if (tableLayoutPanelGps.Visible)
            {
                labelGps.Text = "+ GPS参数";
                tableLayoutPanelGps.Visible = false;
            }
            else
            {
                labelGps.Text = "- GPS参数";
                tableLayoutPanelGps.Visible = true;
            }
        }
        
        /// <summary>
        /// The same toggle for the SMS passthrough table. Like the others, it is hidden at startup
        /// and opens on the first click.
        /// </summary>
        private void labelSMS_Click(object sender, EventArgs e)
        {
            // Visible is both read and written here, and nothing else is changed, so repeated
            // clicks simply alternate between the two states.
            if (tableLayoutPanelSMS.Visible)
            {
                labelSMS.Text = "+ 短信透传参数";
                tableLayoutPanelSMS.Visible = false;
            }
            else
            {
                labelSMS.Text = "- 短信透传参数";
                tableLayoutPanelSMS.Visible = true;
            }
        }
        
        /// <summary>
        /// The same toggle for the advanced parameters table. Showing or hiding it does not read or
        /// change any parameter value.
        /// </summary>
        private void labelSenior_Click(object sender, EventArgs e)
        {
            // The "+ " and "- " texts here have to keep the same section name as the designer
            // text, or the header will rename itself on the first click.
            if (tableLayoutPanelSenior.Visible)
            {
                labelSenior.Text = "+ 高级参数";
                tableLayoutPanelSenior.Visible = false;
            }
            else
            {
                labelSenior.Text = "- 高级参数";
                tableLayoutPanelSenior.Visible = true;
            }
        }
    }
}
