/*
 * The assembly attribute turns off parallel test runs, because tests swap Console.Out, Console.In,
 * the current folder and PATH, which the whole process shares.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Paths, temp folders, generated images and captured runs that the tests share.
/// </summary>
public class Files {
    public static String Root() {
        String dir = AppContext.BaseDirectory;
        // Climbs from the test binary's folder to the first ancestor holding example/; if there is
        // none, GetDirectoryName eventually gives null and Path.Combine throws.
        while( !Directory.Exists( Path.Combine( dir, "example" ) ) )
            dir = Path.GetDirectoryName( dir );
        return dir;
    }

    public static String Example( String name ) {
        return Path.Combine( Root(), "example", name );
    }

    public static String Temp() {
        // A fresh GUID name gives each call its own empty folder.
        String dir = Path.Combine( Path.GetTempPath(), "prog-test-"+ Guid.NewGuid().ToString( "N" ) );
        Directory.CreateDirectory( dir );
        return dir;
    }

    public static String HexLine( int addr, int type, byte[] data ) {
        // Sums length, both address bytes, type and data; the checksum is the low byte of the
        // negated sum, so the whole record totals 0 mod 256, e.g. a sum of 0x06 gives 0xFA.
        int sum = data.Length + ( addr >> 8 ) + ( addr & 0xFF ) + type;
        String line = ":"+ data.Length.ToString( "X2" ) + addr.ToString( "X4" ) + type.ToString( "X2" );
        foreach( byte b in data ) {
            line = line + b.ToString( "X2" );
            sum += b;
        }
        return line + ( (byte)-sum ).ToString( "X2" );
    }

    /// <summary>
    /// Writes an image folder whose HEX file holds byteCount bytes, value (i*7) at address i.
    /// </summary>
    public static String Image( int byteCount ) {
        String dir = Temp();
        File.WriteAllText( Path.Combine( dir, "params.txt" ), "path|image.hex\napp|7\npcb|2\nver|1.0.0\n" );
        StringWriter hex = new StringWriter();
        for( int addr = 0; addr < byteCount; addr += 32 ) {
            // At each 64 KiB boundary a type 04 record sets the upper 16 address bits, e.g.
            // address 65536 writes 00 01, and the data records carry only the low 16 bits.
            if( addr % 65536 == 0 ) hex.WriteLine( HexLine( 0, 4, new byte[] { (byte)( addr >> 24 ), (byte)( addr >> 16 ) } ) );
            // Records hold 32 bytes, and only the last may be shorter.
            byte[] data = new byte[Math.Min( 32, byteCount - addr )];
            // Values wrap to a byte, so address 40 gives 280 & 0xFF = 24.
            for( int i = 0; i < data.Length; i++ ) data[i] = (byte)( ( addr + i ) * 7 );
            hex.WriteLine( HexLine( addr & 0xFFFF, 0, data ) );
        }
        hex.WriteLine( HexLine( 0, 1, new byte[0] ) );
        File.WriteAllText( Path.Combine( dir, "image.hex" ), hex.ToString() );
        return dir;
    }

    /// <summary>
    /// Runs the program as a user does and gives back what it printed.
    /// </summary>
    public static String Run( int expected, params String[] args ) {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut( output );
        int code;
        try {
            // Console.Out is restored in finally even if Main throws, so later test output is not
            // captured.
            code = Program.Main( args );
        } finally {
            Console.SetOut( console );
        }
        // On a wrong exit code, the captured output becomes the failure message.
        Assert.True( expected == code, output.ToString() );
        return output.ToString();
    }
}
