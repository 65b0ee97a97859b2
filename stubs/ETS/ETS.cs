// Stand-in for ETS, the central server that ET clients report attacks to (a server that commands
// other machines, not rebuilt): it hosts a RulesTableAccess at the URL of ET's "ETS" setting, and
// on each line of standard input, and once more when that input ends, saves the attack database
// (ABdb.xml in its own folder) and prints the attacks it holds.
using System;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Lifetime;
using ET;

namespace ETS
{
	public class Program
	{
		static void Main()
		{
			Uri url = new Uri(ConfigurationManager.OpenExeConfiguration(typeof(RulesTableAccess).Assembly.Location).AppSettings.Settings["ETS"].Value);
			RulesTableAccess rta = new RulesTableAccess();
			rta.FillData();
			// keeps the served object past the default five idle minutes
			LifetimeServices.LeaseTime = TimeSpan.FromDays(3650);
			ChannelServices.RegisterChannel(new HttpChannel(url.Port), false);
			RemotingServices.Marshal(rta, url.AbsolutePath.Substring(1));
			Console.WriteLine("ETS: " + url);
			string line;
			do
			{
				line = Console.ReadLine();
				rta.FinalSaveXml();
				foreach (ABDataSet.BadMemberTableRow row in rta.abDataSet1.BadMemberTable.Select())
				{
					BadMember bm = rta.GetOneBadmember(row.CaseID);
					Console.WriteLine(bm.ClientID + "\t" + bm.AttackIP + ":" + bm.AttackPort + "\t" + bm.Description + "\t级别 " + bm.AlertLevel + "\t" + bm.AttackDate);
				}
			}
			while (line != null);
		}
	}
}
