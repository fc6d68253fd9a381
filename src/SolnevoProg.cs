/*
 * Writes a firmware image to a device, either by HTTP writes into its EEPROM or through a serial
 * bootloader. Both paths store every padded page, then a block of two-byte header fields, then one
 * checksum byte per page, at fixed offsets from a base address. The serial path must run
 * PrepResetButton, open the port and pass SyncBootloader before any SendAddress and ProgramPage
 * pairs. Each serial exchange is resent up to TRIES times and flushes the port after a bad reply.
 * After the last failure it closes the port and throws.
 */
using System;

public class SolnevoProg : ISolnevoProg {
    /// <summary>
    /// This attempt count is shared by every serial exchange.
    /// </summary>
    private int TRIES = 5;

    /// <summary>
    /// Splits the number into big-endian bytes and keeps only the low 16 bits: 300 gives {0x01,
    /// 0x2C}.
    /// </summary>
    private byte[] ToBytes( int number ) {
        byte upper = (byte)(number >> 0x8);
        byte lower = (byte)(number & 0xFF);
        return new byte[] { upper, lower };
    }

    public void Program( SolnevoImage solnevoImg, String ip ) {
        int addrs = solnevoImg.BootAddr;
        HttpApi api = new HttpApi( ip, 1 );
        byte[] cksum = new byte[ solnevoImg.PageCount ];
        for( int i = 0; i < solnevoImg.PageCount; i++ ) {
            Hex[] page_data = solnevoImg.GetPaddedPage( i );
            cksum[i] = solnevoImg.GetPageCksum( i );
            byte[] page = Hex.ByteArray( page_data );
            // Pages sit 256 bytes apart, so page 3 goes to BootAddr + 768.
            if( !api.WriteEeprom( addrs + (i*256), page ) ) throw new Exception( "http response error" );
        }
        // The header fields follow from offset 120000 in two-byte steps: page count, app id, pcb
        // id, version, flags, then two zero bytes. The checksum bytes start at 120500.
        if( !api.WriteEeprom( addrs + 120000, ToBytes( solnevoImg.PageCount ) ) ) throw new Exception( "write checksum error" );
        if( !api.WriteEeprom( addrs + 120002, ToBytes( solnevoImg.AppID ) ) ) throw new Exception( "write checksum error" );
        if( !api.WriteEeprom( addrs + 120004, ToBytes( solnevoImg.PcbID ) ) ) throw new Exception( "write checksum error" );
        if( !api.WriteEeprom( addrs + 120006, ToBytes( solnevoImg.Version ) ) ) throw new Exception( "write checksum error" );
        if( !api.WriteEeprom( addrs + 120008, ToBytes( solnevoImg.Flags ) ) ) throw new Exception( "write checksum error" );
        if( !api.WriteEeprom( addrs + 120010, new byte[2] ) ) throw new Exception( "write checksum error" );
        if( !api.WriteEeprom( addrs + 120500, cksum ) ) throw new Exception( "write checksum error" );
    }

