using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Media3D;

namespace LaserScanLib
{
    /// <summary>
    /// Base of every command sent to a LaserScanner. The scanner is fixed at construction and
    /// cannot be replaced afterwards; Progress and CurrentResult start out unset and are filled
    /// while the command runs.
    /// </summary>
    public abstract class ScanCommand
    {

        public ScanCommand(LaserScanner scanner) {
            this._Scanner = scanner;
        }

        // Scanner
        private LaserScanner _Scanner;
        public LaserScanner Scanner
        {
            get { return _Scanner; }
        }

        // External External User defined Information 
        public object ExternalUserObject;

        // progress related
        //      Progress: will be calculated after receiving the first scanline result by the estimations given by DetailScanCommand and AddExpectedSingleScan()
        public ScanCommandProgress Progress;
        //      CurrentResult: is an aggregation representing all the results quired so far for a command, only used at command performing time.
        public ScanResult CurrentResult = null;
    }

    #region ------------AbortScanCommand----------
    /// <summary>
    /// Cancels the out running scan process. This cancel trial preserves the linkage to the scanner from which the scan is reading at the current time.
    /// </summary>
    public class AbortScanCommand : ScanCommand
    {
        public AbortScanCommand(LaserScanner scanner)
            : base(scanner)
        {
        }
    }
    #endregion

    /// <summary>
    /// Induces a scanner calibration based on a pre and postscan.
    /// 
    /// Note:
    /// (Technical method described: ) 
    ///     Scans a target of known distance vs. the pre- und postcalibration. The result of the calibration is, that the non-moving
    ///     laser-emitter + mirror system of the scanner is transfered from the 'Actual' coordinates used for to be logical center of
    ///     the system to 'Cartesian' coordinates that keep true to pythagoras assumptions about cartesian systems.
    ///     In addition to that, the movement of the laser emitter relative to the laser-mirror system is initialized.
    /// </summary>
    public class CalibrateScannerCommand : ScanCommand
    {
        public CalibrateScannerCommand(LaserScanner scanner)
            : base(scanner)
        {

        }
    };


 
    #region -----DetailScanCommand-------
    /**
     * Holds the definition for a scan.
     * For each presetted scan a detail may be created that defines the scanar
     */
    public class SingleScanPreset
    {
        // Rotation Angle 
        public int Angle;           // = Y
        // Swing Angle 
        public int Swing;           // = X

        // Description for course
        //      Due to the settings the user prefers the lasermovement is calculated to fit the range in a way that approvals an overlap free 
        //      coverage of the scanregion at that momental view.
        //      Some scanvectors (rectilinearises the scanner may calculate) can be deflected from a global. Therfore the values given in this
        //      present must already be optimized.

        public double LaserMovementMin;
        public double LaserMovementMax;

        // The stepwith to be used for this scan
        public double LaserMovementStepWidth;


       

        // The calculated number of scanlines to be expected
        public int EstimateExpectedLines
        {
            // Number of scanlines is the sweep length divided by the step width, rounded up.
            // Example: Min 10, Max 25, step 2 gives ceil(15 / 2) = 8 lines. The absolute value
            // makes reversed presets, where Min is greater than Max, count the same. A step width
            // of 0 makes the division infinite or NaN before the cast, so the int result is not
            // meaningful.
            get
            {
                return (int)Math.Ceiling(Math.Abs(this.LaserMovementMax - this.LaserMovementMin) / this.LaserMovementStepWidth);
            }
        }
	
    }

    /// <summary>
    /// Represents a scan that will scan a region defined by its roi (region of interest) with a scanar definition identified by a name (ScanTypeNameAndFallback)
    /// </summary>
    public class DetailScanCommand : ScanCommand
    {
        /// <summary>
        /// This constructor assumes to scan any region of interest with a default scanar resolution (which is implementation specific)
        /// It is recommended to use the Constructor with ScanTypeNameAndFallback parameter instead.
        /// </summary>
        /// <param name="scanner"></param>
        /// <param name="roi"></param>
        public DetailScanCommand(LaserScanner scanner, ScanRegionOfInterest roi, List<String> ScanTypeNameAndItsFallbackNames)
            : this(scanner, roi, ScanTypeNameAndItsFallbackNames, Double.NaN, Double.NaN)
        {
        }

