/*
 * The constructor parses each nonblank line through ParseLine, which checks its shape and
 * checksum, then acts on the record type; data records go through Store into a growing memory
 * array and are also kept in file order as Hex arrays. byteCount is the highest address written
 * plus one, and any address below it that no record wrote reads as zero. Pages are 256-byte slices
 * of memory up to byteCount, and GetPageCksum gives the 8-bit sum of one page.
 */
using System;

/// <summary>
/// Reads an Intel HEX file into memory: data records (00) go to their addresses, with extended
/// segment (02) and extended linear (04) addresses; 01 ends the file and other types are skipped.
/// </summary>
public class IntelHex : IIntelHex {
    private byte[] memory = new byte[0];
    private int byteCount = 0;
    private ArrayList<Hex[]> records = new ArrayList<Hex[]>();

    /// <summary>
    /// Rounds up: 257 bytes give (257 + 255) / 256 = 2 pages.
    /// </summary>
    public int PageCount { get { return ( byteCount + 255 ) / 256; } }
    public int RecordCount { get { return records.Size(); } }
    public int ByteCount { get { return byteCount; } }

    public IntelHex( String path ) {
        String[] lines = Reader.ReadLines( path );
        int baseAddr = 0;
        for( int n = 0; n < lines.Length; n++ ) {
            String line = lines[n].Trim();
            if( line.Length == 0 ) continue;
            // Lines are numbered from 1 for the error messages.
            byte[] bytes = ParseLine( line, n + 1 );
            // bytes[0] is the record's data length, and ParseLine has checked that the line holds
            // exactly that many data bytes, so bytes[4 + i] stays in range.
            Hex[] data = new Hex[bytes[0]];
            for( int i = 0; i < data.Length; i++ )
                data[i] = new Hex( bytes[4 + i] );
            int type = bytes[3];
            if( type == 0x00 ) {
                // The address field is big-endian in bytes 1 and 2 and is added to the current
                // base, e.g. base 0x10000 plus 0x0010 stores at 0x10010.
                Store( baseAddr + ( ( bytes[1] << 8 ) | bytes[2] ), data );
                records.Add( data );
            } else if( type == 0x01 ) {
                // The end-of-file record stops parsing; later lines are never read.
                break;
            } else if( type == 0x02 ) {
                // The segment base is the 16-bit value times 16, so 0x1000 gives 0x10000.
                baseAddr = ( ( bytes[4] << 8 ) | bytes[5] ) << 4;
            } else if( type == 0x04 ) {
                // The linear base is the 16-bit value shifted into the upper half, so 0x0001 gives
                // 0x10000.
                baseAddr = ( ( bytes[4] << 8 ) | bytes[5] ) << 16;
            }
        }
    }

    private byte[] ParseLine( String line, int number ) {
        // The shortest record is a colon plus ten hex digits for length, address, type and
        // checksum, and any valid record has an odd length.
        if( line[0] != ':' || line.Length < 11 || line.Length % 2 == 0 )
            throw new Exception( "bad record in line "+ number +": "+ line );
        byte[] bytes = new byte[( line.Length - 1 ) / 2];
        int sum = 0;
        for( int i = 0; i < bytes.Length; i++ ) {
            bytes[i] = Convert.ToByte( line.Substring( 1 + i * 2, 2 ), 16 );
            sum += bytes[i];
        }
        // All bytes, checksum included, must sum to 0 mod 256, and the byte count must equal the
        // data length plus five; both failures report a checksum error.
        if( ( sum & 0xFF ) != 0 || bytes.Length != bytes[0] + 5 )
            throw new Exception( "checksum error in line "+ number +": "+ line );
        return bytes;
    }

    private void Store( int addr, Hex[] data ) {
        int end = addr + data.Length;
        if( end > memory.Length )
            Array.Resize( ref memory, Math.Max( end, memory.Length * 2 ) );
        for( int i = 0; i < data.Length; i++ )
            memory[addr + i] = data[i].GetByte();
        // byteCount keeps the highest end seen, so a record at a lower address never shrinks it.
        if( end > byteCount ) byteCount = end;
    }

    public Hex[] GetPage( int index ) {
        int start = index * 256;
        // The last page is cut at byteCount, so it can be shorter than 256.
        int end = Math.Min( start + 256, byteCount );
        Hex[] page = new Hex[end - start];
        for( int i = 0; i < page.Length; i++ )
            page[i] = new Hex( memory[start + i] );
        return page;
    }

    public byte GetPageCksum( int index ) {
        int sum = 0;
        foreach( Hex hex in GetPage( index ) )
            sum += hex.GetByte();
        // The cast keeps the low eight bits of the sum, so 300 becomes 44.
        return (byte)sum;
    }

    public Hex[] GetRecord( int index ) {
        // The index counts data records in file order, not by address.
        return records[index];
    }

    public override String ToString() {
        return RecordCount +" records, "+ ByteCount +" bytes, "+ PageCount +" pages";
    }
}
