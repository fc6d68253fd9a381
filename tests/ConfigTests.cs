/*
 * Checks Config parsing from a temporary params file, with console input replaced by a
 * StringReader so that prompts read scripted answers.
 */
using System;
using System.IO;
using Xunit;

public class ConfigTests {
    private Config Load( String text, String input ) {
        String path = Path.Combine( Files.Temp(), "params.txt" );
        File.WriteAllText( path, text );
        Console.SetIn( new StringReader( input ) );
        return new Config( path );
    }

    [Fact]
    public void QuestionMarkAsksTheConsole() {
        // A ? value is read from the console, and # starts a comment, even after a value.
        Config config = Load( "# comment\nver|?\napp|12 # trailing\n", "2.3.1\n" );
        Assert.Equal( "2.3.1", config.GetStr( "ver" ) );
        Assert.Equal( 12, config.GetInt( "app" ) );
    }

    [Fact]
    public void EnsureIntAsksUntilANumberComes() {
        // The answer x is rejected, and the trimmed 42 becomes the stored value.
        Config config = Load( "addr|abc\n", "x\n 42\n" );
        Assert.Equal( 42, config.EnsureInt( "addr" ) );
        Assert.Equal( "42", config.GetStr( "addr" ) );
    }
}
