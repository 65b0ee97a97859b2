/*
 * Tests of the main window and what it hosts. They check that the lists show the seeded logs, that
 * performance counters are reachable over remoting, and that plugins compile and run on a counter
 * value.
 */
using System;
using System.CodeDom.Compiler;
using General;
using ET;
using Xunit;

namespace ET.Tests
{
	public class WindowTests
	{
		[Fact]
		public void WindowStartsWithTheSavedRulesAndRecords()
		{
			Helpers.Window();
			// The first rule comes from the seeded AppRule.log; its action reads "阻止" because the
			// drop flag is True.
			Assert.Equal("/bin/sh", Helpers.List(0).Items[0].Text);
			Assert.Equal("阻止", Helpers.List(0).Items[0].SubItems[2].Text);
			Assert.Equal("127.0.0.1", Helpers.List(1).Items[0].Text);
			Assert.Equal("3000", Helpers.List(1).Items[0].SubItems[3].Text);
		}

		[Fact]
		public void CountersAreServedOverRemoting()
		{
			Helpers.Window();
			// Served by the window's ServerStartup on port 1985.
			IPerformanceManager pm = (IPerformanceManager)Activator.GetObject(typeof(IPerformanceManager), "http://localhost:1985/PerformanceManager.soap");
			Assert.Contains("Processor", pm.GetPerformanceCounterCategory());
			Assert.Contains("_Total", pm.GetInstance("Processor"));
			Assert.Contains("% Processor Time", pm.IGetCounter("Processor", "_Total"));
			Assert.Contains("% Processor Time", pm.CGetCounter("Processor"));
			int first = pm.Creat_Counter("Memory", "", "Available Bytes");
			int id = pm.Creat_Counter("Processor", "_Total", "% Processor Time");
			// Unloading the first counter must leave the second id valid.
			pm.Unload_Counter(first);
			// The first reading primes the rate counter; the second, taken after a pause, must lie
			// between 0 and 100.
			pm.Get_Value(id);
			System.Threading.Thread.Sleep(200);
			float value = pm.Get_Value(id);
			Assert.InRange(value, 0f, 100f);
			pm.Unload_Counter(id);
		}

		[Fact]
		public void PluginsAreCompiledAndRunOnCounterValues()
		{
			Helpers.NewFolder();
			DynamicCompiler dc = new DynamicCompiler();
			// The plugin is the class ET.Plugins with a Counter(object[,]) method. RunPlugin
			// returns its bool, so 75 > 50 gives true and 25 gives false.
			Assert.False(dc.Compile("namespace ET { public class Plugins { public bool Counter(object[,] p) { return System.Xml.XmlConvert.ToDouble(p[0, 0].ToString()) > 50; } } }").HasErrors);
			RuleCheck rc = new RuleCheck();
			object[,] parameter = new object[1, 1];
			parameter[0, 0] = 75;
			Assert.True(rc.RunPlugin(dc.dllname, parameter));
			parameter[0, 0] = 25;
			Assert.False(rc.RunPlugin(dc.dllname, parameter));

			CompilerErrorCollection errors = new DynamicCompiler().Compile("namespace ET {\nclass Plugins {\n}");
			Assert.True(errors.HasErrors);
			Assert.Equal(3, errors[0].Line);
		}
	}
}
