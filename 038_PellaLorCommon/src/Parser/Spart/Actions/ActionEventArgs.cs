using System;

namespace PellaLor.Common.Parser.Spart.Actions
{
	/// <summary>
	/// Arguments of the action that a parser raises when it matches.
	/// </summary>
	public sealed class ActionEventArgs<TToken, TValue> : EventArgs
	{
		private readonly TValue _value;

		/// <summary>
		/// Create instance of <see cref="ActionEventArgs{TToken,TValue}"/>
		/// </summary>
		/// <param name="value">The matched tokens</param>
		public ActionEventArgs(TValue value)
		{
			_value = value;
		}

		/// <summary>
		/// The matched tokens.
		/// </summary>
		public TValue Value
		{
			get { return _value; }
		}
	}
}
