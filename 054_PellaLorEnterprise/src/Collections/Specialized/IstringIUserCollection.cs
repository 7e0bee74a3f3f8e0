/*
 * String-keyed contracts for IUser values, with entries carried as stringIUserEntry.
 * IstringIUserDictionary joins the other collection files by exposing its keys as
 * IstringCollection and its values as IIUserCollection, while IstringIUserList holds entries by
 * position.
 */
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Collections.Specialized
{
	#region IstringIUserCollection
	public interface IstringIUserCollection
	{
		int	Count
		{get;}
		
		bool IsSynchronized
		{get;}

		object SyncRoot
		{get;}		

		void CopyTo(stringIUserEntry[] array, int arrayIndex);	

		IstringIUserEnumerator GetEnumerator();
	}	
	#endregion IstringIUserCollection

	#region IstringIUserDictionary
	public interface IstringIUserDictionary : IstringIUserCollection
	{
		bool IsFixedSize
		{get;}
   
		bool IsReadOnly
		{get;}
 
		/// <summary>
		/// Looks a user up by its string key, unlike IstringIUserList, whose indexer takes a
		/// position.
		/// </summary>
		IUser this[string key]
		{get; set;}

		IstringCollection	Keys
		{get;}

		IIUserCollection Values
		{get;}

		void Add(string key, IUser value);

		void Clear();

		bool Contains(string key);

		void Remove(string key);
	}
	#endregion IstringIUserDictionary

	#region IstringIUserEnumerator
	public interface IstringIUserEnumerator
	{
		stringIUserEntry Current
		{get;}

		/// <summary>
		/// Has the same type as Current, so both return the entry under the cursor.
		/// </summary>
		stringIUserEntry Entry
		{get;}

		/// <summary>
		/// Key and Value expose the two halves of the current entry without reading it as a whole.
		/// </summary>
		string Key
		{get;}

		IUser Value
		{get;}

		bool MoveNext();

		void Reset();
	}
	#endregion IstringIUserEnumerator

	#region IstringIUserList
	public interface IstringIUserList : IstringIUserCollection
	{
		bool IsFixedSize
		{get;}
   
		bool IsReadOnly
		{get;}

		/// <summary>
		/// Indexed by position and typed to whole entries, so a caller can replace both the key and
		/// the user in one assignment.
		/// </summary>
		stringIUserEntry this[int index]
		{get; set;}

		int Add(stringIUserEntry entry);

		void Clear();

		bool Contains(stringIUserEntry entry);

		int IndexOf(stringIUserEntry entry);

		void Insert(int index, stringIUserEntry entry);

		void Remove(stringIUserEntry entry);

		void RemoveAt(int index);
	}	
	#endregion IstringIUserList
}
