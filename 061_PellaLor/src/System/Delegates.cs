using System.Runtime.InteropServices;

namespace System
{
	/// <summary>
	/// Encapsulates a method without parameters and return value
	/// </summary>
	[ComVisible(false)]
	public delegate void Action();

	/// <summary>
	/// Encapsulates a method without parameters returning a value
	/// </summary>
	[ComVisible(false)]
	public delegate TResult Func<out TResult>();

	/// <summary>
	/// Encapsulates a method with one parameter returning a value
	/// </summary>
	[ComVisible(false)]
	public delegate TResult Func<in T1, out TResult>(T1 arg1);

	/// <summary>
	/// Encapsulates a method with two parameters returning a value
	/// </summary>
	[ComVisible(false)]
	public delegate TResult Func<in T1, in T2, out TResult>(T1 arg1, T2 args);

	/// <summary>
	/// Encapsulates a method with four parameters returning a value
	/// </summary>
	[ComVisible(false)]
	public delegate TResult Func<in T1, in T2, in T3, in T4, out TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
}
