/*
 * Runs the item-export handler ActionButton_Click, along with the collect and selection handlers,
 * against pages saved through Page. Dialogs answers the save dialog with its SaveAs path and
 * records every message box, and the form's controls are set by reflection before each click.
 * Results are read back from the tab-separated Unicode output file, the image files and folders
 * written beside it, the fbok table of copied item ids, and the log text box.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static CopyPP.Tests.Harness;

namespace CopyPP.Tests
{
    public class ExportJobTests
    {
        /// <summary>
        /// An item-page address on the host the export accepts; its id 123 is the value that ends
        /// up in fbok.
        /// </summary>
        const string Item = "http://item.taobao.com/item.htm?id=123";

        /// <summary>A folder for the export files whose path holds no dot, as CopyItems requires.</summary>
        static string ExportFolder()
        {
            // The folder is emptied on every call because later checks count matching files and
            // folders under it with Assert.Single.
            string folder = Path.Combine(Path.GetTempPath(), "copypp-export");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Serves every page that one export of Item fetches. These are the item page (title, price
        /// 100, brand and location list items, and an imgextra image), a JSON reply whose
        /// description holds a second image and a parameter label, and both images as real PNG
        /// bytes.
        /// </summary>
        static void ItemPages()
        {
            Page(Item, "<html><head><title>红色连衣裙 夏季新款</title></head><body><em class=\"tb-rmb-num\">100</em><ul><li>品牌：优衣库</li><li>所在地：浙江 杭州</li></ul>"
                + "<a href=\"/shop\" target=\"_blank\">店铺</a><table cellspacing=\"0\" cellpadding=\"0\"><tbody>X123<a href=\"/x\">a</a></tbody></table>"
                + "<div class=\"scroll-wrap\"><a href=\"/d\">d</a><p>点此预览</p></div><img src=\"//img.taobao.com/imgextra/p3.png\"></body></html>");
            Page("http://hws.m.taobao.com/cache/wdetail/5.0/", "{\"price\":{\"d\":\"<img src='http://img.example/p1.png'>商品参数：颜色:红色\",\"x\":1}}");
            using (Bitmap picture = new Bitmap(8, 8))
            using (MemoryStream png = new MemoryStream())
            {
                picture.Save(png, ImageFormat.Png);
                // ISO-8859-1 maps each byte from 0 to 255 to one character and back, so passing
                // the PNG through a string and through Page's re-encoding leaves its bytes
                // unchanged.
                Page("http://img.example/p1.png", Encoding.GetEncoding("iso-8859-1").GetString(png.ToArray()), "iso-8859-1");
                Page("http://img.taobao.com/imgextra/p3.png", Encoding.GetEncoding("iso-8859-1").GetString(png.ToArray()), "iso-8859-1");
            }
        }

        [Fact]
        public void CopyItemsWritesOneLinePerItemAndSkipsRecordedIds()
        {
            using (Form1 form = NewForm())
            using (Dialogs dialogs = new Dialogs())
            {
                // Sets the registration flag that NewForm clears; the refusal test shows that an
                // unset flag stops the export at a message box.
                ValredorCom.mycfg.mf = true;
                ItemPages();
                string folder = ExportFolder();
                // The second line is off the item host, and it must be skipped with a log line
                // rather than end the run.
                Get<TextBox>(form, "textBox1").Text = Item + "\nhttp://www.example.com/item.htm?id=9";
                Get<TextBox>(form, "textBox3").Text = "1.5";
                // With price 100, multiplier 1.5 and this value at 10, the price field is expected
                // to read 165.
                Get<NumericUpDown>(form, "numericUpDown1").Value = 10;
                Get<CheckBox>(form, "checkBox1").Checked = true;
                Get<RadioButton>(form, "radioButton3").Checked = true;
                Get<CheckBox>(form, "zhadian").Checked = true;
                // The file name that Dialogs will type into the save dialog.
                dialogs.SaveAs = Path.Combine(folder, "items.txt");
                Click(form, "ActionButton_Click");

                string[] lines = File.ReadAllLines(dialogs.SaveAs, Encoding.Unicode);
                Assert.Equal(2, lines.Length);
                // The first line must equal the form's csvHeader, with each item line following
                // it.
                Assert.Equal(Get<string>(form, "csvHeader"), lines[0]);
                string[] fields = lines[1].Split('\t');
                // Field 0 keeps only the title text after the space, in quotes. The location
                // splits into province and city in fields 3 and 4, and the brand lands in field 8.
                Assert.Equal(new[] { "\"夏季新款\"", "浙江", "杭州", "165", "优衣库" }, new[] { fields[0], fields[3], fields[4], fields[6], fields[8] });
                // Downloaded images are named by the lowercase MD5 of their URL plus the
                // extension.
                string picture = Form1.GetMD5("http://img.example/p1.png", "").ToLower() + ".png";
                // Field 16 points the image at its local file, and the parameter label before the
                // colour entry is dropped.
                Assert.Contains("<img src='" + picture + "'> 颜色:红色", fields[16]);
                Assert.EndsWith("\\index.htm", fields[17]);
                Assert.Single(Directory.GetFiles(folder, picture, SearchOption.AllDirectories));
                string described = Form1.GetMD5("http://img.taobao.com/imgextra/p3.png", "").ToLower();
                // The imgextra image from the page body is listed in the line by its MD5 followed
                // by ":1:1:|;".
                Assert.Contains(described + ":1:1:|;", lines[1]);
                // That image also gets its own folder, named by the same MD5 and holding an
                // index.htm.
                Assert.Single(Directory.GetDirectories(folder, described, SearchOption.AllDirectories), d => File.Exists(Path.Combine(d, "index.htm")));
                Assert.Contains("URL http://www.example.com/item.htm?id=9不是淘宝宝贝链接，正在跳过，准备下一个", Log(form));
                // Only item 123 is recorded; the skipped address never reaches fbok.
                Assert.Equal(new[] { "123" }, Rows("select productid from fbok"));

                dialogs.SaveAs = Path.Combine(folder, "again.txt");
                // A second run over the same list writes only the header, since 123 is already in
                // fbok.
                Click(form, "ActionButton_Click");
                Assert.Single(File.ReadAllLines(dialogs.SaveAs, Encoding.Unicode));
                Assert.Contains("URL " + Item + " 已经复制过，正在跳过，准备下一个", Log(form));
                // Neither run may raise a message box.
                Assert.Empty(dialogs.Messages);
            }
        }

        [Fact]
        public void CopyItemsRefusesBeforeWritingAnything()
        {
            using (Form1 form = NewForm())
            using (Dialogs dialogs = new Dialogs())
            {
                dialogs.SaveAs = Path.Combine(ExportFolder(), "items.txt");
                Get<TextBox>(form, "textBox1").Text = Item;
                Click(form, "ActionButton_Click");
                // Without the registration flag, the only result is one message box.
                Assert.Single(dialogs.Messages);

                ValredorCom.mycfg.mf = true;
                Get<TextBox>(form, "textBox3").Text = "abc";
                Click(form, "ActionButton_Click");
                // A multiplier that is not a number is refused with a second message box asking
                // for a number.
                Assert.Equal("发布价格倍数需输入数字，请输入数字", dialogs.Messages[1]);

                Get<TextBox>(form, "textBox3").Text = "1";
                Get<TextBox>(form, "textBox1").Text = "http://www.example.com/item.htm?id=9";
                Click(form, "ActionButton_Click");
                // A non-item address on its own is refused with a log line saying the page is not
                // a product detail page.
                Assert.Contains("控制台不在商品详情页，无法获取商品数据，请打开商品详情页再复制代码!", Log(form));
                // None of the three refusals creates the output file.
                Assert.False(File.Exists(dialogs.SaveAs));
            }
        }

        [Fact]
        public void StopEndsARunningCopyAndClosesItsFile()
        {
            using (Form1 form = NewForm())
            using (Dialogs dialogs = new Dialogs())
            using (Timer stop = new Timer())
            {
                ValredorCom.mycfg.mf = true;
                ItemPages();
                Get<TextBox>(form, "textBox1").Text = Item + "\n" + Item + "&x=2";
                dialogs.SaveAs = Path.Combine(ExportFolder(), "items.txt");
                stop.Interval = 20;
                // Presses the stop button, button12, by calling its protected OnClick once the
                // export has created its file. A Forms timer ticks on the UI thread, so this can
                // fire only while the export processes messages.
                stop.Tick += delegate
                {
                    if (File.Exists(dialogs.SaveAs))
                    {
                        Call(Get<Button>(form, "button12"), "OnClick", EventArgs.Empty);
                    }
                };
                stop.Start();
                Click(form, "ActionButton_Click");
                // The log must show the pause message and no completion count.
                Assert.Contains("暂停", Log(form));
                Assert.DoesNotContain("个处理完成", Log(form));
                // Opening the file with FileShare.None throws if the export still holds it, so
                // this proves the stop closed the file.
                using (File.Open(dialogs.SaveAs, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                // The run stopped before any item line, so the file holds only the header.
                Assert.Single(File.ReadAllLines(dialogs.SaveAs, Encoding.Unicode));
            }
        }

        [Fact]
        public void CollectNeedsGridRowsAndStopsAtItsHiddenRatePattern()
        {
            using (Form1 form = NewForm())
            using (Dialogs dialogs = new Dialogs())
            {
                ValredorCom.mycfg.mf = true;
                Click(form, "button1_Click");
                // With an empty grid, the handler only logs a request to choose addresses first.
                Assert.Contains("请先选择要采集的网址！", Log(form));

                DataTable table = new DataTable();
                // The int column p$m acts as each row's check mark; the address and title columns
                // follow it.
                table.Columns.Add("p$m", typeof(int));
                table.Columns.Add("url");
                table.Columns.Add("title");
                table.Rows.Add(1, Item, "连衣裙");
                Get<DataGrid>(form, "dataGrid1").DataSource = table;
                Click(form, "button1_Click");
                // With one checked row, the handler gets as far as one message box and does not
                // log that nothing was found to collect.
                Assert.Single(dialogs.Messages);
                Assert.DoesNotContain("未找到任何要采集的内容", Log(form));
            }
        }

        [Fact]
        public void SelectionButtonsSetClearAndFlipTheCheckColumn()
        {
            using (Form1 form = NewForm())
            {
                ValredorCom.mycfg.mf = true;
                DataTable table = new DataTable();
                table.Columns.Add("p$m", typeof(int));
                table.Rows.Add(1);
                table.Rows.Add(0);
                Get<DataGrid>(form, "dataGrid1").DataSource = table;
                // Reads the p$m value of every row in order, joined by commas.
                Func<string> checks = () => string.Join(",", Array.ConvertAll(table.Select(), r => r[0].ToString()));
                Click(form, "SelectAll_Click");
                Assert.Equal("1,1", checks());
                Click(form, "SelectNone_Click");
                Assert.Equal("0,0", checks());
                table.Rows[0][0] = 1;
                Click(form, "InvertSelection_Click");
                // Starting from 1,0, the invert handler flips each row, giving 0,1.
                Assert.Equal("0,1", checks());
            }
        }
    }
}
