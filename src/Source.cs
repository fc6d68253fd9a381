/*
 * Represents one script named in the source list, with its original, minified and run paths and
 * its code held in memory. A leading "!" marks a library read from lib/ instead of srcdir/src/.
 * The code is read at construction and can be edited through SetCode and Replace. Minify turns the
 * current code into the minified text that GetMinSize and GetPaddedSize report on.
 */
using System;

public class Source {
	private String name;
	private String path;
  private String min_name;
	private String path_min;
	private String path_run;
	private bool libs = false;
	private String code = null;
	private String code_min = null;
  private String srcdir = null;
  
  public Source( String srcdir, String name ) {
    this.srcdir = srcdir;
    if( name[0] == '!' ) {
      libs = true;
      name = name.Substring( 1 );
    }
    this.name = name;
    if( libs )
      path = "lib/"+ name;
    else
      path = this.srcdir +"src/"+ name;
		min_name = BuildMinName( name );
		path_min = this.srcdir + "min/"+ min_name;
		path_run = this.srcdir + "run/"+ name;
		code = Reader.ReadText( path );
  }
	public String GetName() {
    return name;
	}
	public String GetPath() {
		return path;
	}
  public String GetMinName() {
    return min_name;
	}
	public String GetMinPath() {
		return path_min;
	}
	public String GetRunPath() {
		return path_run;
	}
	public String GetCode() {
		return code;
	}
	public String GetMinCode() {
		return code_min;
	}
  public int GetMinSize() {
    // Until Minify has succeeded, the size is 0.
    if( code_min == null ) return 0;
    return code_min.Length;
  }

  public void SetCode( String code ) {
    this.code = code;
  }

  public void Replace( String search, String update ) {
    code = code.Replace( search, update );
  }
  
  /// <summary>
  /// Tries three times, then lets a persistent failure, such as a missing jsmin.exe, through.
  /// The minifier shares one temp file, so two calls must not run at once.
  /// </summary>
  public void Minify() {
    int tries = 0;
    while( true ) {
      try {
        Writer.WriteText( code, "temp-min.js" );
        Minifier.MinJS( "temp-min.js", path_min );
        code_min = Reader.ReadText( path_min );
        System.IO.File.Delete( "temp-min.js" );
      } catch {
        // The third failure rethrows the last exception unchanged.
        if( ++tries == 3 ) throw;
        Console.WriteLine( "retrying "+ path_min );
        continue;
      }
      break;
    } 
  }

  public int GetPaddedSize() {
    if( code_min == null )
      throw new Exception( "source code is null" );
    // Names starting this way get a fixed 1000-byte slot, but Minify must still have run, because
    // the null check comes first.
    if( min_name.IndexOf("Ajax-min") == 0 || min_name.IndexOf("Core-min") == 0 || min_name.IndexOf("Classes-") == 0 )
      return 1000;
    int len = code_min.Length;
    int large = (len/100)*100;
    int small = len%100;
    if( small != 0 ) large = large+100;
    // Any other size rounds up to a whole hundred plus one spare hundred: 1234 gives 1200 + 100 +
    // 100 = 1400, and 1200 gives 1300.
    return large+100;
  }

  private String BuildMinName( String name ) {
    // Splits at the first dot: "app.js" gives "app-min.js", "a.b.js" gives "a-min.b.js", and a
    // name without a dot gives null.
    int index = name.IndexOf( '.' );
    if( index == -1 ) return null;
    String head = name.Substring( 0, index );
    String foot = name.Substring( index+1 );
    return head +"-min."+ foot;
  }

	public override String ToString() {
		return name +" {"+ path +", "+ path_min +"}";
	}
}
