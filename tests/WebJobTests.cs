/*
 * Tests the item download handler btnDownN_Click, the text conversion buttons, the menus that
 * scrape catalog and product lists into pcatalog and product, and the register handler. Pages are
 * served through Page, often in GB2312. Results are then checked in the database, in text files
 * beside the executable, in the tree view and in the log. Each test starts from NewForm's empty
 * database, and the tests that need it set the registration flag first.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static CopyPP.Tests.Harness;

namespace CopyPP.Tests
{
    public class WebJobTests
    {
        [Fact]
        public void DownloadStoresTitleImagesAndSimplifiedFiles()
        {
            using (Form1 form = NewForm())
            {
                ValredorCom.mycfg.mf = true;
                string url = "http://item.taobao.com/item.htm?id=123";
                // The title is in traditional characters with a site suffix after the hyphen. The
                // second image carries its real address in data-ks-lazyload, with a placeholder in
                // src.
                Page(url, "<html><head><title>連衣裙-淘寶網</title></head><body class=\"item\"><div><img src=\"http://img.example/a.jpg\">"
                    + "<img data-ks-lazyload=\"http://img.example/b.jpg\" src=\"http://img.example/s.gif\"></div><div id=\"descdetail-page\">細節</div></body></html>", "gb2312");
                Get<TextBox>(form, "textBox4").Text = url;
                Click(form, "btnDownN_Click");
                // fCode is the title converted to simplified characters with the suffix dropped,
                // and fName keeps the item address.
                Assert.Equal(new[] { "连衣裙|" + url }, Rows("select fCode,fName from comType"));
                // Each image gives two visible rows, with the lazy-load address replacing the
                // placeholder, and a final "all descriptions" row is marked with fIsHide 99.
                Assert.Equal(new[] { "http://img.example/a.jpg|0", "http://img.example/a.jpg|0", "http://img.example/b.jpg|0", "http://img.example/b.jpg|0", "全部描述|99" },
                    Rows("select fName,fIsHide from comDesc order by rowid"));
                // Only one row per image carries fSmallURL.
                Assert.Equal(new[] { "http://img.example/a.jpg", "http://img.example/b.jpg" }, Rows("select fSmallURL from comDesc where fSmallURL is not null order by rowid"));
                // The fifth row's fIMGHtm starts with the item id 123.
                Assert.Equal("123_描述正文", Rows("select fIMGHtm from comDesc order by rowid")[4]);
                TreeNode node = Get<TreeView>(form, "treeView1").Nodes[0];
                Assert.Equal("连衣裙", node.Text);
                Assert.Equal(3, node.Nodes.Count);
                Encoding gb = Encoding.GetEncoding("gb2312");
                // ItemSrc.txt keeps the page as fetched, in traditional characters. ItemOut.txt
                // holds the simplified page, and ItemText.txt the simplified description text.
                Assert.Contains("連衣裙", File.ReadAllText(Beside("ItemSrc.txt"), gb));
                Assert.Contains("连衣裙", File.ReadAllText(Beside("ItemOut.txt"), gb));
                Assert.Contains("细节", File.ReadAllText(Beside("ItemText.txt"), Encoding.Default));
            }
        }

        [Fact]
        public void DownloadRefusesAnEmptyBoxAndAnotherSite()
        {
            using (Form1 form = NewForm())
            using (Dialogs dialogs = new Dialogs())
            {
                ValredorCom.mycfg.mf = true;
                Click(form, "btnDownN_Click");
                Get<TextBox>(form, "textBox4").Text = "http://www.example.com/item.htm?id=1";
                Click(form, "btnDownN_Click");
                // An empty box and an address on another host are each refused with a message box,
                // in that order, and nothing is stored.
                Assert.Equal(new[] { "请输入商品网址！", "网址错误，请输入 http://item.taobao.com 开头的商品网址！" }, dialogs.Messages);
                Assert.Empty(Rows("select * from comType"));
            }
        }

        [Fact]
        public void DownloadNeedsATitleAndADescriptionMarker()
        {
            using (Form1 form = NewForm())
            {
                ValredorCom.mycfg.mf = true;
                TextBox box = Get<TextBox>(form, "textBox4");
                // Page 1 has a title that is empty before the suffix, page 2 lacks the
                // descdetail-page marker, and page 3 has both, with its title written as HTML
                // character references.
                Page("http://item.taobao.com/item.htm?id=1", "<html><head><title>-淘宝网</title></head><body class=\"b\"><div id=\"descdetail-page\"></div></body></html>", "gb2312");
                Page("http://item.taobao.com/item.htm?id=2", "<html><head><title>&#x4E2D;&#x6587;-淘宝网</title></head><body class=\"b\"></body></html>", "gb2312");
                Page("http://item.taobao.com/item.htm?id=3", "<html><head><title>&#x4E2D;&#x6587;-淘宝网</title></head><body class=\"b\"><div id=\"descdetail-page\"></div></body></html>", "gb2312");
                for (int id = 1; id <= 3; id++)
                {
                    box.Text = "http://item.taobao.com/item.htm?id=" + id;
                    Click(form, "btnDownN_Click");
                }
                Assert.Contains("未找到商品名称【http://item.taobao.com/item.htm?id=1】", Log(form));
                Assert.Contains("未找到商品描述【http://item.taobao.com/item.htm?id=2】", Log(form));
                // Only page 3 is stored, with its references turned into characters.
                Assert.Equal(new[] { "中文|http://item.taobao.com/item.htm?id=3" }, Rows("select fCode,fName from comType"));
            }
        }

        [Fact]
        public void ConversionButtonsRewriteTheSavedDescription()
        {
            using (Form1 form = NewForm())
            {
                ValredorCom.mycfg.mf = true;
                File.WriteAllText(Beside("ItemText.txt"), "連衣裙", Encoding.Default);
                // Converts ItemText.txt from traditional to simplified characters in place; the
                // next button converts it back.
                Click(form, "btnZHTtoJT_Click");
                Assert.Equal("连衣裙", File.ReadAllText(Beside("ItemText.txt"), Encoding.Default));
                Click(form, "btnJTtoZHT_Click");
                Assert.Equal("連衣裙", File.ReadAllText(Beside("ItemText.txt"), Encoding.Default));
            }
        }

        [Fact]
        public void CategoryMenuStoresOneCatalogRowPerTableRow()
        {
            using (Form1 form = NewForm())
            {
                // This earlier row is gone afterwards, so the menu replaces pcatalog's contents
                // rather than adding to them.
                Sql("insert into pcatalog(UpId) values(?)", "old");
                Page("http://ec.alisoft.com/cgi-bin/creditdsr/ratedetail.htm?userId=cxw003",
                    "<html><table><tr><td>甲</td><td>1</td></tr><tr><td>乙</td><td>2</td></tr></table></html>", "gb2312");
                Click(form, "srhCategoryMenu1_Click");
                // UpId is the first cell's text, and UpDesc runs from the '>' that opens that cell
                // to the end of the row's last cell.
                Assert.Equal(new[] { "甲|>甲</td><td>1</td>", "乙|>乙</td><td>2</td>" }, Rows("select UpId,UpDesc from pcatalog order by rowid"));
                Assert.Contains("流程结束", Log(form));
            }
        }

        [Fact]
        public void HomePageMenuStoresCatalogIdsAndPictures()
        {
            using (Form1 form = NewForm())
            {
                // Each row carries a catalog id after "target=", a background address, and an
                // image address after "border="; the page ends with the OUTCATALOG marker.
                string row = "<tr><td background=http://m.example/bg{0}.gif width=\"9\"><A target=C{0}</A><IMG border=http://m.example/{0}.jpg alt=\"\"><a href=\"http://m.example/c{0}\">c</a></td></tr>";
                Page("http://wwww.meileqin.com/", "<table>" + string.Format(row, 1) + string.Format(row, 2) + "<OUTCATALOG>");
                Click(form, "srhProdMenu11_Click");
                // spUrl keeps the space before "width", while imgUrl stops before the space ahead
                // of "alt".
                Assert.Equal(new[] { "C1|http://m.example/bg1.gif |http://m.example/1.jpg", "C2|http://m.example/bg2.gif |http://m.example/2.jpg" },
                    Rows("select UpId,spUrl,imgUrl from pcatalog order by rowid"));
            }
        }

        [Fact]
        public void ProductMenusMarkFailedCatalogsAndRetryOnlyThose()
        {
            using (Form1 form = NewForm())
            {
                string row = "<TR><td background=http://s.example/{0}.gif width=\"1\"><A target={0}</A><IMG border=http://s.example/{0}.jpg x><a href=\"http://s.example/{0}\">p</a></td></TR>";
                string list = "http://shop.example/CommodityListPage.aspx?XXXXXXXXXXX={0}&pagesize=100";
                // There are two catalogs, but only C1's list page exists for the first run.
                Sql("insert into pcatalog(UpId,imgUrl) values(?,?),(?,?)", "C1", "", "C2", "");
                Page(string.Format(list, "C1"), "<html><TABLE>" + string.Format(row, "P1") + string.Format(row, "P2") + "</TABLE></html>");
                Click(form, "srhProdMenu2_Click");
                Assert.Equal(new[] { "P1|http://s.example/P1.gif |http://s.example/P1.jpg", "P2|http://s.example/P2.gif |http://s.example/P2.jpg" },
                    Rows("select PName,spUrl,Imgurl from product order by rowid"));
                // C1 is marked 0 after its products were stored; C2, whose page had not been
                // served, is marked aaa.
                Assert.Equal(new[] { "C1|0", "C2|aaa" }, Rows("select UpId,XXX1 from pcatalog order by rowid"));
                Page(string.Format(list, "C2"), "<html><TABLE>" + string.Format(row, "P3") + "</TABLE></html>");
                // Once C2's page exists, the retry menu stores only P3. P1 and P2 are not added
                // again, so only the marked catalog was fetched.
                Click(form, "srhProdMenu3_Click");
                Assert.Equal(new[] { "P1", "P2", "P3" }, Rows("select PName from product order by rowid"));
            }
        }

        [Fact]
        public void RegisterSortsEachReplyByItsText()
        {
            using (Form1 form = NewForm())
            {
                // The folder must exist for an already-registered reply to be saved in it, and the
                // list file is deleted so that it holds only this run's successes.
                Directory.CreateDirectory(Beside("使用者"));
                File.Delete(Beside("使用者.txt"));
                // Each t_option row holds a user and a second value, logged together as
                // user-value; gone4 has no page served.
                Sql("insert into t_option values(?,?),(?,?),(?,?),(?,?)", "ok1", "q1", "gone4", "q4", "old2", "q2", "bad3", "q3");
                Page("http://service.example/yz.asp?ww=ok1&last=0", "注册成功");
                Page("http://service.example/yz.asp?ww=old2&last=0", "已经申请过");
                Page("http://service.example/yz.asp?ww=bad3&last=0", "error");
                Click(form, "Register_Click");
                // Registration runs on another thread, so the test waits for the bad3 log line
                // before checking the others.
                WaitForLog(form, "请稍后,【bad3-q3】error出现问题");
                Assert.Contains("成功申请【ok1-q1】用户", Log(form));
                Assert.Contains("请稍后,【gone4-q4】", Log(form));
                Assert.Contains("【old2-q2】用户已经申请过", Log(form));
                // Only the successful user is written to the list file.
                Assert.Equal("ok1-q1", File.ReadAllText(Beside("使用者.txt")).Trim());
                // An already-applied reply is saved under the folder by user name, while an error
                // reply goes to a separate HTML file named after the user.
                Assert.Contains("已经申请过", File.ReadAllText(Beside("使用者/old2.txt")));
                Assert.Contains("error", File.ReadAllText(Beside("返回错误信息-bad3.html")));
            }
        }
    }
}
