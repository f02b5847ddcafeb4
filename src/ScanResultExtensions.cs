/*
 * Writes a ScanResult to disk, either as an ASCII PLY point cloud with a color per point or as an
 * XML dump. Both writers switch the thread to the invariant culture for the duration and restore
 * the caller's culture in a finally block, so numbers are written with '.' whatever the locale.
 * The PLY writer emits a header whose vertex count comes from Lines, then one row per point in the
 * same line order.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace LaserScanLib
{
    public static class ScanResultExtensions
    {
        /// <summary>
        /// Each color string begins with a space so it can be appended straight after the z
        /// coordinate of a vertex row.
        /// </summary>
        private static string black = " 10 10 10";
        private static string white = " 250 250 250";
        private static string red = " 255 0 0";
        private static string ltRed = " 150 0 0";
        private static string blue = " 0 0 255";
        private static string ltBlue = " 0 0 150";
        private static string yellow = " 255 255 0";
        private static string ltYellow = " 255 255 153";

        public enum WritePlyFileColorizing
        {
            LEFT_RIGHT_CAM,
            CONFIDENCE
        }

        /// <summary>
        /// Defaults to confidence coloring.
        /// </summary>
        public static void WritePlyFile(this ScanResult @this, string filename)
        {
            WritePlyFile(@this, filename, WritePlyFileColorizing.CONFIDENCE);
        }

        public static void WritePlyFile(this ScanResult @this, string filename, WritePlyFileColorizing colorOption)
        {
            // check for . as decimal separator; the caller's culture is restored at the end
            CultureInfo callerCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(filename);

                sw.WriteLine("ply");
                sw.WriteLine("format ascii 1.0");
                // The header counts the points of Lines, which the body writes.
                sw.WriteLine("element vertex {0}", @this.Lines.Sum(l => l.Points.Count));
                sw.WriteLine("property float x");
                sw.WriteLine("property float y");
                sw.WriteLine("property float z");
                sw.WriteLine("property uchar diffuse_red");
                sw.WriteLine("property uchar diffuse_green");
                sw.WriteLine("property uchar diffuse_blue");
                sw.WriteLine("end_header");

                foreach (ScanLine scanLine in @this.Lines)
                {

                    foreach (ScanPoint point in scanLine.Points)
                    {
                        string s = white;

                        // Points whose attribute matches no case keep white; with CONFIDENCE this
                        // switch is skipped and the color is computed below instead.
                        if (colorOption == WritePlyFileColorizing.LEFT_RIGHT_CAM)
                            switch (point.att)
                            {
                                case ScanPointAttribute.CAM_1:
                                    s = red;
                                    break;

                                case ScanPointAttribute.CAM_1_END:
                                    s = ltRed;
                                    break;

                                case ScanPointAttribute.CAM_2:
                                    s = blue;
                                    break;

                                case ScanPointAttribute.CAM_2_END:
                                    s = ltBlue;
                                    break;

                                case ScanPointAttribute.CAM_BOTH:
                                    s = black;
                                    break;

                                case ScanPointAttribute.CAM_X:
                                    s = yellow;
                                    break;

                                case ScanPointAttribute.CAM_Y:
                                    s = ltYellow;
                                    break;
                            }

                        // Maps confidence onto a red-to-green ramp with blue fixed at 0: red is
                        // 255 - b and green is b, where b is the truncated confidence. For
                        // example, 200.7 gives b = 200 and the color " 55 200 0". Values below 0
                        // or above 255.1 hit a debugger break first.
                        if (colorOption == WritePlyFileColorizing.CONFIDENCE)
                        {
                            var colorCode = new byte[3];
                            colorCode[2] = 0;
                            double d = point.confidence;
                            if(d < 0 || d > 255.1)
                                System.Diagnostics.Debugger.Break();
                            byte b = (byte)d;
                            colorCode[0] = (byte)(255 - b);
                            colorCode[1] = (byte)b;
                            s = string.Format(" {0} {1} {2}", colorCode[0], colorCode[1], colorCode[2]);
                        }

                        // Each row is x y z followed by the three color bytes, matching the six
                        // properties declared in the header.
                        sw.WriteLine(string.Format("{0} {1} {2} {3}", point.x, point.y, point.z, s));
                    }
                }
            }
            finally
            {
                // Runs even when writing throws, so the file handle is released and the caller's
                // culture comes back.
                if (sw != null) sw.Close();
                Thread.CurrentThread.CurrentCulture = callerCulture;
            }
        }

        /// <summary>
        /// Dumps the whole result, including Lines, through XmlSerializer, with the same culture
        /// swap and restore as the PLY writer.
        /// </summary>
        public static void WriteDebug(this ScanResult @this, string filename)
        {
            // check for . as decimal separator; the caller's culture is restored at the end
            CultureInfo callerCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(filename);
                XmlSerializer xs = new XmlSerializer(typeof(ScanResult));
                xs.Serialize(sw, @this);
            }
            finally
            {
                if (sw != null) sw.Close();
                Thread.CurrentThread.CurrentCulture = callerCulture;
            }
        }
    }
}
