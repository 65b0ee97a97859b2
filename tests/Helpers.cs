/*
 * Shared test setup. It creates a fresh working folder with copies of both databases, keeps one
 * main window for the whole run, finds its lists, opens listeners, waits for reports and builds
 * raw packets. Parallel tests are disabled because the working directory and Form1's statics are
 * process-wide.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ET.Tests
{
	//ET 从工作目录读写数据文件，每个测试使用新的目录
	public static class Helpers
	{
		private static Form1 window;

		public static string NewFolder()
		{
			// The "N" format gives 32 hex digits without hyphens, so every call gets a new folder.
			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work/" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string name in new string[] {"Rulesdb.xml", "ABdb.xml"})
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(dir, name));
			// This changes the working directory for the whole process, so every later relative
			// file access uses this folder.
			Environment.CurrentDirectory = dir;
			return dir;
		}

		//整个测试进程只有一个主窗口：它的 ServerStartup 占用 1985 端口
		public static Form1 Window()
		{
			// Created once; later calls reuse it and skip the seeding.
			if (window == null)
			{
				NewFolder();
				// Seeds one rule in AppRule.log as four lines: path, description, date and drop
				// flag. Record.log gets one entry as five lines: address, port, event, count and
				// date.
				File.WriteAllText("AppRule.log", "/bin/sh\nshell\n1/1/2026 0:00:00\nTrue\n");
				File.WriteAllText("Record.log", "16777343\n80\nWEB-IIS cmd.exe 访问\n3000\n1/1/2026 0:00:00\n");
				// A new AppRule reads the seeded log before Form1 binds to it.
				Form1.ar = new AppRule();
				window = new Form1();
			}
			return window;
		}

		public static ListView List(int index)
		{
			int n = 0;
			foreach (Control c in Window().Controls)
				if (c is ListView && n++ == index)
					return (ListView)c;
			return null;
		}

		//在本机地址（RawSocket 与 ProcessList 所用的地址）上监听
		public static TcpListener Listen()
		{
			// Port 0 lets the system pick a free port.
			TcpListener listener = new TcpListener(Dns.Resolve(Dns.GetHostName()).AddressList[0], 0);
			listener.Start();
			return listener;
		}

		//等到 ETS 端收到 count 条报告
		public static void WaitForReports(RulesTableAccess ets, int count)
		{
			// Polls for up to 10 s and then asserts the exact count, so extra reports also fail.
			for (int i = 0; i < 100 && ets.abDataSet1.BadMemberTable.Rows.Count < count; i++)
				Thread.Sleep(100);
			Assert.Equal(count, ets.abDataSet1.BadMemberTable.Rows.Count);
		}

		//20 字节的 IP 头，之后是 TCP（20 字节）或 UDP（8 字节）头和载荷
		public static RawSocket.PacketArrivedEventArgs Packet(byte protocol, ushort dstport, byte flags, string payload)
		{
			// 40 bytes is a 20-byte IP header plus a 20-byte TCP header; 28 bytes is 20 plus an
			// 8-byte UDP header.
			int header = protocol == 6 ? 40 : 28;
			byte[] buf = new byte[header + payload.Length];
			// 0x45 means IPv4 with a 5-word, 20-byte header, and byte 9 is the protocol field.
			buf[0] = 0x45;
			buf[9] = protocol;
			if (protocol == 6)
				buf[32] = 0x50;
			Encoding.ASCII.GetBytes(payload).CopyTo(buf, header);
			RawSocket.PacketArrivedEventArgs e = new RawSocket.PacketArrivedEventArgs();
			e.Protocol = protocol;
			e.OriginationPort = 40000;
			e.DestinationPort = dstport;
			e.TCPflag = flags;
			e.ReceiveBuffer = buf;
			e.PacketLength = buf.Length;
			return e;
		}
	}
}
