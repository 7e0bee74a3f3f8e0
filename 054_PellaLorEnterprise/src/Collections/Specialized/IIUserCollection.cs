/*
 * Typed collection, enumerator and list contracts for IUser elements, with the same member shapes
 * as the non-generic ICollection, IEnumerator and IList but typed to IUser; IIUserList adds
 * indexed editing on top of IIUserCollection.
 */
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Collections.Specialized
{
	#region IIUserCollection
	public interface IIUserCollection
	{
		int	Count
		{get;}

		bool IsSynchronized
		{get;}

		object SyncRoot
		{get;}

		void CopyTo(IUser[] array, int arrayIndex);

		/// <summary>
		/// Because the returned type has Current and MoveNext, C# foreach can walk the collection
		/// by pattern and yields IUser with no casts.
		/// </summary>
		IIUserEnumerator GetEnumerator();
	}
	#endregion IIUserCollection

	#region IIUserEnumerator
	public interface IIUserEnumerator
	{
		IUser Current
		{get;}

		bool MoveNext();

		void Reset();
	}
	#endregion IIUserEnumerator

	#region IIUserList
	public interface IIUserList : IIUserCollection
	{
		bool IsFixedSize
		{get;}

		bool IsReadOnly
		{get;}

		IUser this[int index]
		{get; set;}

		int Add(IUser value);

		void Clear();

		bool Contains(IUser value);

		int IndexOf(IUser value);

		void Insert(int index, IUser value);

		void Remove(IUser value);

		void RemoveAt(int index);
	}
	#endregion IIUserList
}
