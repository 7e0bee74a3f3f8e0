namespace SBRSA
{
	/// <summary>
	/// Empty class; it only gives the SBRSA namespace its Unit type.
	/// </summary>
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
} // namespace SBRSA
