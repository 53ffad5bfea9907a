/*
 * Holds the program's user-interface texts as public static string fields, one per key name. A
 * static constructor fills every field in one pass. It first makes the two Runtime2.AppInitializer
 * setup calls, then sets each field to whatever GetString returns for an integer key. Each key is
 * written as a constant integer expression, so the key a field looks up is fixed when the program
 * is built. Callers just read fields such as LangKeys.Ok, and the runtime runs the constructor
 * before the first read.
 */
using System;
using System.Text;
using ScanToolkit.Properties.Languages;

namespace ScanToolkit.Properties.Languages
{
    public class LangKeys
    {
        /// <summary>
        /// Every field is public, static and not readonly, so any code can reassign a text after
        /// the constructor has set it, and later reads see the last assignment. The field list and
        /// the assignments below must stay in step. A field added here without a matching line in
        /// the static constructor keeps its default null.
        /// </summary>
        public static string About;
        public static string AddDateTime;
        public static string API;
        public static string AutoCopy;
        public static string AutoSendMail;
        public static string AutoStartServices;
        public static string Begin;
        public static string BrokerHostAddress;
        public static string BrokerHostPort;
        public static string BrokerPassword;
        public static string BrokerUserName;
        public static string ComingSoon;
        public static string ConfigureQRCode;
        public static string Debugs;
        public static string Default;
        public static string DeviceWiFiName;
        public static string DeviceWiFiPassword;
        public static string Effects;
        public static string Email;
        public static string Empty;
        public static string EnableMQTTBroker;
        public static string Error;
        public static string Exit;
        public static string Export;
        public static string Exports_Conf;
        public static string Exports_Logs;
        public static string ExportTips;
        public static string FailedToSaveSettings;
        public static string Fatal;
        public static string Index;
        public static string Info;
        public static string Interface;
        public static string LangComment;
        public static string License;
        public static string Machine;
        public static string MCU;
        public static string MQTTClientConnected;
        public static string MQTTClientDisconnected;
        public static string Name;
        public static string NoUpdatesFound;
        public static string Off;
        public static string Ok;
        public static string On;
        public static string OpenPanel;
        public static string OpenWebsite;
        public static string PleaseInput;
        public static string PleaseWait;
        public static string PlsEnterContent;
        public static string PlsEnterEmail;
        public static string PlsEnterKey;
        public static string Poptip;
        public static string PracticalDemos;
        public static string PublishTopic;
        public static string ReceiveBaudRate;
        public static string ReceiveClientCloseSuccess;
        public static string ReceiveClientOpenFailed;
        public static string ReceiveClientOpenSuccess;
        public static string ReceiveClientViewTips;
        public static string ReceiveClientViewTitle;
        public static string ReceiveOption;
        public static string ReceivePort;
        public static string Samples;
        public static string SendNotification;
        public static string Settings;
        public static string SimpleClientActive;
        public static string SimpleClientConnect;
        public static string SimpleClientConnections;
        public static string SimpleClientDeActive;
        public static string SimpleClientDisconnect;
        public static string SimpleClientIpAddr;
        public static string SimpleClientIpPort;
        public static string SimpleClientViewTips;
        public static string SimpleClientViewTitle;
        public static string SimpleServerActive;
        public static string SimpleServerConnect;
        public static string SimpleServerConnections;
        public static string SimpleServerDeActive;
        public static string SimpleServerDisconnect;
        public static string SimpleServerIpAddr;
        public static string SimpleServerIpPort;
        public static string SimpleServerViewTips;
        public static string SimpleServerViewTitle;
        public static string SimulateKeyboard;
        public static string SkinType_Dark;
        public static string SkinType_Default;
        public static string SkinType_Header;
        public static string Start;
        public static string Stop;
        public static string SupportedLanguage_Automatic;
        public static string SupportedLanguage_Czech;
        public static string SupportedLanguage_Dutch;
        public static string SupportedLanguage_English;
        public static string SupportedLanguage_French;
        public static string SupportedLanguage_German;
        public static string SupportedLanguage_Italian;
        public static string SupportedLanguage_Japanese;
        public static string SupportedLanguage_Korean;
        public static string SupportedLanguage_Portuguese;
        public static string SupportedLanguage_SimplifiedChinese;
        public static string SupportedLanguage_Spanish;
        public static string SupportedLanguage_TraditionalChinese;
        public static string SwitchCat1Client;
        public static string SwitchLanguage;
        public static string Switchmode;
        public static string SwitchMQTTClient;
        public static string SwitchReceive;
        public static string SwitchTCPClient;
        public static string SwitchTCPMultiple;
        public static string SwitchTCPServer;
        public static string SwitchTCPWireless;
        public static string UnableToAccessFile;
        public static string UnableToCreateFolder;
        public static string Update;
        public static string Warning;
        public static string WiFiEncryption;
        public static string WiFiName;
        public static string WiFiPassword;
        /// <summary>
        /// This long field name is an ordinary identifier. Renaming it means updating every reader
        /// of LangKeys as well as its assignment at the end of the constructor.
        /// </summary>
        public static string YourAntiVirusSoftwareOrTheControlledFolderAccessFeatureInWindows10CouldBeBlockingSystem;

