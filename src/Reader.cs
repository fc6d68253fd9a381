/*
 * Static wrappers over File that read all lines or all text, or check whether a file exists.
 */
using System;
using System.IO;

public class Reader {
    public static String[] ReadLines( String path ) {
        return File.ReadAllLines( path );
    }

    public static String ReadText( String path ) {
        return File.ReadAllText( path );
    }

    public static bool FileExists( String path ) {
        return File.Exists( path );
    }
}
