/*
 * Three copy options numbered 1 to 3; no member is 0, so a default-initialized field matches none
 * of them.
 */
namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
    internal enum PolicyRangeCopyOptionsTypeEnum
    {
        CreateEmpty = 1,
        CopyFromDefault = 2,
        CopyFromExisting = 3
    }
}
