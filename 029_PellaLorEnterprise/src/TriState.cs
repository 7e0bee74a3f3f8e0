/*
 * Three-valued flag stored in a signed byte, with Unknown as -1.
 */
using System;
using System.Windows.Forms;

namespace PellaLor.Enterprise
{
    [Serializable]
    public enum TriState : sbyte { Unknown = -1, False = 0, True = 1 }
}
