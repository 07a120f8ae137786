/*
 * Declares part of a Windows Forms window, covering its constructor, disposal and the fields it
 * keeps: controls, flags and counters, a worker thread, a cookie container, a WebClient and two
 * user32 imports. The constructor runs the designer setup and then turns off cross-thread control
 * checks for the whole process. Dispose releases the designer container before the base form.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
namespace CopyPP
{
	public partial class Form1 : Form
	{
        public ValredorCom.frmHelp myfh;

        public Form1()
		{
            InitializeComponent();
            // This property is static, so it affects every control in the process: controls
            // touched from a thread other than the one that created them no longer raise
            // InvalidOperationException under the debugger.
            Control.CheckForIllegalCrossThreadCalls = false;
        }

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
        protected override void Dispose( bool disposing )
		{
            // When disposing is false, the call comes from the finalizer and managed objects must
            // not be touched. The components container can be null if the designer created nothing
            // that needs it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base call still runs when components is null, so the window handle and child
            // controls are released either way.
            base.Dispose(disposing);
		}
        #region 窗体变量定义
        /// <summary>
        /// 512000 bytes is 500 × 1024, which is 500 KiloBytes as defined below.
        /// </summary>
        const int BufferSize = 512000;
        string firstText;
        string secondText;
        string currentText;
        string[] firstItems;
        string[] secondItems;
        const int DefaultLimit = 40;
        const int KiloBytes = 1024;
        const int StepSize = 1;
        bool isBusy = false;
        bool isPaused = false;
        int counter;
        bool isReady = false;
        CookieContainer cookies;
        bool stopRequested;
        Thread workerThread;
        int processedCount;
        bool isFinished;
        private int selectedIndex;
        private CheckBox checkBox1;
        private TextBox textBox1;
        private Label label1;
        private Button button1;
        private TreeView treeView1;
        private Button button2;
        private Button button3;
        private DataGrid dataGrid1;
        private Button button4;
        private Button button5;
        private Button button6;
        private Button button7;
        private Button button8;
        private Button button9;
        private GroupBox groupBox1;
        private TextBox textBox2;
        private TabPage tabPage1;
        private GroupBox groupBox2;
        private Button button10;
        private TextBox textBox3;
        private Label label2;
        private TabPage tabPage2;
        private CheckBox checkBox2;
        private CheckBox checkBox3;
        private Button button11;
        private IContainer components;
        private CheckBox checkBox4;
        private CheckBox checkBox5;
        private string resultText = "";
        /// <summary>
        /// Created by a field initializer, so each form instance gets its own WebClient before the
        /// constructor body runs.
        /// </summary>
        private System.Net.WebClient webClient = new System.Net.WebClient();
        private TextBox textBox4;
        private CheckBox checkBox6;
        private Label label3;
        private NumericUpDown numericUpDown1;
        private CheckBox checkBox7;
        private CheckBox checkBox8;
        private CheckBox checkBox9;
        private CheckBox checkBox10;
        private CheckBox checkBox11;
        private CheckBox checkBox12;
        private CheckBox checkBox13;
        private Sunisoft.IrisSkin.SkinEngine skinEngine1;
        private GroupBox groupBox3;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripMenuItem toolStripMenuItem6;
        private ToolStripMenuItem toolStripMenuItem7;
        private SaveFileDialog saveFileDialog1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripStatusLabel toolStripStatusLabel4;
        private WebBrowser webBrowser1;
        private System.Windows.Forms.Timer timer1;
        private WebBrowser webBrowser2;
        private string savedText1="";
        private string savedText2 = "";
        private string savedText3 = "";
        /// <summary>
        /// Field initializers run before InitializeComponent, so this lookup happens first on every
        /// form construction.
        /// </summary>
        private string configText = HiddenStrings.Table.Lookup(582);
        #endregion
        #region 函数定义
        /// <summary>
        /// Posts the show-state command to the window and returns without waiting for the window's
        /// thread to handle it.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
		private static extern bool ShowWindowAsync(IntPtr p0, int p1); 
		/// <summary>
		/// Returns false when Windows refuses to bring the window to the foreground.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
		private static extern bool SetForegroundWindow(IntPtr p0);
		#endregion
        private Label label4;
        private TabControl tabControl1;
        private TabPage tabPage3;
        private TextBox textBox5;
        private TabPage tabPage4;
        int pageIndex;
        bool isLoaded;
	}
}
