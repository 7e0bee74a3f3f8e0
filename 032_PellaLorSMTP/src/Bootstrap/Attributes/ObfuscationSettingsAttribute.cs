/*
 * Declares an attribute with three Boolean flags that may appear many times on assemblies, types,
 * members and parameters, and is not inherited. Its static constructor runs once, before first
 * use: it Base64-encodes the public key token of the containing assembly and passes it with a
 * fixed string to a method of another class. If the result differs from a fixed value, it calls a
 * second method of that class in an endless loop, so the type never finishes initializing.
 */
using System;
using System.Runtime.InteropServices;

namespace Bootstrap.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
    [ComVisible(true)]
    [ObfuscationSettings(ApplyToMembers = true, Exclude = true, StripAfterObfuscation = true)]
    internal sealed class ObfuscationSettingsAttribute : Attribute
    {
        //---FIELDS---
        private bool applyToMembers;
        private bool exclude;
        private bool strip;

        //---PROPERTIES---
        public bool ApplyToMembers
        {
            get { return applyToMembers; }
            set { applyToMembers = value; }
        }

        public bool Exclude
        {
            get { return exclude; }
            set { exclude = value; }
        }

        public bool StripAfterObfuscation
        {
            get { return strip; }
            set { strip = value; }
        }

        //---CONSTRUCTORS---
        public ObfuscationSettingsAttribute()
        {
            // Every instance starts with all three flags true, and named arguments in an attribute
            // usage are applied after this constructor, so they can set a flag back to false.
            RuntimeInit.Touch();
            applyToMembers = true;
            exclude = true;
            strip = true;
        }

        static ObfuscationSettingsAttribute()
        {
            string token = Convert.ToBase64String(typeof(ObfuscationSettingsAttribute).Assembly.GetName().GetPublicKeyToken());
            if (eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.eHiMp4DL8(token, "eq4q6iVNjR") != "JmXQgN2x9sBSA3aijne92evduCNmk2JCZVVbRKYCW/8=")
            {
                while (true)
                {
                    eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.ce4DmfsmSrOT856tDgfrkMb();
                }
            }
        }
    }
}
