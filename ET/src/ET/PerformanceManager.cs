/*
 * Lets callers browse Windows performance counters by category, instance and counter name, then
 * create counters and poll their values by integer id. Created counters are kept in one list whose
 * indexes serve as ids, so Creat_Counter must run before Get_Value or Unload_Counter can use an
 * id. ServerStartup registers the class as a singleton remoting service, so one instance and its
 * list are shared by every remote caller.
 */
using System;
using System.Collections;
using System.Diagnostics;
using General;

namespace ET
{
	/// <summary>
	/// PerformanceManager 的摘要描述。
	/// </summary>
	internal class PerformanceManager : System.MarshalByRefObject, General.IPerformanceManager
	{
		/// <summary>
		/// Holds each counter made by Creat_Counter at the index returned as its id; entries are
		/// never removed, only set to null.
		/// </summary>
		private ArrayList al=new ArrayList();

		public PerformanceManager()
		{
		}

		public string[] GetPerformanceCounterCategory()
		{
			string [] Categoryname;
			PerformanceCounterCategory [] pcc=PerformanceCounterCategory.GetCategories(); //取得performance counter categorys
			Categoryname=new string[pcc.Length];
			int j=0;
			foreach (PerformanceCounterCategory pc in pcc)
			{
			Categoryname[j++]=pc.CategoryName; //將performance counter categorys 名稱轉存到陣列				
			}
			return Categoryname;
		}
		public string[] GetInstance(string Categoryname)
		{
			PerformanceCounterCategory pcc=new PerformanceCounterCategory(Categoryname); //找出指定的performance counter category
			return pcc.GetInstanceNames(); //取出所有instance名稱
		}

		public string[] IGetCounter(string Categoryname,string Instancename)
		{
			string [] Countername;
			PerformanceCounterCategory pcc=new PerformanceCounterCategory(Categoryname);
			// This overload lists the counters of one instance in a multi-instance category, while
			// CGetCounter uses the overload for categories without instances.
			PerformanceCounter [] pc=pcc.GetCounters(Instancename);
			Countername=new string[pc.Length];
			int i=0;
			foreach(PerformanceCounter p in pc)
			{
				Countername[i++]=p.CounterName;
			}
			return Countername;

		}
		public string[] CGetCounter(string Categoryname)
		{
			string [] Countername;
			PerformanceCounterCategory pcc=new PerformanceCounterCategory(Categoryname);
			int i=0;
			PerformanceCounter [] p=pcc.GetCounters();
			Countername=new string[p.Length];
			foreach(PerformanceCounter pp in p)
			{
				Countername[i++]=pp.CounterName;
			}
			return Countername;
		}

		public int Creat_Counter(string Categoryname,string Instancename,string Counter)
		{
			PerformanceCounter pc=new PerformanceCounter(Categoryname,Counter,Instancename);
			al.Add(pc);
			// With two counters already stored, Count becomes 3 and the new id is 2.
			return(al.Count-1);
		}

		public float Get_Value(int id)
		{
			// An unloaded id holds null, so reading it throws NullReferenceException, and an id
			// outside the list throws ArgumentOutOfRangeException.
			return(((PerformanceCounter)al[id]).NextValue());
		}

		public void Unload_Counter(int id)
		{
			//留下空位，其他计数器的 id 不变
			((PerformanceCounter)al[id]).Dispose();
			al[id]=null;
		}
	}
}
