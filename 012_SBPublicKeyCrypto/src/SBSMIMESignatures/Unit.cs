namespace SBSMIMESignatures
{
	public partial class Unit : __Global
	{

	}
}
