/*
 * Defines a typed DataSet that holds one table of attack reports. The nested table builds its
 * schema in its constructor, with CaseID as an auto-incrementing int primary key. It overrides
 * GetRowType and NewRowFromBuilder so that each row it creates is a BadMemberTableRow, whose
 * properties cast the stored column values to typed fields.
 */
using System;
using System.Data;

namespace ET
{
	/// <summary>
	/// 攻击数据库 ABdb.xml 的数据集
	/// </summary>
	public class ABDataSet : DataSet
	{
		public BadMemberTableDataTable BadMemberTable = new BadMemberTableDataTable();

		public ABDataSet()
		{
			DataSetName = "ABDataSet";
			Tables.Add(BadMemberTable);
		}

		public class BadMemberTableDataTable : DataTable
		{
			public BadMemberTableDataTable() : base("BadMemberTable")
			{
				// Rows added without a CaseID get 1, 2, 3 and so on. Making it the primary key is
				// what lets Rows.Find work.
				DataColumn caseid = Columns.Add("CaseID", typeof(int));
				caseid.AutoIncrement = true;
				caseid.AutoIncrementSeed = 1;
				PrimaryKey = new DataColumn[] {caseid};
				// A column added without a type is a string column, so ClientID, AttackIP and
				// Description hold strings.
				Columns.Add("ClientID");
				Columns.Add("AttackIP");
				Columns.Add("Description");
				Columns.Add("AttackDate", typeof(DateTime));
				Columns.Add("AlertLevel", typeof(int));
				Columns.Add("AttackPort", typeof(int));
				Columns.Add("RecordDate", typeof(DateTime));
			}

			public BadMemberTableRow NewBadMemberTableRow()
			{
				return (BadMemberTableRow)NewRow();
			}

			public BadMemberTableRow FindByCaseID(int caseid)
			{
				// Rows.Find searches on the primary key and returns null when no row has that
				// CaseID, and the cast keeps the null.
				return (BadMemberTableRow)Rows.Find(caseid);
			}

			protected override Type GetRowType()
			{
				return typeof(BadMemberTableRow);
			}

			/// <summary>
			/// NewRow goes through this builder, which is why the cast in NewBadMemberTableRow
			/// succeeds.
			/// </summary>
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new BadMemberTableRow(builder);
			}
		}

		public class BadMemberTableRow : DataRow
		{
			public BadMemberTableRow(DataRowBuilder builder) : base(builder)
			{
			}

			public int CaseID
			{
				// There is no setter because the table assigns the value. Casting DBNull, from a
				// column never set, throws InvalidCastException, and the same holds for every
				// getter below.
				get {return (int)this["CaseID"];}
			}

			public string ClientID
			{
				get {return (string)this["ClientID"];}
				set {this["ClientID"] = value;}
			}

			public string AttackIP
			{
				get {return (string)this["AttackIP"];}
				set {this["AttackIP"] = value;}
			}

			public string Description
			{
				get {return (string)this["Description"];}
				set {this["Description"] = value;}
			}

			public DateTime AttackDate
			{
				get {return (DateTime)this["AttackDate"];}
				set {this["AttackDate"] = value;}
			}

			public int AlertLevel
			{
				get {return (int)this["AlertLevel"];}
				set {this["AlertLevel"] = value;}
			}

			public int AttackPort
			{
				get {return (int)this["AttackPort"];}
				set {this["AttackPort"] = value;}
			}

			public DateTime RecordDate
			{
				get {return (DateTime)this["RecordDate"];}
				set {this["RecordDate"] = value;}
			}
		}
	}
}
