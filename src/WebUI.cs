/*
 * Builds the web interface and sends it to a device over HTTP. CompileSources minifies every
 * source, patches Classes-0.js, fills sizes and addresses into Classes-a1 to a3, and writes
 * WebUI.htm. ExportSources then records where each minified file goes in sources.ulist, which
 * needs the minified code left by CompileSources in the same Sources object. UploadSources reads
 * that list, zeroes each slot and writes the file into it.
 */
using System;

public class WebUI {
  public void EraseEeprom( String ip, int addrs, int len ) {
    HttpApi api = new HttpApi( ip, 1 );
    while( len > 0 ) {
      // Zeroes the range in writes of at most 256 bytes: 600 bytes go as 256, 256 and 88, at
      // addrs, addrs + 256 and addrs + 512.
      int subsize = len > 256 ? 256 : len;
      byte[] bytes = new byte[subsize];
      for( int i = 0; i < subsize; i++ ) bytes[i] = 0;
      if( !api.WriteEeprom( addrs, bytes ) ) throw new Exception("http response error" );
      len = len-subsize;
      addrs = addrs+subsize;
    }
  }

	public void CreateRunDir( String srcdir, Sources sources ) {
		Helper.CopyFolder( srcdir + "src/s", srcdir + "run/s", true );
		for( int i = 0; i < sources.Size(); i++ ) {
			Source source = sources.GetIdx(i);
			// The run copies hold the unminified code as it stands, including any Replace edits
			// already made.
			Writer.WriteText( source.GetCode(), source.GetRunPath() );
			Console.WriteLine( "created "+ source.GetRunPath() );
		}
	}

	public bool CompileSources( String srcdir, Sources sources, String version, String title ) {
    for( int i = 0; i < sources.Size(); i++ )
      sources.GetIdx(i).Minify();

		// These edits change only the unminified code, so Classes-0.js is minified again to carry
		// them into its min file.
		sources.Get("Classes-0.js").Replace( "/*deploy*/false", "true" );
		sources.Get("Classes-0.js").Replace( "/*version*/\"x.x.x\"", "\"" + version + "\"" );
		sources.Get("Classes-0.js").Minify();

    // Filling in the sizes and addresses lengthens the a1 to a3 files, so it is done again on their
    // unfilled code until the sizes written into them are those of their final minify.
    Source a1 = sources.Get("Classes-a1.js"), a2 = sources.Get("Classes-a2.js"), a3 = sources.Get("Classes-a3.js");
    // Addresses do not move between passes: the min names of a1 to a3 start with "Classes-", so
    // their padded size stays 1000 whatever their minified length.
    String[] codes = { a1.GetCode(), a2.GetCode(), a3.GetCode() };
    String sizes;
    do {
      sizes = a1.GetMinSize() +"|"+ a2.GetMinSize() +"|"+ a3.GetMinSize();
      a1.SetCode( codes[0] );
      a2.SetCode( codes[1] );
      a3.SetCode( codes[2] );
      for( int i = 0; i < sources.Size(); i++ ) {
        String name = sources.GetIdx(i).GetName();
			  sources.Get("Classes-a1.js").Replace( "/*"+name+"|size*/0", sources.Get( name ).GetMinSize()+"" );
			  sources.Get("Classes-a1.js").Replace( "/*"+name+"|addr*/0", sources.GetAddr( name )+"" );
      
			  sources.Get("Classes-a2.js").Replace( "/*"+name+"|size*/0", sources.Get( name ).GetMinSize()+"" );
			  sources.Get("Classes-a2.js").Replace( "/*"+name+"|addr*/0", sources.GetAddr( name )+"" );
      
			  sources.Get("Classes-a3.js").Replace( "/*"+name+"|size*/0", sources.Get( name ).GetMinSize()+"" );
			  sources.Get("Classes-a3.js").Replace( "/*"+name+"|addr*/0", sources.GetAddr( name )+"" );
      }

			sources.Get("Classes-a1.js").Minify();
			sources.Get("Classes-a2.js").Minify();
			sources.Get("Classes-a3.js").Minify();
    } while( !sizes.Equals( a1.GetMinSize() +"|"+ a2.GetMinSize() +"|"+ a3.GetMinSize() ) );

		// The 1000-character cap matches the fixed 1000-byte slot these files get in the layout.
		if( sources.Get("Classes-a1.js").GetMinCode().Length > 1000 )
			throw new Exception( "Classes-a1.js exceeds 1KB" );

    if( sources.Get("Classes-a2.js").GetMinCode().Length > 1000 )
      throw new Exception( "Classes-a2.js exceeds 1KB" );

    if( sources.Get("Classes-a3.js").GetMinCode().Length > 1000 )
      throw new Exception( "Classes-a3.js exceeds 1KB" );

		// The page carries only the style sheet and the Ajax.js code inline.
		String final = "<html><head><title>"+
      title +
      "</title><style>"+
      Reader.ReadText( "lib/style-min.css" ) +
      "</style></head><body><div id='headerDiv'></div><div id='preLoginDiv'></div>"+
      "<div id='bodyDiv'></div><div id='footerDiv'></div><script>"+
			sources.Get("Ajax.js").GetMinCode() +
			"</script></body></html>";

		Writer.WriteText( final, srcdir +"run/WebUI.htm" );
    Writer.WriteText( final, srcdir +"min/WebUI.htm" );

		return true;
	}

