using System;

namespace PellaLor.Common.Policy.PolicyAction
{
	/// <summary>
	/// Marks a class or member that the measurement of the tests' code coverage leaves out (the
	/// actions' administration controls, which only a browser drives).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, Inherited = false)]
	internal sealed class CoverageExcludeAttribute : Attribute
	{
	}
}
