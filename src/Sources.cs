/*
 * Reads the list file under srcdir, without comments, into one Source per line, kept in list
 * order. GetAddr lays the sources out back to back from 11000, each taking its padded size.
 */
using System;

public class Sources {
	private Source[] sources;
	private String srcdir;
	private int start_address = 11000;

	public Sources( String srcdir, String listfile ) {
		this.srcdir = srcdir;
		String[] list = Reader.ReadLines( this.srcdir + listfile );
        list = Helper.FilterComments( list );
		sources = new Source[list.Length];
		for( int i = 0; i < list.Length; i++ ) {
			String line = list[i];
      sources[i] = new Source( this.srcdir, line );
		}
	}

	private int Find( String name ) {
		for( int i = 0; i < sources.Length; i++ ) {
			// The match is case-sensitive and uses the name after any "!" prefix was removed.
			if( sources[i].GetName().Equals( name ) )
				return i;
		}
		Console.WriteLine( "Source Not Found: "+ name );
		return -1;
	}

	public bool Has( String name ) {
    return Find( name ) != -1;
	}

	public Source Get( String name ) {
		int idx = Find( name );
		if( idx == -1 ) return null;
    return sources[idx];
	}

  public Source GetIdx( int index ) {
    return sources[index];
  }

	public int GetAddr( String name ) {
		int idx = Find( name );
		if( idx == -1 ) return 0;
    
    int addrs = start_address;
    // If the first source pads to 1400, the second starts at 12400. Every earlier source must be
    // minified, or GetPaddedSize throws.
    for( int i = 0; i < idx; i++ )
      addrs += sources[i].GetPaddedSize();

    return addrs;
	}
  
  public int Size() {
    return sources.Length;
	}

	public override String ToString() {
		String ret = "";
		for( int i = 0; i < sources.Length; i++ )
			ret = ret + sources[i].ToString() + "\n";
		return ret;
	}
}
