/*
 * xUnit tests for rule persistence and port lookup. Each test works in a fresh folder, so
 * AppRule.log starts from the copied state. One test drives ProcessList through the netstat in the
 * stubs folder to check port ownership and the TrustPort and BlacklistPort bits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ET;
using Xunit;

namespace ET.Tests
{
	public class AppRuleTests
	{
		/// <summary>
		/// Counts Refresh events.
		/// </summary>
		private int refreshed;

		private void Refreshed()
		{
			refreshed++;
		}

		[Fact]
		public void RulesAreAddedFoundAndDeletedThroughAppRuleLog()
		{
			Helpers.NewFolder();
			AppRule ar = new AppRule();
			ar.Refresh += new AppRule.ListRefresh(Refreshed);
			ar.AddAppRule("/bin/sh", "shell", true);
			ar.AddAppRule("", "empty", false);
			// Refresh fires for the empty path too, but only one rule is kept.
			Assert.Equal(2, refreshed);
			Assert.Single(ar.al);

			// A new AppRule reads AppRule.log from the working folder, so finding the rule here
			// proves it was saved.
			AppRule saved = new AppRule();
			saved.Refresh += new AppRule.ListRefresh(Refreshed);
			Assert.True(saved.FindAppRule("/bin/sh"));
			Assert.True(saved.drop);
			Assert.Equal(File.GetLastWriteTime("/bin/sh").ToString(), saved.lastwrite);
			Assert.False(saved.FindAppRule("/bin/ls"));

			saved.DelAppRule("/bin/sh");
			Assert.False(saved.FindAppRule("/bin/sh"));
			// A third instance loads nothing, so the deletion was saved as well.
			Assert.Empty(new AppRule().al);
		}

		private static ProcessList NetstatOnPath()
		{
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
			// Prepends the stubs folder, four levels above the output folder, to the
			// colon-separated PATH so ProcessList runs the netstat found there first.
			Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
			return new ProcessList();
		}

		[Fact]
		public void LookupFindsThePortOwner()
		{
			ProcessList pl = NetstatOnPath();
			TcpListener listener = Helpers.Listen();
			string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			pl.Lookup(port);
			listener.Stop();
			Process self = Process.GetCurrentProcess();
			Assert.Equal(self.Id.ToString(), pl.PID);
			// ProcessName is the full path of the owning module in lower case.
			Assert.Equal(self.MainModule.FileName.ToLower(), pl.ProcessName);

			//无人监听的端口不沿用上一次的结果
			pl.Lookup(port);
			Assert.Null(pl.PID);
			Assert.Null(pl.ProcessName);
		}

		[Fact]
		public void UpdateTrustsOrBlocksThePortsOfRuledApplications()
		{
			Helpers.NewFolder();
			ProcessList pl = NetstatOnPath();
			TcpListener listener = Helpers.Listen();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			string self = Process.GetCurrentProcess().MainModule.FileName.ToLower();
			Form1.ar = new AppRule();
			Form1.ar.Refresh += new AppRule.ListRefresh(Refreshed);

			pl.Update();
			// Before any rule exists, the port is in neither set.
			Assert.False(Form1.TrustPort[port] || Form1.BlacklistPort[port]);
			Form1.ar.AddAppRule(self, "", true);
			pl.Update();
			Assert.True(Form1.BlacklistPort[port]);
			Form1.ar.DelAppRule(self);
			Form1.ar.AddAppRule(self, "", false);
			pl.Update();
			// Replacing the block rule with an allow rule clears the blacklist bit and sets the
			// trust bit.
			Assert.False(Form1.BlacklistPort[port]);
			Assert.True(Form1.TrustPort[port]);

			//ba 中的端口保持原样
			Form1.ba[port] = true;
			Form1.ar.DelAppRule(self);
			pl.Update();
			Form1.ba[port] = false;
			Assert.True(Form1.TrustPort[port]);
			listener.Stop();
			pl.Update();
			// Once the listener stops, the port is no longer owned, so the trust bit is cleared.
			Assert.False(Form1.TrustPort[port]);
		}
	}
}
