namespace General
{
	/// <summary>
	/// 對外界開放的介面
	/// </summary>
	
	public interface IPerformanceManager
	{
		string[] GetPerformanceCounterCategory();   //取得performance counter category
		string[] GetInstance(string Categoryname);  //category 所有instance 
		string[] IGetCounter(string Categoryname,string Instancename);//category(有instance)所有counter
		string[] CGetCounter(string Instancename);//category(沒有instance)所有counter
		/// <summary>
		/// This returns the id that Get_Value and Unload_Counter take, so keep it until unloading.
		/// </summary>
		int Creat_Counter(string Categoryname,string Instancename,string Counter);//監控的counter
		float Get_Value(int id);                     //取得某個counter 的值
		void Unload_Counter(int id);                //取消監控
	}
}
