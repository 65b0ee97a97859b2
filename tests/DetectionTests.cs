/*
 * Tests of packet checking, attack logging and reporting. Rules come from the copied Rulesdb.xml,
 * packets are built by Helpers.Packet or captured live, and reports reach a RulesTableAccess
 * either directly or through remoting on the window's channel.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using ET;
using Xunit;

namespace ET.Tests
{
	public class DetectionTests
	{
		[Fact]
		public void RulesFromRulesdbMatchPackets()
		{
			Helpers.NewFolder();
			RuleCheck rc = new RuleCheck();
			// Three rules are loaded from the copied Rulesdb.xml.
			Assert.Equal(3, rc.rn);
			// Flags 0x18 are PSH and ACK; flags 3 are SYN and FIN, and 2 is SYN alone, which
			// matches no rule.
			Assert.Equal("WEB-IIS cmd.exe 访问", rc.Check(Helpers.Packet(6, 80, 0x18, "GET /scripts/cmd.exe HTTP/1.0")));
			Assert.Equal("SYN FIN 扫描", rc.Check(Helpers.Packet(6, 80, 3, "")));
			Assert.Null(rc.Check(Helpers.Packet(6, 80, 2, "")));
			// The same payload sent over UDP does not match the TCP rule.
			Assert.Null(rc.Check(Helpers.Packet(17, 80, 0, "cmd.exe")));
			// This rule needs UDP, port 1434 and a large payload: 376 bytes match, while 300 bytes
			// or port 1433 do not.
			Assert.Equal("MS-SQL 1434 溢出 (Slammer 蠕虫)", rc.Check(Helpers.Packet(17, 1434, 0, new string('A', 376))));
			Assert.Null(rc.Check(Helpers.Packet(17, 1434, 0, new string('A', 300))));
			Assert.Null(rc.Check(Helpers.Packet(17, 1433, 0, new string('A', 376))));
		}

		private RuleCheck rc;
		private int port;
		private ArrayList events = ArrayList.Synchronized(new ArrayList());

		private void Arrived(RawSocket.PacketArrivedEventArgs e)
		{
			// Keeps only packets sent to the test listener.
			if (e.DestinationPort != port)
				return;
			// Null results are stored too; the handshake's other packets make the null entry that
			// is asserted later.
			events.Add(rc.Check(e));
			//处理程序抛出的异常不会停止接收
			if (events.Count == 1)
				throw new InvalidOperationException();
		}

		[Fact]
		public void CapturedPacketsToThisHostAreChecked()
		{
			Helpers.NewFolder();
			rc = new RuleCheck();
			TcpListener listener = Helpers.Listen();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			RawSocket rs = new RawSocket();
			rs.PacketArrival += new RawSocket.PacketArrivedEventHandler(Arrived);
			rs.Start();

			TcpClient client = new TcpClient();
			client.Connect(((IPEndPoint)listener.LocalEndpoint).Address, port);
			byte[] request = Encoding.ASCII.GetBytes("GET /scripts/cmd.exe HTTP/1.0\r\n\r\n");
			client.GetStream().Write(request, 0, request.Length);
			// Waits up to 50 × 100 ms.
			for (int i = 0; i < 50 && !events.Contains("WEB-IIS cmd.exe 访问"); i++)
				Thread.Sleep(100);
			client.Close();
			listener.Stop();
			rs.Shutdown();
			Assert.True(events.Contains("WEB-IIS cmd.exe 访问"));
			Assert.True(events.Contains(null));
		}

		[Fact]
		public void RecordCountsAndRaisesTheAlertLevelThroughRecordLog()
		{
			Helpers.NewFolder();
			RulesTableAccess ets = new RulesTableAccess();
			ets.FillData();
			Form1.ets = ets;
			Record rec = new Record();
			// Two logs for the same address and port are expected to merge into one entry with
			// times 2.
			rec.Log(7, 80, false, "触发");
			rec.Log(7, 80, false, "触发");
			for (int i = 1; i <= 6; i++)
			{
				rec.Log(9, 443, true, "攻击");
				// Expected report counts are 0, 0, 1, 2, 3, 4 for i = 1 to 6, so reporting starts
				// at the third attack. The four reports split into three at level 1 and one at
				// level 2.
				Helpers.WaitForReports(ets, Math.Max(i - 2, 0));
			}
			Assert.Equal(3, ets.abDataSet1.BadMemberTable.Select("AlertLevel = 1").Length);
			Assert.Equal(1, ets.abDataSet1.BadMemberTable.Select("AlertLevel = 2").Length);

			Record saved = new Record();
			Assert.Equal(2, saved.al.Count);
			Assert.Equal(2UL, ((BlackList)saved.al[0]).times);
			Assert.Equal(80, ((BlackList)saved.al[0]).port);
			Assert.Equal("触发", ((BlackList)saved.al[0]).evnt);
			// Six attack logs are expected to give a count of 6000.
			Assert.Equal(6000UL, ((BlackList)saved.al[1]).times);
		}

		[Fact]
		public void AttacksAreReportedToEtsAndKeptInABdb()
		{
			// The window is created first because its ServerStartup owns the channel on port 1985.
			Helpers.Window();
			Helpers.NewFolder();
			RulesTableAccess server = new RulesTableAccess();
			server.FillData();
			RemotingServices.Marshal(server, "ETS.soap");
			Form1.ets = (RulesTableAccess)Activator.GetObject(typeof(RulesTableAccess), "http://localhost:1985/ETS.soap");

			Record rec = new Record();
			for (int i = 0; i < 3; i++)
				rec.Log(0x0100007F, 8080, true, "WEB-IIS cmd.exe 访问");
			Helpers.WaitForReports(server, 1);
			// A date string that cannot be parsed makes AddBadMem return false and add nothing.
			Assert.False(Form1.ets.AddBadMem(Form1.id, "1.2.3.4", "x", "不是日期", 1, 80));
			// Writes ABdb.xml, which the new instance below reads back as a single row with CaseID
			// 1.
			server.FinalSaveXml();
			RemotingServices.Disconnect(server);

			RulesTableAccess saved = new RulesTableAccess();
			saved.FillData();
			Assert.Equal(1, saved.abDataSet1.BadMemberTable.Rows.Count);
			BadMember bm = saved.GetOneBadmember(1);
			Assert.Equal(Form1.id, bm.ClientID);
			Assert.Equal("127.0.0.1", bm.AttackIP);
			Assert.Equal(8080, bm.AttackPort);
			Assert.Equal("WEB-IIS cmd.exe 访问", bm.Description);
			Assert.Equal(1, bm.AlertLevel);
		}
	}
}
