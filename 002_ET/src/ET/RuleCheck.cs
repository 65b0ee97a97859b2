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
		}

	}
}
