/*
 * Defines the base for a laser scanner device: subclasses connect, disconnect and carry out
 * commands, and this class coordinates how commands run and reports results through one Subscriber
 * callback. SendCommand records the current command and runs _DoSendCommand either on the caller's
 * thread or on a new worker thread. _DoSendCommand notifies Subscriber, calls
 * DoSendCommandScannerSpecific, clears the command state and notifies Subscriber again with
 * completion or the exception. Lines received while a command runs go through
 * ProcessLaserLineFromScanner. That method maps points into the standard coordinate system using
 * the transform rebuilt whenever CoordinateSystem is assigned. CancelCommand sets a flag the line
 * path and subclasses check, waits for the worker and reconnects. CreateScannerInterface finds a
 * plugin DLL, loads it with an AssemblyResolve hook and instantiates the scanner type by
 * reflection.
 */
using System;
using System.Windows.Media.Media3D;
using System.Threading;
using System.Reflection;
using System.Linq;

namespace LaserScanLib
{
    public abstract class LaserScanner: IDisposable
    {
        /// <summary>
        /// Configuration of Laser Scanner
        /// </summary>
        public LaserScannerConfiguration Configuration;

        /// <summary>
        /// Result of the ScanCommand is stored here
        /// </summary>
        public ScanResult Result
        {
            // Subclasses assign this through the protected setter. SendCommand resets it to null
            // before each command, so a value seen after completion belongs to the last command.
            get { return _Result; }
            protected set { _Result = value; }
        }

        /// <summary>
        /// Last Error that occured during sending a command or otherwise
        /// </summary>
        public string LastError
        {
            get;
            set;
        }

        /// <summary>
        /// Called for every line received by the LaserScanner
        /// </summary>
        public LaserScannerEventHandler Subscriber
        {
            // Invoked with seven arguments whose pattern tells events apart. Start of a command
            // passes a null line, progress 0 and false. Each received line passes the line and its
            // progress. Normal completion passes true. A failure passes the exception last, and
            // the re-validation event passes NaN progress. A null Subscriber silences all events.
            get;
            set;
        }



        /// <summary>
        /// Retrieves the maximum that the Laserscanner could ever deliver under optimal circumstances
        /// </summary>
        public ScanBox ScanBoxMaximum
        {
            get
            {
                // Without a conversion transform, for example when it was disabled on the command
                // line, the box is returned in scanner coordinates unchanged.
                ScanBox b = this.ScanBoxMaximumInScannerCoordinateSystem;
                if (this._TransformationToStandardLaserScannerCoordinateSystem == null) return b;
                return b.GetTransformed(this._TransformationToStandardLaserScannerCoordinateSystem);
            }
        }

        /// <summary>
        /// Aktuelles Kommando in Bearbeitung
        /// </summary>
        public ScanCommand CurrentScanCommand
        {
            // Shares _ScanCommand with SendCommand, _DoSendCommand and IsScanCommandRunning, so it
            // becomes null as soon as a command finishes or fails.
            get { return _ScanCommand; }
            protected set { _ScanCommand=value; }
        }

        /// <summary>
        /// Main Scanning function
        /// </summary>
        public abstract void Read();

        /// <summary>
        /// Establish connection with scanner
        /// </summary>
        /// <returns>true if successful</returns>
        public abstract bool Connect();


        /// <summary>
        /// Disconnect from scanner
        /// </summary>
        public abstract void Disconnect();

        /// <summary>
        /// Check connected status
        /// </summary>
        public abstract bool IsConnected { get; }

        public abstract string ScannerName { get; }
        /// <summary>
        /// Defaults to ScannerName; override to show a different label without changing the
        /// identifying name.
        /// </summary>
        public virtual string ScannerNameForDisplay
        {
            get
            {
                return ScannerName;
            }
        }
        public abstract ScanBox ScanBoxMaximumInScannerCoordinateSystem { get; }
        /// <summary>
        /// Does the actual device work and is called synchronously inside _DoSendCommand. The
        /// command counts as finished only when this returns, and anything it throws is routed to
        /// Subscriber. ScannerInNetwork also calls it directly to send an abort.
        /// </summary>
        protected abstract void DoSendCommandScannerSpecific(ScanCommand cmd);