	public void ExportSources( String srcdir, Sources sources ) {
		ArrayList<String> list = new ArrayList<String>();
		/********* heading *********/
    list.Add( 10000+"|"+ 1000 +"|"+Reader.ReadText( srcdir + "min/WebUI.htm" ).Length+"|WebUI.htm" );

      for( int i = 0; i < sources.Size(); i++ ) {
        Source source = sources.GetIdx(i);
        String min_name = source.GetMinName(), name = source.GetName();
        list.Add( sources.GetAddr(name) +"|"+ source.GetPaddedSize() +"|"+ source.GetMinSize() +"|"+ min_name);
      }
    
		/******* export list *******/
		String path = srcdir +"sources.ulist";
		Writer.WriteLines( list.ToArray(), path );
		Console.WriteLine( "exported to "+ path );
	}

	public void UploadSources( String srcdir, String ip ) {
		/********* read list *********/
		String path = srcdir +"sources.ulist";
		if( !Reader.FileExists( path ) )
			throw new Exception( "cannot read: "+ path );
		HttpApi api = new HttpApi( ip, 1 );
		String[] list = Reader.ReadLines( path );

		for( int i = 0; i < list.Length; i++ ) {
			String[] temp = list[i].Split('|');
      int addrs = Int32.Parse( temp[0] );
			int len = Int32.Parse( temp[1] );
			int minlen = Int32.Parse( temp[2] );
			String file = temp[3].Trim();
			String fpath = srcdir +"/min/"+ file;
      // The whole padded slot is zeroed before the shorter minified file is written at its start.
      EraseEeprom( ip, addrs, len );
			UploadSource( api, fpath, addrs );
		}
	}

	private void UploadSource( HttpApi api, String path, int addrs ) {
		String text = Reader.ReadText( path );
		int packetsize = 256;
		while( text.Length > 0 ) {
			String packet = "";
			if( text.Length > packetsize ) {
				packet = text.Substring( 0, packetsize );
				text = text.Substring( packetsize );
			} else {
				packet = text.Substring( 0 );
				text = "";
			}
			// ASCII gives one byte per character, with any other character sent as "?", so
			// advancing addrs by the packet length keeps the writes contiguous.
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes( packet );
			if( !api.WriteEeprom( addrs, bytes ) ) throw new Exception( "incorrect api checksum" );
			addrs += packet.Length;
		}
	}
}
