using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CopyPP
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        private RadioButton radioButton3;
        private RadioButton radioButton4;
        private RadioButton radioButton5;
        private RadioButton radioButton6;
        private CheckBox zhadian;
        private Button button12;
        private LinkLabel linkLabel1;
        private ToolStripMenuItem srhCategoryMenu1;
        private ToolStripMenuItem srhProdMenu11;
        private ToolStripMenuItem srhProdMenu2;
        private ToolStripMenuItem srhProdMenu3;
        private ToolStripMenuItem replaceDoubleMenu1;
        private ToolStripMenuItem replaceDoubleMenu2;
        private ToolStripMenuItem 生成产品分类树ToolStripMenuItem;
        private ToolStripMenuItem ShowServiceTab;
        private ToolStripMenuItem jinqunshequMenu;
        private ToolStripMenuItem btnAdmin;

        /// <summary>
        /// Creates, lays out and wires every control of the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.skinEngine1 = new Sunisoft.IrisSkin.SkinEngine();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog1 = new SaveFileDialog();
            this.menuStrip1 = new MenuStrip();
            this.statusStrip1 = new StatusStrip();
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.tabPage3 = new TabPage();
            this.tabPage4 = new TabPage();
            this.treeView1 = new TreeView();
            this.dataGrid1 = new DataGrid();
            this.textBox1 = new TextBox();
            this.textBox2 = new TextBox();
            this.textBox3 = new TextBox();
            this.textBox4 = new TextBox();
            this.textBox5 = new TextBox();
            this.numericUpDown1 = new NumericUpDown();
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.groupBox3 = new GroupBox();
            this.webBrowser1 = new WebBrowser();
            this.webBrowser2 = new WebBrowser();
            this.linkLabel1 = new LinkLabel();

            this.toolStripMenuItem1 = new ToolStripMenuItem("技巧");
            this.toolStripMenuItem2 = new ToolStripMenuItem("案例");
            this.toolStripMenuItem3 = new ToolStripMenuItem("注册");
            this.toolStripMenuItem4 = new ToolStripMenuItem("关注");
            this.toolStripMenuItem5 = new ToolStripMenuItem("教程");
            this.toolStripMenuItem6 = new ToolStripMenuItem("网站");
            this.toolStripMenuItem7 = new ToolStripMenuItem("注销");
            this.srhCategoryMenu1 = new ToolStripMenuItem("采集分类", null, new EventHandler(this.srhCategoryMenu1_Click));
            this.srhProdMenu11 = new ToolStripMenuItem("首页分类", null, new EventHandler(this.srhProdMenu11_Click));
            this.srhProdMenu2 = new ToolStripMenuItem("采集产品", null, new EventHandler(this.srhProdMenu2_Click));
            this.srhProdMenu3 = new ToolStripMenuItem("重采失败", null, new EventHandler(this.srhProdMenu3_Click));
            this.replaceDoubleMenu1 = new ToolStripMenuItem("复制分类", null, new EventHandler(this.replaceDoubleMenu1_Click));
            this.replaceDoubleMenu2 = new ToolStripMenuItem("复制描述", null, new EventHandler(this.replaceDoubleMenu2_Click));
            this.生成产品分类树ToolStripMenuItem = new ToolStripMenuItem("分类树", null, new EventHandler(this.生成产品分类树ToolStripMenuItem_Click));
            this.ShowServiceTab = new ToolStripMenuItem("服务", null, new EventHandler(this.ShowServiceTab_Click));
            this.jinqunshequMenu = new ToolStripMenuItem("社区", null, new EventHandler(this.jinqunshequ_Click));
            this.btnAdmin = new ToolStripMenuItem("后台", null, new EventHandler(this.btnAdmin_Click));
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripMenuItem1, this.toolStripMenuItem2, this.toolStripMenuItem3, this.toolStripMenuItem4,
                this.toolStripMenuItem5, this.toolStripMenuItem6, this.toolStripMenuItem7,
                this.srhCategoryMenu1, this.srhProdMenu11, this.srhProdMenu2, this.srhProdMenu3,
                this.replaceDoubleMenu1, this.replaceDoubleMenu2, this.生成产品分类树ToolStripMenuItem,
                this.ShowServiceTab, this.jinqunshequMenu, this.btnAdmin });

            this.toolStripStatusLabel1 = new ToolStripStatusLabel("客服QQ");
            this.toolStripStatusLabel2 = new ToolStripStatusLabel("客服旺旺");
            this.toolStripStatusLabel3 = new ToolStripStatusLabel("");
            this.toolStripStatusLabel4 = new ToolStripStatusLabel("");
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripStatusLabel1, this.toolStripStatusLabel2, this.toolStripStatusLabel3, this.toolStripStatusLabel4 });

            // 列表: tree, filter and grid
            this.tabPage1.Text = "列表";
            this.treeView1.Dock = DockStyle.Left;
            this.treeView1.Width = 200;
            this.label4 = new Label();
            this.label4.Text = "筛选";
            this.label4.SetBounds(205, 8, 40, 20);
            this.textBox5.SetBounds(245, 5, 200, 22);
            this.button1 = NewButton("开始采集", 450, 4, new EventHandler(this.button1_Click));
            this.button7 = NewButton("全选", 530, 4, new EventHandler(this.SelectAll_Click));
            this.button8 = NewButton("全不选", 610, 4, new EventHandler(this.SelectNone_Click));
            this.button9 = NewButton("反选", 690, 4, new EventHandler(this.InvertSelection_Click));
            this.dataGrid1.SetBounds(205, 32, 660, 460);
            this.dataGrid1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabPage1.Controls.AddRange(new Control[] {
                this.dataGrid1, this.label4, this.textBox5, this.button1, this.button7, this.button8, this.button9, this.treeView1 });

            // 日志
            this.tabPage2.Text = "日志";
            this.textBox2.Multiline = true;
            this.textBox2.ScrollBars = ScrollBars.Both;
            this.textBox2.ReadOnly = true;
            this.textBox2.Dock = DockStyle.Fill;
            this.tabPage2.Controls.Add(this.textBox2);

            // 选项: download, publish and option boxes
            this.tabPage3.Text = "选项";
            this.groupBox1.Text = "下载商品";
            this.groupBox1.SetBounds(5, 5, 860, 80);
            this.label3 = new Label();
            this.label3.Text = "商品网址";
            this.label3.SetBounds(10, 22, 60, 20);
            this.textBox4.SetBounds(70, 20, 440, 22);
            this.button2 = NewButton("下载", 520, 18, new EventHandler(this.btnDownN_Click));
            this.button3 = NewButton("清除记录", 600, 18, new EventHandler(this.btnClearRec_Click));
            this.button4 = NewButton("繁转简", 520, 48, new EventHandler(this.btnZHTtoJT_Click));
            this.button5 = NewButton("简转繁", 600, 48, new EventHandler(this.btnJTtoZHT_Click));
            this.groupBox1.Controls.AddRange(new Control[] {
                this.label3, this.textBox4, this.button2, this.button3, this.button4, this.button5 });

            this.groupBox2.Text = "发布商品";
            this.groupBox2.SetBounds(5, 90, 860, 230);
            this.label1 = new Label();
            this.label1.Text = "商品网址列表";
            this.label1.SetBounds(10, 20, 100, 20);
            this.textBox1.Multiline = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.SetBounds(10, 42, 500, 180);
            this.label2 = new Label();
            this.label2.Text = "价格倍数";
            this.label2.SetBounds(520, 22, 60, 20);
            this.textBox3.Text = "1";
            this.textBox3.SetBounds(580, 20, 60, 22);
            this.numericUpDown1.Minimum = -100000;
            this.numericUpDown1.Maximum = 100000;
            this.numericUpDown1.SetBounds(650, 20, 80, 22);
            this.checkBox1 = NewCheckBox("记录已发布", 520, 48, null);
            this.checkBox2 = NewCheckBox("描述用相对路径", 650, 48, null);
            this.radioButton3 = NewRadioButton("描述样式A", 520, 74);
            this.radioButton4 = NewRadioButton("描述样式B", 650, 74);
            this.radioButton5 = NewRadioButton("属性样式A", 520, 100);
            this.radioButton6 = NewRadioButton("属性样式B", 650, 100);
            this.zhadian = NewCheckBox("下载描述图片", 520, 126, null);
            this.button6 = NewButton("发布", 520, 160, new EventHandler(this.ActionButton_Click));
            this.button12 = NewButton("停止", 600, 160, new EventHandler(this.Stop_Click));
            this.button10 = NewButton("清除采集", 680, 160, new EventHandler(this.ClearData_Click));
            this.button11 = NewButton("注册用户", 760, 160, new EventHandler(this.Register_Click));
            this.groupBox2.Controls.AddRange(new Control[] {
                this.label1, this.textBox1, this.label2, this.textBox3, this.numericUpDown1, this.checkBox1, this.checkBox2,
                this.radioButton3, this.radioButton4, this.radioButton5, this.radioButton6, this.zhadian,
                this.button6, this.button12, this.button10, this.button11 });

            this.groupBox3.Text = "选项";
            this.groupBox3.SetBounds(5, 325, 860, 110);
            this.checkBox3 = NewCheckBox("图片分离", 10, 20, new EventHandler(this.CopyNet_CheckedChanged));
            this.checkBox4 = NewCheckBox("图片化描述", 150, 20, new EventHandler(this.CopyNet2_CheckedChanged));
            this.checkBox5 = NewCheckBox("淘宝", 290, 20, new EventHandler(this.CheckBox5_ChechdChanged));
            this.checkBox6 = NewCheckBox("淘宝相关", 430, 20, new EventHandler(this.TaobaoRelate_CheckedChanged));
            this.checkBox7 = NewCheckBox("采集模式", 570, 20, new EventHandler(this.CaijiMode_CheckedChanged));
            this.checkBox8 = NewCheckBox("天猫店铺", 710, 20, new EventHandler(this.TmallShop_CheckedChanged));
            this.checkBox9 = NewCheckBox("精确匹配", 10, 50, new EventHandler(this.RealMatch_CheckedChanged));
            this.checkBox10 = NewCheckBox("搜索推荐", 150, 50, new EventHandler(this.SearchRecommend_CheckedChanged));
            this.checkBox11 = NewCheckBox("采集转图片", 290, 50, new EventHandler(this.CaijiToImg_CheckedChanged));
            this.checkBox12 = NewCheckBox("描述背景色", 430, 50, new EventHandler(this.ShopDescBgColor_CheckedChanged));
            this.checkBox13 = NewCheckBox("促销图标", 570, 50, new EventHandler(this.PromotIcon_CheckedChanged));
            this.linkLabel1.Text = "管理后台";
            this.linkLabel1.SetBounds(710, 52, 100, 20);
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.admin_LinkClicked);
            this.groupBox3.Controls.AddRange(new Control[] {
                this.checkBox3, this.checkBox4, this.checkBox5, this.checkBox6, this.checkBox7, this.checkBox8,
                this.checkBox9, this.checkBox10, this.checkBox11, this.checkBox12, this.checkBox13, this.linkLabel1 });
            this.tabPage3.Controls.AddRange(new Control[] { this.groupBox1, this.groupBox2, this.groupBox3 });

            // 浏览
            this.tabPage4.Text = "浏览";
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser2.Visible = false;
            this.tabPage4.Controls.AddRange(new Control[] { this.webBrowser1, this.webBrowser2 });

            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.TabPages.AddRange(new TabPage[] { this.tabPage1, this.tabPage2, this.tabPage3, this.tabPage4 });

            this.ClientSize = new Size(1080, 600);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Text = "CopyPP";
            this.Load += new EventHandler(this.Form1_Load);
            this.Closing += new CancelEventHandler(this.Form1_Closing);
        }

        private static Button NewButton(string text, int x, int y, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, y, 75, 24);
            button.Click += click;
            return button;
        }

        private static CheckBox NewCheckBox(string text, int x, int y, EventHandler changed)
        {
            CheckBox box = new CheckBox();
            box.Text = text;
            box.SetBounds(x, y, 130, 24);
            if (changed != null)
            {
                box.CheckedChanged += changed;
            }
            return box;
        }

        private static RadioButton NewRadioButton(string text, int x, int y)
        {
            RadioButton radio = new RadioButton();
            radio.Text = text;
            radio.SetBounds(x, y, 130, 24);
            return radio;
        }
    }
}