        /// <summary>
        /// Runs once per process and tests the whole command line with a substring check.
        /// Requesting /StoreLaserScanDataToHDD also disables coordinate conversion, so the data
        /// written to disk stays in raw scanner coordinates.
        /// </summary>
        static LaserScanner()
        {
            _StoreLaserScanDataToHD = System.Environment.CommandLine.Contains("/StoreLaserScanDataToHDD");
            if (_StoreLaserScanDataToHD || System.Environment.CommandLine.Contains("/LaserScannerConvertToStandardCoordinateSystemDisabled"))
            {
                _ConvertToStandardCoordinateSystemDisabled = true;
            }
        }

        /// <summary>
        /// Estimates the progress of the current command for the given line
        /// </summary>
        /// <param name="line">Line that was received</param>
        protected virtual double GetProgress(ScanLine line)
        {
            // Falls back to 0 when the command has no progress estimator. It relies on
            // CurrentScanCommand being non-null, which ProcessLaserLineFromScanner checks before
            // calling it.
            double progress = 0;
            if (CurrentScanCommand.Progress != null)
            {
                progress = CurrentScanCommand.Progress.EstimateProgress(line.ScanIdentifier, line.ScanIdentifierLineIndex);
            }
            return progress;
        }

        /// <summary>
        /// Caculates the position relative to the standard laser scanner coordinate system.
        /// Updates the events, that different Laserscanners (also with different Implementations like RiegScanner/LeuzeScanner)
        /// can be used to inspect data at the same time.
        /// </summary>
        /// <param name="line">Line that shall be transformed</param>
        protected virtual void ProcessLaserLineFromScanner(ScanLine line)
        {
            // Lines are silently dropped when null, after cancellation, or when no command is
            // active, so late data from an aborted scan never reaches Subscriber.
            if (line == null) return;
            // Condtion check: must be in receiving mode (blocks CancelCommand)
            if (this.ScanCommandCancelFlag) return;
            // Copied into a local so the null check and the Subscriber call use the same command
            // even if _DoSendCommand clears _ScanCommand on another thread in between.
            ScanCommand cmd = CurrentScanCommand;
            if (cmd == null) return;

            if (this._TransformationToStandardLaserScannerCoordinateSystem != null)
            {
                // Rewrites the caller's line in place: every point and the linear axis position
                // are replaced by their standard-system values before Subscriber sees them.
                for (int i = 0; i < line.Points.Count; i++)
                {
                    line.Points[i] = this.TransformFromScannerSpecificCoordinateSystem(line.Points[i]);
                }
                line.LaserPositionLinearAxis = this.TransformFromScannerSpecificCoordinateSystem(line.LaserPositionLinearAxis);
            }
            double progress = this.GetProgress(line);
            if (Subscriber != null) Subscriber(this, cmd, line, progress, null, null, null);
        }





        /// <summary>
        /// Composes a move along LaserMovementDirection scaled by laserMovement, a swing about
        /// SecondaryAxis around SecondaryPivot, then a rotation about MainAxis around MainCenter.
        /// Transform3DGroup applies them in that order, and the angles are in degrees. For example,
        /// angle 90 with MainAxisRotateInv set rotates by -90. inverse inverts the combined matrix,
        /// and freezing makes the result immutable and shareable across threads.
        /// </summary>
        public MatrixTransform3D SimulateAxisMovement(int angle, int swing, double laserMovement, bool inverse)
        {
            Transform3D trafoLaserMovement = new TranslateTransform3D(this.CoordinateSystem.LaserMovementDirection * laserMovement);

            if (this.CoordinateSystem.SecondaryAxisRotateInv) swing = -swing;
            Transform3D trafoSwivel = new RotateTransform3D(new AxisAngleRotation3D(this.CoordinateSystem.SecondaryAxis, swing), this.CoordinateSystem.SecondaryPivot);

            if (this.CoordinateSystem.MainAxisRotateInv) angle = -angle;
            Transform3D trafoAngle = new RotateTransform3D(new AxisAngleRotation3D(this.CoordinateSystem.MainAxis, angle), this.CoordinateSystem.MainCenter);

            Transform3DGroup movement = new Transform3DGroup();
            movement.Children.Add(trafoLaserMovement);
            movement.Children.Add(trafoSwivel);
            movement.Children.Add(trafoAngle);

            Matrix3D movementMatrix = movement.Value;
            if (inverse) movementMatrix.Invert();
            MatrixTransform3D trafo = new MatrixTransform3D(movementMatrix);
            trafo.Freeze();
            return trafo;
        }

