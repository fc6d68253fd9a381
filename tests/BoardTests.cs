using System;
using Xunit;

public class BoardTests {
    private void AssertWord( int value, byte[] memory, int at ) {
        // Reads two bytes as a big-endian word, so bytes 0x01 and 0x2C give 300.
        Assert.Equal( value, ( memory[at] << 8 ) | memory[at + 1] );
    }

    /// <summary>
    /// The pages from pagesAt, the header words from headerAt and one checksum a page from cksumAt.
    /// </summary>
    private void AssertImage( String dir, byte[] pages, int pagesAt, byte[] eeprom, int headerAt, int cksumAt ) {
        SolnevoImage image = new SolnevoImage( dir );
        for( int p = 0; p < image.PageCount; p++ ) {
            Hex[] page = image.GetPaddedPage( p );
            for( int i = 0; i < 256; i++ )
                Assert.Equal( page[i].GetByte(), pages[pagesAt + p * 256 + i] );
            Assert.Equal( image.GetPageCksum( p ), eeprom[cksumAt + p] );
        }
        AssertWord( image.PageCount, eeprom, headerAt );
        AssertWord( image.AppID, eeprom, headerAt + 2 );
        AssertWord( image.PcbID, eeprom, headerAt + 4 );
        AssertWord( image.Version, eeprom, headerAt + 6 );
        AssertWord( image.Flags, eeprom, headerAt + 8 );
        // The sixth header word must be zero.
        AssertWord( 0, eeprom, headerAt + 10 );
        // The byte after the last page checksum must keep the 0xFF that the board fills fresh
        // memory with.
        Assert.Equal( 0xFF, eeprom[cksumAt + image.PageCount] );
    }

    [Fact]
    public void HttpWritesTheImageFromBootAddr() {
        using( TestBoard board = new TestBoard( false ) ) {
            String dir = Files.Example( "firmware" );
            Files.Run( 0, "http", dir, board.Ip );
            byte[] eeprom = board.Eeprom();
            // Over HTTP the pages start at EEPROM address 512, the example's BootAddr, and the
            // header and checksums sit 120000 and 120500 bytes past it.
            AssertImage( dir, eeprom, 512, eeprom, 512 + 120000, 512 + 120500 );
        }
    }

    [Fact]
    public void SerialWritesFlashAndTheHeader() {
        using( TestBoard board = new TestBoard( true ) ) {
            // The second image holds 300 pages, 76800 bytes, which is over 64 KiB, so extended
            // linear address records and flash writes past 64 KiB are exercised.
            foreach( String dir in new String[] { Files.Example( "firmware" ), Files.Image( 300 * 256 ) } ) {
                Files.Run( 0, "serial", dir, board.Host, "115200", "F" );
                // Serial writes flash from address 0 and puts the header and checksums at EEPROM
                // addresses 121000 and 121500.
                AssertImage( dir, board.Flash(), 0, board.Eeprom(), 121000, 121500 );
            }
        }
    }

    [Fact]
    public void SerialWithoutABoardCannotSync() {
        using( TestBoard board = new TestBoard( false ) ) {
            // Without StartSerial nothing answers on HOST, so the job must report that it cannot
            // sync and never show the write command 0x64, while still exiting 0.
            String output = Files.Run( 0, "serial", Files.Example( "firmware" ), board.Host, "115200", "F" );
            Assert.Contains( "cannot sync device", output );
            Assert.DoesNotContain( "0x64", output );
        }
    }

    [Fact]
    public void EraseZeroesTheEeprom() {
        using( TestBoard board = new TestBoard( true ) ) {
            Files.Run( 0, "erase", board.Host, "115200" );
            byte[] eeprom = board.Eeprom();
            // Erase must zero the first 128000 bytes and leave the next one at 0xFF.
            for( int i = 0; i < 128000; i++ ) Assert.Equal( 0, eeprom[i] );
            Assert.Equal( 0xFF, eeprom[128000] );
        }
    }

    [Fact]
    public void ClearZeroesTheRange() {
        using( TestBoard board = new TestBoard( false ) ) {
            // With ADDR 100 and LEN 600, only bytes 100 to 699 may become zero.
            Files.Run( 0, "clear", board.Ip, "100", "600" );
            byte[] eeprom = board.Eeprom();
            Assert.Equal( 0xFF, eeprom[99] );
            for( int i = 100; i < 700; i++ ) Assert.Equal( 0, eeprom[i] );
            Assert.Equal( 0xFF, eeprom[700] );
        }
    }

    [Fact]
    public void HttpApiReadsBackWhatItWrote() {
        String ip;
        using( TestBoard board = new TestBoard( false ) ) {
            ip = board.Ip;
            HttpApi api = new HttpApi( ip, 1 );
            byte[] data = new byte[] { 1, 200, 3, 250 };
            Assert.True( api.WriteEeprom( 1000, data ) );
            Assert.Equal( data, api.ReadEeprom( 1000, 4 ) );
            // A 4-byte read at 131070 runs past the board's 131072 bytes, so the board answers 400
            // and ReadEeprom, with one try, rethrows.
            Assert.ThrowsAny<Exception>( () => api.ReadEeprom( 131070, 4 ) );
        }
        // After Dispose the listener is closed, so the write gets no answer and returns false
        // instead of throwing.
        Assert.False( new HttpApi( ip, 1 ).WriteEeprom( 0, new byte[] { 1 } ) );
    }
}
