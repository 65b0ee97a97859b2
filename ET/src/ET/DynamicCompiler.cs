/*
 * Compiles a C# source string into a DLL in the working directory against a fixed set of framework
 * assemblies and returns the compiler's messages. The output file name is kept in dllname so a
 * caller can load the assembly after Compile.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
namespace ET
{
	/// <summary>
	/// Summary description for DynamicCompiler.
	/// </summary>
	public class DynamicCompiler
	{
		public string dllname="";
		public DynamicCompiler()
		{}
		public System.CodeDom.Compiler.CompilerErrorCollection Compile(string Code)
		{
			//把字符串转换为CodeDom格式
			CodeSnippetCompileUnit   csc=new CodeSnippetCompileUnit(Code);
			//编译所需要的参数

			System.CodeDom.Compiler.ICodeCompiler compiler=new CSharpCodeProvider().CreateCompiler();
			System.CodeDom.Compiler.CompilerParameters cp=new System.CodeDom.Compiler.CompilerParameters();
			cp.ReferencedAssemblies.Add("System.dll");
			cp.ReferencedAssemblies.Add("System.Data.dll");
			cp.ReferencedAssemblies.Add("System.Drawing.dll");
			cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
			cp.ReferencedAssemblies.Add("System.Xml.dll");
			cp.ReferencedAssemblies.Add("System.Web.dll");
			cp.ReferencedAssemblies.Add("System.Web.Services.dll");

			// The DLL name is built from the current time with ':' and '/' replaced, so two
			// compiles within the same second get the same name.
			cp.GenerateExecutable=false;
			//输出文件
			cp.OutputAssembly = dllname = "Temp" + System.DateTime.Now.ToString().Replace(':','-').Replace('/','-') + ".dll";

			//编译代码
  			System.CodeDom.Compiler.CompilerResults   results=compiler.CompileAssemblyFromDom(cp,csc);
			// The collection also holds warnings, so check each entry's IsWarning rather than
			// relying on Count alone.
			return results.Errors;
		}

	}
}
