/*
 * Loads the rule database and the offender log from Rulesdb.xml and ABdb.xml into two typed
 * DataSets, reads single rules, events, signatures, payloads and eval texts, and records
 * offenders. FillData must run first, because it creates the XmlDataDocuments that tie each
 * DataSet to its file and FinalSaveXml writes through those same documents. The single-row getters
 * take a 0-based index and look up key index+1.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Xml;

namespace ET
{
	/// <summary>
	/// Summary description for RulesTableAccess.
	/// </summary>
	public class RulesTableAccess : System.ComponentModel.Component
	{
		public RulesDataSet rulesDataSet1 = new RulesDataSet();
		public ABDataSet abDataSet1 = new ABDataSet();
		/// <summary>
		/// Each document is bound to its DataSet, so rows loaded from the file or added to the
		/// DataSet appear in both views.
		/// </summary>
		private XmlDataDocument xmldc1,xmldc2;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public RulesTableAccess(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}
		public RulesTableAccess()
		{
			InitializeComponent();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region 元件設計工具產生的程式碼
		/// <summary> 
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
		private void InitializeComponent() 
		{
		}
		#endregion
		public Rule GetOneRule(int sid)
		{ 
			// Index 0 looks up sid 1, and a missing row leaves dr null, so the first column read
			// throws. Every column goes through ToString and Parse, so a null or non-numeric value
			// throws FormatException and a value too large for the field's type throws
			// OverflowException.
			DataRow dr=rulesDataSet1.RulesTable.FindBysid(sid+1);
			Rule rl=new Rule();
			rl.acknum=uint.Parse(dr["acknum"].ToString());
			rl.code=byte.Parse(dr["code"].ToString());
			rl.dstip1=byte.Parse(dr["dstip1"].ToString());
			rl.dstip2=byte.Parse(dr["dstip2"].ToString());
			rl.dstip3=byte.Parse(dr["dstip3"].ToString());
			rl.dstport=ushort.Parse(dr["dstport"].ToString());
			rl.eid=int.Parse(dr["eid"].ToString());
			rl.flag=byte.Parse(dr["flag"].ToString());
			rl.id=ushort.Parse(dr["id"].ToString());
			rl.mask1=byte.Parse(dr["mask1"].ToString());
			rl.mask2=byte.Parse(dr["mask2"].ToString());
			rl.offset=byte.Parse(dr["offset"].ToString());
			rl.pid1=int.Parse(dr["pid1"].ToString());
			rl.pid2=int.Parse(dr["pid2"].ToString());
			rl.protocol=byte.Parse(dr["protocol"].ToString());
			rl.rid=int.Parse(dr["rid"].ToString());
			rl.serial=uint.Parse(dr["serial"].ToString());
			rl.sgn1=byte.Parse(dr["sgn1"].ToString());
			rl.sgn2=byte.Parse(dr["sgn2"].ToString());
			rl.sgn3=byte.Parse(dr["sgn3"].ToString());
			rl.sgn4=byte.Parse(dr["sgn4"].ToString());
			rl.sgn5=byte.Parse(dr["sgn5"].ToString());
			rl.sgn6=byte.Parse(dr["sgn6"].ToString());
			rl.sid=int.Parse(dr["sid"].ToString());
			rl.size=ushort.Parse(dr["size"].ToString());
			rl.srcip=byte.Parse(dr["srcip"].ToString());
			rl.srcport=ushort.Parse(dr["srcport"].ToString());
			rl.state=byte.Parse(dr["state"].ToString());
			rl.ttl=byte.Parse(dr["ttl"].ToString());
			rl.type1=byte.Parse(dr["type1"].ToString());
			rl.type2=byte.Parse(dr["type2"].ToString());
			rl.union1=ushort.Parse(dr["union1"].ToString());
			rl.union2=ushort.Parse(dr["union2"].ToString());
			rl.eval=int.Parse(dr["eval"].ToString());
			rl.os=byte.Parse(dr["os"].ToString());
			return rl;
		
		}
		public string GetOneEvent(int id)
		{
			DataRow dr=rulesDataSet1.EventTable.FindByid(id+1);
			// The method returns null when the event column is DBNull, but a missing id leaves dr
			// null and IsNull throws; the other text getters behave the same way.
			if(!dr.IsNull("event"))
			{
			return dr["event"].ToString();
			}
			else
				return null;
		}
		public string GetOneSignature(int id)
		{
			DataRow dr=rulesDataSet1.SignatureTable.FindByid(id+1);
			if(!dr.IsNull("signature"))
			{
			return dr["signature"].ToString();
			}
			else
				return null;
		}
		public Byte GetOneCatalog(int id)
		{
			// The catalog is read from the signature table row, and the method returns 255 when
			// that column is DBNull.
			DataRow dr=rulesDataSet1.SignatureTable.FindByid(id+1);
			if(!dr.IsNull("catalog"))
			{
				return byte.Parse(dr["catalog"].ToString());
			}
			return 255;
		}
		public string GetOnePayload(int id)
		{
			DataRow dr=rulesDataSet1.PayloadTable.FindByid(id+1);
			if(!dr.IsNull("payload"))
			{
			return dr["payload"].ToString();
			}
			else
				return null;
		}
		public string GetOneEval(int id)
		{
			DataRow dr=rulesDataSet1.EvalTable.FindByid(id+1);
			if(!dr.IsNull("evalcontext"))
			{
			return dr["evalcontext"].ToString();
			}
			else
				return null;
		}
		public void FillData()
		{
			// Binding each document to its DataSet before Load makes Load fill that DataSet's
			// tables from the file.
			xmldc1=new XmlDataDocument(rulesDataSet1);
			xmldc2=new XmlDataDocument(abDataSet1);
			// With a null XmlResolver, Load does not fetch external resources, such as DTDs, that
			// the files refer to.
			xmldc1.XmlResolver=null;
			xmldc2.XmlResolver=null;
			// Load failures, such as a missing file, are swallowed and leave the DataSets empty. A
			// failure on Rulesdb.xml also skips ABdb.xml, and RuleCheck then reads zero rows.
			try
			{
				xmldc1.Load("Rulesdb.xml");
				xmldc2.Load("ABdb.xml");			
			}
			catch
			{
			}
		}
		public bool AddBadMem(string CID, string AIP,string Dsb, string ADate, int AL, int Aport)
		{
			// If DateTime.Parse cannot read ADate, or Rows.Add rejects the row, the exception is
			// caught, false is returned and no row is added. RecordDate gets the local time of the
			// call.
			try
			{
				ABDataSet.BadMemberTableRow dr=abDataSet1.BadMemberTable.NewBadMemberTableRow();
				dr.ClientID=CID;
				dr.AttackIP=AIP;
				dr.Description=Dsb;			
				dr.AttackDate=DateTime.Parse(ADate);
				dr.AlertLevel=AL;
				dr.AttackPort=Aport;
				dr.RecordDate=DateTime.Now;
				abDataSet1.BadMemberTable.Rows.Add(dr);
				return true;
			}
			catch
			{
				return false;
			}
		}
		public void FinalSaveXml()
		{
		
			// AcceptChanges marks every row unchanged before both documents are written back. Save
			// throws NullReferenceException if FillData never ran.
			abDataSet1.AcceptChanges();
			rulesDataSet1.AcceptChanges();
			xmldc1.Save("Rulesdb.xml");
			xmldc2.Save("ABdb.xml");
		}
		public BadMember GetOneBadmember(int caseid)
		{
			BadMember bm=new BadMember();
			// Unlike the other getters, caseid is used as the key without adding 1, and a missing
			// case leaves dr null, so the first property read throws. AttackDate is returned as
			// text in the current culture's format.
			ABDataSet.BadMemberTableRow dr=abDataSet1.BadMemberTable.FindByCaseID(caseid);		
			bm.AlertLevel=dr.AlertLevel;
			bm.AttackDate=dr.AttackDate.ToString();
			bm.AttackIP=dr.AttackIP;
			bm.AttackPort=dr.AttackPort;
			bm.ClientID=dr.ClientID;		
			bm.Description=dr.Description;
			return bm;			
		}

	}
}
