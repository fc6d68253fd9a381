/*
 * Checks SolnevoImage on the bundled example firmware and on generated images, and checks
 * IntelHex's checksum and segment handling on hand-written HEX lines.
 */
using System;
using System.IO;
using Xunit;

public class ImageTests {
    [Fact]
    public void ExampleFirmwareLoads() {
        SolnevoImage image = new SolnevoImage( Files.Example( "firmware" ) );
        // 552 bytes make three 256-byte pages, the last holding 40 bytes.
        Assert.Equal( 3, image.PageCount );
        Assert.Equal( 18, image.RecordCount );
        Assert.Contains( "552 bytes", image.ToString() );
        Assert.Equal( 12, image.AppID );
        Assert.Equal( 3, image.PcbID );
        Assert.Equal( 561, image.Version );
        Assert.Equal( 512, image.BootAddr );

        Hex[] last = image.GetPaddedPage( 2 );
        Assert.Equal( 256, last.Length );
        // The last real byte, at address 551, follows the example's (address * 37 + 11) pattern;
        // the padding after it reads 0.
        Assert.Equal( ( 551 * 37 + 11 ) & 0xFF, last[39].GetByte() );
        for( int i = 40; i < 256; i++ ) Assert.Equal( 0, last[i].GetByte() );
        Assert.Equal( 116, image.GetPageCksum( 2 ) );
        Assert.Equal( 128, image.GetPageCksum( 1 ) );
    }

    [Fact]
    public void VerifyTakesAtMost468Pages() {
        // 468 full pages pass Verify; one more byte makes 469 pages and fails.
        Assert.True( new SolnevoImage( Files.Image( 468 * 256 ) ).Verify() );
        SolnevoImage tooLarge = new SolnevoImage( Files.Image( 468 * 256 + 1 ) );
        Assert.Equal( 469, tooLarge.PageCount );
        Assert.False( tooLarge.Verify() );
    }

    [Fact]
    public void BadChecksumThrowsNamingTheLine() {
        String path = Path.Combine( Files.Temp(), "bad.hex" );
        String good = Files.HexLine( 0, 0, new byte[] { 1, 2, 3 } );
        File.WriteAllLines( path, new String[] { good, good.Substring( 0, good.Length - 2 ) +"00" } );
        Exception e = Assert.Throws<Exception>( () => new IntelHex( path ) );
        Assert.Contains( "line 2", e.Message );
    }

    [Fact]
    public void SegmentRecordMovesTheData() {
        String path = Path.Combine( Files.Temp(), "segment.hex" );
        File.WriteAllLines( path, new String[] {
            Files.HexLine( 0, 2, new byte[] { 0x10, 0x00 } ),
            Files.HexLine( 0x0010, 0, new byte[] { 0xAA, 0xBB } ),
            Files.HexLine( 0, 1, new byte[0] )
        } );
        IntelHex hex = new IntelHex( path );
        // Segment 0x1000 sets the base to 0x10000, so the two bytes land at 0x10010 and 0x10011,
        // giving ByteCount 0x10012.
        Assert.Equal( 0x10012, hex.ByteCount );
        Assert.Equal( 1, hex.RecordCount );
        // Page 0x100 starts at 0x10000, while page 0 at offset 0x10 was never written and stays
        // zero.
        Hex[] page = hex.GetPage( 0x100 );
        Assert.Equal( 0xAA, page[0x10].GetByte() );
        Assert.Equal( 0, hex.GetPage( 0 )[0x10].GetByte() );
    }
}
