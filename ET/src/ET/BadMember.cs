namespace ET
{
	/// <summary>
	/// Summary description for BadMember.
	/// </summary>
	public class BadMember
	{
		/// <summary>
		/// Plain data holder for one attack record; every field starts at its default.
		/// </summary>
		public BadMember()
		{
		}
		public int AttackPort;
		public string AttackIP;
		public string Description;
		public string AttackDate;
		public int AlertLevel;
		public string ClientID;
	}
}
