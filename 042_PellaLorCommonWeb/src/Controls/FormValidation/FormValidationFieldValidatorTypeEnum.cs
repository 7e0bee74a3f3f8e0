using System;

namespace PellaLor.Common.Web.Controls.FormValidation
{
	/// <summary>
	/// All is the combination NotEmpty | NumberBetween. It must change whenever a flag is added.
	/// </summary>
	[Flags]
	public enum FormValidationFieldValidatorTypeEnum
	{
		NotEmpty = 0x1,

		NumberBetween = 0x2,

		All = 0x3
	}
}
