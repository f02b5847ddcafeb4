using System;
using System.Collections.Generic;
using System.IO;

namespace LaserScanLib.Util
{
    public class FileInfoComparer : IComparer<FileInfo>
    {
        #region Various enum for compararer

        /// <summary>
        /// Defines the criteria for comparison.
        /// </summary>
        public enum CompareBy
        {
            Name,
            LastWriteTime,
            CreationTime,
            LastAccessTime,
            FileSize,
        } //CompareBy

        #endregion

        #region Instance Variables

        /// <summary>
        /// the type of information that the compare will compare off
        /// </summary>
        private CompareBy _CompareBy;

        #endregion

        #region Public Methods

        /// <summary>
        /// Without a criterion, _CompareBy is 0, which is Name; the default branch also uses Name
        /// for any unknown value.
        /// </summary>
        public FileInfoComparer()
        { }

        public FileInfoComparer(CompareBy compareBy)
        {
            //store the criteria that was passed in
            _CompareBy = compareBy;
        }

        //implement the generic IComparer using FileInfo as the type
        int IComparer<FileInfo>.Compare(FileInfo file1, FileInfo file2)
        {
            //We are going to take a simplistic approach and determine
            //which type of compare we are doing. Once we find it we are
            //going to call a helper function to actually do the compare
            //for us.
            int returnVal = 0;

            //determine which criteria to use to do the comparing
            switch (_CompareBy)
            {
                case CompareBy.LastWriteTime:
                    returnVal = DateTime.Compare(file1.LastWriteTime,
                        file2.LastWriteTime);
                    break;
                case CompareBy.CreationTime:
                    returnVal = DateTime.Compare(file1.CreationTime,
                        file2.CreationTime);
                    break;
                case CompareBy.LastAccessTime:
                    returnVal = DateTime.Compare(file1.LastAccessTime,
                        file2.LastAccessTime);
                    break;
                case CompareBy.FileSize:
                    // The size difference is clamped to the range of int.
                    returnVal = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, file1.Length - file2.Length));
                    break;
                default:
                    // Names are compared by the invariant culture and are case-sensitive.
                    returnVal = String.Compare(file1.Name, file2.Name, StringComparison.InvariantCulture);
                    break;
            }

            //return the result of the comparison
            return returnVal;
        }

        #endregion
    }
}
