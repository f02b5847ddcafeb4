using System;

namespace LaserScanLib
{
    /************Exceptions*****************/

    /// <summary>
    /// This exception will hold information on error cases where the error seems to induced by
    /// configuration maybe a parse error on the xml or any code interpreting the content.
    /// </summary>
    public class LaserScanLibException : Exception
    {


        public LaserScanLibException(String info, Exception baseException)
            : base(info, baseException)
        {

        }

        public LaserScanLibException(String info)
            : base(info)
        {

        }
    }

    /// <summary>
    /// This exception will hold information on error cases where the error seems to induced by
    /// a problem with the scanner e.g. when its responding with an nok, unexpected behavior or timetouts.
    /// </summary>
    public class LaserScanLibNetworkException : Exception
    {
        public LaserScanLibNetworkException(String info, Exception baseException) : base(info, baseException)
        {

        }

        public LaserScanLibNetworkException(String info) : base(info)
        {

        }
    }
}
