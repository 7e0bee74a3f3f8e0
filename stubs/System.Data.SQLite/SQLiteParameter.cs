// Stands in for System.Data.SQLite.SQLiteParameter, handing the work on to
// Mono.Data.Sqlite.SqliteParameter.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	/// <summary>
	/// A named parameter (such as "@name") of a SQLite command, bound by its DbType.
	/// </summary>
	public sealed class SQLiteParameter : DbParameter
	{
		private readonly SqliteParameter _parameter;

		public SQLiteParameter()
		{
			_parameter = new SqliteParameter();
		}

		public SQLiteParameter(string parameterName, DbType dbType)
		{
			_parameter = new SqliteParameter(parameterName, dbType);
		}

		public SQLiteParameter(string parameterName, object value)
		{
			_parameter = new SqliteParameter(parameterName, value);
		}

		internal SqliteParameter InnerParameter
		{
			get { return _parameter; }
		}

		public override DbType DbType
		{
			get { return _parameter.DbType; }
			set { _parameter.DbType = value; }
		}

		public override ParameterDirection Direction
		{
			get { return _parameter.Direction; }
			set { _parameter.Direction = value; }
		}

		public override bool IsNullable
		{
			get { return _parameter.IsNullable; }
			set { _parameter.IsNullable = value; }
		}

		public override string ParameterName
		{
			get { return _parameter.ParameterName; }
			set { _parameter.ParameterName = value; }
		}

		public override int Size
		{
			get { return _parameter.Size; }
			set { _parameter.Size = value; }
		}

		public override string SourceColumn
		{
			get { return _parameter.SourceColumn; }
			set { _parameter.SourceColumn = value; }
		}

		public override bool SourceColumnNullMapping
		{
			get { return _parameter.SourceColumnNullMapping; }
			set { _parameter.SourceColumnNullMapping = value; }
		}

		public override DataRowVersion SourceVersion
		{
			get { return _parameter.SourceVersion; }
			set { _parameter.SourceVersion = value; }
		}

		public override object Value
		{
			get { return _parameter.Value; }
			set { _parameter.Value = value; }
		}

		public override void ResetDbType()
		{
			_parameter.ResetDbType();
		}
	}
}
