/*
 * Runs netstat -ano and reads its text to tie local ports to the processes that own them, and
 * keeps a driver's trusted and blacklisted port sets in step with those ports. The constructor
 * prepares one reusable Process and the host's first resolved address. Lookup and Update each
 * restart that process and overwrite the shared output text. Lookup fills the fields read through
 * the properties, while Update reads and writes Form1's port arrays and calls ETFilter.dll for
 * each change.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;

namespace ET
{
	public class ProcessList
	{
		private string id;
		private string name;
		private string ver;
		private string des;
		private string output;
		private Process pr;

		[DllImport("kernel32.dll")]
		public static extern void GetWindowsDirectory(StringBuilder WinDir,int count);
		[DllImport("ETFilter.dll")]
		public static extern bool AddTrustPort(int Port);
		[DllImport("ETFilter.dll")]
		public static extern bool DelTrustPort(int Port);
		[DllImport("ETFilter.dll")]
		public static extern bool AddBlacklistPort(int Port);
		[DllImport("ETFilter.dll")]
		public static extern bool DelBlacklistPort(int Port);

		private Process p = new Process();
		private string host = "";

		public ProcessList()
		{
			StringBuilder WinPath = new StringBuilder (128);
			GetWindowsDirectory(WinPath,128);
			p.StartInfo.WorkingDirectory = WinPath.ToString().Substring(0,3);   //程序的工作目录
			p.StartInfo.FileName = "netstat.exe";				//命令或脚本
			p.StartInfo.Arguments = "-ano";				//命令或脚本的参数
			p.StartInfo.UseShellExecute = false; 
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.CreateNoWindow = true;

			host = Dns.Resolve(Dns.GetHostName()).AddressList[0].ToString();
		}

		//针对指定的端口查找PID
		public void Lookup(string lport)
		{
			// Cleared first, so a failed run or an unmatched port leaves all four properties null
			// instead of the previous lookup's values.
			id = name = ver = des = null;
			try
			{
				p.Start();
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
			catch
			{
				return;
			}

			int ct = 0;
			foreach (string s in output.Split('\r'))
			{
				if (ct >= 4)
				{
					int pos = s.IndexOf(":");
					try
					{
						// The port is the text between the line's first colon and the next space,
						// compared as a string, so "80" matches but "080" does not. A line without
						// them throws and the empty catch skips it.
						string port = s.Substring(pos+1, s.IndexOf(" ", pos) - pos - 1);
						if (port == lport)
						{
							id = s.Substring(72, s.Length-72);
							break;
						}
					}
					catch
					{
					}
				}
				ct++;
			}

			// If no line matched, id and the values below stay empty.
			try
			{
				// The PID text is parsed here. A failing parse or MainModule access leaves name,
				// ver and des null.
				Process owner = Process.GetProcessById((int)UInt32.Parse(id));
				name = owner.MainModule.FileName.ToLower();
				ver = owner.MainModule.FileVersionInfo.FileVersion;
				des = owner.MainModule.FileVersionInfo.ProductName;

			}
			catch
			{
			}
		}

		//更新非黑白名单区域的信息
		public void Update()
		{
			// These hold only the ports found in this run, so a port set on Form1 but not found
			// again is removed by the loop below.
			BitArray TempTrustPort = new BitArray(65536);
			BitArray TempBlacklistPort = new BitArray(65536);

			try
			{
				p.Start();
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
			catch
			{
				return;
			}

			int ct = 0;
			foreach (string s in output.Split('\r'))
			{
				if (ct >= 4)
				{
					int pos = s.IndexOf(":");
					// A line counts only when its text from column 10 up to the colon equals host,
					// so ports on other local addresses are ignored.
					if (pos != -1 && host == s.Substring(10, pos - 10))
					{
						ushort lport = 0;
						try
						{
							lport = UInt16.Parse(s.Substring(pos+1, s.IndexOf(" ", pos) - pos - 1));
							// Application rules decide every port that is not in ba; the ports in
							// ba are carried over as they are.
							if (!Form1.ba[lport])
							{
								id = s.Substring(72, s.Length-72);
								pr = Process.GetProcessById((int)UInt32.Parse(id));
								if (Form1.ar.FindAppRule(pr.MainModule.FileName.ToLower()))
								{
									if (Form1.ar.drop)
										TempBlacklistPort[lport]=true;
									else
										TempTrustPort[lport]=true;
								}
							}
							else if (Form1.TrustPort[lport])
								TempTrustPort[lport] = true;
							else if (Form1.BlacklistPort[lport])
								TempBlacklistPort[lport] = true;
						}
						catch
						{
						}
					}
				}
				ct++;
			}

			// Each of the 65536 ports is reconciled. The driver is called only on a change, and
			// the Form1 flag is updated right after, so the following check sees the new state.
			// Example: port 80 trusted before but not found now gives DelTrustPort(80) and
			// TrustPort[80] = false.
			for (int cp=0; cp<65536; cp++)
			{
				if (Form1.TrustPort[cp] && !TempTrustPort[cp])
				{
					DelTrustPort(cp);
					Form1.TrustPort[cp] = false;
				}
				if (!Form1.TrustPort[cp] && TempTrustPort[cp])
				{
					AddTrustPort(cp);
					Form1.TrustPort[cp] = true;
				}
				if (Form1.BlacklistPort[cp] && !TempBlacklistPort[cp])
				{
					DelBlacklistPort(cp);
					Form1.BlacklistPort[cp] = false;
				}
				if (!Form1.BlacklistPort[cp] && TempBlacklistPort[cp])
				{
					AddBlacklistPort(cp);
					Form1.BlacklistPort[cp] = true;
				}
			}
		}

		public string PID
		{
			get {return id;}
			set {id = value;}
		}

		public string ProcessName
		{
			get {return name;}
			set {name = value;}
		}

		public string FileVersion
		{
			get {return ver;}
			set {ver = value;}
		}

		public string FileDescription
		{
			get {return des;}
			set {des = value;}
		}
	}
}
