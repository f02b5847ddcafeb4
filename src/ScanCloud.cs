using System;
using System.IO;

namespace LaserScanLib
{
    /// <summary>
    /// Represents a number of 3D points. It also includes normals, confidence and sight vector data
    /// if available.
    /// </summary>
    public class ScanCloud
    {
        /// <summary>
        /// Point, normal and confidence arrays start empty rather than null, but the setters can
        /// still set them to null.
        /// </summary>
        private LaserScanLib.Util.float3[] _points3;
        private LaserScanLib.Util.float3[] _normals3;
        private float[] _confidence;
        private LaserScanLib.Util.float3 _sightVector;
        private bool _isFinal;
        private bool _isPartial;

        /// <summary>
        /// returns all 3D points in this cloud
        /// </summary>
        public LaserScanLib.Util.float3[] getPoints3() { return _points3; }

        /// <summary>
        /// returns confidence data for all 3D points
        /// </summary>
        public float[] getConfidenceData() { return _confidence; }

        /// <summary>
        /// returns the sight vector, which describes the line of sight of a 3d camera, 
        /// which is relevant when calculating the point cloud
        /// </summary>
        public LaserScanLib.Util.float3 getSightVector() { return _sightVector; }

        /// <summary>
        /// returns normals for all 3D points
        /// </summary>
        public LaserScanLib.Util.float3[] getNormals() { return _normals3; }

        /// <summary>
        /// returns all 3D points in this cloud
        /// </summary>
        public LaserScanLib.Util.float3[] Points { get { return _points3; } set { _points3 = value; } }

        /// <summary>
        /// returns confidence data for all 3D points
        /// </summary>
        public float[] Confidence { get { return _confidence; } set { _confidence = value; } }

        /// <summary>
        /// returns the sight vector, which describes the line of sight of a 3d camera, 
        /// which is relevant when calculating the point cloud
        /// </summary>
        public LaserScanLib.Util.float3 SightVector { get { return _sightVector; } set { _sightVector = value; } }

        /// <summary>
        /// returns normals for all 3D points
        /// </summary>
        public LaserScanLib.Util.float3[] Normals { get { return _normals3; } set { _normals3 = value; } }

        /// <summary>
        /// returns index of cloud in the set of clouds of a single scan.
        /// </summary>
        public int CloudIndex { get; set; }
        public int NumCloudsOfScan { get; set; }
        public bool IsCloudMatched { get; set; }
        /// <summary>
        /// Setting IsFinal or IsPartial forces the other to the opposite value. Only the
        /// constructor leaves both false.
        /// </summary>
        public bool IsFinal
        {
            get { return this._isFinal; }
            set { _isFinal = value; _isPartial = !value; }
        }

        public bool IsPartial
        {
            get { return this._isPartial; }
            set { _isPartial = value; _isFinal = !value; }
        }

        public ScanCloud()
        {
            this._points3 = new LaserScanLib.Util.float3[0];
            this._normals3 = new LaserScanLib.Util.float3[0];
            this._confidence = new float[0];
            this.CloudIndex = 0;
            this.IsCloudMatched = false;
            this._isFinal = false;
            this._isPartial = false;
        }

        /// <summary>
        /// Writes one "x y z" line per point with invariant-culture numbers. A null point array
        /// produces an empty file.
        /// </summary>
        public void writeASCFile(string filename)
        {
            using (StreamWriter writer = new System.IO.StreamWriter(filename))
            {
                string s;
                // The null check is in the loop condition so a null array writes nothing instead
                // of throwing.
                for (int i = 0; _points3 != null && i < _points3.Length; i++)
                {
                    s = Convert.ToString(_points3[i].x, System.Globalization.CultureInfo.InvariantCulture);
                    writer.Write(s + " ");
                    s = Convert.ToString(_points3[i].y, System.Globalization.CultureInfo.InvariantCulture);
                    writer.Write(s + " ");
                    s = Convert.ToString(_points3[i].z, System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteLine(s);
                }
                writer.Flush();
                writer.Close();
            }
        }
    }
}
