/*
 * Names the move-to-folder destinations: the product's folder, junk email or a custom folder,
 * numbered from 1.
 */
using PellaLor.Common;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
    internal enum FolderTypeEnum
    {
        PellaLorFolder = 1,
        JunkEmail = 2,
        Custom = 3,
    }
}
