/*
 * Builds a singly linked chain of commands for the helper process and renders that chain as its
 * quoted command-line arguments. Each node holds a command code and an optional integer argument.
 * Factory methods create single nodes, Chain appends a node at the end, and ToProcessArgument
 * walks the chain from the head.
 */
using System.Text;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
	sealed class WUAProcessCommandRequest
	{
		/// <summary>
		/// Marks a node that has no argument, so int.MinValue itself can never be sent as an
		/// argument.
		/// </summary>
		const int INVALID_ARGUMENT = int.MinValue;
		readonly WUAProcessCommandEnum _command;
		readonly int _argument;

		WUAProcessCommandRequest _chain;

		private WUAProcessCommandRequest()
		{
		}

		private WUAProcessCommandRequest(WUAProcessCommandEnum command)
			: this(command, INVALID_ARGUMENT)
		{
		}

		private WUAProcessCommandRequest(WUAProcessCommandEnum command, int argument)
		{
			_command = command;
			_argument = argument;

			_chain = null;
		}

		/// <summary>
		/// Looks only at this node, not at any commands chained after it.
		/// </summary>
		internal bool IsLongRunningRequest
		{
			get
			{
				return _command == WUAProcessCommandEnum.GetUpdateList;
			}
		}

		internal static WUAProcessCommandRequest GetUpdateList()
		{
			return GetUpdateList(2057);
		}

		internal static WUAProcessCommandRequest GetUpdateList(
			int languageID
			)
		{
			return (new WUAProcessCommandRequest(
				WUAProcessCommandEnum.GetUpdateList,
				languageID));
		}

		internal static WUAProcessCommandRequest IsMicrosoftUpdateSupported()
		{
			return (new WUAProcessCommandRequest(
				WUAProcessCommandEnum.IsMicrosoftUpdateSupported
				));
		}

		internal static WUAProcessCommandRequest GetIsMicrosoftUpdateEnabled()
		{
			return (new WUAProcessCommandRequest(
				WUAProcessCommandEnum.GetIsMicrosoftUpdateEnabled
				));
		}

		internal static WUAProcessCommandRequest SetIsMicrosoftUpdateEnabled(
			bool enabled
			)
		{
			// The flag travels as the integer argument 1 or 0.
			return (new WUAProcessCommandRequest(
				WUAProcessCommandEnum.SetIsMicrosoftUpdateEnabled,
				enabled ? 1 : 0
				));
		}

		internal WUAProcessCommandRequest Next()
		{
			return _chain;
		}

		/// <summary>
		/// Walks to the last node and appends cmd, together with any chain cmd already carries. It
		/// returns the head, so a.Chain(b).Chain(c) yields a→b→c.
		/// </summary>
		internal WUAProcessCommandRequest Chain(
			WUAProcessCommandRequest cmd
			)
		{
			WUAProcessCommandRequest dest = this;
			while (dest._chain != null)
			{
				dest = dest._chain;
			}
			dest._chain = cmd;
			return this;
		}

		internal string ToProcessArgument()
		{
			StringBuilder sb = new StringBuilder(32);
			ToProcessArgument(sb);
			return sb.ToString();
		}

		/// <summary>
		/// Each node appends its code in quotes, then its argument in quotes if it has one, then a
		/// space and the next node. For example, code c1 with argument 1 followed by code c2 gives
		/// `"c1" "1" "c2"`.
		/// </summary>
		private void ToProcessArgument(
			StringBuilder sb
			)
		{
			sb.Append('\"');
			sb.Append((int)_command);
			sb.Append('\"');
			if (_argument != INVALID_ARGUMENT)
			{
				sb.Append(" \"");
				sb.Append(_argument);
				sb.Append('\"');
			}

			if (_chain != null)
			{
				sb.Append(" ");
				_chain.ToProcessArgument(sb);
			}
		}
	}
}
