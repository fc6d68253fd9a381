/*
 * Loads a line-based settings file into a map of lowercased keys, asks on the console for any
 * value written as "?", and serves typed reads of it. After "#" comments are removed, each line is
 * either "key" alone, stored with a null value, or "key|value". The Ensure methods keep prompting
 * until a value passes their check, then store the accepted form back.
 */
using System;
using System.Collections.Generic;

public class Config {
	private String path;
	private Dictionary<String,String> map = new Dictionary<String,String>();
    /// <summary>
    /// Holds only the keys that were given a value, in file order; ToString walks this list, so
    /// bare keys are not printed.
    /// </summary>
    private ArrayList<String> keys = new ArrayList<String>();

	public Config( String path ) {

		this.path = path;
		String[] lines = Reader.ReadLines( path );
        lines = Helper.FilterComments( lines );

		for( int i = 0; i < lines.Length; i++ ){
			String line = lines[i];

			if( line.IndexOf('|') == -1 ) {
				// Keys are stored lowercased, but Has and GetStr do not lowercase their argument,
				// so callers must pass lowercase names.
				String key = line.ToLower().Trim();
				// Dictionary.Add throws on a repeated key, so each key may appear only once, and
				// "Port" and "port" count as the same key.
				map.Add( key, null );
			} else {
				String key = line.Split('|')[0].ToLower().Trim();
				// Only the text between the first and second bars is kept: "a|b|c" gives key "a"
				// and value "b".
				String val = line.Split('|')[1].Trim();
                if( val.Equals( "?" ) ) {
				    Console.Write( key +": " );
                    val = ConsoleIn.GetStringInput();
                }
				map.Add( key, val );
                keys.Add( key );
            }
		}
	}

	public override String ToString() {
		String temp = "loaded "+ path +"\n\n";
		for( int i = 0; i < keys.Size(); i++ ) {
			String key = keys.ToArray()[i];
			String val = map[key];
			if( val == null ) {
				val = "[none]";
			}
			if( i != 0 ) {
				temp = temp +"\n";
			}
			temp = temp +"  "+ key +"\t= "+ val;
		}
		return temp;
	}

	public void Set( String key, String val ) {
        if( Has( key ) ) {
            map.Remove( key );
        }
		map.Add( key, val );
	}

	public bool Has( String key ){
		return map.ContainsKey( key );
	}

	public String GetStr( String key ) {
		if( !Has( key ) ) throw new Exception( "no config for: "+ key );
		return map[key];
	}

	public int GetInt( String key ) {
		return Int32.Parse( GetStr( key ) );
	}

    public String[] GetStrArray( String key, char separator ) {
        // Each piece is trimmed: " a, b ,c" with ',' gives {"a", "b", "c"}.
        String[] array = GetStr( key ).Split(separator);
        for( int i = 0; i < array.Length; i++ )
            array[i] = array[i].Trim();
        return array;
    }

    public int[] GetIntArray( String key, char separator ) {
		String[] arr = GetStr( key ).Split(separator);
		int[] ret = new int[arr.Length];
		for( int i = 0; i < arr.Length; i++ ) {
			arr[i] = arr[i].Trim();
            // " 1, 2 ,3" with ',' gives {1, 2, 3}; any piece that is not a number makes
            // Int32.Parse throw.
            ret[i] = Int32.Parse( arr[i] );
		}
		return ret;
	}

	public String EnsureStr( String key, String[] set ) {
		String val = GetStr( key );
		while( true ) {
			foreach( String s in set ) {
				// The match is exact and case-sensitive, and the accepted value is saved back
				// through Set.
				if( val.Equals( s ) ) {
					Set( key, val );
					return val;
				}
			}
			Console.Write( key +": " );
			val = ConsoleIn.GetStringInput();
		}
	}

	public int EnsureInt( String key ) {
		String val = GetStr( key );
		while( true ) {
			int ret = 0;
			try {
				ret = Int32.Parse( val );
				// The parsed number is stored back, so a typed "+7" is saved as "7".
				Set( key, ret +"" );
				return ret;
			} catch { }
			Console.Write( key +": " );
			val = ConsoleIn.GetStringInput();
		} 
	}
}
