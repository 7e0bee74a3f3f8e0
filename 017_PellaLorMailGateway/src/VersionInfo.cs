using System;

[assembly : System.Reflection.AssemblyFileVersion("2.0.7167.39646")]
[assembly : System.CLSCompliant(true)]
[assembly : System.Runtime.InteropServices.ComVisible(false)]