        /// <summary>
        /// This constructor assumes to scan any region of interest with a given distance between each horizontal line during the scanar process. Vertical
        /// resolution is implementation specific.
        /// It is recommended to use the Constructor with ScanTypeNameAndFallback parameter instead.
        /// </summary>
        /// <param name="scanner"></param>
        /// <param name="roi"></param>
        /// <param name="LaserMovementStepWidth"></param>
        public DetailScanCommand(LaserScanner scanner, ScanRegionOfInterest roi, List<String> ScanTypeNameAndItsFallbackNames, Double LaserMovementStepWidth, Double PointDistance) : base(scanner) {

            //
            // (1) handle the scanregion siliently
            //
            this._ScanRegionOfInterest = roi != null? roi : new ScanRegionOfInterest(scanner.ScanBoxMaximum); // if no ROI was given assume ROI to be the scanbox

            //
            // (1a) handle given scan hints (if they have been supplied)
            //
            if (PointDistance != null && !Double.IsNaN(PointDistance) && PointDistance > 0.0)
            {
                this._PointDistance = PointDistance;
            }

            // Same rule as for PointDistance: only a positive, non-NaN value replaces the default
            // step width of 2.0.
            if (LaserMovementStepWidth != null && !Double.IsNaN(LaserMovementStepWidth) && LaserMovementStepWidth > 0.0)
            {
                this._LaserMovementStepWidth = LaserMovementStepWidth;
            }


            //
            // (2) make the scan except in the case of DetailScanCommandFromView where the scanner has already made a decision about where to scan including the movements
            //
            if (ScanTypeNameAndItsFallbackNames != null && ScanTypeNameAndItsFallbackNames.Count > 0 && scanner.Configuration != null) {

                // a) get a strategy with the given properties
                this.ScanStrategy = scanner.Configuration.GetStrategy(ScanTypeNameAndItsFallbackNames);

                // b) take the properties to create the presets //
                if (this.ScanStrategy != null)
                {
                    // Strategy values override the constructor arguments, but only when they are
                    // positive; zero or negative keeps whatever was set before.
                    if (this.ScanStrategy.PointDistance > 0)
                    {
                        this._PointDistance = this.ScanStrategy.PointDistance;
                    }
                    if (this.ScanStrategy.LineDistance > 0)
                    {
                        this._LaserMovementStepWidth = this.ScanStrategy.LineDistance;
                    }

                    // c) use the positions inside this strategy, to fill the presets queue acording the paramers
                    if (!(this is DetailScanCommandFromView))
                    {
                        List<int[]> listOfAngSwings = new List<int[]>();
                        foreach (ScanPosition pos in this.ScanStrategy.ScanPositions)
                        {
                            // Strategy angles are truncated toward zero by the int cast, so 44.9
                            // becomes 44.
                            listOfAngSwings.Add(new int[2] { (int)pos.rotationAngle, (int)pos.swingAngle});
                        }
                        this.SingleScanPresets = this.CreateScanStrategyPresets(listOfAngSwings);
                    }
                }
            }
        }

        public ScanStrategy ScanStrategy { get; set; }

