using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LaserScanLib
{
    public class ScanResult
    {
        #region private properties

        private Int32 _totalPointCount;

        #endregion private properties

        #region public properties

        /// <summary>
        /// Gets or sets the profile lines.
        /// </summary>
        /// <value>The scanned profile lines.</value>
        public List<ScanLine> Lines { get; set; }

        /// <summary>
        /// Once a ScanCloud is set, the count comes from the cloud and no longer from the points
        /// added through addLine.
        /// </summary>
        public int TotalPointCount
        {
            get
            {
                if (ScanCloud != null)
                    return ScanCloud.getPoints3().Length;
                else
                    return _totalPointCount;
            }
        }

        public int LineCount { get { return Lines.Count; } }
        #endregion public properties

        public ScanCloud ScanCloud { get; set; }
        public Mesh Mesh { get; set; }
        public Boolean OperationCompleted { get; set; }
        public Boolean OperationSuccess { get; set; }

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanResult"/> class.
        /// </summary>
        public ScanResult()
        {
            this.Lines = new List<ScanLine>();
            this.OperationCompleted = false;
            this.OperationSuccess = false;
        }

        #endregion constructor

        public void addLine(ScanLine line)
        {
            Lines.Add(line);
            // The running count grows only through addLine; lines added straight to Lines are not
            // counted.
            _totalPointCount += line.Points.Count;
        }
    }
}