        /// <summary>
        /// Builds a fresh frozen transform on every call; for many points, call the matrix overload
        /// once and reuse it. A Vector3D ignores the translation part, so laserMovement has no
        /// effect on it.
        /// </summary>
        public Vector3D SimulateAxisMovement(Vector3D v, int angle, int swing, double laserMovement, bool inverse)
        {
            return this.SimulateAxisMovement(angle, swing, laserMovement, inverse).Transform(v);

        }
        public Point3D SimulateAxisMovement(Point3D v, int angle, int swing, double laserMovement, bool inverse)
        {
            return this.SimulateAxisMovement(angle, swing, laserMovement, inverse).Transform(v);

        }


        public LaserScannerCoordinateSystem CoordinateSystem
        {
            get
            {
                return this._CoordinateSystem;
            }
            // Every assignment recomputes the forward transform and its frozen inverse. When
            // conversion is disabled the forward transform becomes null, which turns all Transform
            // methods into identity operations.
            protected set
            {
                this._CoordinateSystem = value;
                if (_ConvertToStandardCoordinateSystemDisabled)
                {
                    this._TransformationToStandardLaserScannerCoordinateSystem = null;
                }
                else
                {
                    this._TransformationToStandardLaserScannerCoordinateSystem = _CoordinateSystem.CalculateTransformationToStandardLaserScannerCoordinateSystem();
                    this._TransformationToStandardLaserScannerCoordinateSystemInverse = (Transform3D)this._TransformationToStandardLaserScannerCoordinateSystem.Inverse;
                    this._TransformationToStandardLaserScannerCoordinateSystemInverse.Freeze();
                }
            }
        }

        /// <summary>
        /// Initialised directly rather than through the property setter, so no transform exists
        /// until a subclass assigns CoordinateSystem.
        /// </summary>
        private LaserScannerCoordinateSystem _CoordinateSystem = LaserScannerCoordinateSystem.Standard;



        private ScanResult _Result;
        // use this to receive relative values and transform to this systems coordinate system:
        private static readonly bool _StoreLaserScanDataToHD; // Debug
        private static readonly bool _ConvertToStandardCoordinateSystemDisabled;
        /// <summary>
        /// All Transform methods test only this field, including those that apply the inverse, so
        /// null means no conversion in either direction.
        /// </summary>
        private Transform3D _TransformationToStandardLaserScannerCoordinateSystem; // World to Callibration Table
        private Transform3D _TransformationToStandardLaserScannerCoordinateSystemInverse; // Callibration Table to World

        #region Scanner Coordinate Translation
        /// <summary>
        /// Computes in double and writes back as float, so precision beyond float is lost. The
        /// passed point's fields are updated and the same point is returned.
        /// </summary>
        public ScanPoint TransformFromScannerSpecificCoordinateSystem(ScanPoint p)
        {
            if (this._TransformationToStandardLaserScannerCoordinateSystem == null) return p;
            Point3D x = this._TransformationToStandardLaserScannerCoordinateSystem.Transform(new Point3D(p.x, p.y, p.z));
            p.x = (float)x.X;
            p.y = (float)x.Y;
            p.z = (float)x.Z;
            return p;
        }

        public Point3D TransformFromScannerSpecificCoordinateSystem(Point3D p)
        {
            if (this._TransformationToStandardLaserScannerCoordinateSystem == null) return p;
            return this._TransformationToStandardLaserScannerCoordinateSystem.Transform(p);
        }

        public Vector3D TransformFromScannerSpecificCoordinateSystem(Vector3D p)
        {
            if (this._TransformationToStandardLaserScannerCoordinateSystem == null) return p;
            return this._TransformationToStandardLaserScannerCoordinateSystem.Transform(p);
        }

