/*
 * Implements a scanner reached over one TCP socket, adding connection handling and byte-level send
 * and receive primitives for subclasses. Connect always builds a new socket, waits up to 5 s for
 * the connection, switches it to non-blocking and stores it only on success; otherwise it throws.
 * SendNetworkBytes requires every byte to go out in one call. ReadData polls the non-blocking
 * socket until the requested count arrives, timing out after ReceiveTimeout without data. While
 * waiting it honours the cancel flag by sending AbortScanCommand and disconnecting, and it raises
 * pending re-validation events. Byte counters cover the current connection only.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Linq;

namespace LaserScanLib
{
    /// <summary>
    /// Base class of LaserScanner implementation that uses TCP/IP
    /// </summary>
    public abstract class ScannerInNetwork: LaserScanner
    {
        private string _Hostname;
        /// <summary>
        /// Read by Connect; CreateScannerInterface and Connect(hostname, port) assign it.
        /// </summary>
        public string Hostname
        {
            get { return _Hostname; }
            set { this._Hostname = value; }
        }

        public static readonly String Localhost="localhost";
        private int _Port;
        public int Port
        {
            get { return _Port; }
            set { this._Port = value; }
        }

        /// <summary>
        /// Reset on each successful connect and increased only by completed sends and reads.
        /// </summary>
        private long _totalBytesRX = 0;
        private long _totalBytesTX = 0;

        protected long TotalBytesRX
        {
            get { return _totalBytesRX; }
        }
        protected long TotalBytesTX
        {
            get { return _totalBytesTX; }
        }

        /// <summary>
        /// If Connected, closes socket
        /// </summary>
        /// <param name="disposing">forwarded to base class</param>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose calls Disconnect again, which does nothing once the socket has been
            // cleared.
            if (client  != null)
            {
                this.Disconnect();
            }
            base.Dispose(disposing);
        }        
    
    
        public ScannerInNetwork()
        {

        }

        /// <summary>
        /// Null whenever disconnected, so subclasses must check before use.
        /// </summary>
        protected Socket Socket
        {
            get { return client; }
        }
       
        /// <summary>
        /// Return -1 and ignore assignments while no socket exists. Connect creates a new socket
        /// with 20000 ms receive and 10000 ms send timeouts, so set these after connecting.
        /// </summary>
        protected int SocketPreferredReceiveTimeout
        {
            get
            {
                if (client != null)
                    return client.ReceiveTimeout;
                return -1;
            }

            set
            {
                if (client != null)
                    client.ReceiveTimeout = value;
            }
        }
        protected int SocketPreferredSendTimeout
        {
            get
            {
                if (client != null)
                    return client.SendTimeout;
                return -1;
            }

            set
            {
                if (client != null)
                    client.SendTimeout = value;
            }
        }

        private Socket client;       

        /// <summary>
        /// Disconnect from Scanner
        /// </summary>
        public override void Disconnect()
        {
            // Each step has its own try so a failing Shutdown, for example on an already closed
            // socket, still lets Close run. The field is cleared in every case.
            if (client != null)
            {
                try { client.Shutdown(SocketShutdown.Both); }
                catch (System.Exception se) { System.Diagnostics.Trace.WriteLine("WARNING: client.Shutdown failed. " + se); }
                try { client.Disconnect(false); }
                catch (System.Exception se) { System.Diagnostics.Trace.WriteLine("WARNING: Disconnect failed. " + se); }
                try { client.Close(); }
                catch (System.Exception se) { System.Diagnostics.Trace.WriteLine("WARNING: Close failed. " + se); }
                this.client = null;
            }
        }

        public bool Connect(string hostname, int port)
        {
            // null and 0 keep the current values, matching CreateScannerInterface's defaults.
            if (hostname != null) this._Hostname = hostname;
            if (port != 0) this._Port = port;
            return Connect();
        }
        /// <summary>
        /// Expects LaserScanners Hostname/Port properties to be set before calling
        /// </summary>
        /// <returns>true==Success, False==Unknown state or Exception</returns>
        public override bool Connect()
        {
            try
            {
                Disconnect();
            }
            catch (System.Exception)
            {
                this.client=null;
            }
            // Threading is turned off for the duration of the connect and restored in finally,
            // even on failure.
            bool useThreading = UseThreading;
            Socket cli = null;
            try
            {
                UseThreading = false; 
                if (cli == null)
                {
                    try
                    {
                        cli = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        cli.ReceiveTimeout = 20000; // 20s because of disk writing during config
                        // Disabled lingering makes Close return immediately instead of waiting for
                        // unsent data.
                        cli.LingerState = new LingerOption(false, 0);
                        cli.ReceiveBufferSize = 8192;
                    }
                    catch (System.Net.Sockets.SocketException se)
                    {
                        LastError = "Error while connecting scan server: " + se.Message;                            
                        throw new LaserScanLibNetworkException(LastError, se);
                    }
                }

                if (!cli.Connected)
                {
                    if (!cli.IsBound)
                    {
                        // These checks run outside the inner try, so their exceptions surface
                        // wrapped as "Unknown Connect exception".
                        if ((Hostname == null) || (Hostname == "")) throw new Exception("Empty Hostname");
                        if (Port == 0) throw new Exception("Port=0");
                        try
                        {
                            // Async connection with timeout because cli.Connect does not have timeout
                            IAsyncResult cliAsyncHandle = cli.BeginConnect(Hostname, Port, null, null);
                            // BeginConnect plus a 5000 ms wait adds a timeout that a plain Connect
                            // call lacks.
                            bool success = cliAsyncHandle.AsyncWaitHandle.WaitOne(/* milliseconds timeout */5000, true);
                            if (!success) throw new System.TimeoutException();
                            if (!cli.Connected)
                                throw new System.TimeoutException();
                            // Non-blocking mode is what ReadData's Poll and WouldBlock handling
                            // are built around.
                            cli.Blocking = false;
                            cli.SendTimeout = 10000;
                        }
                        catch (System.Exception ex)
                        {
                            LastError = "Connection Error";
                            throw new LaserScanLibNetworkException(LastError, ex);
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Socket bound.");
                        LastError = "Error while connecting to scan server: Socket is bound. Please retry";
                        throw new LaserScanLibNetworkException(LastError, null);
                    }

                    _totalBytesRX = 0;
                    _totalBytesTX = 0;
                }
                // The socket is published only after a successful connect, so IsConnected stays
                // false on failure. The method returns true or throws; it never returns false.
                this.client = cli;
                return true;
            }
            catch (System.Exception ex)
            {
                Disconnect();
                if (cli != null)
                {
                    try { cli.Shutdown(SocketShutdown.Both); }
                    catch (System.Exception se) { System.Diagnostics.Trace.WriteLine("WARNING: client.Shutdown failed. " + se); }
                    try { cli.Disconnect(false); }
                    catch (System.Exception se) { System.Diagnostics.Trace.WriteLine("WARNING: Disconnect failed. " + se); }
                    try { cli.Close(); }
                    catch (System.Exception se) { System.Diagnostics.Trace.WriteLine("WARNING: Close failed. " + se); }
                    cli = null;
                }
                // Network exceptions pass through unchanged; anything else is wrapped so callers
                // catch a single type.
                if (ex is LaserScanLibNetworkException) throw;
                throw new LaserScanLibNetworkException("Unknown Connect exception", ex);
            }
            finally
            {
                UseThreading = useThreading;
            }
        }


        /// <summary>
        /// Send bytestream to scanner server
        /// </summary>
        /// <param name="bytes">Bytes that shall be sent</param>
        protected virtual void SendNetworkBytes(byte[] bytes)
        {
            if (client == null) 
                throw new LaserScanLibNetworkException("Called SendNetworkBytes without connection.");

            
            int retBytes=0;
            try
            {
                if (client.Connected)
                {
                    // On a non-blocking socket Send can send fewer bytes or throw WouldBlock. Both
                    // cases end in a LaserScanLibNetworkException, with no retry.
                    retBytes = client.Send(bytes);                    
                } 
                else 
                    throw new LaserScanLibNetworkException("Not connected to scanner");
            }
            catch (System.Net.Sockets.SocketException se)
            {
                throw new LaserScanLibNetworkException("Send Exception: " + se.Message, se);
            }
            catch (System.NullReferenceException)
            {
                throw new LaserScanLibNetworkException("Send Exception: Socket is null", null);
            }
            if (retBytes < bytes.Count())
            {
                throw new LaserScanLibNetworkException("Could not send all bytes", null);
            }
            _totalBytesTX += retBytes;
        }

        /// <summary>
        /// Sends AbortScanCommand straight to the subclass rather than through _DoSendCommand, so
        /// Subscriber gets no events and command state is not cleared. The abort is sent at most
        /// once per command and its errors are ignored. Disconnecting then makes later ReadData
        /// calls return null. Returns null if already sent.
        /// </summary>
        protected override bool? _DoSendCancelCommand()
        {
            bool wasConnected = IsConnected;
            if (!wasConnected) return false;
            if (!_ScanCommandCancelFlag_DidSendCancelCommand)
            {
                this._ScanCommandCancelFlag_DidSendCancelCommand = true;
                try
                {
                    try { DoSendCommandScannerSpecific(new AbortScanCommand(this)); }
                    catch (Exception) { }
                    Disconnect();                                            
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
        /// Reads a bytestream from Scanning server
        /// </summary>
        /// <param name="size">Amount of bytes to receive</param>
        /// <returns></returns>
        protected virtual byte[] ReadData(int size)
        {
            if (client == null) 
            {
                // A missing socket during cancellation returns null instead of throwing.
                if (_ScanCommandCancelFlag_DidSendCancelCommand || ScanCommandCancelFlag) return null;
                throw new LaserScanLibNetworkException("Called SendNetworkBytes without connection.");
            }

            // The timeout is measured from the last received data, not from the start of the read.
            var LastTime_recv = DateTime.Now;
            int received = 0;
            var result = new byte[size];
            while (received < size)
            {
                if (ScanCommandCancelFlag)
                {
                    _DoSendCancelCommand();
                    return null;
                }

                try
                {
                    // The socket can be cleared by a disconnect, for example after
                    // ConnectionAborted, which turns into a null result rather than an exception.
                    if (client == null) return null;
                    SocketError errorCode;
                    int nBytes;
                    // Waits up to 100000 microseconds, that is 100 ms, for readable data.
                    if (client.Poll(100000, SelectMode.SelectRead))
                    {
                        // Fills the remaining part of the buffer, so several partial reads build
                        // up one result.
                        nBytes = client.Receive(result, received, size - received, SocketFlags.None, out errorCode);
                        received += nBytes;
                    }
                    else
                    {
                        nBytes = 0;
                        errorCode = SocketError.WouldBlock;
                    }

                    // A peer that closes the connection yields Success with 0 bytes, matches no
                    // branch below and ends as an exception.
                    if ((errorCode == SocketError.Success) && (nBytes > 0))
                    {
                        LastTime_recv = DateTime.Now;
                        continue;
                    }

                    if (errorCode == SocketError.WouldBlock ||
                        errorCode == SocketError.IOPending ||
                        errorCode == SocketError.NoBufferSpaceAvailable)
                    {
                        // With ReceiveTimeout 20000, an idle gap of 19.9 s keeps waiting and 20.1
                        // s throws. A ReceiveTimeout of 0 or -1 times out on the first idle poll.
                        double t = (DateTime.Now - LastTime_recv).TotalMilliseconds;
                        if (t < client.ReceiveTimeout)
                        {
                            if (DoEventLaserScannerBogusEventOnNextPossibilityFlag) {
                               DoEventLaserScannerBogusEventOnNextPossibilityFlag=false;
                               DoEventLaserScannerBogusEvent();
                            }
                            Thread.Sleep(3);
                            continue;
                        }

                        throw new System.TimeoutException();                        
                    } 
                    else if (errorCode == SocketError.TimedOut)
                    {
                        throw new System.TimeoutException();
                    } 
                    else if (errorCode == SocketError.ConnectionAborted)
                    {
                        Disconnect();
                        continue;
                    }

                    throw new Exception("SocketException: " + errorCode);                    
                }
                catch (Exception ex)
                {
                    // Every failure, timeouts included, reaches the caller as
                    // LaserScanLibNetworkException.
                    throw new LaserScanLibNetworkException("ReadData failed. " + ex.Message, ex);
                }
            }
            _totalBytesRX += received;
            // Only a size of 0 gets here, and it returns the four BitConverter bytes of -1 instead
            // of an empty array.
            if (received == 0) return BitConverter.GetBytes(-1);
            return result;
        }    

        #region Interrupt Current Scan

        /// <summary>
        /// Socket.Connected reflects the last operation, so this can stay true after the peer has
        /// gone until a send or receive fails.
        /// </summary>
        public override bool IsConnected { get { return this.Socket != null && this.Socket.Connected; } }
        #endregion

    }

} // namespace
