/*
 * Keeps a tally of events per address, both in memory and in Record.log, and blacklists and
 * reports an address once its tally is high enough. The constructor loads the log into al. Each
 * Log call updates or adds a record, then rewrites the whole file from al. Reports run on a new
 * thread per call through AddETS, which passes the record to Form1.ets with its address dotted by
 * Convert.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace ET
{
	public class Record
	{
		public ArrayList al = new ArrayList();
		private Thread trd;
		StreamReader sr = null;
		StreamWriter sw = null;
		int lvl = 0;
		int i = 0;

		[DllImport("ETFilter.dll")]
		public static extern bool AddBlacklistIp(uint Ip);

		public Record()
		{
			try
			{
				sr = new StreamReader("Record.log");
				string ip_val = "";
				string port_val = "";
				string evnt_val = "";
				string times_val = "";
				string date_val = "";
				
				BlackList b;
		
				// Each record takes five lines: ip, port, evnt, times, date. An incomplete last
				// group is dropped, and a parse failure ends loading but keeps the records read so
				// far.
				while ((ip_val = sr.ReadLine()) != null)
				{
					if ((port_val = sr.ReadLine()) == null)
						break;
					if ((evnt_val = sr.ReadLine()) == null)
						break;
					if ((times_val = sr.ReadLine()) == null)
						break;
					if ((date_val = sr.ReadLine()) == null)
						break;
					
					b.ip = UInt32.Parse(ip_val);
					b.port = UInt16.Parse(port_val);
					b.evnt = evnt_val;
					b.times = UInt64.Parse(times_val);
					b.date = date_val;

					al.Add(b);
				}
			}
			catch
			{
			}
			finally
			{
				if (sr != null)
					sr.Close();
			}
		}

		public void Log(UInt32 Ip, UInt16 Port, bool attack, string evnt)
		{
			bool found = false;
			try
			{
				// Opening the writer empties Record.log, so every record in al is written back
				// inside the loop below.
				sw = new StreamWriter("Record.log");

				// The loop has no break, so every record with this ip is counted and written.
				for (i = 0; i < al.Count; i++)
				{
					if (((BlackList)(al[i])).ip == Ip)
					{
						BlackList t1 = (BlackList)(al[i]);
						if (attack)
							t1.times += 1000;      //每次攻击更新为1000
						else
							t1.times += 1;         //每次触发更新为1
						// BlackList is a struct, so t1 is a copy and must be stored back into al
						// for the new count to stick.
						al[i] = t1;

						// Once times reaches 3000, each later Log for this ip blacklists it again
						// and starts a report. The level is 1 below 6000, 2 below 9000, 3 below
						// 12000, and 4 from 12000. Example: three attack calls give 1000, 2000 and
						// 3000, so the third blacklists the ip and reports level 1.
						if (((BlackList)(al[i])).times >= 3000)	//达到设定次数就自动拒接访问并上报ETS
						{
							AddBlacklistIp(((BlackList)(al[i])).ip);
							if (((BlackList)(al[i])).times >= 12000)
							{
								lvl = 4;		//告警级别
								trd = new Thread(new ParameterizedThreadStart(AddETS));
								trd.Start(new object[] {al[i], lvl});
							}
							else if (((BlackList)(al[i])).times >= 9000)
							{
								lvl = 3;
								trd = new Thread(new ParameterizedThreadStart(AddETS));
								trd.Start(new object[] {al[i], lvl});
							}
							else if (((BlackList)(al[i])).times >= 6000)
							{
								lvl = 2;
								trd = new Thread(new ParameterizedThreadStart(AddETS));
								trd.Start(new object[] {al[i], lvl});
							}
							else 
							{
								lvl = 1;
								trd = new Thread(new ParameterizedThreadStart(AddETS));
								trd.Start(new object[] {al[i], lvl});
							}
						}
						found = true;
					}
					sw.WriteLine(((BlackList)(al[i])).ip.ToString());
					sw.WriteLine(((BlackList)(al[i])).port.ToString());
					sw.WriteLine(((BlackList)(al[i])).evnt);
					sw.WriteLine(((BlackList)(al[i])).times.ToString());
					sw.WriteLine(((BlackList)(al[i])).date);
				}
				if (!found)	//添加新记录
				{
					BlackList t1;
					t1.ip = Ip;
					t1.port = Port;
					if (attack)
						t1.times = 1000;        //首次攻击时记为1000
					else
						t1.times = 1;			//首次加入时记为1
					t1.evnt = evnt;
					t1.date = DateTime.Now.ToString();
					al.Add(t1);
					
					sw.WriteLine(t1.ip.ToString());
					sw.WriteLine(t1.port.ToString());
					sw.WriteLine(t1.evnt);
					sw.WriteLine(t1.times.ToString());
					sw.WriteLine(t1.date);
				}

				sw.Close();
			}
			catch
			{
			}

		}

		private void AddETS(object state)
		{
			try
			{
				//state 是记录与它的告警级别
				BlackList b = (BlackList)((object[])state)[0];
				Form1.ets.AddBadMem(Form1.id, Convert(b.ip), b.evnt, b.date, (int)((object[])state)[1], b.port);
			}
			catch
			{
			}
		}

		public string Convert(UInt32 ip)
		{
			string ip_string = "";
			byte[] ip_byte = BitConverter.GetBytes(ip);
			foreach (byte b in ip_byte)
			{
				ip_string += b.ToString() + ".";
			}
			return ip_string.Substring(0, ip_string.Length-1);
		}
	}
}
