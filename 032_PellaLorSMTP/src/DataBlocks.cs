/*
 * Holds a static string-to-integer dictionary, which starts null, and four private field-less
 * structs with explicit layout and fixed sizes of 32, 16, 18 and 15 bytes. Each struct's static
 * constructor repeats the public key token comparison: it passes the assembly's Base64-encoded
 * token and a struct-specific string to a method of another class. On a mismatch it calls another
 * method of that class in an endless loop.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

internal class DataBlocks
{
    //---FIELDS---
    internal static System.Collections.Generic.Dictionary<String, int> lookup = null;

    /// <summary>
    /// Pack=1 with an explicit Size fixes the struct at exactly 32 bytes with no padding, so it
    /// stands for a raw block of that length.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack=1, Size=32)]
    private struct Block32
    {
        /// <summary>
        /// Runs at most once, before the struct's first use as the runtime defines it. On a
        /// mismatch the thread stays in the loop inside type initialization.
        /// </summary>
        static Block32()
        {
            string token = Convert.ToBase64String(typeof(Block32).Assembly.GetName().GetPublicKeyToken());
            if (eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.eHiMp4DL8(token, "ej1qTC8CLi") != "aqk1Cz5X6fAVpe1orCSDZCpA0M2/eA3jq2UMQxujAEI=")
            {
                while (true)
                {
                    eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.ce4DmfsmSrOT856tDgfrkMb();
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Pack=1, Size = 16)]
    private struct Block16
    {
        static Block16()
        {
            string token = Convert.ToBase64String(typeof(Block16).Assembly.GetName().GetPublicKeyToken());
            if (eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.eHiMp4DL8(token, "etrqHTGCBK") != "AHmD2xYQ/2ScxyezyUnrfXbspIfpI47fsIKtSWF42H0=")
            {
                while (true)
                {
                    eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.ce4DmfsmSrOT856tDgfrkMb();
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Pack=1, Size = 18)]
    private struct Block18
    {
        static Block18()
        {
            string token = Convert.ToBase64String(typeof(Block18).Assembly.GetName().GetPublicKeyToken());
            if (eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.eHiMp4DL8(token, "eWQqIsSPZf") != "jE424ra/SbrJDGul2wPteMb0w2uvBr7WWcfksRZpmAM=")
            {
                while (true)
                {
                    eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.ce4DmfsmSrOT856tDgfrkMb();
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Pack=1, Size = 15)]
    private struct Block15
    {
        static Block15()
        {
            string token = Convert.ToBase64String(typeof(Block15).Assembly.GetName().GetPublicKeyToken());
            if (eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.eHiMp4DL8(token, "ekvqDEQXY6") != "Kvkkh/uXi8MxraSa7FjA6Owrb2RoycW5qwtIUHqqel8=")
            {
                while (true)
                {
                    eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.ce4DmfsmSrOT856tDgfrkMb();
                }
            }
        }
    }
}
