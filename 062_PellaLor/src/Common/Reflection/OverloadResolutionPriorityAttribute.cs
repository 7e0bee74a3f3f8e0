using System;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// The compiler's overload priority (C# 13), which the framework of net48 does not carry: of two
	/// overloads that both fit a call, the one with the higher priority is taken. JsonReader uses it
	/// so that a setter lambda that fits both the value and the list form binds to the value form.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	internal sealed class OverloadResolutionPriorityAttribute : Attribute
	{
		public OverloadResolutionPriorityAttribute(int priority)
		{
			Priority = priority;
		}

		public int Priority { get; private set; }
	}
}