        /// <summary>
        /// Creates a pre-Parameter by the actual given values and additional fallbacks
        /// </summary>
        /// <param name="iAng"></param>
        /// <param name="iSwing"></param>
        /// <returns></returns>
        /// 
        protected SingleScanPreset CreateSingleScanPreset(int iAng, int iSwing)
        {

            //
            // (2) Parameters for the project //
            //
            SingleScanPreset result = new SingleScanPreset();

            // a) assigne the angle 
            result.Angle = iAng;
            result.Swing = iSwing;

            // b) handling of the line number and its given distance between each step
            result.LaserMovementMin = this.Scanner.CoordinateSystem.LaserMovementMin;
            result.LaserMovementMax = this.Scanner.CoordinateSystem.LaserMovementMax;
            Vector3D LaserMovementDirection = this.Scanner.CoordinateSystem.LaserMovementDirection;
          
            // assign the min, max values by analysing the scanregion 
            if (this.ScanRegionOfInterest != null && this.ScanRegionOfInterest.BoundingPoints != null && this.ScanRegionOfInterest.BoundingPoints.Count > 0 && LaserMovementDirection.Length > 0)
            {
                // Measurements:
                //
                bool MoveHomeBefore = false;
                Point3D laserSourceOnNext = this.Scanner.SimulateAxisMovement(this.Scanner.CoordinateSystem.LaserSource, iAng, iSwing, 0, MoveHomeBefore);
                Vector3D directionOnNext = this.Scanner.SimulateAxisMovement(LaserMovementDirection, iAng, iSwing, 0, MoveHomeBefore);
                // Normalizing makes the dot product below a signed distance along the movement
                // direction in the same units as the laser movement range.
                directionOnNext.Normalize();  // we'll need this for the next operations


                // The names are crossed on purpose: the local LaserMovementMax is lowered to the
                // smallest point distance and LaserMovementMin is raised to the largest, then they
                // are swapped back when assigned to the result.
                double LaserMovementMax = this.Scanner.CoordinateSystem.LaserMovementMax;
                double LaserMovementMin = this.Scanner.CoordinateSystem.LaserMovementMin;
                foreach (Point3D pointToAdjust in this.ScanRegionOfInterest.BoundingPoints)
                {
                    // adjust the coordinates to fit the position of the scanner
                    Point3D AdjustedPointToAdjust = this.Scanner.TransformToScannerSpecificCoordinateSystem(pointToAdjust);

                    // calculate the distance of the point vs. the StartVector (laserSource with rotation+translation of the scanservice)  given as contanst 0 with direction given as constant 1
                    double distValueOfCurrentPoint = Vector3D.DotProduct(directionOnNext, (laserSourceOnNext - AdjustedPointToAdjust));


                    // compare the distance of the adjusted point vs. result[1]+result[0]
                    //  (1) laserMovementStart(caller), laserMovementEnd(called) and the distancevalue (of course reliable due to the start vector direction being supplied as normalized above)
                    //  (2) needs to be adjusted to accept the best matching last scanline as a boundary (the last one that fits into the scanregion of interest ) 
                    // start of measurements 

                    //
                    // (3) rearrange the distances to be placed into start or end value of the line
                    if (LaserMovementMax > distValueOfCurrentPoint)
                    {
                        LaserMovementMax = distValueOfCurrentPoint;
                    }
                    if (LaserMovementMin < distValueOfCurrentPoint)
                    {
                        LaserMovementMin = distValueOfCurrentPoint;
                    }
                }

                // restrict to the extremas of the range the scanner depends on
                if (LaserMovementMax < this.Scanner.CoordinateSystem.LaserMovementMin)
                {
                    LaserMovementMax = this.Scanner.CoordinateSystem.LaserMovementMin;
                }

                if (LaserMovementMin > this.Scanner.CoordinateSystem.LaserMovementMax)
                {
                    LaserMovementMin = this.Scanner.CoordinateSystem.LaserMovementMax;
                }

                // Swapped assignment: the smallest distance becomes Min and the largest becomes
                // Max.
                result.LaserMovementMin = LaserMovementMax;
                result.LaserMovementMax = LaserMovementMin;
            }//end if (this.ScanRegionOfInterest != null ...

            // Step width is taken from the command, not from the ROI, so every preset of one
            // command uses the same spacing.
            result.LaserMovementStepWidth = this._LaserMovementStepWidth;

            return result;
        }

        /// <summary>
        /// Creates presets to be stored in Details
        /// </summary>
        /// <returns></returns>
        public List<SingleScanPreset> CreateScanStrategyPresets(List<int[]> listOfAngSwings)
        {
            List<SingleScanPreset> result = new List<SingleScanPreset>();
            //
            // (1) set up the angles + swings according to the given quantity and distances between the resolutions
            //

            int iAng;
            int iSwing;
            foreach (int[] angSwing in listOfAngSwings)
            {
                iAng = angSwing[0];
                iSwing = angSwing[1];
                result.Add(CreateSingleScanPreset(iAng, iSwing));
            }

            // (1) optimize the amount of adjustment actions that needs to be made to bring the laser into the origin required by the next details start. //
            result = this.OptimizeLinearAxisMovements(result);

            return result;
        }

