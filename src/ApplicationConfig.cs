using HandyControl.Data;
using Newtonsoft.Json;
using ScanToolkit.Common.Enums;
using System.Collections.Generic;

namespace ScanToolkit
{
    /// <summary>
    /// 应用程序设置, saved as JSON by SettingManager.
    /// </summary>
    public class ApplicationConfig
    {
        #region 常规

        /// <summary>
        /// A language code of Languages, or "auto" (the system UI language).
        /// </summary>
        public string Language { get; set; } = "auto";

        /// <summary>
        /// The language codes the program ships; not saved.
        /// </summary>
        [JsonIgnore]
        public List<string> Languages { get; } = new List<string> { "en", "zh-cn" };

        public SkinType Skin { get; set; } = SkinType.Default;

        public WorkingMode WorkingMode { get; set; } = WorkingMode.None;

        public bool DevMode { get; set; }

        public bool UseCustomScreenshotsPath { get; set; }

        public string CustomScreenshotsPath { get; set; } = "";

        public string SaveImageSubFolderPattern { get; set; } = "";

        #endregion 常规

        #region 在线更新

        public bool IsUpgrade { get; set; }

        public string UpgradeUrl { get; set; } = "";

        public bool IsIncludePreReleaseVersionUpgrade { get; set; }

        public bool IsMajorVersionUpgrade { get; set; }

        #endregion 在线更新

        #region 网络

        public string ServerHostAddress { get; set; } = "";

        public int ServerHostPort { get; set; } = 8000;

        public string ClientHostAddress { get; set; } = "";

        public int ClientHostPort { get; set; } = 8000;

        public string WiFiName { get; set; } = "";

        public string WiFiPassword { get; set; } = "";

        #endregion 网络

        #region 接收选项

        public bool AutoStart { get; set; }

        public bool AutoCopy { get; set; }

        public bool AutoOpen { get; set; }

        public bool AutoMail { get; set; }

        public bool Keyboard { get; set; }

        public bool AddDateTime { get; set; }

        #endregion 接收选项

        #region 串口

        /// <summary>
        /// COM port number: 1 is COM1.
        /// </summary>
        public int ReceivePort { get; set; } = 1;

        public int ReceiveBaudRate { get; set; } = 9600;

        #endregion 串口

        #region MQTT

        public bool EnableMQTTBroker { get; set; }

        public string BrokerHostAddress { get; set; } = "";

        public int BrokerHostPort { get; set; } = 1883;

        public string BrokerUserName { get; set; } = "";

        public string BrokerPassword { get; set; } = "";

        public string PublishTopic { get; set; } = "";

        #endregion MQTT
    }
}
