/*
 * Collects the lowercase key names of device settings as public string fields, grouped by feature:
 * APN, serial port, sockets, MQTT, HTTP, registration and heartbeat packets, GPS, polling, alerts
 * and radio settings. Many values repeat across groups, for example "port", "user", "data", "fmt",
 * "filter" and "en". A key is therefore unique only inside its group, and code that reads one has
 * to know which group it belongs to.
 */
namespace EVDANOR
{
    public class Device
    {
        //APN
        public string ApnOn = "mode";
        /// <summary>
        /// Together with ApnOn above, these match ATCMD's five APN fields value for value.
        /// </summary>
        public string ApnName = "apn";
        public string ApnUser = "user";
        public string ApnPassword = "pwd";
        public string ApnAuth = "auth";

        //Uart
        public string BaudRate = "baudrate";
        public string Parity = "parity";
        public string DataBit = "databits";
        public string StopBit = "stopbits";
        public string PackTime = "pack_tm";
        public string PackLenth = "pack_len";
        public string Flow = "fc";
        public string Cache = "cache";


        //NET
        public string Mode = "NET";

        /// <summary>
        /// One key per socket, the lowercase forms of ATCMD's SOCK1A to SOCK1D words.
        /// </summary>
        public string Sock1a = "sock1a";
        public string Sock1b = "sock1b";
        public string Sock1c = "sock1c";
        public string Sock1d = "sock1d";

        //Sock
        public string ServerEn = "enable";
        /// <summary>
        /// ServerType shares "type" with RegType, ServerIP shares "addr" with Address, and
        /// ServerPort shares "port" with MqttPort.
        /// </summary>
        public string ServerType = "type";
        public string ServerIP = "addr";
        public string ServerPort = "port";
        public string ServerLPort = "lport";
        public string ClientMax = "max";

        //Mqtt
        public string MqttVersion = "version";
        /// <summary>
        /// MqttMode holds "mode" like ApnOn, and MqttUser holds "user" like ApnUser. MqttPassword
        /// is "password", while ApnPassword and AtTransPassword are "pwd".
        /// </summary>
        public string MqttSubEn = "suben";
        public string MqttPubEn = "puben";
        public string MqttSubQos = "subqos";
        public string MqttPubQos = "pubqos";
        public string MqttPubRetain = "pubretain";
        public string MqttSub = "sub";
        public string MqttPub = "pub";
        public string MqttWillEn = "willen";
        public string MqttWillTopic = "willtopic";
        public string MqttWillMessage = "willmessage";
        public string MqttWillQos = "willqos";
        public string MqttWillRetain = "willretain";
        public string MqttIP = "ip";
        public string MqttPort = "port";
        public string MqttUser = "user";
        public string MqttPassword = "password";
        public string MqttClientID = "id";
        public string MqttClean = "clean";
        public string MqttKeepalive = "keepalive";
        public string MqttSSL = "ssl";
        public string MqttMode = "mode";

        //Http
        public string Http = "http1";
        /// <summary>
        /// HttpFilter holds "filter", the same value as SmsFilter below.
        /// </summary>
        public string HttpUrl = "url";
        public string HttpHead = "head";
        public string HttpFilter = "filter";
        public string HttpReq = "request";
        public string HttpTimeout = "tm_out";

        /// <summary>
        /// The array repeats the values of EDPPassword and EDPSave, in that order. Changing either
        /// field without the array leaves them out of step.
        /// </summary>
        public string[] Edp = new string[] { "pass", "save" };
        public string EDPPassword = "pass";
        public string EDPSave = "save";

        /// <summary>
        /// RegData and RegFormat hold the same "data" and "fmt" as HeartData and HeartFormat.
        /// </summary>
        public string RegPack = "regist1";
        public string RegType = "type";
        public string RegMethod = "method";
        public string RegData = "data";
        public string RegFormat = "fmt";

        public string Heart = "heart1";
        public string HeartDir = "dir"; //heart dirction
        public string HeartInter = "tm_val";
        public string HeartData = "data";
        public string HeartFormat = "fmt";

        public string Gps = "gps";
        /// <summary>
        /// GpsEn and PollEn both hold "en", so the key alone can't tell the two apart.
        /// </summary>
        public string GpsEn = "en";
        public string GpsFormat = "format";
        public string GpsFre = "frequency";
        public string GpsSendType = "direction";

        public string Poll = "poll";
        public string PollEn = "en";
        public string PollInterval = "interval";
        public string PollPeriod = "period";
        public string PollStr = "str";

        public string Alert = "alert";
        public string AlertFre = "fre";
        public string AlertInfo = "info";

        public string Echo = "echo";
        public string AtTrans = "exat";
        public string AtTransPassword = "pwd";
        public string BootInfo = "bootinfo";
        /// <summary>
        /// This is "reboottime", while ATCMD.DevRebootTime holds "SOCKRTO", so the two are not case
        /// forms of one word.
        /// </summary>
        public string RebootTime = "reboottime";

        public string Phone = "phone";
        public string SmsFilter = "filter";

        /// <summary>
        /// Lowercase twins of ATCMD's Address to Retry words, field for field, with no Tmode here.
        /// </summary>
        public string Address = "addr";
        public string Wmode = "wmode";
        public string Ch = "ch";
        public string ChMode = "chmode";
        public string Freq = "freq";
        public string Speed = "speed";
        public string Key = "key";
        public string Retry = "retrans";

    }
}