        /// <summary>
        /// Builds a fixed pattern of positions from the swing limits of the scanner instead of a
        /// configured strategy.
        /// </summary>
        public List<SingleScanPreset> CreateDefaultScanStrategyPresets()
        {
            List<int[]> listOfAngSwings = new List<int[]>();
            // Scan for Rotation angle +(0 ... 90 ... 180.... 270 ... 360)
            // Scan for Swing angle +(0 ... 44 ... 89 [math error maybe caused by cortex] ... 135 [this is the CenterDeg based definition limitation from :  Math.Abs(Math.Atan(Scan.scannerTopography.Tz / Scan.scannerTopography.Tx)*(180.0/Math.PI))]

            // hardcoded values

            int SwingCenterAngle = Scanner.CoordinateSystem.SecondaryAngleMin;
            int SwingCardinalAngle = Scanner.CoordinateSystem.SecondaryAngleMax;
            // A step of 135 degrees on the rotation axis gives positions 0, 135 and 270 in the
            // first ring.
            int SwingStepwidth = 135;

            //
            // (1) set up the angles + swings according to the given quantity and distances between the resolutions
            //

            //
            // basic lines of a top or bottom view:
            //
            int aLocalRotAngle, aSwingAngle;

            aLocalRotAngle = 0;
            // First ring at a quarter of the maximum swing angle, truncated to int.
            aSwingAngle = (int)(SwingCardinalAngle * 0.25);
            int[] adjust;
            for (int iAng = aLocalRotAngle; iAng < 360; iAng += SwingStepwidth)
            {
                adjust = new int[2] {iAng, aSwingAngle};
                listOfAngSwings.Add(adjust);
            }

            //
            // to make it even better we'll add a second view with a rotAng being half the Swingstepwidth to have more vertexes at usually concaved areas..
            //
            aLocalRotAngle = -(int)(SwingStepwidth * 0.5);
            aSwingAngle = (int)(SwingCardinalAngle * 0.5);
            for (int iAng = aLocalRotAngle; iAng < 360 - System.Math.Abs(aLocalRotAngle); iAng += SwingStepwidth)
            {
                adjust = new int[2] {iAng, aSwingAngle};
                listOfAngSwings.Add(adjust);
            }

            return CreateScanStrategyPresets(listOfAngSwings);
        }

        /// <summary>
        /// Calculates by rules of the scanner and tries to find as less adjustments to be made at the axis and the laser movement as possible.
        /// It reverts each 2nd scanvector to optimize for either the lazy or the elephant dance (LaziestScanglasses)
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        private List<SingleScanPreset> OptimizeLinearAxisMovements(List<SingleScanPreset> details)
        {
            for (int i = 1; i < details.Count; i = i + 2)
            {
                double insertMovMin = details[i].LaserMovementMin;
                details[i].LaserMovementMin = details[i].LaserMovementMax;
                details[i].LaserMovementMax = insertMovMin;
            }

            return details;
        }

        public int SwingMinAngle { get; set; } // limit for SwingAngle
        public int SwingMaxAngle { get; set; } // limit for SwingAngle

        // The laser in a scanning move process needs to move in a 'direction'. Some scanners need to have a fixed line number (and expand the line distance to adjust the range
        //      other scanners want to fix the line distance (and add lines when neccessary)
        //  _LaserMovementStepWidth is the stepwidth in mm used when the range for the scanner vector needs to fit a given range.
        private double _LaserMovementStepWidth = 2.0;
        public double LaserMovementStepWidth { get { return this._LaserMovementStepWidth; } }

        // Values given by a presets File //
        private double _PointDistance = 1.0;
        public double PointDistance { get { return this._PointDistance; } }

        private ScanRegionOfInterest _ScanRegionOfInterest;
        /// <summary>
        /// Returns the Region of Interest (the polygonal boundary to be scanned) from a Specification of a detail. May return the null reference.
        /// </summary>
        public ScanRegionOfInterest ScanRegionOfInterest
        {
            get { return this._ScanRegionOfInterest; }
        }


        /// <summary>
        /// Whether the scanner moves back to its home position at the end of the command.
        /// </summary>
        public bool MoveHomeAtEnd = true;


        /// <summary>
        /// Depending on the scanner each point in the roi could be scanned by its own defined by a user options a set of combinations and a step distance calculates a scan about what to to scan vs the options.
        /// </summary>
        private List<SingleScanPreset> _SingleScanPresets = new List<SingleScanPreset>();
        /// <summary>
        /// The setter replaces the list reference; the derived constructors rely on being able to
        /// Clear and Add to this list.
        /// </summary>
        public List<SingleScanPreset> SingleScanPresets
        {
            get { return this._SingleScanPresets; }
            set { this._SingleScanPresets = value; }
        }

    }
    #endregion

