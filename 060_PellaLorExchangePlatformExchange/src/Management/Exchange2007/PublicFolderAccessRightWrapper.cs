/*
 * Checks whether a property value returned by a management call holds the Owner access right,
 * working only through reflection on the element type found at run time. IsOwner parses "Owner"
 * with that type's static Parse(string) method, then compares each element with the result through
 * CompareTo.
 */
using System;
using System.Collections;
using System.Reflection;

using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{

    internal sealed class PublicFolderAccessRightWrapper : PellaLor.Common.Reflection.WrappedObject
    {
        static PublicFolderAccessRightWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        /// <summary>
        /// Initializes a new instance of the PublicFolderAccessRightWrapper class
        /// </summary>
        private PublicFolderAccessRightWrapper()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PublicFolderAccessRightWrapper class
        /// </summary>
        /// <param name="wrappedObject">Object to be wrapped</param>
        private PublicFolderAccessRightWrapper(Object wrappedObject)
            : base(wrappedObject)
        {
        }

        #region Functions

        internal static bool IsOwner(PSPropertyInfoWrapper propInfo)
        {
            // A null value, a non-enumerable value or an empty collection all yield false.
            if (propInfo.Value != null && propInfo.Value is IEnumerable)
            {
                PublicFolderAccessRightWrapper accessRight = null;
                MethodInfo metI = null;
                foreach (object item in propInfo.Value as IEnumerable)
                {
                    // The lookup is done once, on the first element. Its runtime type is used for
                    // all later elements, which are compared against the same parsed value.
                    if (accessRight == null)
                    {
                        Type wrappedType = item.GetType();
                        ParameterModifier parMod = new ParameterModifier(1);
                        // False marks the single string parameter of Parse as not passed by
                        // reference.
                        parMod[0] = false;
                        metI = wrappedType.GetMethod("Parse", (BindingFlags.Static | BindingFlags.Public), null, new Type[] { typeof(String) }, new ParameterModifier[] { parMod });
                        accessRight = new PublicFolderAccessRightWrapper(metI.Invoke(null, new object[] { "Owner" }));
                        // metI is reused: after Parse it now holds CompareTo, which the loop
                        // invokes for each item.
                        metI = accessRight.GetMethodInfo("CompareTo", new[] { typeof(System.Object) });
                    }
                    // CompareTo returning 0 means the item equals Owner, and the first match
                    // returns true.
                    if (Convert.ToInt32(accessRight.Invoke(metI, new[] { item })) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

    }
}
