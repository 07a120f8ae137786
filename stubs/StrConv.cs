// Stand-in for Microsoft.VisualBasic.Strings.StrConv's Chinese conversions, which need the Windows
// script mapping that Mono lacks: they go to Debian's OpenCC (libopencc1.1, t2s.json / s2t.json).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.VisualBasic
{
    public static class Strings
    {
        [DllImport("libopencc.so.1.1")]
        static extern IntPtr opencc_open(string configFileName);

        [DllImport("libopencc.so.1.1")]
        static extern IntPtr opencc_convert_utf8(IntPtr opencc, byte[] input, UIntPtr length);

        [DllImport("libopencc.so.1.1")]
        static extern void opencc_convert_utf8_free(IntPtr text);

        static IntPtr toSimplified, toTraditional;

        /// <summary>
        /// localeID is ignored and any conversion but the two Chinese ones throws, while the Visual
        /// Basic StrConv also handles case, width and other conversions and uses the locale.
        /// </summary>
        public static string StrConv(string str, VbStrConv conversion, int localeID = 0)
        {
            if (conversion != VbStrConv.SimplifiedChinese && conversion != VbStrConv.TraditionalChinese)
            {
                throw new ArgumentException("Only the Chinese conversions are handled here.", "conversion");
            }
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            lock (typeof(Strings))
            {
                if (toSimplified == IntPtr.Zero)
                {
                    toSimplified = opencc_open("t2s.json");
                    toTraditional = opencc_open("s2t.json");
                }
                byte[] input = Encoding.UTF8.GetBytes(str);
                IntPtr output = opencc_convert_utf8(conversion == VbStrConv.SimplifiedChinese ? toSimplified : toTraditional, input, (UIntPtr)input.Length);
                int length = 0;
                while (Marshal.ReadByte(output, length) != 0)
                {
                    length++;
                }
                byte[] bytes = new byte[length];
                Marshal.Copy(output, bytes, 0, length);
                opencc_convert_utf8_free(output);
                return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
