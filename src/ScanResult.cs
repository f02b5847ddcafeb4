using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LaserScanLib
{
    public class ScanResult
    {
        #region public properties

        /// <summary>
        /// Gets or sets the profile lines.
        /// </summary>
        /// <value>The scanned profile lines.</value>
        public List<ScanLine> Lines { get; set; }

        /// <summary>
        /// Once a ScanCloud is set, the count comes from the cloud and no longer from the points
        /// of Lines.
        /// </summary>
        public int TotalPointCount
        {
            get
            {
                if (ScanCloud != null)
                    return ScanCloud.getPoints3().Length;
                else
                    return Lines.Sum(l => l.Points.Count);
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
        }
    }
}
