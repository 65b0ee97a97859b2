/// <summary>
/// for matching
/// </summary>
/// 

public struct Rule
{
	//規則資訊
	
	public byte protocol;
	public byte sgn1;
	public byte mask1;
	public byte srcip;
	public byte sgn2;
	public byte mask2;
	public byte dstip1;
	public byte dstip2;
	public byte dstip3;
	/// <summary>
	/// Check compares the packet's source port with srcport using the sign code in sgn3 (0 no test,
	/// 1 equal, 2 not equal, 3 greater, 4 less).
	/// </summary>
	public byte sgn3;
	public ushort srcport;
	/// <summary>
	/// sgn4 applies the same codes to the destination port against dstport.
	/// </summary>
	public byte sgn4;
	public ushort dstport;
	public ushort id;
	public byte offset;
	public byte sgn5;
	public byte ttl;
	public uint serial;
	public uint acknum;
	public byte flag;
	public byte type1;
	public byte type2;
	public byte code;
	public ushort union1;
	public ushort union2;

	//單位存活值
	public byte state;
	/// <summary>
	/// sgn6 applies the same codes to the payload length against size.
	/// </summary>
	public byte sgn6;
	public ushort size;

	//規則編號
	public int sid;
	/// <summary>
	/// pid1 and pid2 are 1-based indexes into the payload list, and a value of 0 skips that payload
	/// test.
	/// </summary>
	public int pid1;
	public int pid2;
	public int hid;
	/// <summary>
	/// This is the 1-based index of the event text that Check returns when this rule matches.
	/// </summary>
	public int eid;
	public int rid;
	public int eval;
	public byte os;
	public byte catalog;
}

public struct Session
{
	public uint destinationIp;	
	public ushort destinationPort;
	public uint sourceIp;
	public ushort sourcePort;
	public byte direction;
	public byte flag;
	
	public int tol;
	public bool http;
	}

	
public struct AppRecord {
	public string path;
	public string description;
	public string lastwrite;
	public bool drop;
}

public struct BlackList {
	public uint ip;
	public ushort port;
	public string evnt;
	public ulong times;
	public string date;
}
