/*
 * Parses every cell of a two-dimensional object array as a double, then shows a message box with
 * the first cell as a whole-number CPU usage percentage.
 */
using System;namespace ET {
#line hidden
public class Plugins {
public Plugins() {
}
public bool Counter(object[,] parameter) {
double[,] _values = new double[parameter.GetUpperBound(0)+1, parameter.GetUpperBound(1)+1];
for (int _i0=0; _i0<parameter.GetUpperBound(0)+1; _i0++) {
	for (int _i1=0; _i1<parameter.GetUpperBound(1)+1; _i1++) {
		// Each cell's text must parse as a double, or Parse throws.
		_values[_i0, _i1] = double.Parse(parameter[_i0, _i1].ToString());
	}
}
// The int cast truncates, so 42.9 displays as 42%.
System.Windows.Forms.MessageBox.Show("CPU使用率："+((int)_values[0,0]).ToString()+"%","ET插件示例");
return true;
}}
#line default
}
