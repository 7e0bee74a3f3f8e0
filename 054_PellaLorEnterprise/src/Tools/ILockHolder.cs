using System;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// A lock held until it is disposed (LockHolder: <c>using (new LockHolder(lockObject)) { ... }</c>).
	/// </summary>
	public interface ILockHolder : IDisposable
	{
	}
}