        /// <summary>
        /// Applies the inverse cached by the CoordinateSystem setter instead of inverting on each
        /// call.
        /// </summary>
        public Point3D TransformToScannerSpecificCoordinateSystem(Point3D p)
        {
            if (this._TransformationToStandardLaserScannerCoordinateSystem == null) return p;
            return this._TransformationToStandardLaserScannerCoordinateSystemInverse.Transform(p);
        }

        public Vector3D TransformToScannerSpecificCoordinateSystem(Vector3D p)
        {
            if (this._TransformationToStandardLaserScannerCoordinateSystem == null) return p;
            return this._TransformationToStandardLaserScannerCoordinateSystemInverse.Transform(p);
        }


        #region Parameter Wrappers
        /// <summary>
        /// Result = Inverse_Transformation(_TransformationToStandardLaserScannerCoordinateSystem) * x
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public void TransformToScannerSpecificCoordinateSystem(ref double x, ref double y, ref double z, bool isVector)
        {
            // isVector picks the Vector3D overload, which ignores translation, or the Point3D
            // overload, which includes it; the results are written back through the ref arguments.
            if (isVector)
            {
                Vector3D v = new Vector3D(x, y, z);
                v = TransformToScannerSpecificCoordinateSystem(v);
                x = v.X;
                y = v.Y;
                z = v.Z;
            }
            else
            {
                Point3D p = new Point3D(x, y, z);
                p = TransformToScannerSpecificCoordinateSystem(p);
                x = p.X;
                y = p.Y;
                z = p.Z;
            }
        }

        /// <summary>
        /// Result = Inverse_Transformation(_TransformationToStandardLaserScannerCoordinateSystem) * x
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public void TransformToScannerSpecificCoordinateSystem(ref float x, ref float y, ref float z , bool isVector)
        {
            // Same as the double version, but each result is cast back to float after the double
            // arithmetic.
            if (isVector)
            {
                Vector3D v = new Vector3D(x, y, z);
                v = TransformToScannerSpecificCoordinateSystem(v);
                x = (float)v.X;
                y = (float)v.Y;
                z = (float)v.Z;
            }
            else
            {
                Point3D p = new Point3D(x, y, z);
                p = TransformToScannerSpecificCoordinateSystem(p);
                x = (float)p.X;
                y = (float)p.Y;
                z = (float)p.Z;
            }
        }

        /// <summary>
        /// Result = _TransformationToStandardLaserScannerCoordinateSystem * x
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public void TransformFromScannerSpecificCoordinateSystem(ref double x, ref double y, ref double z, bool isVector)
        {
            // For example, if the transform is a pure translation by (10,0,0), the point (1,2,3)
            // becomes (11,2,3), while the same values with isVector true stay (1,2,3).
            if (isVector)
            {
                Vector3D v = new Vector3D(x, y, z);
                v = TransformFromScannerSpecificCoordinateSystem(v);
                x = v.X;
                y = v.Y;
                z = v.Z;
            }
            else
            {
                Point3D p = new Point3D(x, y, z);
                p = TransformFromScannerSpecificCoordinateSystem(p);
                x = p.X;
                y = p.Y;
                z = p.Z;
            }
        }

        /// <summary>
        /// Result = _TransformationToStandardLaserScannerCoordinateSystem * x
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>

        /// <param name="z"></param>
        public void TransformFromScannerSpecificCoordinateSystem(ref float x, ref float y, ref float z, bool isVector)
        {
            if (isVector)
            {
                Vector3D v = new Vector3D(x, y, z);
                v = TransformFromScannerSpecificCoordinateSystem(v);
                x = (float)v.X;
                y = (float)v.Y;
                z = (float)v.Z;
            }
            else
            {
                Point3D p = new Point3D(x, y, z);
                p = TransformFromScannerSpecificCoordinateSystem(p);
                x = (float)p.X;
                y = (float)p.Y;
                z = (float)p.Z;
            }
        }
        #endregion //Parameter Wrappers

        #endregion // Scanner Coordinate Translation






        #region Events

