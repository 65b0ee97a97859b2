/*
 * Matches captured IP packets against rules loaded from XML and returns the event text of the
 * first rule that fits. The constructor has RulesTableAccess load the files, then copies every
 * rule, event and payload into lists in table order. Check strips the IP header and any TCP or UDP
 * header, decodes the rest as text, and tests each rule's protocol, ports, TCP flag, payload size
 * and up to two payload strings. RunPlugin separately loads an assembly and calls its Counter
 * method.
 */
using System;
using System.Collections;
using System.Reflection;

namespace ET
{
	/// <summary>
	/// Summary description for RuleCheck.
	/// </summary>
	public class RuleCheck
	{
		public RulesTableAccess rta=new RulesTableAccess();
		private ArrayList alr1=new ArrayList(); 
		private ArrayList als=new ArrayList();		
		private ArrayList alp=new ArrayList();			
		private ArrayList ale=new ArrayList();
		private ArrayList aleval=new ArrayList();
		private ArrayList alr2=new ArrayList();	
		private ArrayList alr3=new ArrayList();	
		private ArrayList alr4=new ArrayList();	
		
		private BitArray bat=new BitArray(3797,false);
		private int [] pos1=new int[3797];
		private int [] pos2=new int[3797];
		private int [] pos3=new int[3797];
		private int [] pos4=new int[3797];
		public int rn;
		


		private int sn=0,ps=0;
		private Assembly Asm;
		private Type tp;		
		private MethodInfo mi;		
		private object o;

		public RuleCheck()
		{
			rta.FillData();
			// Index i is looked up as sid i+1, so every sid from 1 to rn must exist, or GetOneRule
			// fails on the missing row.
			rn = rta.rulesDataSet1.RulesTable.Rows.Count;
			for (int i = 0; i < rn; i++)
				alr1.Add(rta.GetOneRule(i));
			for (int i = 0; i < rta.rulesDataSet1.EventTable.Rows.Count; i++)
				ale.Add(rta.GetOneEvent(i));
			for (int i = 0; i < rta.rulesDataSet1.PayloadTable.Rows.Count; i++)
				alp.Add(rta.GetOnePayload(i));
		}

		//返回第一条匹配规则的事件，没有匹配时返回 null
		public string Check(RawSocket.PacketArrivedEventArgs e)
		{
			byte[] buf = e.ReceiveBuffer;
			// The low four bits of the first IP byte give the header length in 32-bit words, so
			// 0x45 gives 5*4 = 20 bytes.
			int start = (buf[0] & 0x0F) * 4;
			if (e.Protocol == 6)
				start += (buf[start + 12] >> 4) * 4;
			else if (e.Protocol == 17)
				start += 8;
			// The size is clamped at zero when the headers claim more bytes than the packet holds,
			// and the Min keeps the decode start inside the packet.
			int size = Math.Max(e.PacketLength - start, 0);
			string payload = System.Text.Encoding.Default.GetString(buf, Math.Min(start, e.PacketLength), size);

			foreach (Rule r in alr1)
			{
				// A protocol, flag, pid1 or pid2 of 0 turns that test off; pid and eid values are
				// 1-based indexes into alp and ale.
				if ((r.protocol == 0 || r.protocol == e.Protocol)
					&& Compare(r.sgn3, e.OriginationPort, r.srcport)
					&& Compare(r.sgn4, e.DestinationPort, r.dstport)
					&& (r.flag == 0 || r.flag == e.TCPflag)
					&& Compare(r.sgn6, size, r.size)
					&& (r.pid1 == 0 || payload.IndexOf((string)alp[r.pid1 - 1]) >= 0)
					&& (r.pid2 == 0 || payload.IndexOf((string)alp[r.pid2 - 1]) >= 0))
					return (string)ale[r.eid - 1];
			}
			return null;
		}

		//符号：0 不比较，1 等于，2 不等于，3 大于，4 小于
		private bool Compare(byte sgn, int value, int rule)
		{
			switch (sgn)
			{
				case 1: return value == rule;
				case 2: return value != rule;
				case 3: return value > rule;
				case 4: return value < rule;
			}
			// Any sign outside 1 to 4 also counts as a match.
			return true;
		}

		//运行 DynamicCompiler 编译的插件 ET.Plugins 的 Counter
		public bool RunPlugin(string dllname, object[,] parameter)
		{
			// Each call loads the assembly, creates a fresh ET.Plugins and looks up Counter again.
			// Counter must take one object[,] argument and return bool, or Invoke or the cast
			// throws.
			Asm = Assembly.LoadFrom(dllname);
			tp = Asm.GetType("ET.Plugins");
			o = Activator.CreateInstance(tp);
			mi = tp.GetMethod("Counter");
			return (bool)mi.Invoke(o, new object[] {parameter});
		}

	}
}
