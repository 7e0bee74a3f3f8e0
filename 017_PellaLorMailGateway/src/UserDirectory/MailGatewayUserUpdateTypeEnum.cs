/*
 * Adds three merge-related user update kinds, codes 8, 16 and 32, to the solution's update types,
 * and resolves those codes to their shared instances before deferring to the base resolver for
 * every other code.
 */
using System;
using PellaLor.Common.UserDirectory;

namespace PellaLor.MailGateway.UserDirectory
{
    public sealed class MailGatewayUserUpdateTypeEnum : SolutionUserUpdateTypeEnum
    {
        #region Private Methods

        /// <summary>
        /// Private, so the three static fields below are the only instances of this class.
        /// </summary>
        private MailGatewayUserUpdateTypeEnum(Int32 value, String description)
            : base(value, description)
        {
        }

        /// <summary>
        /// Declared with `new`, so it hides the base static method rather than overriding it: only
        /// calls made through this class resolve 8, 16 and 32 here.
        /// </summary>
        protected static new SolutionUserUpdateTypeEnum ResolveType(Int32 code)
        {
            switch (code)
            {             
                case 8:
                    return UserToBeMerged;
                case 16:
                    return MergeOthersToThisUser;
                case 32:
                    return MergedUser;
                default:
                    return SolutionUserUpdateTypeEnum.ResolveType(code);
            }
        }
        #endregion Private Methods

        #region Public Data

        public static readonly SolutionUserUpdateTypeEnum UserToBeMerged
            = new MailGatewayUserUpdateTypeEnum(8,
            "UserToBeMerged");

        public static readonly SolutionUserUpdateTypeEnum MergeOthersToThisUser
            = new MailGatewayUserUpdateTypeEnum(16,
            "MergeOthersToThisUser");

        public static readonly SolutionUserUpdateTypeEnum MergedUser
            = new MailGatewayUserUpdateTypeEnum(32,
            "MergedUser");

        #endregion
    }
}
