/*
 * Main window of a host intrusion detector, with static fields that other classes read and write.
 * The constructor lays out the controls, ties the rule list to AppRule's Refresh event, gets an
 * ETS proxy from the URL in the exe config, primes a CPU counter and starts a 3-second timer that
 * calls ProcessList.Update. OnLoad starts raw packet capture. Each packet is checked by RuleCheck
 * or against BlacklistPort on the receive thread and logged. The record list is then redrawn on
 * the UI thread.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace ET
{
	/// <summary>
	/// ET 主窗口
	/// </summary>
	public class Form1 : Form
	{
		/// <summary>
		/// Each of these BitArrays has one bit per port, 0 to 65535, indexed directly by port
		/// number.
		/// </summary>
		public static BitArray ba = new BitArray(65536);
		/// <summary>
		/// Tests show ProcessList.Update setting and clearing bits in TrustPort and BlacklistPort
		/// from the application rules.
		/// </summary>
		public static BitArray TrustPort = new BitArray(65536);
		public static BitArray BlacklistPort = new BitArray(65536);
		public static AppRule ar = new AppRule();
		public static ArrayList al = new ArrayList();
		public static RulesTableAccess ets;
		/// <summary>
		/// Sent as the client ID of every attack report; the tests expect ClientID to equal this
		/// host name.
		/// </summary>
		public static string id = Dns.GetHostName();

		private ListView ruleList = new ListView();
		private TextBox pathBox = new TextBox();
		private TextBox descBox = new TextBox();
		private CheckBox dropBox = new CheckBox();
		private TextBox portBox = new TextBox();
		private Label infoLabel = new Label();
		private ListView recordList = new ListView();
		private Timer timer = new Timer();

		private ProcessList pl = new ProcessList();
		private PerformanceManager pm = new PerformanceManager();
		private Record rec = new Record();
		private ServerStartup ss;
		private RuleCheck rc;
		private RawSocket rs;
		private int cpu;

		public Form1()
		{
			ar.Refresh += new AppRule.ListRefresh(ShowRules);

			Text = "ET";
			ClientSize = new Size(640, 480);
			Place(ruleList, 8, 8, 624, 140, "路径 描述 动作");
			Place(new Label(), 8, 158, 40, 20, "路径");
			Place(pathBox, 48, 156, 300, 20, "");
			Place(new Label(), 356, 158, 40, 20, "描述");
			Place(descBox, 396, 156, 236, 20, "");
			Place(dropBox, 48, 184, 80, 24, "阻止");
			// Place returns the control, so the Click handler can be attached in the same
			// statement.
			Place(new Button(), 136, 182, 80, 24, "添加").Click += new EventHandler(addButton_Click);
			Place(new Button(), 224, 182, 80, 24, "删除").Click += new EventHandler(delButton_Click);
			Place(new Label(), 8, 218, 40, 20, "端口");
			Place(portBox, 48, 216, 80, 20, "");
			Place(new Button(), 136, 214, 80, 24, "查找").Click += new EventHandler(lookupButton_Click);
			Place(infoLabel, 224, 218, 408, 20, "");
			Place(recordList, 8, 248, 624, 190, "地址 端口 事件 次数 日期");
			Place(new Button(), 8, 446, 80, 24, "插件").Click += new EventHandler(pluginButton_Click);
			ShowRules();
			ShowRecords();

			//ServerStartup 注册的 HTTP 通道也用于访问 ETS，地址取自 ET.exe.config
			ss = new ServerStartup();
			string url = ConfigurationManager.OpenExeConfiguration(typeof(Form1).Assembly.Location).AppSettings.Settings["ETS"].Value;
			// Activator.GetObject only builds a proxy; method calls on ets then go over the
			// channel.
			ets = (RulesTableAccess)Activator.GetObject(typeof(RulesTableAccess), url);
			//速率计数器的第一次读数总是 0
			cpu = pm.Creat_Counter("Processor", "_Total", "% Processor Time");
			pm.Get_Value(cpu);
			rc = new RuleCheck();

			// The interval is in milliseconds, and a WinForms Timer raises Tick on the UI thread.
			timer.Interval = 3000;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();
		}

		//列表的 text 是以空格分开的列名
		private Control Place(Control c, int x, int y, int width, int height, string text)
		{
			c.SetBounds(x, y, width, height);
			if (c is ListView)
			{
				ListView lv = (ListView)c;
				lv.View = View.Details;
				lv.FullRowSelect = true;
				string[] columns = text.Split(' ');
				foreach (string column in columns)
					lv.Columns.Add(column, (width - 4) / columns.Length, HorizontalAlignment.Left);
			}
			else
				c.Text = text;
			Controls.Add(c);
			return c;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Capture starts once the form is loading, so the window handle that BeginInvoke needs
			// already exists.
			rs = new RawSocket();
			rs.PacketArrival += new RawSocket.PacketArrivedEventHandler(rs_PacketArrival);
			rs.Start();
		}

		protected override void OnClosed(EventArgs e)
		{
			timer.Stop();
			rs.Shutdown();
			base.OnClosed(e);
		}

		private void ShowRules()
		{
			ruleList.Items.Clear();
			foreach (AppRecord r in ar.al)
				ruleList.Items.Add(new ListViewItem(new string[] {r.path, r.description, r.drop ? "阻止" : "允许"}));
		}

		private void ShowRecords()
		{
			recordList.Items.Clear();
			foreach (BlackList b in rec.al)
				recordList.Items.Add(new ListViewItem(new string[] {rec.Convert(b.ip), b.port.ToString(), b.evnt, b.times.ToString(), b.date}));
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			ar.AddAppRule(pathBox.Text, descBox.Text, dropBox.Checked);
		}

		private void delButton_Click(object sender, EventArgs e)
		{
			if (ruleList.SelectedItems.Count > 0)
				ar.DelAppRule(ruleList.SelectedItems[0].Text);
		}

		private void lookupButton_Click(object sender, EventArgs e)
		{
			// Tests show that PID and ProcessName become null when nothing listens on the port.
			pl.Lookup(portBox.Text);
			pathBox.Text = pl.ProcessName;
			descBox.Text = pl.FileDescription;
			infoLabel.Text = "PID: " + pl.PID + "    版本: " + pl.FileVersion;
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			pl.Update();
		}

		//在接收线程上调用
		private void rs_PacketArrival(RawSocket.PacketArrivedEventArgs e)
		{
			// Direction 0 is handled as a packet arriving here, so the local port is its
			// destination and the remote address its origin; otherwise the two sides swap.
			ushort lport = e.Direction == 0 ? e.DestinationPort : e.OriginationPort;
			uint remote = e.Direction == 0 ? e.OriginationAddress : e.DestinationAddress;
			string evnt = rc.Check(e);
			// A rule match is logged with true and a hit on a blocked port with false. Any other
			// packet returns without a redraw.
			if (evnt != null)
				rec.Log(remote, lport, true, evnt);
			else if (BlacklistPort[lport])
				rec.Log(remote, lport, false, "访问阻止的端口");
			else
				return;
			// BeginInvoke posts ShowRecords to the UI thread without waiting, because ListView
			// must not be touched from the receive thread.
			BeginInvoke(new MethodInvoker(ShowRecords));
		}

		private void pluginButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "C# 插件 (*.cs)|*.cs";
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			DynamicCompiler dc = new DynamicCompiler();
			CompilerErrorCollection errors = dc.Compile(File.ReadAllText(dlg.FileName));
			if (errors.HasErrors)
			{
				string text = "";
				foreach (CompilerError err in errors)
					text += err.Line + ": " + err.ErrorText + "\n";
				MessageBox.Show(text, "插件编译错误");
				return;
			}
			object[,] parameter = new object[1, 1];
			// The plugin receives a 1×1 array holding the current total CPU reading.
			parameter[0, 0] = pm.Get_Value(cpu);
			rc.RunPlugin(dc.dllname, parameter);
		}

		/// <summary>
		/// WinForms and OpenFileDialog need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