    public void Program( SolnevoImage solnevoImg, String port, int baud, char target ) {
        PrepResetButton();
        Serial com = new Serial();
        com.OpenPort( port, baud );
        // If the sync fails, SyncBootloader has already closed the port, and this method returns
        // without writing anything.
        if( !SyncBootloader( com ) ) return;

        Hex[] checksums = new Hex[ solnevoImg.PageCount ];
        for( int page = 0; page < solnevoImg.PageCount; page++ ) {
            // Page n is addressed at n * 128, so page 2 goes to address 256.
            SendAddress( com, (ushort)( page * 128 ) );
            ProgramPage( com, target, solnevoImg.GetPaddedPage( page ) );
            checksums[page] = new Hex( solnevoImg.GetPageCksum( page ) );
        }

        byte[] pagecount_bytes = ToBytes( solnevoImg.PageCount );
        byte[] appid_bytes = ToBytes( solnevoImg.AppID );
        byte[] version_bytes = ToBytes( solnevoImg.Version );
        byte[] pcbid_bytes = ToBytes( solnevoImg.PcbID );
        byte[] flags_bytes = ToBytes( solnevoImg.Flags );
        // Target 'E' puts the header at 60000 and any other target at 60500; the header and
        // checksums are always written with target 'E'.
        ushort base_addr = (ushort)((target == 'E') ? 60000 : 60500);

        SendAddress( com, base_addr );
        ProgramPage( com, 'E', new Hex[] {
            new Hex( pagecount_bytes[0] ), new Hex( pagecount_bytes[1] ),
            new Hex( appid_bytes[0] ), new Hex( appid_bytes[1] ),
            new Hex( pcbid_bytes[0] ), new Hex( pcbid_bytes[1] ),
            new Hex( version_bytes[0] ), new Hex( version_bytes[1] ),
            new Hex( flags_bytes[0] ), new Hex( flags_bytes[1] ),
            new Hex( (byte)0 ), new Hex( (byte)0 )
        });

        // ProgramPage rejects more than 256 bytes. With more than 256 pages, the checksums
        // therefore go in two writes: the first 256 at base + 250 and the rest at base + 378. That
        // is 128 further on, the same step as between image pages.
        if( checksums.Length > 256 ) {
            SendAddress( com, (ushort)(base_addr + 250) );
            ProgramPage( com, 'E', Helper.Subset( checksums, 0, 256 ) );
            SendAddress( com, (ushort)(base_addr + 378) );
            ProgramPage( com, 'E', Helper.Subset( checksums, 256, checksums.Length ) );
        } else {
            SendAddress( com, (ushort)(base_addr + 250) );
            ProgramPage( com, 'E', checksums );
        }

        com.ClosePort();
    }

    public void Erase( String port, int baud ) {
        PrepResetButton();
        Serial com = new Serial();
        com.OpenPort( port, baud );
        if( !SyncBootloader( com ) ) return;

        ArrayList<Hex> list = new ArrayList<Hex>();
        // Writes 500 pages of 256 zero bytes at p * 128; the last one is at 63872, which still
        // fits in a ushort.
        for( int i = 0; i < 256; i++ ) list.Add( new Hex( "0x00" ) );
        for( int p = 0; p < 500; p++ ) {
            SendAddress( com, (ushort)(p * 128) );
            ProgramPage( com, 'E', list.ToArray() );
        }
        
        com.ClosePort();
    }

    /// <summary>
    /// Requests length bytes with command 0x74, the length high byte first, the target and 0x20. It
    /// then reads exactly length bytes framed by 0x14 before and 0x10 after. A wrong framing byte
    /// flushes the port and restarts the whole request.
    /// </summary>
    private Hex[] DownloadPage( Serial com, char target, ushort length ) {
        Hex high = new Hex( (byte)( length >> 0x8 ) );
        Hex low  = new Hex( (byte)( length & 0xFF ) );

        for( int tries = 0; tries < TRIES; tries++ ) {
            Console.WriteLine( "sent: "+ new Hex("0x74") +" "+ high +" "+ low +" "+ new Hex("0x20") );
            com.SendByte( 0x74 );
            com.SendByte( high.GetByte() );
            com.SendByte( low.GetByte() );
            com.SendByte( (byte)target );
            com.SendByte( 0x20 );

            try {
                com.WaitForResponse();
                com.ExpectResponse( new Hex( "0x14" ) );
            } catch {
                com.Flush();
                continue;
            }

            ArrayList<Hex> list = new ArrayList<Hex>();
            Console.WriteLine("recv: ");
            for( int remaining = length; remaining > 0; remaining-- ) {
                com.WaitForResponse();
                Hex hex = com.NextHex();
                list.Add( hex );
                Console.Write( hex +" " );
            }
            Console.WriteLine();
            try {
                com.WaitForResponse();
                com.ExpectResponse( new Hex( "0x10" ) );
            } catch {
                com.Flush();
                continue;
            }
            return list.ToArray();
        }
        com.ClosePort();
        throw new Exception( "downloading failed" );
    }

