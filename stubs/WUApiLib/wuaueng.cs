// Stands in for wuaueng.dll, the engine of the Windows Update Agent. The WUA helper's WUAManager
// (044) reads only the file version of "<system folder>\wuaueng.dll": the agent is there from
// 5.4.3790.1000 on, Microsoft Update from 7.0.6000.0 on. Mono names no system folder on Linux (an
// empty path), so the file is looked for in the current folder of the helper, which it takes from
// the program that starts it: start the service (or the test) in bin/, where this file is built.
// It holds no code; the agent's API is the stand-in WUApiLib.dll beside the helper (bin/WUA).
[assembly: System.Reflection.AssemblyFileVersion("7.6.7600.320")]
[assembly: System.Reflection.AssemblyVersion("7.6.7600.320")]
