using System;
using System.IO;
 
public class Helper {
    /// <summary>
    /// end is exclusive: Subset(a, 256, 300) returns 44 items. It throws if the range leaves the
    /// array.
    /// </summary>
    public static T[] Subset<T>( T[] original, int start, int end ) {
        int length = end - start;
        T[] sub = new T[length];
        for( int i = 0; i < length; i++ )
            sub[i] = original[start + i];
        return sub;
    }

    public static String[] FilterComments( String[] lines ) {
        ArrayList<String> list = new ArrayList<String>();
        for( int i = 0; i < lines.Length; i++ ) {
            String line = lines[i];
            line = line.Trim();//remove front and end white space
            if( line.Length == 0 ) continue;//skip empty lines
            if( line[0] == '#' ) continue;//skip entire line comment
            // Everything after the first '#' is dropped, including a '#' inside a value.
            if( line.IndexOf('#') != -1 ) {
                line = line.Split('#')[0].Trim();//remove end comment
            }
            list.Add( line.Trim() );
        }
        return list.ToArray();
    }

    /// <summary>
    /// Cuts the text into pieces of length characters, plus a shorter last piece: 250 characters at
    /// 100 give 100, 100, 50. A length of 0 or less never ends the loop.
    /// </summary>
    public static String[] SplitText( String text, int length ) {
        ArrayList<String> list = new ArrayList<String>();
        while( text.Length >= length ) {
            String temp = text.Substring( 0, length );
            text = text.Substring( length );
            list.Add( temp );
        }
        if( text.Length > 0 ) list.Add( text );
        return list.ToArray();
    }

    public static void CopyFolder( String sourceDirName, String destDirName, bool copySubDirs ) {
        DirectoryInfo dir = new DirectoryInfo( sourceDirName );
        if( ! dir.Exists ) {
            throw new Exception( "Source directory does not exist or could not be found: " + sourceDirName );
        }

        DirectoryInfo[] dirs = dir.GetDirectories();
        // If the destination directory doesn't exist, create it.
        if( !Directory.Exists( destDirName ) ) {
            Directory.CreateDirectory( destDirName );
        }

        // Get the file contents of the directory to copy.
        FileInfo[] files = dir.GetFiles();
        
        foreach( FileInfo file in files ) {
            // Create the path to the new copy of the file.
            String temppath = Path.Combine( destDirName, file.Name );
            // Copy the file.
            file.CopyTo( temppath, true );
        }
        
        // If copySubDirs is true, copy the subdirectories.
        if( copySubDirs ) {
            foreach( DirectoryInfo subdir in dirs ) {
                // Create the subdirectory.
                String temppath = Path.Combine( destDirName, subdir.Name );

                // Copy the subdirectories.
                CopyFolder( subdir.FullName, temppath, copySubDirs );
            }
        }
    }
}