    #region ---------DetailScanCommandFromView---------
    /// <summary>
    /// A detailscancommand uses a view as given by a scanner as base for the view. Thus a detail based scan by the scanner always assumes a properly
    /// calibrated scanner to be able to send perfect fittin scan-vectors to the scanner.
    /// </summary>
    public class DetailScanCommandFromView : DetailScanCommand
    {
        /// <summary>
        /// Creates a DetailScanCommand that defines a single scan based on a region of interest by defining an initial point in a view and scanning all other pointsbased upon that initial point of view.
        /// </summary>
        /// <param name="scanner"></param>
        /// <param name="roi"></param>
        /// <param name="iAng"></param>
        /// <param name="iSwing"></param>
        public DetailScanCommandFromView(LaserScanner scanner, ScanRegionOfInterest roi, int iAng,  int iSwing
            ) : base(scanner, roi, new List<String> { "SingleScanFromCurrentView", "StandardScan" })
        {
            
           

            // get the configuration and try to find a matching stragegy (overriding the preset)
            // actually should be SingleScanFromCurrentView, but since the default SingleScanFromCurrentView config has not been created yet
            // first fallback is standard scan again in case of not having created and config with SingleScanFromCurrentView
            this.SingleScanPresets.Clear();  // empty the list so it don't conflicts with setting an entry on a base constructor
            // The swing is clamped into the secondary angle range of the scanner; the rotation
            // angle is passed on unchanged.
            if (iSwing > scanner.CoordinateSystem.SecondaryAngleMax)
            {
                Trace.WriteLine("WARNING: ScanFromView swing angle issued was out of range. Limited. ");
                iSwing = scanner.CoordinateSystem.SecondaryAngleMax;
            }
            else if (iSwing < scanner.CoordinateSystem.SecondaryAngleMin)
            {
                Trace.WriteLine("WARNING: ScanFromView swing angle issued was out of range. Limited. ");
                iSwing = scanner.CoordinateSystem.SecondaryAngleMin;
            }
            this.SingleScanPresets.Add(CreateSingleScanPreset(iAng, iSwing));
        }
    }
    #endregion

    #region -------MoveToCommand-------
    /// <summary>
    /// Represents a movement to the given angs (a manual command to a DetailScan)
    /// </summary>
    public class MoveToCommand : DetailScanCommandFromView
    {
        public MoveToCommand(LaserScanner scanner, ScanRegionOfInterest roi, int iAng, int iSwing)
            : base(scanner, roi, iAng, iSwing)
        {
            // A move only positions the scanner, so it stays where it was moved instead of
            // returning home.
            this.MoveHomeAtEnd = false;
        }
    }
    #endregion

    #region -----InitScannerCommand--------
    /// <summary>
    /// Inits the scanner and fires a ready signal. Should be called each time before performing a movement/command to a scanner if it has not yielded the ready signal already.
    /// 
    /// Explanation:
    /// There's no difference between a Paused Scanner and a Fresh online scanner. Since each scanner may depend on its origin state it would be wise to have a single
    /// definition that describes only a single event that leads into staying idle and ready for a command. Thus what scanner you need (class behind lazerscanner)
    /// you need to initilize first. Afterwards you surely will NOT encounter a Scanner in a state that is known to be not ready for action.
    /// </summary>
    public class InitScannerCommand : ScanCommand
    {
        public InitScannerCommand(LaserScanner scanner)
            : base(scanner)
        {

        }
    }
    #endregion

    #region ------PreviewScanCommand---------
    /// <summary>
    /// Issues the Scanner to do a preview into its range given by the ScannerName and do a scan without returning result and lightning structures.
    /// 
    /// Note:
    /// (Reference) This method works more or less like laser visionar. It does a scan with an rough resolution to not make the scanner to process location based images.
    /// (Semantics) To match the naming of the original vocabular, a preview scan does not contain or provide data for pointcloud, thus ignores the values of the PointCloudStrategy if give (default presettings are used instead.
    ///             However, it maintains the LightningDataStrategy and if given gives view (In the documentation:) and colored point cloud (up to the logick of the used scanservice).
    /// </summary>
    public class PreviewScanCommand : ScanCommand
    {
        /// <summary>
        /// Defaults 3.0 and 2.0 apply when no "PreviewScan" strategy exists or when its values are
        /// not positive.
        /// </summary>
        public PreviewScanCommand(LaserScanner scanner) : base(scanner)
        {
            // handle defaults
            this.PointDistance = 3.0f;
            this.LineDistance = 2.0f;

            // handle overriding values wit the settings the strategy provided
            if (this.Scanner.Configuration != null) { 
                this._Strategy = this.Scanner.Configuration.GetStrategy(new List<String> { "PreviewScan" });
            }

            if (this._Strategy == null)
            {
                // A missing strategy is replaced by an empty one, so Strategy is never null after
                // construction.
                this._Strategy = new ScanStrategy(); // creates an entry without any value
            }

            if (this._Strategy.ScanPositions.Count == 0)
            {
                // Guarantees at least one scan position, at rotation 0 and swing 0.
                this._Strategy.ScanPositions.Add(new ScanPosition(0, 0));
            }

            if (this._Strategy.PointDistance > 0)
                this.PointDistance = (float)this._Strategy.PointDistance;
            
            if (this._Strategy.LineDistance > 0)
                this.LineDistance = (float)this._Strategy.LineDistance;
        }

