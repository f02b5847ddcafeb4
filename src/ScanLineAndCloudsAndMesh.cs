/*
 * Defines the value types for scan data and simple geometry. A ScanLine holds the axis angles for
 * one line and the ScanPoints measured at that pose; ScanPoint stores coordinates plus optional
 * confidence. TriangleIndices describes a triangle by three vertex indices and exposes its edges
 * as ordered Edge pairs, so neighbouring triangles can be checked for a shared edge and its
 * direction. ScanBox is an axis-aligned box that numbers its eight corners, lists twelve triangles
 * over them, and can be built from the extent of a ScanResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace LaserScanLib
{
    /// <summary>
    /// Describes a single scan line.
    /// </summary>
    public class ScanLine
    {
        /// <summary>
        /// rotation of main axis for this line in rad
        /// </summary>
        public float Angle { get; set; }
        /// <summary>
        /// rotation of main axis for this line in degree
        /// </summary>
        public int AngleDeg
        {
            // Rounds to whole degrees, so a round trip loses precision: 0.5 rad gives 28.65, read
            // back as 29; Math.Round rounds halves to even, so 22.5 gives 22.
            get { return (int)Math.Round((double)this.Angle * 180 / Math.PI); }
            set
            {
                this.Angle = (float)((double)value / 180 * Math.PI);
            }
        }
        /// <summary>
        /// rotation of the swing axis for this line in rad
        /// </summary>
        public float SwingPosition { get; set; }
        /// <summary>
        /// rotation of the swing axis for this line in degree
        /// </summary>
        public int SwingPositionDeg
        {
            get { return (int)Math.Round((double)this.SwingPosition * 180 / Math.PI); }
            set
            {
                // Stored as a float, so 90 becomes about 1.5707964 rad.
                this.SwingPosition = (float)((double)value / 180 * Math.PI);
            }
        }

        public int Index { get; set; }

        public double Timestamp { get; set; }

        public int ScanIdentifier { get; set; }

        public int ScanIdentifierLineIndex { get; set; }

        public float LinearAxis { get; set; }

        public Point3D CameraPositionLeft;
        public Point3D CameraPositionRight;

        /// <summary>
        /// structure of linear scanner is not suported by LaserSCansLib yet. this lienar axis position
        /// specifies the laser position during recording this scan line.
        /// </summary>
        public Point3D LaserPositionLinearAxis { get; set; }

        public List<ScanPoint> Points = new List<ScanPoint>();

        public void addPoint(float v1, float v2, float v3, ScanPointAttribute att)
        {
            this.Points.Add(new ScanPoint(v1, v2, v3, att));
        }

        /// <summary>
        /// Stores the point exactly like addPointRight; which side it came from is not recorded.
        /// </summary>
        public void addPointLeft(float v1, float v2, float v3, float confidence, float? optional, ScanPointAttribute attr)
        {
            ScanPoint p = new ScanPoint(v1, v2, v3, attr, confidence, optional);
            this.Points.Add(p);
        }

        public void addPointRight(float v1, float v2, float v3, float confidence, float? optional, ScanPointAttribute attr)
        {
            ScanPoint p = new ScanPoint(v1, v2, v3, attr, confidence, optional);
            this.Points.Add(p);
        }
    }

    /// <summary>
    /// Represents a single scan point.
    /// </summary>
    public struct ScanPoint
    {
        public ScanPoint(float x, float y, float z, ScanPointAttribute att, float? confidence = null, float? unknown = null)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.att = att;
            // A missing confidence or extra value becomes NaN, which must be tested with
            // float.IsNaN since NaN never compares equal.
            this.confidence = confidence ?? float.NaN;
            this.unknown = unknown ?? float.NaN;
        }

        public float x, y, z;
        public ScanPointAttribute att;
        public float confidence;
        public float unknown;

        public float GetDistance(ScanPoint p2)
        {
            // Differences are taken in double before the square root and only then cast back, so
            // (0,0,0) to (3,4,0) gives exactly 5.
            double dx = this.x - p2.x;
            double dy = this.y - p2.y;
            double dz = this.z - p2.z;
            return (float)Math.Sqrt(dx*dx + dy*dy + dz*dz);
        }
    }
    /// <summary>
    /// Edge i is the one opposite vertex Ii: edge 0 is (I1,I2), edge 1 is (I2,I0), edge 2 is
    /// (I0,I1), all following the winding order. Methods change the struct in place, so they have
    /// no effect when called on a copy.
    /// </summary>
    public struct TriangleIndices
    {
        public int I0, I1, I2;
        public TriangleIndices( int i, int j, int k)
        {
            this.I0 = i;
            this.I1 = j;
            this.I2 = k;
        }
        public void InvertOrientation()
        {
            // Reversing edge 2 swaps I0 and I1, so (0,1,2) becomes (1,0,2) and the winding flips.
            this.InvertOrientation(2);
        }
        public void InvertOrientation(int idOfEdge)
        {
            this.SetEdge(idOfEdge, this.GetEdge(idOfEdge).Inverse);
        }
        public void SetEdge(int id, Edge e)
        {
            // An id outside 0 to 2 leaves the triangle unchanged, whereas GetEdge throws for it.
            if (id == 0)
            {
                this.I1 = e.A;
                this.I2 = e.B;
            }
            else if (id == 1)
            {
                this.I2 = e.A;
                this.I0 = e.B;
            }
            else if (id == 2)
            {
                this.I0 = e.A;
                this.I1 = e.B;
            }
        }
        public Edge GetEdge(int id)
        {
            if (id == 0)
            {
                return new Edge(this.I1, this.I2);
            }
            if (id == 1)
            {
                return new Edge(this.I2, this.I0);
            }
            if (id == 2)
            {
                return new Edge(this.I0, this.I1);
            }
            throw new Exception();
        }

        /// <param name="orientation">returns positive if the shared edge has the same orientation, negative value otherwise</param>
        public bool SharedEdgeIndex(TriangleIndices t, ref int iEdge0, ref int iEdge1, ref int orientation)
        {
            // Edges are compared in a fixed scan order and the first match wins; on no match the
            // ref arguments are left untouched. Two triangles wound the same way traverse a shared
            // edge in opposite directions, so they give -1.
            for (int i = 0; i < 3; i++)
            {
                Edge e = this.GetEdge(i);
                for (int j = 0; j < 3; j++)
                {
                    Edge e2 = t.GetEdge(j);
                    if (e == e2)
                    {
                        iEdge0 = i;
                        iEdge1 = j;
                        orientation = 1;
                        return true;
                    }
                    if (e == e2.Inverse)
                    {
                        iEdge0 = i;
                        iEdge1 = j;
                        orientation = -1;
                        return true;
                    }
                }
            }
            return false;
        }
        public struct Edge
        {
            public int A, B;
            public Edge(int A, int B)
            {
                this.A = A;
                this.B = B;
            }
            public static bool operator !=(Edge u, Edge v)
            {
                return !(u == v);
            }
            public static bool operator ==(Edge u, Edge v)
            {
                // Equality is directional: (1,2) and (2,1) are different edges, and Inverse is
                // needed to match either direction.
                return u.A == v.A && u.B == v.B;
            }
            public override bool Equals(Object obj)
            {
                // If parameter is null return false.
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }

                // Return true if the fields match:
                return (this == (Edge)obj);
            }

            public override int GetHashCode()
            {
                // Reversed edges hash alike, which keeps hashing consistent with equality since
                // equal edges always share A and B.
                return A ^ B;
            }
            public Edge Inverse {
                get { return new Edge(this.B, this.A); }
            }
        }
    }
    public struct Triangle
    {
        public Point3D P0, P1, P2;
        public Triangle(Point3D p0, Point3D p1, Point3D p2)
        {
            this.P0 = p0;
            this.P1 = p1;
            this.P2 = p2;
        }
    }

    public struct ScanBox
    {
        private Point3D _Min, _Max;
        public Point3D[] Corners
        {
            get
            {
                // A new array is built on every read, so callers may change it freely.
                Point3D[] corners = new Point3D[8];
                for (int i = 0; i < 8; i++)
                {
                    corners[i] = this.GetCorner(i);
                }
                return corners;
            }
        }

        /// <summary>
        /// Returns corner indices as numbered by GetCorner; consecutive pairs cover one face each:
        /// 0 and 1 the X-min face, 2 and 3 X-max, 4 and 5 Z-min, 6 and 7 Z-max, 8 and 9 Y-min, 10
        /// and 11 Y-max. Id 0 and any id outside 0 to 11 give the first triangle.
        /// </summary>
        public static void GetTriangleIndicesStandard(int triID, out int i0,out int i1,out int i2) {
            switch (triID)
            {
                case 01: i0 =3; i1 =0; i2 =2; break;
                case 02: i0 =7; i1 =4; i2 =5; break;
                case 03: i0 =4; i1 =7; i2 =6; break;
                case 04: i0 =4; i1 =2; i2 =0; break;
                case 05: i0 =2; i1 =4; i2 =6; break;
                case 06: i0 =3; i1 =5; i2 =1; break;
                case 07: i0 =5; i1 =3; i2 =7; break;
                case 08: i0 =1; i1 =4; i2 =0; break;
                case 09: i0 =4; i1 =1; i2 =5; break;
                case 10: i0 =6; i1 =3; i2 =2; break;
                case 11: i0 =3; i1 =6; i2 =7; break;
                case 00:
                default: i0 =0; i1 =3; i2 =1; break;
            }
        }

        public static TriangleIndices[] TriangleIndicesStandard
        {
            get
            {
                // Built anew on each read, like Corners.
                TriangleIndices[] triangleIndices = new TriangleIndices[12];
                for (int i = 0; i < 12; i++)
                {
                    int i0, i1, i2;
                    GetTriangleIndicesStandard(i, out i0, out i1, out i2);
                    triangleIndices[i] = new TriangleIndices(i0, i1, i2);
                }
                return triangleIndices;
            }
        }

        public Point3D GetCorner(int id)
        {
            // The id acts as three bits: 4 picks Max.X, 2 picks Max.Y and 1 picks Max.Z, so 5 is
            // (Max.X, Min.Y, Max.Z); an id outside 0 to 7 gives the origin.
            switch (id)
            {
                case 0: return new Point3D(this._Min.X, this._Min.Y, this._Min.Z); 
                case 1: return new Point3D(this._Min.X, this._Min.Y, this._Max.Z); 
                case 2: return new Point3D(this._Min.X, this._Max.Y, this._Min.Z); 
                case 3: return new Point3D(this._Min.X, this._Max.Y, this._Max.Z); 

                case 4: return new Point3D(this._Max.X, this._Min.Y, this._Min.Z); 
                case 5: return new Point3D(this._Max.X, this._Min.Y, this._Max.Z); 
                case 6: return new Point3D(this._Max.X, this._Max.Y, this._Min.Z); 
                case 7: return new Point3D(this._Max.X, this._Max.Y, this._Max.Z); 
            }
            return default(Point3D);
        }
        public Point3D Min { get { return this._Min; } }
        public Point3D Max { get { return this._Max; } }
        public static ScanBox Default
        {
            get
            {
                return new ScanBox() { _Min = new Point3D(-100, -100, -100), _Max = new Point3D(100, 100, 100), };
            }
        }

        /// <summary>
        /// Swaps each axis independently, so afterwards Min is at most Max in every component.
        /// </summary>
        public void FixLowerEqual()
        {
            if (this._Min.X > this._Max.X)
            {
                double tmp = this._Min.X;
                this._Min.X = this._Max.X;
                this._Max.X = tmp;
            }
            if (this._Min.Y > this._Max.Y)
            {
                double tmp = this._Min.Y;
                this._Min.Y = this._Max.Y;
                this._Max.Y = tmp;
            }
            if (this._Min.Z > this._Max.Z)
            {
                double tmp = this._Min.Z;
                this._Min.Z = this._Max.Z;
                this._Max.Z = tmp;
            }
        }


        /// <summary>
        /// The arguments come per axis as lower then upper, then regroup into the points (x0,y0,z0)
        /// and (x1,y1,z1).
        /// </summary>
        public ScanBox(double x0, double x1, double y0, double y1, double z0, double z1, bool fixLowerEqual)
            : this(new Point3D(x0, y0, z0), new Point3D(x1, y1, z1), fixLowerEqual)
        {
        }
        public ScanBox(Point3D Min, Point3D Max, bool fixLowerEqual)
        {
            this._Min = Min;
            this._Max = Max;
            if (fixLowerEqual)
            {
                this.FixLowerEqual();
            }
        }

        /// <summary>
        /// Bounds come from the line points whenever there is at least one line, and the cloud is
        /// then ignored; otherwise they come from the cloud points.
        /// </summary>
        public ScanBox(ScanResult result, bool fixLowerEqual)
        {
            Point3D l = default(Point3D);
            Point3D u = default(Point3D);
            l.X = Double.MaxValue;
            l.Y = Double.MaxValue;
            l.Z = Double.MaxValue;
            u.X = Double.MinValue;
            u.Y = Double.MinValue;
            u.Z = Double.MinValue;
            // A null result keeps the inverted start values, an empty but non-null one swaps them
            // into a box from Double.MinValue to Double.MaxValue; lines that hold no points also
            // stay inverted. Passing fixLowerEqual turns any inverted case into the unbounded box
            // as well.
            if (result != null)
            {
                if (result.Lines != null && result.LineCount > 0)
                {
                    foreach (LaserScanLib.ScanLine line in result.Lines)
                    {
                        foreach (LaserScanLib.ScanPoint p in line.Points)
                        {
                            if (p.x < l.X) { l.X = p.x; }
                            if (p.y < l.Y) { l.Y = p.y; }
                            if (p.z < l.Z) { l.Z = p.z; }
                            if (p.x > u.X) { u.X = p.x; }
                            if (p.y > u.Y) { u.Y = p.y; }
                            if (p.z > u.Z) { u.Z = p.z; }
                        }
                    }
                }
                else if (result.ScanCloud != null && result.ScanCloud.Points != null && result.ScanCloud.Points.Length > 0)
                {
                    foreach (LaserScanLib.Util.float3 p in result.ScanCloud.Points)
                    {
                        if (p.x < l.X) { l.X = p.x; }
                        if (p.y < l.Y) { l.Y = p.y; }
                        if (p.z < l.Z) { l.Z = p.z; }
                        if (p.x > u.X) { u.X = p.x; }
                        if (p.y > u.Y) { u.Y = p.y; }
                        if (p.z > u.Z) { u.Z = p.z; }
                    }
                }
                else
                {
                    var tmp = l;
                    l=u;
                    u=tmp;
                }
            }
            this._Min = l;
            this._Max = u;
            if (fixLowerEqual)
            {
                this.FixLowerEqual();
            }
        }

        public ScanBox GetTransformed( Transform3D trafo)
        {
            if( trafo == null)
            {
                // A null transform returns an unchanged copy of this box.
                return this;
            }
            // there might be more complicated trafos which does not result in a box again, hence this trafo implementation is not complete
            return new ScanBox( trafo.Transform(this.Min), trafo.Transform(this.Max), true);
        }
    }
}
