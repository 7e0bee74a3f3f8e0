namespace PellaLor.SMTP.UserDirectory
{
	using PellaLor.Common.UserDirectory;

	/// <summary>
	/// Enumerator describing the type of the user entry.
	/// An instance must declare the static instances of the
	/// enumeration value in the class.
	/// </summary>
	public sealed class SMTPUserUpdateTypeEnum : SolutionUserUpdateTypeEnum
	{
		/// <summary>
		/// The three values are distinct single bits. They must not collide with values the base
		/// class resolves, because ResolveType checks these first.
		/// </summary>
		public static readonly SolutionUserUpdateTypeEnum UserToBeMerged = new SMTPUserUpdateTypeEnum(0x0008, "UserToBeMerged");
        
		public static readonly SolutionUserUpdateTypeEnum MergeOthersToThisUser = new SMTPUserUpdateTypeEnum(0x0010, "MergeOthersToThisUser");

		public static readonly SolutionUserUpdateTypeEnum MergedUser = new SMTPUserUpdateTypeEnum(0x0020, "MergedUser");

		/// <summary>
		/// Decoding metode
		/// Overrides the basic enum to detect the object type.
		/// It is able to handle both default and specilized enums.
		/// </summary>
		/// <param name="a">The enum value.</param>
		/// <returns>The matching enum descriptor.</returns>
		protected new static SolutionUserUpdateTypeEnum ResolveType(int a)
		{
			// Declared "new static", so it hides the base method rather than overriding it. Only
			// calls made through this class reach these cases.
			switch(a)
			{
				case 0x0008:
				{
					return UserToBeMerged;		
				}

				case 0x0010:
				{
					return MergeOthersToThisUser;
				}
				
				case 0x0020:
				{
                    return MergedUser;
				}
			}
			
			// Values not handled here are resolved by the base class.
			return SolutionUserUpdateTypeEnum.ResolveType(a);
		}
		
	
	
		/// <summary>
		/// Private constructor to mimic a enum.
		/// This is the default suplied constructor and the one the enmum decrare.
		/// In a inherited class you might need to make your own with the same function.
		/// </summary>
		/// <param name="value">The enum value to recognize this instance.</param>
		/// <param name="description">A description of the enum.</param>
		private SMTPUserUpdateTypeEnum(int value, string description) : base(value, description)
		{
		}	
	}
}