        private ScanStrategy _Strategy;
        public ScanStrategy Strategy { get { return this._Strategy; } }
        public float PointDistance { get; set; }
        public float LineDistance { get; set; }
    }
    #endregion

    #region -----ScanCommandProgress------
    /// <summary>
    /// A tipp on how many scanlines will be given by a calculated scan
    /// </summary>
    public class ScanCommandProgress
    {
        private List<int> _SingleScanLineCountExpected = new List<int>(); 
        private int _LinesExpected = 0;
        public int LinesExpected { get { return this._LinesExpected; } }

        public ScanCommandProgress()
        {

        }

        /// <summary>
        /// Calls must happen in scan order, because EstimateProgress uses the list index to find a
        /// scan and sums the counts of all scans before it.
        /// </summary>
        public void AddExpectedSingleScan(int numberOfLinesToExpect)
        {
            this._SingleScanLineCountExpected.Add(numberOfLinesToExpect);
            this._LinesExpected += numberOfLinesToExpect;
        }

        public Dictionary<int, int> MapLaserScanIDToSingleScanProgress = new Dictionary<int, int>();
        public int CurrentSingleScanProgress = -1;

        /// <summary>
        /// Returns a value from 0 to 1: the expected lines of finished scans plus the current line
        /// index, divided by the expected total. Example: expected 10 and 20, second scan at line 5
        /// gives (10 + 5) / 30 = 0.5. Scan identifiers are given indexes in the order they first
        /// report a line above 0.
        /// </summary>
        public double EstimateProgress(int ScanIdentifier, int ScanIdentifierLineIndex)
        {
            // Returns 0 when nothing is registered, which also avoids dividing by zero.
            if (this._LinesExpected == 0)
                return 0;

            // A) Get the definition of the target detail//
            // A1) calc data on sum of average evaluation
            int SingleScanProgressIndex = this.MapLaserScanIDToSingleScanProgress.Count;
            // A line index of 0 or less never registers the identifier; it counts as the start of
            // the next unregistered scan.
            if (ScanIdentifierLineIndex > 0)
            {
                if (!this.MapLaserScanIDToSingleScanProgress.TryGetValue(ScanIdentifier, out SingleScanProgressIndex))
                {
                    SingleScanProgressIndex = MapLaserScanIDToSingleScanProgress.Count;
                    this.MapLaserScanIDToSingleScanProgress[ScanIdentifier] = SingleScanProgressIndex;
                }
            }
            else
            {
                ScanIdentifierLineIndex = 0;
            }

            int estWorkload = 0;
            if (SingleScanProgressIndex > 0)
            {
                // Min keeps the sum within the list when more scans report than were registered.
                for (int i = 0; i < Math.Min(SingleScanProgressIndex, this._SingleScanLineCountExpected.Count); i++)
                {
                    estWorkload += this._SingleScanLineCountExpected[i];
                }
            }

            if (SingleScanProgressIndex >= 0 && SingleScanProgressIndex < this._SingleScanLineCountExpected.Count)
            {
                // Capped at the expected count, so overshooting line indexes cannot push this scan
                // past its share.
                estWorkload += Math.Min(this._SingleScanLineCountExpected[SingleScanProgressIndex], ScanIdentifierLineIndex);
            }

            // Capped at 1.0 in case the actual lines exceed the estimate.
            return Math.Min(1.0, (double)estWorkload / this._LinesExpected);
        }
    }
    #endregion

    #region -------StandbyCommand------
    /// <summary>
    /// Disables currently the activity of a scanner thus leaving it to be idleing
    /// </summary>
    public class StandbyCommand : ScanCommand
    {
        public StandbyCommand(LaserScanner scanner)
            : base(scanner)
        {

        }
    }
    #endregion
}
