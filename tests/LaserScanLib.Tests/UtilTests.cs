/*
 * Round-trip and ordering tests for the utility helpers: packing points into Base64, writing and
 * reading ASC point files, comparing FileInfo objects by name or size, and converting to and from
 * timestamps. Temporary files and directories are removed in finally blocks so a failed assertion
 * does not leave them behind.
 */
using LaserScanLib.Util;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LaserScanLib.Tests
{
    public class UtilTests
    {
        [Fact]
        public void Base64PacksAndUnpacksPoints()
        {
            float3[] points = { new float3(1.5f, -2f, 3.25f), new float3(0f, 100f, -0.5f) };

            // Encoding and then decoding as float3 must give back equal points.
            float3[] back = Base64Helper.DecBase64ToFloat3Array(Base64Helper.EncBase64(points));

            Assert.Equal(points, back);
            // Text that is not valid Base64 gives null rather than an exception.
            Assert.Null(Base64Helper.DecBase64ToFloatArray("not base64!"));
            // Four floats cannot be grouped into triples, so decoding to float3 throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Base64Helper.DecBase64ToFloat3Array(Base64Helper.EncBase64(new float[] { 1f, 2f, 3f, 4f })));
        }

        [Fact]
        public void AscFileWrittenByCloudIsReadBack()
        {
            string file = Path.GetTempFileName();
            try
            {
                ScanCloud cloud = new ScanCloud();
                // These values have exact binary forms, so text written with writeASCFile can be
                // compared for exact equality after reading.
                cloud.Points = new[] { new float3(1.5f, 2f, -3.75f), new float3(-0.125f, 0f, 1000f) };
                cloud.writeASCFile(file);

                Assert.Equal(cloud.Points, ASCReader.ReadASCFile(file));

                // The two-value line and the non-numeric line are skipped, and only "4 5 6"
                // becomes a point.
                File.WriteAllLines(file, new[] { "1 2", "x y z", "4 5 6" });
                Assert.Equal(new[] { new float3(4f, 5f, 6f) }, ASCReader.ReadASCFile(file));
            }
            finally
            {
                File.Delete(file);
            }
            // The file was deleted in finally, so reading it throws LaserScanLibException.
            Assert.Throws<LaserScanLibException>(() => ASCReader.ReadASCFile(file));
        }

        [Fact]
        public void FileInfoComparerComparesByNameOrSize()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "a.txt"), "0123456789");
                File.WriteAllText(Path.Combine(dir, "b.txt"), "012");
                FileInfo a = new FileInfo(Path.Combine(dir, "a.txt"));
                FileInfo b = new FileInfo(Path.Combine(dir, "b.txt"));

                IComparer<FileInfo> byName = new FileInfoComparer(FileInfoComparer.CompareBy.Name);
                IComparer<FileInfo> bySize = new FileInfoComparer(FileInfoComparer.CompareBy.FileSize);

                Assert.True(byName.Compare(a, b) < 0);
                // A size comparison returns the length difference: 10 - 3 = 7 bytes.
                Assert.Equal(7, bySize.Compare(a, b));

                using (FileStream big = File.Create(Path.Combine(dir, "big.txt")))
                    big.SetLength(3L * 1024 * 1024 * 1024);
                FileInfo bigFile = new FileInfo(Path.Combine(dir, "big.txt"));
                Assert.True(bySize.Compare(bigFile, b) > 0);
                Assert.True(bySize.Compare(b, bigFile) < 0);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TimestampConvertsBackToTheSameDate()
        {
            DateTime d = new DateTime(2021, 7, 14, 13, 45, 30);

            // Whole seconds are used, so the round trip must give back exactly the same DateTime.
            Assert.Equal(d, TimestampHelper.ConvertToDateTime(TimestampHelper.ConvertToTimestamp(d)));
        }
    }
}
