// A stand-in for the robot board, not the board itself: 128 KiB of flash and of EEPROM kept as
// flash.bin and eeprom.bin, the EEPROM's HTTP API, and the serial bootloader's commands.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Text;
using System.Threading;

public class Board {
    private const int SIZE = 131072;
    private String dir;
    private byte[] flash;
    private byte[] eeprom;
    private HttpListener listener;
    private SerialPort port;
    private Stream input;

    /// <summary>
    /// Board HOST:PORT SERIALPATH, in the folder that is to hold the memories.
    /// </summary>
    public static void Main( String[] args ) {
        Board board = new Board( Directory.GetCurrentDirectory() );
        board.StartHttp( args[0] );
        board.StartSerial( args[1] );
        Console.WriteLine( "board on http://"+ args[0] +"/ and "+ args[1] );
        Thread.Sleep( Timeout.Infinite );
    }

    public Board( String dir ) {
        this.dir = dir;
        flash = Load( "flash.bin" );
        eeprom = Load( "eeprom.bin" );
    }

    private byte[] Load( String name ) {
        String path = Path.Combine( dir, name );
        if( File.Exists( path ) ) return File.ReadAllBytes( path );
        byte[] memory = new byte[SIZE];
        for( int i = 0; i < SIZE; i++ ) memory[i] = 0xFF;
        File.WriteAllBytes( path, memory );
        return memory;
    }

    private bool Store( byte[] memory, int addr, byte[] data ) {
        if( addr < 0 || addr + data.Length > SIZE ) return false;
        lock( this ) {
            Array.Copy( data, 0, memory, addr, data.Length );
            File.WriteAllBytes( Path.Combine( dir, memory == flash ? "flash.bin" : "eeprom.bin" ), memory );
        }
        return true;
    }

    private void Start( ThreadStart serve ) {
        Thread thread = new Thread( serve );
        thread.IsBackground = true;
        thread.Start();
    }

    public void StartHttp( String hostPort ) {
        listener = new HttpListener();
        listener.Prefixes.Add( "http://"+ hostPort +"/" );
        listener.Start();
        Start( ServeHttp );
    }

    public void StartSerial( String path ) {
        port = new SerialPort( path, 115200, Parity.None, 8, StopBits.One );
        port.Open();
        input = new BufferedStream( port.BaseStream, 4096 );
        Start( ServeSerial );
    }

    public void Stop() {
        if( listener != null ) listener.Close();
        if( port != null ) port.Close();
    }

    private void ServeHttp() {
        while( true ) {
            HttpListenerContext context;
            try {
                context = listener.GetContext();
            } catch {
                return;
            }
            byte[] answer = null;
            try {
                int addr = Int32.Parse( context.Request.QueryString["addr"] );
                if( context.Request.HttpMethod == "POST" ) {
                    MemoryStream body = new MemoryStream();
                    context.Request.InputStream.CopyTo( body );
                    byte[] data = body.ToArray();
                    if( Store( eeprom, addr, data ) ) {
                        int sum = 0;
                        foreach( byte b in data ) sum += b;
                        answer = Encoding.ASCII.GetBytes( ( sum & 0xFF ) +"" );
                        Console.WriteLine( "http write "+ addr +", "+ data.Length +" bytes" );
                    }
                } else {
                    int len = Int32.Parse( context.Request.QueryString["len"] );
                    if( addr >= 0 && len >= 0 && addr + len <= SIZE ) {
                        answer = new byte[len];
                        Array.Copy( eeprom, addr, answer, 0, len );
                        Console.WriteLine( "http read "+ addr +", "+ len +" bytes" );
                    }
                }
            } catch { }
            if( answer == null ) {
                context.Response.StatusCode = 400;
                answer = new byte[0];
            }
            context.Response.OutputStream.Write( answer, 0, answer.Length );
            context.Response.Close();
        }
    }

    /// <summary>
    /// Bootloader commands, each ending in 0x20: 0x75 sync, 0x55 LOW HIGH sets the address in
    /// 16-bit words, 0x64 LENHIGH LENLOW TARGET DATA writes from that address in bytes.
    /// </summary>
    private void ServeSerial() {
        int addr = 0;
        try {
            while( true ) {
                int command = input.ReadByte();
                if( command < 0 ) return;
                if( command == 0x75 ) {
                    if( !End() ) continue;
                    Console.WriteLine( "sync" );
                    Answer( new byte[] { 0x14, 0x1E, 0x97, 0x05, 0x10 } );
                } else if( command == 0x55 ) {
                    int low = input.ReadByte();
                    int high = input.ReadByte();
                    if( !End() ) continue;
                    addr = ( low | ( high << 8 ) ) * 2;
                    Console.WriteLine( "address "+ addr );
                    Answer( new byte[] { 0x14, 0x10 } );
                } else if( command == 0x64 ) {
                    int len = input.ReadByte() << 8;
                    len = len | input.ReadByte();
                    char target = (char)input.ReadByte();
                    byte[] data = new byte[len];
                    for( int i = 0; i < len; i++ ) data[i] = (byte)input.ReadByte();
                    if( !End() ) continue;
                    if( !Store( target == 'E' ? eeprom : flash, addr, data ) ) {
                        Answer( new byte[] { 0x15 } );
                        continue;
                    }
                    Console.WriteLine( "write "+ target +" "+ addr +", "+ len +" bytes" );
                    Answer( new byte[] { 0x14, 0x10 } );
                }
            }
        } catch { }
    }

    private bool End() {
        if( input.ReadByte() == 0x20 ) return true;
        Answer( new byte[] { 0x15 } );
        return false;
    }

    private void Answer( byte[] bytes ) {
        port.Write( bytes, 0, bytes.Length );
    }
}
