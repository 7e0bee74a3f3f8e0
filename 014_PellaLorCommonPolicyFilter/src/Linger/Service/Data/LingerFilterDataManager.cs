/*
 * Reports whether the linger data store is usable in the running solution, judged by the product
 * host type registered in the object container, and names its logical database.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Policy.Filter.Linger.Service.Data
{
    internal static class LingerFilterDataManager
    {
        #region Constants

        internal const string DATABASE_LOGICAL_NAME = "Linger";		
        internal static bool IsSupportedBySolution
        {
            get
            {
                ProductHostTypeResolver productHostTypeResolver  = ObjectContainer.ResolveSingleton<ProductHostTypeResolver>();               
                
                // Only Personal and Standalone hosts return true, and every other host type
                // returns false; the resolver is looked up again on every read.
                switch (productHostTypeResolver.ProductHostType)
                {
                    case ProductHostTypeEnum.Personal:
                    case ProductHostTypeEnum.Standalone:
                    {
                        return true;
                    }

                    default:
                    {
                        return false;
                    }
                }               
            }
        }
        #endregion Constants
    }
}