        /// <summary>
        /// Re-Validates non-LaserScan events. One can subscribe to Subscriber to be able to check these events,
        /// for example to retrieve a list of currently set alarms.
        /// </summary>
        public void DoEventLaserScannerBogusEvent()
        {
            // Clears the pending flag first so ReadData does not raise the event again. Subscriber
            // receives the current command (possibly null), no line, NaN progress and false, which
            // lets it tell this event apart from scan data.
            this.DoEventLaserScannerBogusEventOnNextPossibilityFlag = false;
            if (Subscriber!=null) Subscriber(this, _ScanCommand, null, double.NaN, false, null, null);  
        }
        /// <summary>
        /// Polled by ScannerInNetwork.ReadData while it waits for data. Setting it from another
        /// thread makes the event fire on the reading thread at the next idle poll.
        /// </summary>
        public bool DoEventLaserScannerBogusEventOnNextPossibilityFlag;
        
        #endregion // Events
        #region Interrupt Current Scan

        /// <summary>
        /// Sends a current command that is interpretable by scanner server.
        /// If UseThreading is set, it is executed in separate Thread.
        /// </summary>
        /// <param name="cmd">Command that shall be sent</param>
        public void SendCommand(ScanCommand cmd)
        {
            // A null command is rejected with NullReferenceException rather than
            // ArgumentNullException.
            if (cmd == null) throw new NullReferenceException();
            // Only one command may be active. IsScanCommandRunning also clears state left by a
            // worker thread that has already ended.
            if (this.IsScanCommandRunning) throw new LaserScanLibException("SendCommand was called with active ScanCommand running");
            // Both cancel flags and the previous result are reset, and the command is stored
            // before the thread starts so IsScanCommandRunning reports true immediately.
            _ScanCommandCancelFlag = false;
            _ScanCommandCancelFlag_DidSendCancelCommand = false;
            _ScanCommand = cmd;
            _Result = null;
            // Without threading the caller blocks until DoSendCommandScannerSpecific returns, and
            // a CancelCommand from elsewhere has no thread to wait on.
            if (this.UseThreading)
            {
                ParameterizedThreadStart th = new ParameterizedThreadStart(_DoSendCommand);
                this._ScanCommandThread = new Thread(th);
                this._ScanCommandThread.Name = "LaserScannerCommand";
                this._ScanCommandThread.Start(cmd);
            }
            else
            {
                _DoSendCommand(cmd);
            }
        }
        private Thread _ScanCommandThread;
        private bool _ScanCommandCancelFlag;
        protected bool _ScanCommandCancelFlag_DidSendCancelCommand;

