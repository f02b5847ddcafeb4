/*
 * Stands in for a real scanner by replaying recorded scan results from disk. Connect takes the
 * class name of the scanner to imitate from a /LaserDummy= command-line option, creates that
 * scanner to copy its coordinate system, and loads a configuration file if one exists. Each later
 * command is answered by deserializing an XML ScanResult from a .debug file named after that class
 * and the command type, then passing its lines one by one to ProcessLaserLineFromScanner.
 * Disconnect sets a volatile flag that the replay loop checks before each line.
 */
using LaserScanLib.Util;
using System;
using System.Linq;

namespace LaserScanLib
{
    public class LaserDummyScanner : ScannerInNetwork
    {
        /// <summary>
        /// Holds the placeholder until Connect stores the parsed class name; it appears in both
        /// display names and is the prefix of every replay file name.
        /// </summary>
        string _ScannerNamerOriginal = "PleaseSetCommandLineOption: /LaserDummy=ScannerAssembly.ScannerClassName";
        public LaserDummyScanner()
        {
            this.Port = 888;
            this.Hostname = Localhost;
        }
        bool isConnected;
        public override bool IsConnected
        {
            get
            {
                return this.isConnected;
            }
        }

        LaserScanner _ScannerOriginal;
        public override string ScannerName
        {
            get { return "LaserDummyScanner: " + _ScannerNamerOriginal; }
        }
        public override string ScannerNameForDisplay
        {
            get { return "LaserDummyScanner: " + _ScannerNamerOriginal; }
        }
        public override ScanBox ScanBoxMaximumInScannerCoordinateSystem
        {
            get
            {
                return LaserScanLib.ScanBox.Default;
            }
        }

        public override bool Connect()
        {
            this.isConnected = true;
            string oriScannerClass = "LaserScanLib.LaserDummyScanner";
            if (Environment.CommandLine.Contains("/LaserDummy"))
            {
                string nameOfOption = "/LaserDummy";
                // Only the form with an equals sign is parsed; a bare /LaserDummy keeps the
                // default class name, and the start index skips the option plus the equals sign
                // (11 + 1 characters).
                int i = Environment.CommandLine.IndexOf(nameOfOption + "=");
                if (i >= 0)
                {
                    i += nameOfOption.Length + 1;
                    string subParameters = Environment.CommandLine.Substring(i).Trim();
                    if (subParameters?.Length > 0)
                    {
                        string startsWith = " ";
                        int iDelta = 1;
                        if (subParameters.StartsWith("\""))
                        {
                            startsWith = "\"";
                        }
                        else if (subParameters.StartsWith("'"))
                        {
                            startsWith = "'";
                        }
                        else
                        {
                            iDelta = 0;
                        }

                        // A quoted value ends at the closing quote, searched from index 1; an
                        // unquoted one ends at the first space, or at the end if there is none.
                        // For example "A.B" /x finds the closing quote at index 4, Substring gives
                        // "A.B with its opening quote, and the next Trim strips it to A.B;
                        // unquoted A.B /x also gives A.B.
                        int next = subParameters.IndexOf(startsWith, iDelta);
                        if (next < 0)
                        {
                            next = subParameters.Length;
                        }
                        oriScannerClass = subParameters.Substring(0, next).Trim();
                        oriScannerClass = oriScannerClass.Trim('"', '\'');
                    }
                }
            }
            this._ScannerNamerOriginal = oriScannerClass;
            // A failure here is only traced: the step that threw and those after it are skipped,
            // yet Connect still returns true and IsConnected stays true.
            try
            {
                this._ScannerOriginal = LaserScanner.CreateScannerInterface(this._ScannerNamerOriginal, null, 0, null);
                this.CoordinateSystem = this._ScannerOriginal.CoordinateSystem;
                if (System.IO.File.Exists(this.ConfigFileName))
                    this.Configuration = new Deserializer().Deserialize<LaserScannerConfiguration>(System.IO.File.ReadAllText(this.ConfigFileName));
            }
            catch (Exception excep)
            {
                System.Diagnostics.Trace.WriteLine("WARNING: LaserDummyScanner could not load original scanner class:" + this._ScannerNamerOriginal + " " + excep);
            }
            return true;
        }

        ScanCommand _current;
        volatile bool _cancelationPending;
        protected override void DoSendCommandScannerSpecific(ScanCommand cmd)
        {
            this._current = cmd;
            // A cancel that is still pending from an earlier Disconnect must not stop this replay.
            this._cancelationPending = false;
            if (cmd == null)
            {
                throw new LaserScanLibException("unsupported command " + cmd?.GetType(), null);
            }

            // The file sits beside the entry assembly and is named class name, dot, command
            // runtime type name, .debug; a missing or unreadable file surfaces as an exception to
            // the caller.
            string file = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetEntryAssembly().Location) 
                + "\\" + this._ScannerNamerOriginal + "." + this._current.GetType()+ ".debug";
            if (System.IO.File.Exists(file))
            {
                using (System.IO.StreamReader fs = new System.IO.StreamReader(file))
                {
                    try
                    {
                        System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ScanResult));
                        this.Result = (ScanResult)xmlSerializer.Deserialize(fs);
                    }
                    catch (Exception e)
                    {
                        throw new System.Exception("Could not find Input:"+file+" "+e);
                    }
                }
            }
            else
            {
                throw new System.Exception("Could not find Dummy-Input:" + file);
            }

            // A Disconnect during replay stops line delivery early.
            foreach (var l in this.Result.Lines)
            {
                if (this._cancelationPending)
                {
                    // The flag is cleared after stopping a replay, and the method returns
                    // normally, so the caller cannot tell a cancelled replay from a finished one.
                    this._cancelationPending = false;
                    return;
                }
                this.ProcessLaserLineFromScanner(l);
            }

        }

        /// <summary>
        /// can be implemeted for more sophisticated progress feedback in derived classes.
        /// default implementation return fraction by index
        /// </summary>
        protected override double GetProgress(ScanLine line)
        {
            return (double)this.Result.Lines.IndexOf(line) / this.Result.LineCount;
        }

        public override void Read()
        {
        }

        /// <summary>
        /// Nothing is closed and IsConnected stays true; this only stops a running replay before
        /// its next line and clears the current command.
        /// </summary>
        public override void Disconnect()
        {
            this._cancelationPending = true;
            this.CurrentScanCommand = null;
        }

    }
    public class LaserScannerCancelException : Exception
    {
        public LaserScannerCancelException()
        {

        }
    }
}
