/*
 * Gathers, as public instance string fields, the uppercase command words that follow "AT+" in
 * device commands, plus five lowercase keys. There are no methods, and since no field is const or
 * readonly, any instance's values can be changed after construction.
 */
namespace EVDANOR
{
    public class ATCMD
    {
        public string DevInfo = "DEVINFO";       //AT+DEVINFO=
        public string ExitCmd = "EXIT";          //AT+EXIT=
        public string ReloadCmd = "RSTCFG";      //AT+RSTCFG
        public string Reboot = "REBOOT";      //AT+REBOOT=

        public string Iccid = "ICCID";
        public string Cgatt = "CGATT";
        public string Csq = "CSQ";
        public string Sms = "SMSCFG";

        public string DevUart1 = "UART1";         //AT+UART1=
        public string DevTL1 = "UARTTL1";         //AT+UARTTL1=
        public string DevCache1 = "CACHE1";         //AT+CACHE1=
        public string DevEcho = "ECHO";  //AT+ECHO=
        public string DevATTrans = "EXAT";  //AT+EXAT=
        public string DevBootInfo = "BOOTINFO";  //AT+BOOTINFO=
        public string DevBootInfoEn = "BOOTINFOEN";  //AT+BOOTINFOEN=
        /// <summary>
        /// Code looking for this command must use SOCKRTO; the field name does not spell it.
        /// </summary>
        public string DevRebootTime = "SOCKRTO";  //AT+SOCKRTO=
        public string DevGpsConfig = "GPSCFG";   //AT+GPSCFG=

        /// <summary>
        /// Each of the four sockets, A to D, has a pair of words: one with EN before the socket
        /// number and one without, both ending in the socket letter.
        /// </summary>
        public string DevSock1AEN = "SOCKEN1A";    //AT+SOCKEN1A=
        public string DevSock1A = "SOCK1A";      //AT+SOCK1A=
        public string DevSock1BEN = "SOCKEN1B";    //AT+SOCKEN1B=
        public string DevSock1B = "SOCK1B";      //AT+SOCK1B=
        public string DevSock1CEN = "SOCKEN1C";    //AT+SOCKEN1C=
        public string DevSock1C = "SOCK1C";      //AT+SOCK1C=
        public string DevSock1DEN = "SOCKEN1D";    //AT+SOCKEN1D=
        public string DevSock1D = "SOCK1D";      //AT+SOCK1D=

        /// <summary>
        /// The MQTT, HTTP, heartbeat and registration words all end in 1, like UART1, UARTTL1 and
        /// CACHE1 above.
        /// </summary>
        public string DevMqttConfig = "MQCONF1"; //AT+MQCONF1=
        public string DevMqttAuth = "MQAUTH1";   //AT+MQAUTH1=
        public string DevMqttSub = "MQSUB1";     //AT+MQSUB1=
        public string DevMqttPub = "MQPUB1";     //AT+MQPUB1=
        public string DevMqttWill = "MQWILL1";   //AT+MQWILL1=
        public string DevMqttMode = "MQMD1";     //AT+MQMD1=
        public string DevHttpUrl = "HTPURL1";    //AT+HTPURL1=
        public string DevHttpHead = "HTPHD1"; //AT+HTPHD1=
        public string DevHttpFilter = "HTPFT1"; //AT+HTPFT1=
        public string DevHttpReq = "HTPREQ1";  //AT+HTPREQ1
        public string DevHttpTimeout = "HTPTO1";  //AT+HTPTO1
        public string DevHeart1Mode = "HEARTMD1";  //AT+HEARTMD1=
        public string DevHeart1Time = "HEARTTM1";  //AT+HEARTTM1=
        public string DevHeart1Data = "HEARTDAT1"; //AT+HEARTDAT1=
        public string DevReg1Mode = "REGMD1";  //AT+REGMD1=
        public string DevReg1DataType = "REGTP1"; //AT+REGTP1=
        public string DevReg1Data = "REGDAT1";     //AT+REGDAT1=

        public string DevApn = "APN";           //AT+APN=

        /// <summary>
        /// These five hold the same lowercase values as the Device fields with the same names. A
        /// change here has to be made there too, or the two sets stop being equal.
        /// </summary>
        public string ApnOn = "mode";
        public string ApnName = "apn";
        public string ApnUser = "user";
        public string ApnPassword = "pwd";
        public string ApnAuth = "auth";

        public string DevPollCfg = "MBCFG";//AT+MBCFG=
        public string DevPollStr = "MBCMD";//AT+MBCMD=

        /// <summary>
        /// Uppercase form of the value held by Device.Alert.
        /// </summary>
        public string Alert = "ALERT";

        /// <summary>
        /// Every one of these except Tmode has a lowercase twin in Device with the same field name,
        /// for example "ADDR" here and "addr" there.
        /// </summary>
        public string Address = "ADDR";
        public string Wmode = "WMODE";
        public string Tmode = "TMODE";
        public string ChMode = "CHMODE";
        public string Ch = "CH";
        public string Freq = "FREQ";
        public string Speed = "SPEED";
        public string Key = "KEY";
        public string Retry = "RETRANS";
    }
}
