/*
 * Opens a port with 8N1 framing and a one-second read timeout. SendByte only queues a byte, while
 * WaitForResponse, NextHex and ClosePort send the queue before they wait, read or close. OpenPort
 * must come first, since port is null until then.
 */
using System;
using System.IO.Ports;
using System.Threading;

/// <summary>
/// Bytes sent are held until the next read, Flush or ClosePort, so that a command goes out in one
/// write.
/// </summary>
public class Serial {
    private SerialPort port;
    private ArrayList<byte> pending = new ArrayList<byte>();

    public void OpenPort( String name, int baud ) {
        port = new SerialPort( name, baud, Parity.None, 8, StopBits.One );
        port.ReadTimeout = 1000;
        port.Open();
    }

    public void SendByte( byte b ) {
        pending.Add( b );
    }

    private void Send() {
        port.Write( pending.ToArray(), 0, pending.Size() );
        pending.Clear();
    }

    public void WaitForResponse() {
        Send();
        // Polls every millisecond for at least one byte and throws TimeoutException after about
        // one second; it reads nothing itself.
        DateTime end = DateTime.Now.AddSeconds( 1 );
        while( port.BytesToRead == 0 ) {
            if( DateTime.Now > end ) throw new TimeoutException( "no response" );
            Thread.Sleep( 1 );
        }
    }

    public void ExpectResponse( Hex hex ) {
        Hex next = NextHex();
        if( !next.Equals( hex ) ) throw new Exception( "expected "+ hex +", got "+ next );
    }

    public Hex NextHex() {
        Send();
        // ReadByte waits up to ReadTimeout, 1000 ms, and throws TimeoutException if nothing
        // arrives.
        return new Hex( (byte)port.ReadByte() );
    }

    public void Flush() {
        // Queued bytes are dropped unsent, along with anything left in the port's buffers.
        pending.Clear();
        port.DiscardInBuffer();
        port.DiscardOutBuffer();
    }

    public void ClosePort() {
        Send();
        port.Close();
    }
}
