/*
 * Checks three behaviours: choosing a scan strategy from XML deserialized by Deserializer,
 * estimating progress from expected single-scan sizes, and writing meshes as OBJ text. Each test
 * builds its own objects and checks exact returned values or exact output lines, so changes to
 * formatting or lookup order break these tests.
 */
using LaserScanLib.Util;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LaserScanLib.Tests
{
    public class ScanTests
    {
        private const string ConfigurationXml =
            "<LaserScannerConfiguration><ScanStrategies>" +
            "<ScanStrategy ScanType=\"StandardScan\" LineDistance=\"2.5\" PointDistance=\"1.5\">" +
            "<ScanPosition rot=\"0\" swing=\"10\" /><ScanPosition rot=\"90\" swing=\"-10\" /></ScanStrategy>" +
            "<ScanStrategy ScanType=\"PreviewScan\" LineDistance=\"4\" PointDistance=\"3\" />" +
            "</ScanStrategies></LaserScannerConfiguration>";

        [Fact]
        public void ConfigurationGivesFirstStrategyInListOrder()
        {
            LaserScannerConfiguration conf = new Deserializer().Deserialize<LaserScannerConfiguration>(ConfigurationXml);

            // The first requested name that exists wins: "Missing" is skipped and PreviewScan is
            // returned even though StandardScan also exists.
            ScanStrategy preview = conf.GetStrategy(new List<string> { "Missing", "PreviewScan", "StandardScan" });
            Assert.Equal("PreviewScan", preview.ScanType);
            Assert.Equal(4.0, preview.LineDistance);
            Assert.Equal(3.0, preview.PointDistance);

            ScanStrategy standard = conf.GetStrategy(new List<string> { "StandardScan", "PreviewScan" });
            // The rot and swing attributes of the second ScanPosition become rotationAngle 90 and
            // swingAngle -10.
            Assert.Equal(2, standard.ScanPositions.Count);
            Assert.Equal(90.0, standard.ScanPositions[1].rotationAngle);
            Assert.Equal(-10.0, standard.ScanPositions[1].swingAngle);

            Assert.Null(conf.GetStrategy(new List<string> { "Missing" }));
            // Truncated XML gives null from Deserialize rather than an exception.
            Assert.Null(new Deserializer().Deserialize<LaserScannerConfiguration>("<LaserScannerConfiguration><ScanStrategies>"));
        }

        [Fact]
        public void ProgressSumsFinishedScansAndStaysWithinOne()
        {
            // With no expected scans added, any input gives 0.
            Assert.Equal(0.0, new ScanCommandProgress().EstimateProgress(1, 5));

            ScanCommandProgress progress = new ScanCommandProgress();
            progress.AddExpectedSingleScan(10);
            progress.AddExpectedSingleScan(20);

            // The expected scans total 30, so 0.1 equals 3/30 and 0.5 equals (10+5)/30.
            Assert.Equal(0.1, progress.EstimateProgress(7, 3), 9);
            Assert.Equal(0.5, progress.EstimateProgress(8, 5), 9);
            // A count of 50 would pass the 30 total, but the result is held at 1.0.
            Assert.Equal(1.0, progress.EstimateProgress(8, 50), 9);
        }

        [Fact]
        public void MeshIsWrittenAsObj()
        {
            string file = Path.GetTempFileName();
            try
            {
                float3[] vertices = { new float3(0f, 0f, 0f), new float3(1f, 0f, 0f), new float3(0f, 1.5f, 0f) };

                // OBJ face indices are 1-based, so indices 0, 1, 2 are written as "f 1 2 3".
                new Mesh(vertices, null, new uint[] { 0, 1, 2 }).WriteToFileOBJ(file);
                string[] lines = File.ReadAllLines(file);
                Assert.Contains("v 0 1.5 0", lines);
                Assert.Contains("f 1 2 3", lines);

                // With normals, the index array pairs a vertex index with a normal index. Faces
                // use the "v//n" form, and the assertion needs the trailing space.
                new Mesh(vertices, new[] { new float3(0f, 0f, 1f) }, new uint[] { 0, 0, 1, 0, 2, 0 }).WriteToFileOBJ(file);
                lines = File.ReadAllLines(file);
                Assert.Contains("vn 0 0 1", lines);
                Assert.Contains("f 1//1 2//1 3//1 ", lines);

                // A mesh with no data writes a comment line instead of vertices.
                new Mesh().WriteToFileOBJ(file);
                Assert.Contains("# empty mesh", File.ReadAllLines(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
