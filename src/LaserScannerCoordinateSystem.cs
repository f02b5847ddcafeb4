using LaserScanLib.Util;
using System;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace LaserScanLib
{
    /// <summary>
    /// Geometry of the scanner's axes and laser. Standard gives the reference layout that other
    /// coordinate systems are mapped onto.
    /// </summary>
    public struct LaserScannerCoordinateSystem
    {
        /// <summary>
        /// position of laser light source
        /// </summary>
        public Point3D LaserSource;
        
        /// <summary>
        /// the plane where the laser light is only a single line (no beam light spreading).
        /// </summary>
        public Vector3D LaserPlaneNormal;
        
        /// <summary>
        /// the direction (normalized) of the main axis around which the scanner can rotate. this is the outer most rotation axis.
        /// "Main Axis" is also referred to as "Rotation axis"
        /// </summary>
        public Vector3D MainAxis;

        /// <summary>
        /// center of rotation of main axis
        /// </summary>
        public Point3D MainCenter;

        /// <summary>
        /// When true, rotations about the main axis are applied with sign -1.
        /// </summary>
        public bool MainAxisRotateInv;
        public int MainAxisRotateSign { get { return MainAxisRotateInv ? -1 : 1; } }

        /// <summary>
        /// The ZeroAngle offset gives correction to have the center of the swing-angle-range at 0 degree
        /// </summary>
        public int SecondaryAngleOffset;
        /// <summary>
        /// swing angle minimum in degree
        /// </summary>
        public int SecondaryAngleMin;
        /// <summary>
        /// swing angle maximum in degree
        /// </summary>
        public int SecondaryAngleMax;
        public bool SecondaryAxisRotateInv;
        public int SecondaryAxisRotateSign { get { return SecondaryAxisRotateInv ? -1 : 1; } }

        /// <summary>
        /// the direction of the swing axis, which is fixed witth respect to base main-axis-member.
        /// "Swing Axis" is also referred to as "Secondary axis" and "Pivot"
        /// </summary>
        public Vector3D SecondaryAxis;

        /// <summary>
        /// the point where the swing axis rotates
        /// </summary>
        public Point3D SecondaryPivot;

        /// <summary>
        /// the direction of the movement distance of the laser device relative to its main-axis
        /// in the reference (zero-) position.
        /// </summary>
        public double LaserMovementMin;

        public double LaserMovementMax;
        public System.Windows.Media.Media3D.Vector3D LaserMovementDirection;

        public static LaserScannerCoordinateSystem Standard
        {
            get
            {
                // SecondaryAngleOffset and both rotate-inverse flags keep their defaults here (0
                // and false).
                return new LaserScannerCoordinateSystem()
                {
                    LaserSource = new Point3D(0, 100, 100),
                    LaserPlaneNormal = new Vector3D(1, 0, 0),

                    MainAxis = new Vector3D(0, 0, 1.0),
                    // Rotation center for Main Axis is approximately at the center of the baseplate.
                    MainCenter = new Point3D(0, 0, 0),

                    SecondaryAxis = new Vector3D(1.0, 0, 0.0),
                    SecondaryPivot = new Point3D(0, 0, 0),

                    SecondaryAngleMin = -30,// the ZeroAngle offset gives correction to have the center of the swing-angle-range at 0 degree
                    SecondaryAngleMax = 30,

                    LaserMovementMin = -100,
                    LaserMovementMax =  100,
                    LaserMovementDirection = new Vector3D(1, 0, 0),
                };
            }
        }
        /// <summary>
        /// get Transformation to The coordinate system usd in Laserscan. there is just a rotation to match behavior of main axis in my implementation of laserscan.
        /// 
        ///         
        /// </summary>
        /// <returns>not sure about the transformation direction...</returns>
        public Transform3D CalculateTransformationToStandardLaserScannerCoordinateSystem()
        {
            // Returns identity when the main axis already matches Standard. Only the main axis is
            // compared; differing centers are ignored in that case.
            Transform3D t = Transform3D.Identity;
            if (this.MainAxis != LaserScannerCoordinateSystem.Standard.MainAxis)
            {
                Transform3DGroup g = new Transform3DGroup();
                // Shifts this MainCenter onto the standard center before rotating about that
                // standard center.
                g.Children.Add(new TranslateTransform3D(LaserScannerCoordinateSystem.Standard.MainCenter - this.MainCenter));
                var angle = Vector3D.AngleBetween(this.MainAxis, LaserScannerCoordinateSystem.Standard.MainAxis);
                var axis = Vector3D.CrossProduct(MainAxis, LaserScannerCoordinateSystem.Standard.MainAxis);
                
                // A zero cross product means the axes are parallel or opposite. No rotation is
                // added then, so an opposite axis gets only the translation.
                if( axis.LengthSquared > 0)
                {
                    axis.Normalize();
                    g.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(axis, angle), LaserScannerCoordinateSystem.Standard.MainCenter));
                    var checkMainAxis = g.Transform(this.MainAxis);
                    // Checks that the built rotation really maps MainAxis onto Standard's axis,
                    // within a squared tolerance of 0.001.
                    if( (checkMainAxis - LaserScannerCoordinateSystem.Standard.MainAxis).LengthSquared > 0.001)
                    {
                        throw new Exception("Invalid CS trafo");
                    }
                }
                // Collapsed to a single matrix so the caller gets one frozen, thread-shareable
                // transform.
                t = new MatrixTransform3D(g.Value);
            }
            t.Freeze();
            return t;
        }
    }
}
