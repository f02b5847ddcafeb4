/*
 * Reads whitespace-separated point files into float3 values, taking the first three fields of each
 * line as x, y and z in invariant format with '.' as the decimal separator. Lines that cannot be
 * parsed are skipped silently, while failures to open or read the file surface as
 * LaserScanLibException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

namespace LaserScanLib.Util
{
    public static class ASCReader
    {
        public static List<float3> ReadASCFile(string filename)
        {
            List<float3> result = new List<float3>();
            try
            {
                Regex r = new Regex(@"\s+", RegexOptions.Compiled);
                using (StreamReader sr = new StreamReader(filename))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        float3 f;
                        // A run of spaces or tabs counts as one separator. A line with leading
                        // whitespace yields an empty first field, so it fails to parse and is
                        // dropped. Fields beyond the third are ignored.
                        string[] splits = r.Split(line);
                        try
                        {
                            f.x = float.Parse(splits[0], CultureInfo.InvariantCulture);
                            f.y = float.Parse(splits[1], CultureInfo.InvariantCulture);
                            f.z = float.Parse(splits[2], CultureInfo.InvariantCulture);
                            result.Add(f);
                        }
                        catch (Exception)
                        {
                            // asc file parsing error ...  
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw new LaserScanLibException("Cannot read from ASC file", ex);
            }
            return result;
        }
    }
}
