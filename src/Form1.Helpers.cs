/*
 * Helpers that the form's download, publish and conversion jobs call. fChangeToAim reads the saved
 * description text, converts it between simplified and traditional Chinese with StrConv, writes it
 * back and logs the result. getgoodinfos pages through offer listings via FetchOfferPage and
 * checks stopRequested before each further page; Stop_Click sets that flag.
 * DownloadDescriptionImages saves each picture of a description locally and rewrites its src,
 * while GetPrice, FormatValue, CountItems and GetPageData pull values out of fetched text.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace CopyPP
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        bool highQuality;
        int maxCategories;
        int minUpLimit;
        int l;
        bool v9mHLrKU6G;
        int downloadStatus;
        string downloadSource;
        string downloadTarget;
        string downloadReferer;
        string[] fHkHHGW8u0;
        bool RSfHJN1lUh;
        string pageData;
        string dbFile = "fbok.mdb";
        string txtExtension = ".txt";
        string fileNameTip = "文件名除扩展名外不能含有“.”，扩展名应为 ";
        /// <summary>
        /// Column names are tab-separated, so no value written under them may hold a tab or line
        /// break; FormatValue folds those into spaces.
        /// </summary>
        string csvHeader = "title\titemName\ttitlePattern\tprovince\tcity\titemState\tprice\tminOrder\tbrand\tgrade\tpostFee\temsFee\texpressFee\tcustomA\tcustomB\tfromPlace\tdetail\tdescPath\tcolumn38\tcolumn40\tcolumn42\tcolumn44\tcolumn46\tlistTime\tcolumn50\tcolumn52\tcolumn54\tpicture\tcolumn60\tcolumn62\tcolumn64\tcolumn66\tcolumn68\tcolumn70\tcolumn72";
        string csvTail = "";
        bool separateFolders;
        const int extraFieldIndex = 40;

        private string txtConvSimple(string s)
        {
            return Strings.StrConv(s, VbStrConv.SimplifiedChinese, 0x0804);
        }

        /// <summary>
        /// Converts the saved description in place: mode 1 to simplified, 2 to traditional.
        /// </summary>
        private void fChangeToAim(int mode)
        {
            string file = Application.StartupPath + CopyPP.Resource1.STR_pageDir + "ItemText.txt";
            // Any mode other than 1 converts to traditional.
            VbStrConv conv = mode == 1 ? VbStrConv.SimplifiedChinese : VbStrConv.TraditionalChinese;
            // The file is read and written whole with the same Encoding.Default, so the rewrite
            // keeps its byte encoding; a missing file makes ReadAllText throw before anything is
            // logged.
            string text = File.ReadAllText(file, Encoding.Default);
            File.WriteAllText(file, Strings.StrConv(text, conv, 0x0804), Encoding.Default);
            fPutLineForMsg((mode == 1 ? "已转换为简体：" : "已转换为繁体：") + file, 1);
        }

        private void getgoodinfos(int mode, string copyId, string tbId, string sellerId, string url, int page, string referer)
        {
            // The first call fetches the requested page and gives the page count; later counts are
            // ignored. Example: page 1 reporting 3 pages fetches pages 2 and 3 in order, unless
            // Stop is clicked, which ends the loop before the next page.
            int total = FetchOfferPage(mode, copyId, tbId, sellerId, url, page);
            for (int next = page + 1; next <= total && !stopRequested; next++)
            {
                FetchOfferPage(mode, copyId, tbId, sellerId, url, next);
            }
        }

        private string GetPrice(string html)
        {
            // The lazy match over Singleline takes only the first such em, even when it spans
            // lines; no match gives an empty string.
            Match match = Regex.Match(html, @"<em class=""tb-rmb-num"">(.*?)</em>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? match.Groups[1].Value.Trim() : "";
        }

        private string FormatValue(string s)
        {
            // Each run of tabs and line breaks becomes one space, then the ends are trimmed:
            // "a\t\tb\r\n" gives "a b"; null gives "".
            return s == null ? "" : Regex.Replace(s, "[\t\r\n]+", " ").Trim();
        }

        /// <summary>
        /// Saves each picture of html into folder, named by the MD5 of its URL, and points its src
        /// at that file.
        /// </summary>
        private string DownloadDescriptionImages(string folder, string html, string referer)
        {
            return Regex.Replace(html, @"(<img[^>]*?\ssrc\s*=\s*[""'])([^""']+)", delegate (Match m)
            {
                // A relative src is resolved against the referer: "img/a.jpg" on a page at
                // /p/q.html becomes /p/img/a.jpg on the same host.
                Uri url = new Uri(new Uri(referer), m.Groups[2].Value);
                // The name comes from the whole absolute URL, query included, so a repeated
                // picture maps to the same file; the extension comes from the path alone.
                string name = GetMD5(url.AbsoluteUri, "").ToLower() + Path.GetExtension(url.AbsolutePath);
                DownloadImage(url.AbsoluteUri, folder + "\\" + name, referer);
                // The src keeps its opening quote and gets the bare file name, without the folder.
                return m.Groups[1].Value + name;
            }, RegexOptions.IgnoreCase);
        }

        private int CountItems(string m)
        {
            // Counts the '$' separators: "a$b$c" gives 2, an empty string 0.
            return m.Split('$').Length - 1;
        }

        private string GetPageData(string m)
        {
            int a = m.IndexOf("data.data");
            int b = m.IndexOf("actionValue");
            // Takes the text after whichever marker comes first; "actionValue" is used when
            // "data.data" is missing or appears later.
            if (a < 0 || (b >= 0 && b < a))
            {
                return m.Substring(b + "actionValue".Length);
            }
            return m.Substring(a + "data.data".Length);
        }

        private void Copy宝贝()
        {
            // SELECT * copies by column position, so both tables must have the same columns in the
            // same order.
            new DataBase().ExecuteNonQuery("INSERT INTO 工作表格 SELECT * FROM [新宝贝$]");
        }

        private void Stop_Click(object sender, EventArgs e)
        {
            // Only the paging loop in getgoodinfos checks this flag, so the page being fetched
            // still finishes.
            stopRequested = true;
        }
    }
}
