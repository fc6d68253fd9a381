/*
 * Picks a job from the first argument and checks only that enough arguments follow it; an unknown
 * job or too few arguments prints the usage text. Main returns 0 on success and 1 on usage errors,
 * on a failed image check, or on any exception, printing the exception's message rather than a
 * trace. The serial and http jobs load and verify a firmware image first, and webui runs three
 * build steps in order on one Sources object.
 */
using System;

public class Program {
    private const String USAGE =
        "usage:\n" +
        "  serial DIR PORT BAUD TARGET     program the firmware in DIR through the bootloader (TARGET F or E)\n" +
        "  http DIR IP                     write the firmware in DIR to the EEPROM over HTTP\n" +
        "  erase PORT BAUD                 erase the EEPROM through the bootloader\n" +
        "  webui SRCDIR LIST VERSION TITLE build the web UI\n" +
        "  upload SRCDIR IP                upload the web UI\n" +
        "  clear IP ADDR LEN               zero LEN bytes of the EEPROM from ADDR";

    public static int Main( String[] args ) {
        try {
            // With no arguments the job is empty and falls through to the usage text.
            String job = args.Length > 0 ? args[0] : "";
            if( job.Equals( "serial" ) && args.Length >= 5 ) {
                SolnevoImage image = Load( args[1] );
                if( image == null ) return 1;
                // Only the first character of TARGET is passed; an empty TARGET throws, and the
                // catch below reports it.
                new SolnevoProg().Program( image, args[2], Int32.Parse( args[3] ), args[4][0] );
            } else if( job.Equals( "http" ) && args.Length >= 3 ) {
                SolnevoImage image = Load( args[1] );
                if( image == null ) return 1;
                new SolnevoProg().Program( image, args[2] );
            } else if( job.Equals( "erase" ) && args.Length >= 3 ) {
                // Int32.Parse throws on a BAUD that is not a number, which reaches the catch and
                // returns 1.
                new SolnevoProg().Erase( args[1], Int32.Parse( args[2] ) );
            } else if( job.Equals( "webui" ) && args.Length >= 5 ) {
                Sources sources = new Sources( args[1], args[2] );
                WebUI webui = new WebUI();
                // The build steps run in this order on the same Sources, read from SRCDIR and the
                // list file.
                webui.CreateRunDir( args[1], sources );
                webui.CompileSources( args[1], sources, args[3], args[4] );
                webui.ExportSources( args[1], sources );
            } else if( job.Equals( "upload" ) && args.Length >= 3 ) {
                new WebUI().UploadSources( args[1], args[2] );
            } else if( job.Equals( "clear" ) && args.Length >= 4 ) {
                new WebUI().EraseEeprom( args[1], Int32.Parse( args[2] ), Int32.Parse( args[3] ) );
            } else {
                Console.WriteLine( USAGE );
                return 1;
            }
            return 0;
        } catch( Exception e ) {
            Console.WriteLine( e.Message );
            return 1;
        }
    }

    /// <summary>
    /// Prints the config and the image summary before verifying, so a failing image still shows
    /// them; null tells Main to return 1.
    /// </summary>
    private static SolnevoImage Load( String dir ) {
        SolnevoImage image = new SolnevoImage( dir );
        Console.WriteLine( image.config );
        Console.WriteLine();
        Console.WriteLine( image );
        if( !image.Verify() ) return null;
        return image;
    }
}