        /// <summary>
        /// Because the class declares an explicit static constructor, the runtime runs it once,
        /// just before the first access to any LangKeys field. If any call inside throws, the
        /// exception surfaces wrapped in a TypeInitializationException. Every later access to
        /// LangKeys then throws again instead of retrying, so one failure here disables all of
        /// these texts for the life of the process.
        /// </summary>
        static LangKeys()
        {
            // These two setup calls come before the first GetString lookup. Moving a field
            // assignment above them would run that lookup before this setup.
            Runtime2.AppInitializer.Initialize();
            Runtime2.AppInitializer.InitializeStrings();
            // Each key is the XOR of int literals. As a constant expression it becomes one fixed
            // int, so the value passed to GetString is the same on every run. Changing either
            // operand changes the key, and so the string this field receives.
            About = Runtime2.AppInitializer.GetString(355194695 ^ 355192531);
            AddDateTime = Runtime2.AppInitializer.GetString(-1775945921 ^ -1775948131);
            // XOR is associative and commutative, so three literals combine into a single key
            // whatever order they are listed in.
            API = Runtime2.AppInitializer.GetString(-1028374295 ^ -1096186710 ^ 2082332159);
            // Shift binds tighter than XOR in C#, so the literal is shifted right by 4 first and
            // then XORed with the second literal. Adding parentheses around the XOR would produce
            // a different key.
            AutoCopy = Runtime2.AppInitializer.GetString(570711499 >> 4 ^ 35675162);
            // A left shift on int drops the bits that move past bit 31 and raises no overflow
            // error, even in a constant expression. That is why this line needs no unchecked, and
            // the sign of the shifted value can differ from the sign of the literal.
            AutoSendMail = Runtime2.AppInitializer.GetString(-1839257886 << 4 ^ 636647418);
            AutoStartServices = Runtime2.AppInitializer.GetString(139750113 >> 3 ^ 17470634);
            Begin = Runtime2.AppInitializer.GetString(-1885245831 ^ -1885244315);
            BrokerHostAddress = Runtime2.AppInitializer.GetString(-87416133 ^ -87410543);
            BrokerHostPort = Runtime2.AppInitializer.GetString(-1360508938 ^ -1360503386);
            BrokerPassword = Runtime2.AppInitializer.GetString(1423773776 ^ 1423772192);
            BrokerUserName = Runtime2.AppInitializer.GetString(-1038991194 ^ -1038984650);
            // Addition binds tighter than XOR, so the sum is formed first. The sum stays inside
            // the int range, so no unchecked is needed. License below reuses the same sum with a
            // different second operand.
            ComingSoon = Runtime2.AppInitializer.GetString(2129298125 + -14823523 ^ 2114472154);
            ConfigureQRCode = Runtime2.AppInitializer.GetString(384034479 ^ 384040039);
            Debugs = Runtime2.AppInitializer.GetString(470658037 ^ 470659359);
            Default = Runtime2.AppInitializer.GetString(656471450 ^ 656469856);
            DeviceWiFiName = Runtime2.AppInitializer.GetString(-1650265642 ^ -1650267430);
            DeviceWiFiPassword = Runtime2.AppInitializer.GetString(897532253 ^ 897538673);
            Effects = Runtime2.AppInitializer.GetString(-438975278 ^ -438968442);
            // Email reuses the left operand of AddDateTime but XORs it with a different right
            // operand. Since x ^ a equals x ^ b only when a equals b, the two keys differ. The
            // same reasoning keeps the other shared-operand pairs in this list apart.
            Email = Runtime2.AppInitializer.GetString(-1775945921 ^ -1775948711);
            Empty = Runtime2.AppInitializer.GetString(-224020674 ^ -224023478);
            // Unary operators bind tightest, so the bitwise complement is applied to the negative
            // literal before the XOR.
            EnableMQTTBroker = Runtime2.AppInitializer.GetString(~-723023436 ^ 723021257);
            // On an int, >> is an arithmetic shift that copies the sign bit, so a negative literal
            // stays negative after shifting by 6. Export and WiFiPassword below reuse the same
            // shifted value with other right operands.
            Error = Runtime2.AppInitializer.GetString(-1432817697 >> 6 ^ -22382567);
            Exit = Runtime2.AppInitializer.GetString(-1335383000 ^ -1335380068);
            Export = Runtime2.AppInitializer.GetString(-1432817697 >> 6 ^ -22382465);
            Exports_Conf = Runtime2.AppInitializer.GetString(983865713 ^ -48446704 ^ -944225871);
            Exports_Logs = Runtime2.AppInitializer.GetString(-1831038989 ^ -1831037921);
            ExportTips = Runtime2.AppInitializer.GetString(1169766166 >> 3 ^ 146225898);
            FailedToSaveSettings = Runtime2.AppInitializer.GetString(405070707 >> 1 ^ 202534297);
            Fatal = Runtime2.AppInitializer.GetString(-514586315 ^ -514583175);
            Index = Runtime2.AppInitializer.GetString(879622544 ^ 879617482);
            Info = Runtime2.AppInitializer.GetString(1723935117 ^ 1723938277);
            Interface = Runtime2.AppInitializer.GetString(1348758974 ^ 1002532647 ^ 1805983469);
            LangComment = Runtime2.AppInitializer.GetString(416183025 ^ 416181883);
            License = Runtime2.AppInitializer.GetString(2129298125 + -14823523 ^ 2114473678);
            Machine = Runtime2.AppInitializer.GetString(~-723023436 ^ 723020541);
            MCU = Runtime2.AppInitializer.GetString(-171730712 << 2 ^ -686915736);
            MQTTClientConnected = Runtime2.AppInitializer.GetString(-1278061721 ^ -1278062667);
            MQTTClientDisconnected = Runtime2.AppInitializer.GetString(-173468523 ^ -173471639);
            Name = Runtime2.AppInitializer.GetString(~-94848035 ^ 94853390);
            // The difference of these two literals fits in an int, so this constant subtraction
            // needs no unchecked context before the XOR.
            NoUpdatesFound = Runtime2.AppInitializer.GetString(697009223 - 1526697783 ^ -829691864);
            Off = Runtime2.AppInitializer.GetString(247542388 << 1 ^ 495090096);
            Ok = Runtime2.AppInitializer.GetString(-1335383000 ^ -1335381686);
            On = Runtime2.AppInitializer.GetString(-204912513 ^ -204909291);
            OpenPanel = Runtime2.AppInitializer.GetString(-224020674 ^ -224023988);
            OpenWebsite = Runtime2.AppInitializer.GetString(355194695 ^ 355191503);
            PleaseInput = Runtime2.AppInitializer.GetString(177558827 << 6 ^ -1521133726);
            PleaseWait = Runtime2.AppInitializer.GetString(1470153164 ^ 1470159984);
            PlsEnterContent = Runtime2.AppInitializer.GetString(-1831038989 ^ -1831038425);
            PlsEnterEmail = Runtime2.AppInitializer.GetString(1783481044 - 1192657592 ^ 590831082);
            PlsEnterKey = Runtime2.AppInitializer.GetString(-1508479742 ^ -1508478186);
            Poptip = Runtime2.AppInitializer.GetString(-1831038989 ^ -1831038499);
            PracticalDemos = Runtime2.AppInitializer.GetString(~-94848035 ^ 94853660);
            PublishTopic = Runtime2.AppInitializer.GetString(1579551571 ^ 1579554061);
            ReceiveBaudRate = Runtime2.AppInitializer.GetString(66238573 ^ -1530294187 ^ -1489291710);
            ReceiveClientCloseSuccess = Runtime2.AppInitializer.GetString(-1885245831 ^ -1885245211);
            ReceiveClientOpenFailed = Runtime2.AppInitializer.GetString(570711499 >> 4 ^ 35674894);
            ReceiveClientOpenSuccess = Runtime2.AppInitializer.GetString(470342436 ^ 470336544);
            ReceiveClientViewTips = Runtime2.AppInitializer.GetString(-817118601 ^ -817111729);
            ReceiveClientViewTitle = Runtime2.AppInitializer.GetString(502790217 >> 2 ^ 125690228);
            ReceiveOption = Runtime2.AppInitializer.GetString(2367120 ^ 2359558);
            ReceivePort = Runtime2.AppInitializer.GetString(138737413 >> 2 ^ 34677365);
            Samples = Runtime2.AppInitializer.GetString(1578204100 ^ 1578198026);
            SendNotification = Runtime2.AppInitializer.GetString(247542388 << 1 ^ 495090440);
            Settings = Runtime2.AppInitializer.GetString(1894378291 ^ 1894370103);
            SimpleClientActive = Runtime2.AppInitializer.GetString(~1426161711 ^ -1426169912);
            SimpleClientConnect = Runtime2.AppInitializer.GetString(-612394890 ^ -612386762);
            SimpleClientConnections = Runtime2.AppInitializer.GetString(1482164550 ^ 1482172716);
            SimpleClientDeActive = Runtime2.AppInitializer.GetString(1778358756 << 6 ^ 2145802652);
            SimpleClientDisconnect = Runtime2.AppInitializer.GetString(~-819838334 ^ 819830197);
            SimpleClientIpAddr = Runtime2.AppInitializer.GetString(138737413 >> 2 ^ 34676025);
            SimpleClientIpPort = Runtime2.AppInitializer.GetString(-170183574 ^ -170191542);
            // Subtracting a negative literal adds its magnitude. The sum stays below int.MaxValue,
            // so the expression is valid without unchecked.
            SimpleClientViewTips = Runtime2.AppInitializer.GetString(795604040 - -1271512965 ^ 2067108485);
            SimpleClientViewTitle = Runtime2.AppInitializer.GetString(2054174166 ^ 2054165666);
            SimpleServerActive = Runtime2.AppInitializer.GetString(-612394890 ^ -612386348);
            SimpleServerConnect = Runtime2.AppInitializer.GetString(384034479 ^ 384026469);
            SimpleServerConnections = Runtime2.AppInitializer.GetString(2054174166 ^ 2054165538);
            SimpleServerDeActive = Runtime2.AppInitializer.GetString(2054174166 ^ 2054166512);
            // In a constant expression, C# rejects any int overflow unless it is wrapped in
            // unchecked. This sum goes past int.MaxValue, so unchecked lets it wrap around to a
            // negative int before the XOR. Removing unchecked turns this line into a build error.
            SimpleServerDisconnect = Runtime2.AppInitializer.GetString(unchecked(1679187880 + 1291654390) ^ -1324132660);
            SimpleServerIpAddr = Runtime2.AppInitializer.GetString(897532253 ^ 897541087);
            SimpleServerIpPort = Runtime2.AppInitializer.GetString(177558827 << 6 ^ -1521129366);
            SimpleServerViewTips = Runtime2.AppInitializer.GetString(416183025 ^ 416174115);
            SimpleServerViewTitle = Runtime2.AppInitializer.GetString(-1654440441 ^ -1654448903);
            // Both addends are negative and their sum falls below int.MinValue, so unchecked is
            // needed here as well. The wrapped result is then XORed with the second operand.
            SimulateKeyboard = Runtime2.AppInitializer.GetString(unchecked(-858460308 + -1685907124) ^ 1750608788);
            SkinType_Dark = Runtime2.AppInitializer.GetString(1339594054 + -508160832 ^ 831424854);
            SkinType_Default = Runtime2.AppInitializer.GetString(680466901 ^ 680475323);
            SkinType_Header = Runtime2.AppInitializer.GetString(110636857 ^ 1892051152 ^ 1985897595);
            Start = Runtime2.AppInitializer.GetString(~-1830884931 ^ 1830893046);
            Stop = Runtime2.AppInitializer.GetString(1703696151 ^ -1558266774 ^ -963458881);
            // A shift by 6 moves the literal's bits up six places and discards those pushed past
            // bit 31. The shifted value can therefore be negative even though the literal is
            // positive, as with the other left shifts here.
            SupportedLanguage_Automatic = Runtime2.AppInitializer.GetString(1133986504 << 6 ^ -439316018);
            SupportedLanguage_Czech = Runtime2.AppInitializer.GetString(-438975278 ^ -438968102);
            SupportedLanguage_Dutch = Runtime2.AppInitializer.GetString(658871666 ^ 658878792);
            SupportedLanguage_English = Runtime2.AppInitializer.GetString(-1567220944 << 5 ^ 1388528236);
            SupportedLanguage_French = Runtime2.AppInitializer.GetString(355194695 ^ 355202021);
            SupportedLanguage_German = Runtime2.AppInitializer.GetString(-1028374295 ^ -1096186710 ^ 2082332821);
            SupportedLanguage_Italian = Runtime2.AppInitializer.GetString(-1037591375 ^ -1037583941);
            SupportedLanguage_Japanese = Runtime2.AppInitializer.GetString(1176015469 ^ 1176024877);
            SupportedLanguage_Korean = Runtime2.AppInitializer.GetString(-1567220944 << 5 ^ 1388528504);
            SupportedLanguage_Portuguese = Runtime2.AppInitializer.GetString(~-819838334 ^ 819828945);
            SupportedLanguage_SimplifiedChinese = Runtime2.AppInitializer.GetString(-173468523 ^ -173461123);
            SupportedLanguage_Spanish = Runtime2.AppInitializer.GetString(-87416133 ^ -87423863);
            SupportedLanguage_TraditionalChinese = Runtime2.AppInitializer.GetString(1339594054 + -508160832 ^ 831425646);
            SwitchCat1Client = Runtime2.AppInitializer.GetString(-1785308110 >> 1 ^ -892663635);
            SwitchLanguage = Runtime2.AppInitializer.GetString(-1706128492 << 4 ^ -1528258664);
            Switchmode = Runtime2.AppInitializer.GetString(1470153164 ^ 1470162740);
            SwitchMQTTClient = Runtime2.AppInitializer.GetString(-1855243399 ^ 1799361949 ^ -97842700);
            SwitchReceive = Runtime2.AppInitializer.GetString(-1650265642 ^ -1650272542);
            SwitchTCPClient = Runtime2.AppInitializer.GetString(-1831038989 ^ -1831032671);
            SwitchTCPMultiple = Runtime2.AppInitializer.GetString(-475792927 ^ -475799915);
            SwitchTCPServer = Runtime2.AppInitializer.GetString(-224020674 ^ -224030556);
            SwitchTCPWireless = Runtime2.AppInitializer.GetString(1482164550 ^ 1482174202);
            UnableToAccessFile = Runtime2.AppInitializer.GetString(~-819838334 ^ 819829407);
            UnableToCreateFolder = Runtime2.AppInitializer.GetString(470342436 ^ 470348590);
            Update = Runtime2.AppInitializer.GetString(~-1490994674 ^ 1491004871);
            Warning = Runtime2.AppInitializer.GetString(57846356 ^ 57836050);
            WiFiEncryption = Runtime2.AppInitializer.GetString(1133986504 << 6 ^ -439313832);
            WiFiName = Runtime2.AppInitializer.GetString(~-1160133987 ^ 1160123674);
            WiFiPassword = Runtime2.AppInitializer.GetString(-1432817697 >> 6 ^ -22394061);
            // This is the last assignment. Once it returns, the constructor is complete and
            // readers see every field holding whatever GetString returned for its key.
            YourAntiVirusSoftwareOrTheControlledFolderAccessFeatureInWindows10CouldBeBlockingSystem = Runtime2.AppInitializer.GetString(-87416133 ^ -87422445);
        }
    }
}
