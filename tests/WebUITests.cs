/*
 * Builds the example web UI through the webui job, checks the minified, run and list outputs, and
 * then checks the upload into EEPROM slots. BuildExample changes the process's current folder and
 * PATH. xUnit makes a new instance for each test and disposes it afterwards, so the saved values
 * are put back after every test.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

public class WebUITests : IDisposable {
    private String cwd = Directory.GetCurrentDirectory();
    private String path = Environment.GetEnvironmentVariable( "PATH" );

    /// <summary>
    /// Builds the web UI in a temp copy of example/, the current folder set to it and stubs/ on PATH,
    /// and gives back the lines of sources.ulist.
    /// </summary>
    private String[] BuildExample() {
        String dir = Path.Combine( Files.Temp(), "example" );
        Helper.CopyFolder( Path.Combine( Files.Root(), "example" ), dir, true );
        Directory.SetCurrentDirectory( dir );
        // stubs/ goes ahead of the saved PATH with a Unix-style colon separator, so commands found
        // on PATH resolve to stubs/ first.
        Environment.SetEnvironmentVariable( "PATH", Path.Combine( Files.Root(), "stubs" ) +":"+ path );
        Files.Run( 0, "webui", "webui/", "sources.txt", "1.2.3", "Robot" );
        // Each ulist line reads ADDR|SLOT|SIZE|NAME, and the first describes WebUI.htm.
        return File.ReadAllLines( "webui/sources.ulist" );
    }

    public void Dispose() {
        Directory.SetCurrentDirectory( cwd );
        Environment.SetEnvironmentVariable( "PATH", path );
    }

    [Fact]
    public void WebUIBuildsTheSourcesAndTheList() {
        String[] ulist = BuildExample();
        String page = File.ReadAllText( "webui/min/WebUI.htm" );
        Assert.Equal( page, File.ReadAllText( "webui/run/WebUI.htm" ) );
        Assert.Contains( "<title>Robot</title><style>"+ File.ReadAllText( "lib/style-min.css" ) +"</style>", page );
        Assert.Contains( "<script>"+ File.ReadAllText( "webui/min/Ajax-min.js" ) +"</script>", page );
        // The page gets address 10000 and a 1000-byte slot, and SIZE is its length in characters.
        Assert.Equal( "10000|1000|"+ page.Length +"|WebUI.htm", ulist[0] );
        Assert.True( File.Exists( "webui/run/s/favicon.txt" ) );

        String classes = File.ReadAllText( "webui/min/Classes-0-min.js" );
        Assert.Contains( "true", classes );
        Assert.Contains( "\"1.2.3\"", classes );

        String[] names = Helper.FilterComments( File.ReadAllLines( "webui/sources.txt" ) );
        // There is one ulist line per listed source, plus the page line.
        Assert.Equal( names.Length + 1, ulist.Length );
        int addr = 11000;
        for( int i = 0; i < names.Length; i++ ) {
            String name = names[i].TrimStart( '!' );
            // A leading ! marks a source taken from lib/ rather than webui/src/.
            String source = names[i][0] == '!' ? "lib/"+ name : "webui/src/"+ name;
            Assert.Equal( File.ReadAllText( source ), File.ReadAllText( "webui/run/"+ name ) );
            String minName = name.Replace( ".js", "-min.js" );
            int size = File.ReadAllText( "webui/min/"+ minName ).Length;
            // Ajax and Classes- files get fixed 1000-byte slots; any other file's size is rounded
            // up to a hundred and then 100 is added, e.g. 250 gives 300 + 100 = 400.
            int padded = name.StartsWith( "Ajax" ) || name.StartsWith( "Classes-" ) ? 1000 : ( size + 99 ) / 100 * 100 + 100;
            Assert.Equal( addr +"|"+ padded +"|"+ size +"|"+ minName, ulist[i + 1] );
            // Slots are laid end to end from address 11000.
            addr += padded;
        }

        int found = 0;
        foreach( String file in new String[] { "Classes-a1-min.js", "Classes-a2-min.js", "Classes-a3-min.js" } ) {
            // Matches "name":[addr,size] entries in the three class files; each must agree with
            // that file's ulist address and size, and six must be found in all.
            foreach( Match m in Regex.Matches( File.ReadAllText( "webui/min/"+ file ), "\"([^\"]+)\":\\[([^,]+),([^\\]]+)\\]" ) ) {
                String minName = m.Groups[1].Value.Replace( ".js", "-min.js" );
                String line = Array.Find( ulist, l => l.EndsWith( "|"+ minName ) );
                String[] parts = line.Split( '|' );
                // Values are compared as numbers, not text.
                Assert.Equal( Double.Parse( parts[0] ), Double.Parse( m.Groups[2].Value ) );
                Assert.Equal( Double.Parse( parts[2] ), Double.Parse( m.Groups[3].Value ) );
                found++;
            }
        }
        Assert.Equal( 6, found );
    }

    [Fact]
    public void WebUIFailsWhenTheMinifierFails() {
        BuildExample();
        // Appending a broken function makes Main.js invalid, so the build must exit 1.
        File.AppendAllText( "webui/src/Main.js", "function (" );
        // The run must exit 1 within 60 seconds with stubs/ on PATH, and again with the PATH saved
        // at construction.
        Assert.True( Task.Run( () => Files.Run( 1, "webui", "webui/", "sources.txt", "1.2.3", "Robot" ) ).Wait( 60000 ) );
        Environment.SetEnvironmentVariable( "PATH", path );
        Assert.True( Task.Run( () => Files.Run( 1, "webui", "webui/", "sources.txt", "1.2.3", "Robot" ) ).Wait( 60000 ) );
    }

    [Fact]
    public void UploadWritesEachFileInItsSlot() {
        String[] ulist = BuildExample();
        using( TestBoard board = new TestBoard( false ) ) {
            Files.Run( 0, "upload", "webui/", board.Ip );
            byte[] eeprom = board.Eeprom();
            foreach( String line in ulist ) {
                String[] parts = line.Split( '|' );
                int addr = Int32.Parse( parts[0] );
                int slot = Int32.Parse( parts[1] );
                // Files are compared as their ASCII bytes.
                byte[] file = Encoding.ASCII.GetBytes( File.ReadAllText( "webui/min/"+ parts[3] ) );
                // Each slot must hold the minified file followed by zeros up to the slot size.
                for( int i = 0; i < slot; i++ )
                    Assert.Equal( i < file.Length ? file[i] : 0, eeprom[addr + i] );
            }
        }
    }
}
