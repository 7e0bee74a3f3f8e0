// Stands in for System.Data.SQLite.SQLiteParameterCollection: the parameters of a command, kept
// in step with the Mono.Data.Sqlite command that binds them.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	/// <summary>
	/// The parameters of a SQLiteCommand.
	/// </summary>
	public sealed class SQLiteParameterCollection : DbParameterCollection
	{
		private readonly List<SQLiteParameter> _parameters = new List<SQLiteParameter>();
		private readonly SqliteParameterCollection _innerParameters;

		internal SQLiteParameterCollection(SqliteParameterCollection innerParameters)
		{
			_innerParameters = innerParameters;
		}

		public new SQLiteParameter this[int index]
		{
			get { return _parameters[index]; }
			set { SetParameter(index, value); }
		}

		public new SQLiteParameter this[string parameterName]
		{
			get { return (SQLiteParameter)GetParameter(parameterName); }
			set { SetParameter(parameterName, value); }
		}

		public SQLiteParameter Add(SQLiteParameter parameter)
		{
			_parameters.Add(parameter);
			_innerParameters.Add(parameter.InnerParameter);
			return parameter;
		}

		public override int Add(object value)
		{
			Add((SQLiteParameter)value);
			return _parameters.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear()
		{
			_parameters.Clear();
			_innerParameters.Clear();
		}

		public override bool Contains(object value)
		{
			return _parameters.Contains(value as SQLiteParameter);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) != -1;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection)_parameters).CopyTo(array, index);
		}

		public override int Count
		{
			get { return _parameters.Count; }
		}

		public override IEnumerator GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return _parameters.IndexOf(value as SQLiteParameter);
		}

		public override int IndexOf(string parameterName)
		{
			return _parameters.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value)
		{
			SQLiteParameter parameter = (SQLiteParameter)value;
			_parameters.Insert(index, parameter);
			_innerParameters.Insert(index, parameter.InnerParameter);
		}

		public override void Remove(object value)
		{
			int index = IndexOf(value);
			if (index != -1)
				RemoveAt(index);
		}

		public override void RemoveAt(int index)
		{
			_parameters.RemoveAt(index);
			_innerParameters.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			RemoveAt(IndexOf(parameterName));
		}

		public override object SyncRoot
		{
			get { return ((ICollection)_parameters).SyncRoot; }
		}

		protected override DbParameter GetParameter(int index)
		{
			return _parameters[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			int index = IndexOf(parameterName);
			if (index == -1)
				throw new IndexOutOfRangeException(parameterName);
			return _parameters[index];
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			SQLiteParameter parameter = (SQLiteParameter)value;
			_parameters[index] = parameter;
			_innerParameters[index] = parameter.InnerParameter;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			SetParameter(IndexOf(parameterName), value);
		}
	}
}
