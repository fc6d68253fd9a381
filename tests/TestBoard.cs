using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// The stand-in board in a temp folder: HTTP on a free port and, when serial is set, the BOARD end
/// of a socat pair whose HOST end the program opens.
/// </summary>
public class TestBoard : IDisposable {
    public String Dir;
    public String Ip;
    public String Host;
    private Process socat;
    private Board board;

    public TestBoard( bool serial ) {
        Dir = Files.Temp();
        Host = Path.Combine( Dir, "HOST" );
        String boardEnd = Path.Combine( Dir, "BOARD" );
        socat = Process.Start( "socat", "pty,raw,echo=0,link="+ boardEnd +" pty,raw,echo=0,link="+ Host );
        for( int i = 0; i < 100 && !( File.Exists( Host ) && File.Exists( boardEnd ) ); i++ )
            Thread.Sleep( 50 );
        TcpListener free = new TcpListener( IPAddress.Loopback, 0 );
        free.Start();
        Ip = "127.0.0.1:"+ ( (IPEndPoint)free.LocalEndpoint ).Port;
        free.Stop();
        board = new Board( Dir );
        board.StartHttp( Ip );
        if( serial ) board.StartSerial( boardEnd );
    }

    public byte[] Eeprom() {
        return File.ReadAllBytes( Path.Combine( Dir, "eeprom.bin" ) );
    }

    public byte[] Flash() {
        return File.ReadAllBytes( Path.Combine( Dir, "flash.bin" ) );
    }

    public void Dispose() {
        board.Stop();
        socat.Kill();
        socat.WaitForExit();
    }
}
