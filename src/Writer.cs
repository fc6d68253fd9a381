/*
 * Writes text or lines to a path through File, with the content argument first.
 */
using System;
using System.IO;

public class Writer {
    public static void WriteText( String text, String path ) {
        File.WriteAllText( path, text );
    }

    public static void WriteLines( String[] lines, String path ) {
        File.WriteAllLines( path, lines );
    }
}