    private void ProgramPage( Serial com, char target, Hex[] data ) {
        if( data.Length > 256 ) throw new Exception( "page size exceeds 256 bytes" );
        // The length goes high byte first: 256 data bytes give 0x01 0x00.
        byte high = (byte)( data.Length >> 0x8 );
        byte low  = (byte)( data.Length & 0xFF );
        Console.WriteLine( "sent: " );
        Console.Write( new Hex( (byte)0x64 ).ToString() +" " );
        Console.Write( new Hex( high ).ToString() +" " );
        Console.Write( new Hex( low ).ToString() +" " );
        Console.Write( new Hex( target ).ToString() +" " );
        Console.WriteLine();

        // Each attempt resends the full frame, header, data and trailing space, and succeeds only
        // if 0x14 and then 0x10 come back in that order.
        for( int tries = 0; tries < TRIES; tries++ ) {
            com.SendByte( 0x64 );
            com.SendByte( high );
            com.SendByte( low );
            com.SendByte( (byte)target );
            foreach( Hex hex in data ) {
                Console.Write( hex.ToString() +" " );
                com.SendByte( hex.GetByte() );
            }
            com.SendByte( 0x20 );//space
            Console.WriteLine();

            try {
                com.WaitForResponse();
                com.ExpectResponse( new Hex( "0x14" ) );
                com.WaitForResponse();
                com.ExpectResponse( new Hex( "0x10" ) );
            } catch {
                com.Flush();
                continue;
            }
            return;
        }
        com.ClosePort();
        throw new Exception( "programming failed" );
    }

    private void PrepResetButton() {
        Console.WriteLine();
        Console.WriteLine( "hold reset, hit enter, release reset" );
        // Blocks until any key is pressed, without echoing it, so the user can reset the device
        // before the sync bytes go out.
        Console.ReadKey( true );
    }

    private bool SyncBootloader( Serial com ) {
        for( int tries = 0; tries < TRIES; tries++ ) {
            Console.WriteLine( "sent: 0x75 0x20" );
            com.SendByte( 0x75 );//u
            com.SendByte( 0x20 );//space

            // Waits 500 ms and then reads without WaitForResponse. It expects 0x14, three fixed
            // bytes and 0x10; any mismatch flushes the port and sends the sync again.
            System.Threading.Thread.Sleep( 500 );

            try {
                com.ExpectResponse( new Hex( "0x14" ) );//ACK
                com.ExpectResponse( new Hex( "0x1E" ) );
                com.ExpectResponse( new Hex( "0x97" ) );
                com.ExpectResponse( new Hex( "0x05" ) );
                com.ExpectResponse( new Hex( "0x10" ) );
                Console.WriteLine( "connection synced" ); Console.WriteLine();
                return true;
            } catch {
                com.Flush();
            }
        }
        // After the last try the port is closed here, so callers only need to return.
        Console.WriteLine( "cannot sync device" );
        com.ClosePort();
        return false;
    }

    private void SendAddress( Serial com, ushort addrs ) {
        // Unlike lengths, the address goes low byte first: 60500 (0xEC54) is sent as 0x55 0x54
        // 0xEC 0x20.
        Hex low  = new Hex( (byte)( addrs & 0xFF ) );
        Hex high = new Hex( (byte)( addrs >> 0x8 ) );

        for( int tries = 0; tries < TRIES; tries++ ) {
            Console.WriteLine( "sent: "+ new Hex( (byte)0x55 ) +" "+ low +" "+ high +" "+ new Hex( "0x20" ) );
            com.SendByte( 0x55 );//U
            com.SendByte( low.GetByte() );
            com.SendByte( high.GetByte() );
            com.SendByte( 0x20 );//space

            try {
                com.WaitForResponse();
                com.ExpectResponse( new Hex( "0x14" ) );
                com.WaitForResponse();
                com.ExpectResponse( new Hex( "0x10" ) );
            } catch {
                com.Flush();
                continue;
            }
            return;
        }
        com.ClosePort();
        throw new Exception( "cannot send address" );
    }
}
