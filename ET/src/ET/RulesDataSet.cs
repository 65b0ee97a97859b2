/*
 * Typed DataSet for the rule database with five tables, each keyed by an int column. All other
 * columns are untyped and so hold strings. RulesTable has its own class; the four others share
 * IdDataTable, which takes the table name and its extra column names.
 */
using System;
using System.Data;

namespace ET
{
	/// <summary>
	/// 规则数据库 Rulesdb.xml 的数据集
	/// </summary>
	public class RulesDataSet : DataSet
	{
		public RulesTableDataTable RulesTable = new RulesTableDataTable();
		public IdDataTable EventTable = new IdDataTable("EventTable", "event");
		public IdDataTable SignatureTable = new IdDataTable("SignatureTable", "signature", "catalog");
		public IdDataTable PayloadTable = new IdDataTable("PayloadTable", "payload");
		public IdDataTable EvalTable = new IdDataTable("EvalTable", "evalcontext");

		public RulesDataSet()
		{
			DataSetName = "RulesDataSet";
			Tables.Add(RulesTable);
			Tables.Add(EventTable);
			Tables.Add(SignatureTable);
			Tables.Add(PayloadTable);
			Tables.Add(EvalTable);
		}

		public class RulesTableDataTable : DataTable
		{
			public RulesTableDataTable() : base("RulesTable")
			{
				// Columns.Add returns the new column, so sid is added first and made the key in
				// one step.
				PrimaryKey = new DataColumn[] {Columns.Add("sid", typeof(int))};
				// The string is split on single spaces, and each name becomes a string column in
				// the order given.
				foreach (string name in "protocol sgn1 mask1 srcip sgn2 mask2 dstip1 dstip2 dstip3 sgn3 srcport sgn4 dstport id offset sgn5 ttl serial acknum flag type1 type2 code union1 union2 state sgn6 size pid1 pid2 eid rid eval os".Split(' '))
					Columns.Add(name);
			}

			public DataRow FindBysid(int sid)
			{
				return Rows.Find(sid);
			}
		}

		public class IdDataTable : DataTable
		{
			/// <summary>
			/// params lets each table name its extra columns; SignatureTable, for example, gets id,
			/// signature and catalog.
			/// </summary>
			public IdDataTable(string name, params string[] columns) : base(name)
			{
				PrimaryKey = new DataColumn[] {Columns.Add("id", typeof(int))};
				foreach (string column in columns)
					Columns.Add(column);
			}

			public DataRow FindByid(int id)
			{
				// Returns null when no row has this id.
				return Rows.Find(id);
			}
		}
	}
}
