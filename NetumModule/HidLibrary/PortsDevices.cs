using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace NetumModule.HidLibrary
{
    /// <summary>
    /// 一个串口。
    /// </summary>
    public class PortDevice
    {
        internal PortDevice(int comPort)
        {
            ComPort = comPort;
        }

        /// <summary>
        /// COM 口编号（COM3 为 3）。
        /// </summary>
        public int ComPort { get; }
    }

    /// <summary>
    /// 列出串口。
    /// </summary>
    public static class PortsDevices
    {
        private static readonly Regex ComName = new Regex(@"^COM(\d+)$", RegexOptions.IgnoreCase);
        private static readonly Regex UsbIds = new Regex(@"^VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);

        /// <summary>
        /// 系统中所有 COM 串口，按编号排序。
        /// </summary>
        public static IEnumerable<PortDevice> Enumerate()
        {
            return PresentPorts().Select(n => new PortDevice(n)).ToList();
        }

        /// <summary>
        /// 仅厂商号、产品号都在列表中的 USB 设备的 COM 串口（从注册表 Enum\USB 读取）。
        /// </summary>
        public static IEnumerable<PortDevice> Enumerate(int[] vendorIds, int[] productIds)
        {
            HashSet<int> present = new HashSet<int>(PresentPorts());
            SortedSet<int> found = new SortedSet<int>();
            try
            {
                using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
                {
                    foreach (string device in usb?.GetSubKeyNames() ?? new string[0])
                    {
                        Match ids = UsbIds.Match(device);
                        if (!ids.Success
                            || !vendorIds.Contains(int.Parse(ids.Groups[1].Value, NumberStyles.HexNumber))
                            || !productIds.Contains(int.Parse(ids.Groups[2].Value, NumberStyles.HexNumber)))
                            continue;
                        using (RegistryKey deviceKey = usb.OpenSubKey(device))
                        {
                            foreach (string instance in deviceKey?.GetSubKeyNames() ?? new string[0])
                            {
                                using (RegistryKey parameters = deviceKey.OpenSubKey(instance + @"\Device Parameters"))
                                {
                                    Match com = ComName.Match(parameters?.GetValue("PortName") as string ?? "");
                                    if (com.Success && present.Contains(int.Parse(com.Groups[1].Value))) found.Add(int.Parse(com.Groups[1].Value));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "USB serial port enumeration failed");
            }
            return found.Select(n => new PortDevice(n)).ToList();
        }

        private static IEnumerable<int> PresentPorts()
        {
            string[] names;
            try
            {
                names = SerialPort.GetPortNames();
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Serial port enumeration failed");
                names = new string[0];
            }
            return names.Select(n => ComName.Match(n.Trim())).Where(m => m.Success)
                .Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(n => n);
        }
    }

    /// <summary>
    /// 扫描器常用的 USB 转串口芯片。
    /// </summary>
    public static class ScannerDefault
    {
        // WCH CH340/CH341、Silicon Labs CP210x、FTDI FT232、Prolific PL2303 的厂商号与产品号
        private static readonly int[] VendorIds = { 0x1A86, 0x10C4, 0x0403, 0x067B };
        private static readonly int[] ProductIds = { 0x7523, 0x5523, 0xEA60, 0x6001, 0x6015, 0x2303 };

        public static int[] GetVenderIds()
        {
            return (int[])VendorIds.Clone();
        }

        public static int[] GetProductIds()
        {
            return (int[])ProductIds.Clone();
        }
    }
}
