using System;
using LaserScanLib;

namespace ReplayPreview
{
    /// <summary>
    /// Replays the recorded preview scan next to this program through the dummy scanner and writes
    /// it as a PLY file. Runs only where WPF runs (Windows).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            LaserScanner scanner = LaserScanner.CreateScannerInterface("LaserScanLib.LaserDummyScanner", null, 0);
            scanner.Subscriber = (sender, cmd, line, progress, finished, status, error) =>
            {
                if (line != null) Console.WriteLine("line with {0} points, progress {1:0.00}", line.Points.Count, progress);
                if (error != null) Console.WriteLine("error: " + error);
            };
            scanner.Connect();
            scanner.SendCommand(new PreviewScanCommand(scanner));
            scanner.Result.WritePlyFile("preview.ply");
            Console.WriteLine("written: preview.ply");
        }
    }
}
