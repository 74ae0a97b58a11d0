using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace BelnoRel
{
    /// <summary>
    /// Helpers shared by the whole library: hex text, checksums, property-grid visibility,
    /// grid look-ups and the Windows calls the forms make.
    /// </summary>
    public static class RSTools
    {
        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// "01 02 0A" or "4001" to bytes; white space is ignored.
        /// </summary>
        public static byte[] HexStrToByteArray(string hex)
        {
            string s = new string(hex.Where(c => !char.IsWhiteSpace(c)).ToArray());
            if (s.Length % 2 != 0)
                s = "0" + s;

            byte[] buf = new byte[s.Length / 2];
            for (int i = 0; i < buf.Length; i++)
                buf[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
            return buf;
        }

        public static string ByteArrayToHexStr(byte[] buf, bool space)
        {
            return ByteArrayToHexStr(buf, 0, buf.Length, space);
        }

        public static string ByteArrayToHexStr(byte[] buf, int offset, int len, bool space)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = offset; i < offset + len; i++)
            {
                if (space && i > offset)
                    sb.Append(' ');
                sb.Append(buf[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static string ByteArrayToASCIIStr(byte[] buf, int offset, int len)
        {
            return Encoding.ASCII.GetString(buf, offset, len);
        }

        /// <summary>
        /// DL/T 645 checksum: the byte sum modulo 256.
        /// </summary>
        public static byte CalcCS(byte[] buf, int start, int len)
        {
            int sum = 0;
            for (int i = start; i < start + len; i++)
                sum += buf[i];
            return (byte)(sum & 0xFF);
        }

        /// <summary>
        /// DL/T 698.45 HCS/FCS: CRC-16/X-25 (reflected 0x1021, start 0xFFFF, final xor 0xFFFF).
        /// </summary>
        public static UInt16 CalcFcs(byte[] buf, int start, int len)
        {
            UInt16 fcs = 0xFFFF;
            for (int i = start; i < start + len; i++)
            {
                fcs ^= buf[i];
                for (int b = 0; b < 8; b++)
                    fcs = (fcs & 1) != 0 ? (UInt16)((fcs >> 1) ^ 0x8408) : (UInt16)(fcs >> 1);
            }
            return (UInt16)(fcs ^ 0xFFFF);
        }

        /// <summary>
        /// Shows or hides a property in a PropertyGrid by changing the value held by its
        /// BrowsableAttribute; the field is found by type, as .NET and Mono name it differently.
        /// </summary>
        public static void SetPropertyVisibility(object obj, string property, bool visible)
        {
            PropertyDescriptor pd = TypeDescriptor.GetProperties(obj)[property];
            BrowsableAttribute attr = (BrowsableAttribute)pd.Attributes[typeof(BrowsableAttribute)];
            FieldInfo field = typeof(BrowsableAttribute).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .First(f => f.FieldType == typeof(bool));
            field.SetValue(attr, visible);
        }

        /// <summary>
        /// This machine's addresses of the family, loopback included, so the list is never empty.
        /// </summary>
        public static string[] GetLocalIp(AddressFamily family)
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily == family && !System.Net.IPAddress.IsLoopback(ua.Address))
                        list.Add(ua.Address.ToString());
                }
            }
            list.Add(family == AddressFamily.InterNetworkV6 ? System.Net.IPAddress.IPv6Loopback.ToString() : System.Net.IPAddress.Loopback.ToString());
            return list.ToArray();
        }

        public static string GetEnumDescription<T>(T value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute attr = fi == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
            return attr == null ? value.ToString() : attr.Description;
        }

        public static int FindColWithText(DataGridViewColumnCollection cols, string text)
        {
            for (int i = 0; i < cols.Count; i++)
            {
                if (cols[i].HeaderText == text)
                    return i;
            }
            return -1;
        }

        public static int FindRowWithText(DataGridViewRowCollection rows, int column, string text)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                object value = rows[i].Cells[column].Value;
                if (value != null && value.ToString() == text)
                    return i;
            }
            return -1;
        }

        [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
        private static extern int setWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        [DllImport("kernel32.dll", EntryPoint = "TerminateProcess")]
        private static extern bool terminateProcess(IntPtr hProcess, uint uExitCode);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess")]
        private static extern IntPtr getCurrentProcess();

        /// <summary>
        /// Elsewhere than Windows there is no uxtheme, and the default look stays.
        /// </summary>
        public static int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList)
        {
            if (!IsWindows)
                return 0;
            return setWindowTheme(hWnd, pszSubAppName, pszSubIdList);
        }

        public static IntPtr GetCurrentProcess()
        {
            if (!IsWindows)
                return new IntPtr(-1);
            return getCurrentProcess();
        }

        /// <summary>
        /// Elsewhere than Windows the current process is killed, which ends it at once.
        /// </summary>
        public static bool TerminateProcess(IntPtr hProcess, uint uExitCode)
        {
            if (!IsWindows)
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return true;
            }
            return terminateProcess(hProcess, uExitCode);
        }
    }
}