        /// <summary>
        /// Sends a StandbyCommand at most once per command. Returns true after sending, false if
        /// _DoSendCommand threw, and null if already sent. With a Subscriber set, _DoSendCommand
        /// reports errors instead of throwing, so the result is then true even on failure. Sending
        /// also clears _ScanCommand and _ScanCommandThread.
        /// </summary>
        protected virtual bool? _DoSendCancelCommand()
        {
            if (!_ScanCommandCancelFlag_DidSendCancelCommand)
            {
                this._ScanCommandCancelFlag_DidSendCancelCommand = true;
                try
                {
                    _DoSendCommand(new StandbyCommand(this));
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            return null;                        
        }

        /// <summary>
        /// Cancels the current scan. After the command is stopped on LaserScanner servers Level,
        /// CancelCommand will try reconnecting to the LaserScanner (in case it went offline).
        /// 
        /// Try calling this method multiple times if failing unexpectedly since this method
        /// can block up to 500ms waiting for the LaserScanner to stop receiving the current Command.
        /// </summary>
        /// <returns>true=> Success, false => Still running</returns>
        public bool CancelCommand()
        {
            // Returns true at once when not connected, without setting the cancel flag.
            if (!IsConnected) return true;
            // The flag makes ProcessLaserLineFromScanner drop lines and makes
            // ScannerInNetwork.ReadData abort. It stays set until the next SendCommand.
            _ScanCommandCancelFlag = true;
            // Taken into a local because _DoSendCommand nulls the field from the worker thread
            // when it finishes.
            var t = this._ScanCommandThread;
            if (t!=null)
            {
                // When called from the command thread itself, for example inside a Subscriber
                // callback, the cancel is sent directly because waiting for its own thread would
                // never end.
                if (ReferenceEquals(t, System.Threading.Thread.CurrentThread))
                {
                    _DoSendCancelCommand();
                }
                try
                {
                    // Polls every 500 ms for as long as the worker stays alive; there is no
                    // overall time limit.
                    while (t!=null && t.IsAlive && !ReferenceEquals(t, System.Threading.Thread.CurrentThread))
                    {
                        Thread.Sleep(500);
                    }
                }
                catch (Exception)
                {
                   // could happen if t is not running, just ignore
                }
            }
            // Reconnecting after a 500 ms pause discards any connection state left by the
            // cancelled command. Connect failures are swallowed, so the method returns true even
            // when the scanner stays offline.
            this._ScanCommandThread = null;
            this.Disconnect();
            try
            {
                Thread.Sleep(500);
                Connect();
            }
            catch (Exception)
            {
                // Exception - Do nothing)
            }
            return true;
        }



        /// <summary>
        /// Check if Scanning is in progress
        /// </summary>
        public bool IsScanCommandRunning
        {
            // A getter with side effects: when the worker thread has died it clears both the
            // thread and the command and reports false. In synchronous mode it is true for the
            // whole blocking call.
            get {
                if (_ScanCommand == null) return false;
                if (_ScanCommandThread != null)
                {
                    if (!this._ScanCommandThread.IsAlive)
                    {
                        this._ScanCommandThread = null;
                        this._ScanCommand=null;
                        return false;
                    }
                }
                return true;
            }
        }
        public bool ScanCommandCancelFlag { get { return _ScanCommandCancelFlag; } }

        private ScanCommand _ScanCommand;

        private void _DoSendCommand(Object ocmd)
        {
            // ParameterizedThreadStart delivers the command as object, so any other type is
            // ignored.
            ScanCommand cmd = ocmd as ScanCommand;
            if (cmd == null) return;
            try
            {
                if (Subscriber != null) Subscriber(this, cmd, null, 0, false, null, null);
                DoSendCommandScannerSpecific(cmd);
                // Writes the result next to the entry assembly, using a file name built from the
                // scanner's runtime type, the command's type and the suffix .debug.
                if ((Result != null) && (_StoreLaserScanDataToHD))
                    Result.WriteDebug(@System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location)
                        + @"\" + this.GetType() + "." + cmd.GetType() + ".debug");
                // State is cleared before the completion event so a Subscriber can call
                // SendCommand from inside that callback without hitting the active-command
                // exception.
                this._ScanCommand = null;
                this._ScanCommandThread = null;
                if (Subscriber != null) Subscriber(this, cmd, null, 0, true, null, null);
            }
            catch (Exception e)
            {
                // Failures are delivered to Subscriber as the last argument. Without a Subscriber
                // they are rethrown, which in threaded mode happens on the worker thread where no
                // caller catches it.
                this._ScanCommand = null;
                this._ScanCommandThread = null;
                if (Subscriber != null) Subscriber(this, cmd, null, 0, false, null, e);
                else throw;
            }

        }

        #endregion // Interrupt Current Scan

        #region Create/Instantiate other Laser Scanners

        public static LaserScanner CreateScannerInterface(
            string ScannerInterfaceName,
            string hostNameOrNullForDefault,
            int portOr0ForDefault)
        {
            // A null pluginDir makes the search use this assembly's directory.
            return CreateScannerInterface(ScannerInterfaceName, hostNameOrNullForDefault, portOr0ForDefault, null);
        }

        /// <summary>
        /// Searches for DLLs files whose name starts with "Laser" and end with ".dll" to load
        /// LaserScanner implementations. The file name must equal the namespace of the implementation.
        /// 
        /// Example: LaserScanLib.LaserScannerDummy might be found in 
        /// file path%%DIR_MY_LASER_IMPLEMENTATION%%/LaserScanLib.LaserDummyScanner.dll
        /// 
        /// </summary>
        /// <param name="ScannerInterfaceName">Namespace of the LaserScannerImplementation, If it is null,
        /// the first implementation that is found is used. See Example</param>
        /// <param name="hostNameOrNullForDefault">
        /// Parameter forwarded to LaserScanner implementation 
        /// "Hostname" attribute, empty == default</param>
        /// <param name="portOr0ForDefault">Parameter forwarded to 
        /// LaserScanner implementations "Port" attribute, 0 == default</param>
        public static LaserScanner CreateScannerInterface(
            string ScannerInterfaceName,
            string hostNameOrNullForDefault,
            int portOr0ForDefault, 
            string pluginDir)
        {
            // The default is the dummy scanner type only when /LaserDummy appears on the command
            // line; otherwise it stays null and the searches below run.
            if (ScannerInterfaceName == null)
            {
                ScannerInterfaceName = ScannerInterfaceNameDefault;
            }
            string pn = Assembly.GetExecutingAssembly().Location;
            string pd = System.IO.Path.GetDirectoryName(pn);
            bool inSameDirectory = false;
            // Search for LaserScanLibs in same Directory with same name component (which is namespace):
            if (ScannerInterfaceName == null)
            {
                String thisfn = System.IO.Path.GetFileName(pn);
                // Takes the first Laser*ScanLib.dll in this assembly's directory that is not this
                // file and contains a type named after the file plus ".LaserScanner". Files that
                // fail to load are skipped.
                foreach (string fn in System.IO.Directory.GetFiles(pd, "Laser*ScanLib.dll"))
                {
                    if (fn.ToLowerInvariant()==thisfn.ToLowerInvariant()) continue; // don't load myself
                    try
                    {
                        string ns = System.IO.Path.GetFileNameWithoutExtension(fn);
                        Assembly a=System.Reflection.Assembly.Load(ns);
                        if (a == null) return null;
                        if (a == Assembly.GetExecutingAssembly()) continue;
                        String tn = ns + ".LaserScanner";
                        if (a.GetType(tn) == null) continue;
                        inSameDirectory = true;
                        ScannerInterfaceName = tn;
                        break;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            // A missing or nonexistent pluginDir falls back to this assembly's directory, which
            // the recursive search below then scans again.
            if ((pluginDir == null) || (!System.IO.Directory.Exists(pluginDir))) pluginDir = pd;

            // Search for LaserScanLibs in Plugin Directory with same name component (which is namespace):
            if ((ScannerInterfaceName == null)
                && System.IO.Directory.Exists(pluginDir))
            {
                String thisfn = System.IO.Path.GetFileName(pluginDir);
                // Searches subdirectories too and loads by path. On a match pd becomes that file's
                // directory, so the path fallback below points there.
                foreach (string fn in System.IO.Directory.GetFiles(pluginDir, "Laser*ScanLib.dll", System.IO.SearchOption.AllDirectories))
                {
                    if (fn.ToLowerInvariant() == thisfn.ToLowerInvariant()) continue;
                    try
                    {
                        string ns = System.IO.Path.GetFileNameWithoutExtension(fn);
                        Assembly a = System.Reflection.Assembly.LoadFrom(fn);
                        if (a == null) return null;
                        if (a == Assembly.GetExecutingAssembly()) continue;
                        String tn = ns + ".LaserScanner";
                        if (a.GetType(tn) == null) continue;
                        pd = System.IO.Path.GetDirectoryName(fn);
                        ScannerInterfaceName = tn;
                        inSameDirectory = true;
                        break;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            if (ScannerInterfaceName == null)
            {
                throw new LaserScanLibException("NoLaserScannerInterfaceFound");
            }

            // Uses the text before the first dot; a name without a dot makes Substring throw. For
            // example, "LaserScanLib.LaserDummyScanner" gives "LaserScanLib", tried as
            // pluginDir\LaserScanLib\LaserScanLib.dll, then pluginDir\LaserScanLib.dll, then
            // pd\LaserScanLib.dll.
            string pluginNS = ScannerInterfaceName.Substring(0, ScannerInterfaceName.IndexOf("."));
            string pluginPath = pluginDir + "\\" + pluginNS + "\\" + pluginNS + ".dll";
            if (!System.IO.File.Exists(pluginPath)) pluginPath = pluginDir + "\\" + pluginNS + ".dll";
            if ((inSameDirectory) || (!System.IO.File.Exists(pluginPath))) pluginPath = pd + "\\" + pluginNS + ".dll";
            if (!System.IO.File.Exists(pluginPath)) throw new Exception("Laser Plugin not found:" + pluginPath);

            // Static, so the most recently created scanner determines the directory used by the
            // resolver and ConfigFileName for all instances.
            _PluginFileName = pluginPath;

            // Removing before adding keeps one handler registered however often this runs;
            // removing an unregistered handler does nothing.
            System.AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            System.AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            Assembly dll = Assembly.LoadFile(pluginPath);
            if (dll == null)
            {
                return null;
            }

            Type type = dll.GetType(ScannerInterfaceName);
            if (type == null)
            {
                throw new LaserScanLibException("NoLaserScannerInterfaceFound");
            }

            // Requires a public parameterless constructor. If the type is not a LaserScanner, the
            // as cast yields null and null is returned.
            LaserScanner ls = Activator.CreateInstance(type) as LaserScanner;

            // Host and port are applied only to network scanners; null and 0 keep the
            // implementation's own defaults.
            ScannerInNetwork sin = ls as ScannerInNetwork;
            if (sin != null)
            {
                if (hostNameOrNullForDefault != null) sin.Hostname = hostNameOrNullForDefault;
                if (portOr0ForDefault != 0) sin.Port = portOr0ForDefault;
            }

            return ls;
        }
        private static String _PluginFileName = null;
        /// <summary>
        /// The plugin path with its extension changed, so X\LaserScanLib.dll gives
        /// X\LaserScanLib.conf. Before any plugin has been created the path is null, and so is
        /// this.
        /// </summary>
        protected string ConfigFileName { get { return System.IO.Path.ChangeExtension(_PluginFileName, ".conf"); } }

        /// <summary>
        /// Resolves dependencies of the plugin by simple name from the plugin's directory, then
        /// from this assembly's directory. Returning null lets the normal load failure proceed.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args == null) return null;
            if (string.IsNullOrEmpty(args.Name)) return null;
            string CurrentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string ImplementationFileDirectory = _PluginFileName == null ? CurrentDirectory
                : System.IO.Path.GetDirectoryName(_PluginFileName);

            if ((ImplementationFileDirectory == null) || (!System.IO.Directory.Exists(ImplementationFileDirectory)))
            {
                ImplementationFileDirectory = CurrentDirectory;
            }

            // Strips version and culture, so "Foo, Culture=neutral" is looked up as Foo.dll.
            string lname = args.Name.Contains(",") ? args.Name.Split(',')[0] : args.Name;
            string fname = ImplementationFileDirectory + "\\" + lname + ".dll";
            if (!System.IO.File.Exists(fname))
            {
                fname = CurrentDirectory + "\\" + lname + ".dll";
                if (!System.IO.File.Exists(fname))
                {
                    return null;
                }
            }
            try
            {
                return Assembly.LoadFile(fname);
            }
            catch (Exception)
            {
                // Load errors are shown in a message box except for XmlSerializer assemblies,
                // whose absence is matched case-insensitively and skipped quietly.
                if (!lname.ToLowerInvariant().Contains(".XmlSerializer".ToLowerInvariant()))
                  System.Windows.MessageBox.Show("Error loading LaserScanner-Assembly:" + lname + " from " + fname);
                
            }
            return null;
        }


        #endregion //Create/Instantiate Laser Scanner Object

        #region IDisposable Members
        /// <summary>
        /// Disconnects and clears the Subscriber property, Result and LastError
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disconnects and drops Subscriber, Result and LastError. A running command is not
        /// cancelled by this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Disconnect();
                this.Subscriber = null;
                this.Result = null;
                this.LastError = null;
            }
        }

        /// <summary>
        /// Exceptions are swallowed because one escaping a finalizer would terminate the process.
        /// </summary>
        ~LaserScanner()
        {
            try
            {
                if (IsConnected)
                {
                    this.Disconnect();
                }
            }
            catch (Exception) { }
        }
        #endregion
        #region Static members

        // I420= Riegel laser scanner
        // RMS-EPB-XT= Leuze laser scanner
        // LaserDummy= Dummy to test the connection between MACH and LaserScanner
        #endregion // Static members

        #region Status
        public static String ScannerInterfaceNameDefault = 
            System.Environment.CommandLine.Contains("/LaserDummy") ? "LaserScanLib.LaserDummyScanner" : null;

        /// <summary>
        /// Start Acquisition in separate thread or wait blocking.
        /// Default: false
        /// </summary>
        public bool UseThreading { get; set; }
        #endregion

    }
} // namespace
