using System;

public class Minifier {
    /// <summary>
    /// A failed run throws, so a stale output file is never read back as the result.
    /// </summary>
    public static void MinJS( String in_path, String out_path ) {
        Console.WriteLine( "created "+ out_path +" ..." );
        System.Diagnostics.Process process = new System.Diagnostics.Process();
        process.StartInfo.FileName = "jsmin.exe";
        // Paths are quoted so that spaces survive; -clobber overwrites the output.
        process.StartInfo.Arguments = "\""+ in_path +"\" -o \""+ out_path +"\" -clobber";
        process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
        process.StartInfo.CreateNoWindow = true;
        process.Start();
        process.WaitForExit();
        if( process.ExitCode != 0 ) throw new Exception( "jsmin.exe failed on "+ in_path );
    }
}
