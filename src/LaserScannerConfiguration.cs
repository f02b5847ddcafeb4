/*
 * Holds scan settings read from XML and picks a scan strategy for a command. A strategy is found
 * by trying a list of scan type names in order and taking the first configured strategy whose
 * ScanType matches one of them. ScanPosition and ScanStrategy carry XmlSerializer attributes that
 * fix their attribute and element names in the file.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace LaserScanLib
{
    public class LaserScannerConfiguration
    {
        public List<ScanStrategy> ScanStrategies;
        public bool? ScanDieInCenter = null;

        public LaserScannerConfiguration()
        {
            
        }
        public ScanStrategy GetStrategy(ScanCommand cmd)
        {
            // A preview command falls back to a StandardScan strategy when no PreviewScan strategy
            // is configured; every other command type gets null.
            if (cmd is PreviewScanCommand)
            {
                return GetStrategy(new List<string>() { "PreviewScan","StandardScan"});
            }
            return null;
        }

        public ScanStrategy GetStrategy(List<string> ScanTypeNameAndItsFallbackNames)
        {
            if (this.ScanStrategies == null)
            {
                return null;
            }
            if (ScanTypeNameAndItsFallbackNames == null || ScanTypeNameAndItsFallbackNames.Count == 0)
            {
                return null;
            }
            string l = "";
            foreach (var n in ScanTypeNameAndItsFallbackNames)
            {
                l += n + ";";
            }
            System.Diagnostics.Trace.WriteLine("LaserScannerConfiguration scan strategy looking for:" + l);
            // The order of the name list decides priority, not the order in the configuration; if
            // several strategies share a ScanType, Find returns the first one. A null strategy
            // list, a null or empty name list, or no match gives null.
            foreach (var scanType in ScanTypeNameAndItsFallbackNames)
            {
                ScanStrategy found = this.ScanStrategies.Find(s => s.ScanType == scanType);
                if (found != null)
                {
                    System.Diagnostics.Trace.WriteLine("LaserScannerConfiguration scan strategy looking found:"+found.ScanType);
                    return found;
                }
            }
            System.Diagnostics.Trace.WriteLine("LaserScannerConfiguration scan strategy looking failed" );
            return null;
        }
    }

    public class ScanPosition
    {
        public ScanPosition()
        {
            
        }
        public ScanPosition(double rotationAngle, double swingAngle)
        {
            this.rotationAngle = rotationAngle;
            this.swingAngle = swingAngle;
        }
        /// <summary>
        /// The angles are stored as the short XML attributes swing and rot.
        /// </summary>
        [XmlAttribute("swing")]
        public double swingAngle { get; set; }
        [XmlAttribute("rot")]
        public double rotationAngle { get; set; }

    }

    public class ScanStrategy
    {
        public ScanStrategy()
        {
            // Starting with an empty list means a strategy deserialized without ScanPosition
            // elements has an empty list rather than null.
            this.ScanPositions = new List<ScanPosition>();
        }
        [XmlAttribute("ScanType")]
        public string ScanType;
        [XmlAttribute("LineDistance")]
        public double LineDistance { get; set; }
        [XmlAttribute("PointDistance")]
        public double PointDistance { get; set; }

        /// <summary>
        /// Without a wrapping element, each position is written as a ScanPosition element directly
        /// inside its ScanStrategy.
        /// </summary>
        [XmlElement(ElementName = "ScanPosition")]
        public List<ScanPosition> ScanPositions;
    }
}
