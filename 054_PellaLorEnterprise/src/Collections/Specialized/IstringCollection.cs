/*
 * String-typed collection, enumerator and list contracts. Unlike the IUser variants,
 * IstringCollection also inherits ICollection and IEnumerable, so an implementer serves both the
 * typed and the non-generic members.
 */
using System.Collections;

namespace PellaLor.Enterprise.Collections.Specialized
{
	#region IstringCollection
	public interface IstringCollection : ICollection, IEnumerable
	{
		/// <summary>
		/// Count, IsSynchronized and SyncRoot have the same signatures as the inherited ICollection
		/// members and hide them, so one implementation can serve both.
		/// </summary>
		int	Count
		{get;}
		
		bool IsSynchronized
		{get;}

		object SyncRoot
		{get;}		

		void CopyTo(string[] array, int arrayIndex);	

		/// <summary>
		/// The return type differs from IEnumerable.GetEnumerator, so implementers must also supply
		/// that one, usually as an explicit implementation.
		/// </summary>
		IstringEnumerator GetEnumerator();
	}
	#endregion IstringCollection

	#region IstringEnumerator
	public interface IstringEnumerator
	{
		string Current
		{get;}

		bool MoveNext();
			
		void Reset();
	}
	#endregion IstringEnumerator

	#region IstringList
	public interface IstringList : IstringCollection, ICollection, IEnumerable
	{
		bool IsFixedSize
		{get;}
   
		bool IsReadOnly
		{get;}
 
		string this[int index]
		{get; set;}

		int Add(string value);

		void Clear();

		bool Contains(string value);

		int IndexOf(string value);

		void Insert(int index, string value);

		void Remove(string value);

		void RemoveAt(int index);
	}
	#endregion IstringList
}
