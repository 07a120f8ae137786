// Stand-in for the ValredorCom library (help dialog, helpers, settings, machine code, licence
// server client and registration dialog). The licence server client always refuses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace ValredorCom
{
    /// <summary>A small dialog that shows a text.</summary>
    public class frmHelp : Form
    {
        public frmHelp(string text)
        {
            Controls.Add(new Label { Text = text, Dock = DockStyle.Fill });
        }
    }

    public static class m
    {
        public static void myopenUrl(string url)
        {
            Process.Start(url);
        }

        public static string EncryptStr(string text, string key)
        {
            using (DES des = DES.Create())
            {
                byte[] k = KeyBytes(key);
                ICryptoTransform t = des.CreateEncryptor(k, k);
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptStr(string text, string key)
        {
            using (DES des = DES.Create())
            {
                byte[] k = KeyBytes(key);
                ICryptoTransform t = des.CreateDecryptor(k, k);
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
            }
        }

        static byte[] KeyBytes(string key)
        {
            byte[] k = new byte[8];
            byte[] b = Encoding.UTF8.GetBytes(key);
            Array.Copy(b, k, Math.Min(8, b.Length));
            return k;
        }

        public static void ExitApp()
        {
            Environment.Exit(0);
        }
    }

    public static class mycfg
    {
        public static string swver, cname, jieshao, ename, cfile, mymc, swuser, swpwd, oid;
        public static string kefuqq, kefuwangwang, esitename, kefuqqurl, kefuwangwangurl;
        public static bool mf, iszhengque;
        public static Dictionary<string, string> dmtdcode = new Dictionary<string, string>();
    }

    public static class machineCode
    {
        public static bool DriverExists(string name)
        {
            return Directory.Exists(name);
        }

        public static string GetNetCardMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(i => i.OperationalStatus == OperationalStatus.Up);
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }

        /// <summary>Plain stand-in: no device query here.</summary>
        public static string GetCpuID()
        {
            return "";
        }

        /// <summary>Plain stand-in: no device query here.</summary>
        public static string GetDiskVolumeSerialNumber()
        {
            return "";
        }
    }

    /// <summary>Licence server stand-in: it always refuses, so dmtdcode gets no registration.</summary>
    public class mydmtd
    {
        public mydmtd(string param)
        {
        }

        public void rundmtd()
        {
        }
    }

    /// <summary>Registration dialog stand-in; registering goes to the refusing server.</summary>
    public class zhuce : Form
    {
        public zhuce()
        {
            TextBox code = new TextBox { Dock = DockStyle.Top };
            Button ok = new Button { Text = "注册", Dock = DockStyle.Bottom };
            ok.Click += delegate
            {
                new mydmtd(code.Text).rundmtd();
                MessageBox.Show(mycfg.mf ? "注册成功" : "注册失败");
            };
            Controls.Add(code);
            Controls.Add(ok);
        }
    }
}
