using System;
using System.Timers;


namespace LaserScanLib
{
    /// <summary>
    /// 	LaserScannerEventHandler
    /// </summary>
    /// <param name="sender">oabject sender</param>
    /// <param name="scanCommand">cached scan command</param>
    /// <param name="line">cached line</param>
    /// <param name="scanProgress">%-progress, 0-100, 273.15 forced updatecall, else linecount</param>
    /// <param name="finishedCommand">null if command is still working. false if command finished with error, true if finished properly</param>
    /// <param name="status">a message decribing the next step or exit code</param>
    public delegate void LaserScannerEventHandler(LaserScanner sender, ScanCommand scanCommand, ScanLine line, double scanProgress, Boolean? finishedCommand, string status, Exception errorException);
}
