/*
 * Starts the application and sets up its main window. Main fills shared mycfg fields from
 * Table.Lookup and may exit early depending on the startup path. It then installs exit-on-error
 * handlers and runs the auto-updater, and runs Form1 only when no other process started from the
 * same executable is found; otherwise it brings that process's window forward. Form1_Load chooses
 * and reads an XML config file, builds an encrypted machine code, runs mydmtd, and then takes
 * title, status-bar and support-link values from mycfg.dmtdcode. Most other members are click
 * handlers that open URLs built from mycfg fields or show dialogs, so state is shared through
 * static mycfg fields that Form1_Load must fill first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Web;
using Microsoft.VisualBasic;
using System.Xml;
using System.Reflection;
using ValredorCom;
using utils;
using System.Net;
using SoftUtil;
using WindowsFormsApp1;
using HiddenStrings;

using System.Net.NetworkInformation;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace CopyPP
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        #region Main
        /// <summary>
        /// Process entry point. The four mycfg values must be set before Form1 is constructed and
        /// loaded, because Form1_Load builds the title and the mydmtd parameter string from cname,
        /// ename, swver and jieshao.
        /// </summary>
        [STAThread]

        private static void Main()
        {
            mycfg.swver= Table.Lookup(4166);
            mycfg.cname= Table.Lookup(4178);
            mycfg.jieshao= Table.Lookup(4202);
            mycfg.ename= Table.Lookup(4268);

            #region ************************controlstart
            // The startup path is lowercased before both Contains checks. The process ends only
            // when the path holds both lookup substrings; Environment.Exit(0) ends it at once even
            // if the message-loop calls before it do not.
            string s = Application.StartupPath.ToLower();
            if (s.Contains(Table.Lookup(4288)) )
            {
                if (s.Contains(Table.Lookup(4300)) )
                {
                    MessageBox.Show(Table.Lookup(4306));
                    Application.ExitThread();
                    Application.Exit();
                    System.Environment.Exit(0);
                }
            }
            #endregion

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // These handlers are attached before any form runs, so exceptions raised later in UI
            // events or on other threads reach them. Both handlers only end the message loop and
            // show nothing.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            #region AutoUpdater
            Iyond.Utility.AutoUpdater autoUpdater = new Iyond.Utility.AutoUpdater();
            // Each update failure type gets its own format string and caption built from the
            // exception message. Startup then continues, so a failed update never prevents the
            // main form from opening.
            try
            {
                autoUpdater.Update();
            }
            catch (System.Net.WebException ex)
            {
                MessageBox.Show(string.Format(Table.Lookup(4368), ex.Message), Table.Lookup(4398), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.Xml.XmlException ex)
            {
                MessageBox.Show(string.Format(Table.Lookup(4410), ex.Message), Table.Lookup(4444), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.NotSupportedException ex)
            {
                MessageBox.Show(string.Format(Table.Lookup(4456), ex.Message), Table.Lookup(4486), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(string.Format(Table.Lookup(4498), ex.Message), Table.Lookup(4532), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Table.Lookup(4544), ex.Message), Table.Lookup(4576), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion

            // The form is constructed before the duplicate check, so its constructor runs even
            // when another instance is found and Main then returns without showing it.
            Form1 mainForm = new Form1();
            Process instance = RunningInstance();
            if (instance == null)
            {
                Application.Run(mainForm);
            }
            else
            {
                HandleRunningInstance(instance);
            }
        }

        /// <summary>
        /// Handles the UnhandledException event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.UnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Application.ExitThread();
            Application.Exit();
        }

        /// <summary>
        /// Handles the ThreadException event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Threading.ThreadExceptionEventArgs"/> instance containing the event data.</param>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Application.ExitThread();
            Application.Exit();
        }
        #endregion

        #region checkStartedApp
        /// <summary>
        /// Scans processes with the same name as this one and skips the current process by Id. A
        /// process matches only when its main module path equals this assembly's location after one
        /// Replace using two lookup strings. It returns the first match, or null when none is
        /// found.
        /// </summary>
        private static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            foreach (Process process in processes)
            {
                if (process.Id != current.Id)
                {
                    if (Assembly.GetExecutingAssembly().Location.Replace(Table.Lookup(4588), Table.Lookup(4594)) == process.MainModule.FileName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }
        private static void HandleRunningInstance(Process instance)
        {
            // Show command 1 (SW_SHOWNORMAL) restores a minimised window before
            // SetForegroundWindow tries to bring it to the front.
            ShowWindowAsync(instance.MainWindowHandle, 1);
            SetForegroundWindow(instance.MainWindowHandle);
        }
        #endregion

        #region 软件产品服务菜单绑定事件

        /// <summary>
        /// Switches the tab control to tabPage2.
        /// </summary>
        private void ShowServiceTab_Click(object sender, EventArgs e)
        {
            this.tabControl1.SelectedTab = tabPage2;
        }
        #endregion

        #region 计算MD5码

        /// <summary>
        /// 计算出字符串的Md5码
        /// </summary>
        /// <param name="sDataIn">传入字符串</param>
        /// <returns>返回该字符串出的Md5码</returns>
        public static String GetMD5(String sDataIn, String move)
        {
            // The move string is prepended to the input before hashing, so GetMD5("abc", "x")
            // hashes the UTF-8 bytes of "xabc". Each of the 16 hash bytes is formatted with the
            // lookup format string, left-padded to at least two characters and appended in byte
            // order.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] sBytesIn = Encoding.UTF8.GetBytes(move + sDataIn);
            byte[] sBytesOut = md5.ComputeHash(sBytesIn);
            md5.Clear();//清除 HashAlgorithm 的当前计算中的所有状态
            string sDataOut = "";
            for (int i = 0; i < sBytesOut.Length; i++)
            {
                sDataOut += sBytesOut[i].ToString(Table.Lookup(4602)).PadLeft(2, '0');//格式化字符串
            }
            return sDataOut;
        }
        #endregion

        #region jinqunshequ
        /// <summary>
        /// Acts only when IsRegistered is false. The first click creates a help form and shows it
        /// modally. A form closed after ShowDialog is hidden rather than disposed, so myfh stays
        /// set and later clicks make that same instance visible and topmost again, this time
        /// modeless.
        /// </summary>
        private void jinqunshequ_Click(object sender, EventArgs e)
        {
            {
                if (IsRegistered() == false)
                {
                    if (myfh != null)
                    {
                        myfh.TopMost = true;
                        myfh.Visible = true;
                    }
                    else
                    {
                        myfh = new frmHelp(Table.Lookup(4608));
                        myfh.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Always creates a new help form with different lookup text, replacing whatever myfh held,
        /// and shows it modally.
        /// </summary>
        private void jinqunshequ()
        {
            myfh = new frmHelp(Table.Lookup(4664));
            myfh.ShowDialog();
        }
        #endregion

        #region kefuqq
        private void kefuqq_Click(object sender, EventArgs e)
        {
            // kefuqqurl is assembled in Form1_Load, so this link is meaningful only after the load
            // has run.
            ValredorCom.m.myopenUrl(ValredorCom.mycfg.kefuqqurl);
        }
        #endregion

        #region kefuwangwang
        private void kefuwangwang_Click(object sender, EventArgs e)
        {
            // kefuwangwangurl is set to a lookup value instead of a built URL when the
            // mycfg.iszhengque branch in Form1_Load runs.
            ValredorCom.m.myopenUrl(ValredorCom.mycfg.kefuwangwangurl);
        }
        #endregion

        #region gouwujiqiao
        private void gouwujiqiao_Click(object sender, EventArgs e)
        {
            // The URL is the site base from mycfg.esitename, taken from dmtdcode during
            // Form1_Load, plus a lookup path. The handlers below follow the same pattern with
            // different path suffixes.
            ValredorCom.m.myopenUrl(ValredorCom.mycfg.esitename + Table.Lookup(4720));
        }
        #endregion

        #region jingyianli
        private void jingyianli_Click(object sender, EventArgs e)
        {
            ValredorCom.m.myopenUrl(ValredorCom.mycfg.esitename + Table.Lookup(4734));
        }
        #endregion

        #region zhuce
        private void zhuce_Click(object sender, EventArgs e)
        {
            // Opens the zhuce form modally; this handler is bound to the third menu item in
            // Form1_Load.
            zhuce zf = new zhuce();
            zf.ShowDialog();
        }
        #endregion

        #region zuixindianjiguanzhu
        private void zuixindianjiguanzhu_Click(object sender, EventArgs e)
        {
            ValredorCom.m.myopenUrl(ValredorCom.mycfg.esitename + Table.Lookup(4772));
        }
        #endregion

        #region tutorial
        private void tutorial_Click(object sender, EventArgs e)
        {
            ValredorCom.m.myopenUrl(ValredorCom.mycfg.esitename + Table.Lookup(4786));
        }
        #endregion

        #region featherShopWeb
        private void featherShopWeb_Click(object sender, EventArgs e)
        {

            ValredorCom.m.myopenUrl(ValredorCom.mycfg.esitename + Table.Lookup(4822));

        }
        #endregion

        #region zhuxiao
        private void zhuxiao_Click(object sender, EventArgs e)
        {
            // Asks for confirmation first. On Yes, Environment.Exit(0) ends the process even if
            // the message-loop calls before it leave it running; on No nothing happens.
            DialogResult Dr = MessageBox.Show(Table.Lookup(4864), Table.Lookup(4888), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (Dr == DialogResult.Yes)
            {
                Application.ExitThread();
                Application.Exit();
                System.Environment.Exit(0);

            }
        }
        #endregion

        #region tuichu

        /// <summary>
        /// A YesNo box returns only Yes or No. Yes ends the process, and No sets Cancel so the
        /// window stays open; the else branch therefore always cancels the close.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult Dr = MessageBox.Show(Table.Lookup(4900), Table.Lookup(4924), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (Dr == DialogResult.Yes)
            {
                Application.ExitThread();
                Application.Exit();
                System.Environment.Exit(0);
            }
            else
            {
                e.Cancel = Dr == DialogResult.No;
            }
        }

        

        #endregion

        #region IsRegistered
        /// <summary>
        /// Registration state is just mycfg.mf. Form1_Load sets it to true only when the iszhengque
        /// value from dmtdcode is true; otherwise it keeps whatever value it had.
        /// </summary>
        private bool IsRegistered()
        {
            return ValredorCom.mycfg.mf;
        }
        #endregion

        #region jinri
        private void jinri()
        {
            // Puts the current day of the month (1 to 31) between two lookup strings; on the 15th
            // the message is prefix + "15" + suffix.
            string msg = Table.Lookup(4936) + DateTime.Now.Day + Table.Lookup(5040);
            MessageBox.Show(msg);
        }
        #endregion

        #region Form1_Load
        /// <summary>
        /// The order matters here. cfile must be chosen before the copy and the XML load, mymc must
        /// exist before swuser and param are built, and mydmtd.rundmtd must run before any
        /// mycfg.dmtdcode entry is read.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // When the lookup drive exists, the config lives in a folder on that drive, created if
            // missing, and a file is seeded there with lookup text. Otherwise cfile points beside
            // the executable. The existence checks, creation and cfile use separate lookup
            // entries.
            if (machineCode.DriverExists(Table.Lookup(5058)))
            {
                if (!System.IO.Directory.Exists(Table.Lookup(5068)))
                {
                    System.IO.Directory.CreateDirectory(Table.Lookup(5102));
                }
                ValredorCom.mycfg.cfile = Table.Lookup(5136);
                if (!System.IO.File.Exists(Table.Lookup(5188)))
                {
                    System.IO.FileStream fs = new FileStream(Table.Lookup(5250), FileMode.Create);
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
                    sw.Write(Table.Lookup(5312));
                    sw.Close();
                    fs.Close();
                }
            }
            else
            {
                ValredorCom.mycfg.cfile = Application.StartupPath + Table.Lookup(5376);
            }
            // If the chosen config file is still missing, a template from the startup folder is
            // copied there; File.Copy throws if that template is absent too.
            if (!System.IO.File.Exists(ValredorCom.mycfg.cfile))
            {
                System.IO.File.Copy(Application.StartupPath + Table.Lookup(5400), ValredorCom.mycfg.cfile);
            }
            // The host name is fetched but not stored.
            System.Net.Dns.GetHostName();

            #region 生成mymc
            string sydUIO = ValredorCom.machineCode.GetNetCardMacAddress();
            string sdfajksdfajk = ValredorCom.machineCode.GetCpuID();
            string ewjnbwgedd = ValredorCom.machineCode.GetDiskVolumeSerialNumber();
            // The machine code is the disk volume serial, CPU id and network card MAC joined with
            // two lookup separators, then passed to EncryptStr with a lookup key.
            ValredorCom.mycfg.mymc = ValredorCom.m.EncryptStr(ewjnbwgedd + Table.Lookup(5424) + sdfajksdfajk + Table.Lookup(5432) + sydUIO, Table.Lookup(5440));
            #endregion

            #region readConfig
            // SelectSingleNode returns null when nothing matches, and reading InnerText on null
            // throws. The config file must therefore contain both nodes, or the load fails here.
            XmlDocument xd1 = new XmlDocument();
            xd1.Load(ValredorCom.mycfg.cfile);
            XmlNode rootNode2 = xd1.DocumentElement;
            XmlNode swpwdnode = rootNode2.SelectSingleNode(Table.Lookup(5476));
            XmlNode oidnode1 = rootNode2.SelectSingleNode(Table.Lookup(5494));
            // The user name is the machine code rather than a value from the file. The password
            // text is used as stored, and the oid is decrypted with a lookup key.
            ValredorCom.mycfg.swuser = ValredorCom.mycfg.mymc;
            ValredorCom.mycfg.swpwd = swpwdnode.InnerText;
            ValredorCom.mycfg.oid = ValredorCom.m.DecryptStr(oidnode1.InnerText, Table.Lookup(5504));
            // param joins oid, ename, swver and mymc with lookup separators. The same string is
            // also appended to the browser URL further down.
            string param = ValredorCom.mycfg.oid + Table.Lookup(5540) + ValredorCom.mycfg.ename + Table.Lookup(5546) + ValredorCom.mycfg.swver + Table.Lookup(5552) + ValredorCom.mycfg.mymc;
            mydmtd dmtd = new mydmtd(param);
            dmtd.rundmtd();
            #endregion
            // Every value read from dmtdcode below uses a lookup string as its key, so these lines
            // depend on what rundmtd left in mycfg.dmtdcode.
            this.Text = ValredorCom.mycfg.cname + Table.Lookup(5558) + ValredorCom.mycfg.dmtdcode[Table.Lookup(5574)] + Table.Lookup(5596) + ValredorCom.mycfg.jieshao;
            toolStripStatusLabel1.Text = Table.Lookup(5602) + ValredorCom.mycfg.dmtdcode[Table.Lookup(5616)];
            
            toolStripStatusLabel2.Text = Table.Lookup(5638) + ValredorCom.mycfg.dmtdcode[Table.Lookup(5652)];
           
            ValredorCom.mycfg.kefuqq = ValredorCom.mycfg.dmtdcode[Table.Lookup(5686)];
            ValredorCom.mycfg.kefuwangwang = ValredorCom.mycfg.dmtdcode[Table.Lookup(5708)];
            ValredorCom.mycfg.esitename = ValredorCom.mycfg.dmtdcode[Table.Lookup(5742)];
            // The QQ id goes into its URL as-is, while the wangwang id is URL-encoded as UTF-8 so
            // that non-ASCII characters survive in the query string.
            ValredorCom.mycfg.kefuqqurl = Table.Lookup(5764) + ValredorCom.mycfg.kefuqq + Table.Lookup(5832);
            ValredorCom.mycfg.kefuwangwangurl = Table.Lookup(5870) + System.Web.HttpUtility.UrlEncode(ValredorCom.mycfg.kefuwangwang, System.Text.Encoding.UTF8 /*指定编码格式为UTF-8*/) + Table.Lookup(5958);

            // Convert.ToBoolean on a string accepts only "True" or "False", ignoring case and
            // surrounding whitespace, and throws FormatException for any other text.
            ValredorCom.mycfg.iszhengque = Convert.ToBoolean(ValredorCom.mycfg.dmtdcode[Table.Lookup(6026)]);

            // When true, this branch sets mf (so IsRegistered returns true) and replaces the QQ
            // contact and its URL. It also sets both wangwang values to a lookup value and
            // overwrites the title and all four status labels. When false, the values set above
            // remain.
            if (ValredorCom.mycfg.iszhengque)
            {
                ValredorCom.mycfg.mf = true;
                ValredorCom.mycfg.kefuqq = ValredorCom.mycfg.dmtdcode[Table.Lookup(6050)];
                ValredorCom.mycfg.kefuwangwang = Table.Lookup(113);
                ValredorCom.mycfg.kefuqqurl = Table.Lookup(6072) + ValredorCom.mycfg.kefuqq + Table.Lookup(6140);
                ValredorCom.mycfg.kefuwangwangurl = Table.Lookup(113);
                
                this.Text = ValredorCom.mycfg.cname + Table.Lookup(6178) + ValredorCom.mycfg.kefuqq + Table.Lookup(6194) + ValredorCom.mycfg.jieshao;
                toolStripStatusLabel1.Text = Table.Lookup(6200) + ValredorCom.mycfg.kefuqq;
                toolStripStatusLabel2.Text = Table.Lookup(6214);
                toolStripStatusLabel3.Text = Table.Lookup(6232);
                toolStripStatusLabel4.Text = Table.Lookup(6276) + ValredorCom.mycfg.swver;

            }

            #region 浏览器加载url
            // The URL carries param plus swuser and swpwd appended with lookup separators; none of
            // these values is URL-encoded here.
            this.webBrowser1.Navigate(Table.Lookup(6294) + param
                + Table.Lookup(6362) + ValredorCom.mycfg.swuser + Table.Lookup(6368) + ValredorCom.mycfg.swpwd);
            #endregion

            // Menu handlers are bound by position, so menuStrip1 needs at least seven items in
            // this order, and index 6 is the exit confirmation. Reordering the menu changes which
            // handler each item runs.
            FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            menuStrip1.Items[0].Click += new EventHandler(gouwujiqiao_Click);
            menuStrip1.Items[1].Click += new EventHandler(jingyianli_Click);
            menuStrip1.Items[2].Click += new EventHandler(zhuce_Click);
            menuStrip1.Items[3].Click += new EventHandler(zuixindianjiguanzhu_Click);
            menuStrip1.Items[4].Click += new EventHandler(tutorial_Click);
            menuStrip1.Items[5].Click += new EventHandler(featherShopWeb_Click);
            menuStrip1.Items[6].Click += new EventHandler(zhuxiao_Click);
            toolStripStatusLabel1.Click += new EventHandler(kefuqq_Click);
            toolStripStatusLabel2.Click += new EventHandler(kefuwangwang_Click);
            #region minUpLimit

            // int.Parse throws unless the decoded lookup text is a plain integer.
            minUpLimit = int.Parse(code.decode(Table.Lookup(6374)));


            #endregion
            // Resets run state before the settings are read; fHkHHGW8u0 gets ten slots, of which
            // only 7 to 9 are filled at the end of this method.
            stopRequested = false;
            l = 0;
            v9mHLrKU6G = false;
            fHkHHGW8u0 = new String[10];
            // Each checkbox mirrors whether its marker file exists, so settings persist as the
            // presence or absence of files.
            if (File.Exists(Table.Lookup(6390)))//图片分离器
            {
                checkBox3.Checked = true;
            }
            else
            {
                checkBox3.Checked = false;
            }

            if (File.Exists(Table.Lookup(6416)))//图片化描述
            {
                checkBox4.Checked = true;
            }
            else
            {
                checkBox4.Checked = false;
            }

            if (File.Exists(Table.Lookup(6442)))//区分大小写
            {
                checkBox5.Checked = true;
            }
            else
            {
                checkBox5.Checked = false;
            }
            if (File.Exists(Table.Lookup(6470)))
            {
                checkBox6.Checked = true;
            }
            else
            {
                checkBox6.Checked = false;
            }
            if (File.Exists(Table.Lookup(6502)))
            {
                checkBox7.Checked = true;
            }
            else
            {
                checkBox7.Checked = false;
            }
            if (File.Exists(Table.Lookup(6528)))//自动序号
            {
                checkBox8.Checked = true;
            }
            else
            {
                checkBox8.Checked = false;
            }
            if (File.Exists(Table.Lookup(6554)))//移除素材关键字
            {
                checkBox9.Checked = true;
            }
            else
            {
                checkBox9.Checked = false;
            }

            if (File.Exists(Table.Lookup(6588)))//参数+直复选框
            {
                checkBox10.Checked = true;
            }
            else
            {
                checkBox10.Checked = false;
            }

            if (File.Exists(Table.Lookup(6614)))//小写
            {
                checkBox11.Checked = true;
            }
            else
            {
                checkBox11.Checked = false;
            }

            if (File.Exists(Table.Lookup(6636)))//替换文字
            {
                checkBox12.Checked = true;
            }
            else
            {
                checkBox12.Checked = false;
            }


            // This test is inverted: checkBox13 is checked when its marker file is absent.
            if (!File.Exists(Table.Lookup(6664)))
            {
                checkBox13.Checked = true;
            }
            else
            {
                checkBox13.Checked = false;
            }

            // maxCategories comes from the trimmed first line of a file. If reading or parsing
            // fails, the exception is ignored and maxCategories keeps its previous value. The
            // existence check and the read use different lookup entries.
            if (File.Exists(Table.Lookup(6694)))
            {
                try
                {
                    StreamReader sr = new System.IO.StreamReader(Table.Lookup(6732));
                    string sMaxTemp = sr.ReadLine().Trim();
                    sr.Close();
                    maxCategories = int.Parse(sMaxTemp);
                }
                catch (Exception exc)
                {
                }
            }

            // highQuality follows the same marker-file rule as the checkboxes.
            if (File.Exists(Table.Lookup(6770)))
            {
                highQuality = true;
            }
            else
            {
                highQuality = false;
            }
            fHkHHGW8u0[7] = Table.Lookup(6796);
            fHkHHGW8u0[8] = Table.Lookup(6802);
            fHkHHGW8u0[9] = Table.Lookup(6808);
            // The tree is refreshed last, after every flag and the three fHkHHGW8u0 slots have
            // been set.
            fRefreshTree();
        }
        #endregion

        #region PostData
        /// <summary>
        /// Sends paramData as UTF-8 with the lookup method and content type. ContentLength must be
        /// set before GetRequestStream is called.
        /// </summary>
        private void PostData(string postUrl, string paramData)
        {
            Encoding encoding = Encoding.UTF8;
            byte[] bytes = encoding.GetBytes(paramData);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);

            request.Method = Table.Lookup(6814);

            request.ContentType = Table.Lookup(6826);

            request.ContentLength = bytes.Length;
            Stream writeStream = request.GetRequestStream();

            writeStream.Write(bytes, 0, bytes.Length);
            writeStream.Close();

            // GetResponse throws WebException for error status codes, and nothing in this method
            // catches it.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream responseStream = response.GetResponseStream();
            // The response is decoded with Encoding.Default, the system ANSI code page, not the
            // charset the server declares.
            StreamReader readStream = new StreamReader(responseStream, Encoding.Default);

            string result = readStream.ReadToEnd();
            readStream.Close();
            response.Close();
        }
        #endregion

        #region GetHtml
        /// <summary>
        /// 获取网页内容不带代理直接使用
        /// </summary>
        /// <param name="url">请求的制定url</param>
        /// <returns>页面源码</returns>
        private string GetHtml(string url)
        {
            // Fetches the page with a lookup user agent and no proxy settings of its own, and
            // request errors propagate to the caller.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // Set a user agent so that you can access some sites.
            req.UserAgent = Table.Lookup(6896);
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();

            Stream stream = res.GetResponseStream();
            // Like PostData, this decodes with the system default encoding, so pages in other
            // charsets may come back garbled.
            StreamReader reader = new StreamReader(stream, System.Text.Encoding.Default);
            String html = reader.ReadToEnd();
            reader.Close();
            res.Close();
            return html;
        }
        #endregion
    }
}
