/*
 * Keeps program rules in al, loaded at construction from AppRule.log in the working directory,
 * four lines per rule: path, description, last-write time and drop flag. AddAppRule appends a rule
 * to both the list and the file, DelAppRule rewrites the file from the list, and both then raise
 * Refresh. FindAppRule exposes the first match through the drop and lastwrite fields.
 */
using System.Collections;
using System.IO;

using System.Text;
using System.Windows.Forms;

namespace ET
{
	/// <summary>
	/// 此类用于检查启动的程序是否正常
	/// </summary>
	public class AppRule
	{
		/// <summary>
		/// Set by FindAppRule from the matched rule; left unchanged when nothing matches.
		/// </summary>
		public bool drop;

		public ArrayList al = new ArrayList();

		private StreamReader sr=null;
		private StreamWriter sw=null;

		public string lastwrite="";

		public delegate void ListRefresh();
		public event ListRefresh Refresh;

		public AppRule()
		{
			AppRecord temp;
			string line;
			try
			{
				sr = new StreamReader("AppRule.log",Encoding.Default);
				// A rule is added only once all four of its lines are read, so a trailing partial
				// rule is lost; a missing file ends in the empty catch and leaves al empty.
				while(true)
				{
					if((line=sr.ReadLine())!=null)
						temp.path = line;
					else
						break;
					if((line=sr.ReadLine())!=null)
						temp.description = line;
					else
						break;
					if((line=sr.ReadLine())!=null)
						temp.lastwrite = line;
					else
						break;
                    if ((line = sr.ReadLine()) != null)
                    {
                        // Only the exact text "True" sets drop; "true" or any other text reads as
                        // false.
                        if (line == "True")
                            temp.drop = true;
                        else
                            temp.drop = false;
                    }
                    else
                    {
                        break;
                    }
					al.Add(temp);
				}
				sr.Close();
			}
			catch
			{}
		}

		public void AddAppRule(string AppPath,string Description,bool Drop)
		{
			try
			{
				AppRecord temp;
				temp.path=AppPath;
				temp.description = Description;
				// Records the program file's timestamp at the moment the rule is added.
				temp.lastwrite = File.GetLastWriteTime(AppPath).ToString();
				temp.drop = Drop;
				al.Add(temp);
				sw = new StreamWriter("AppRule.log",true);
				sw.WriteLine(temp.path);
				sw.WriteLine(temp.description);
				sw.WriteLine(temp.lastwrite);
				sw.WriteLine(temp.drop.ToString());
				sw.Close();
			}
			catch
			{}
			Refresh();

		}


		public void DelAppRule(string AppPath)
		{
			int num=-1;
			try
			{
				sw=new StreamWriter("AppRule.log");
				for(int i=0;i<al.Count;i++)
				{
					// num keeps the index of the last match, so only that entry leaves al, while
					// every matching entry is left out of the rewritten file.
					if(((AppRecord)al[i]).path==AppPath)
					{num=i;}
					else
					{
					sw.WriteLine(((AppRecord)al[i]).path);
					sw.WriteLine(((AppRecord)al[i]).description);
					sw.WriteLine(((AppRecord)al[i]).lastwrite);
					sw.WriteLine(((AppRecord)al[i]).drop.ToString());
					}
				}
				if(num!=-1)
				{al.RemoveAt(num);}
				sw.Close();
			}
			catch
			{}
			Refresh();
		}




		public bool FindAppRule(string AppPath)
		{
			for(int i=0;i<al.Count;i++)
			{
				if(((AppRecord)al[i]).path == AppPath)
				{
					this.drop =  ((AppRecord)al[i]).drop;
					this.lastwrite = ((AppRecord)al[i]).lastwrite ;
					return true;
				}
			}
			return false;
		}
	}
}
