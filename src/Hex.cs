/*
 * Wraps one byte, built from a byte, the low eight bits of a char, or base-16 text, and shows it
 * as two uppercase hex digits with or without a 0x prefix.
 */
using System;

public class Hex : IHex {
    private byte value;

    public Hex( byte value ) {
        this.value = value;
    }

    public Hex( char value ) {
        this.value = (byte)value;
    }

    /// <summary>
    /// Reads "0x14" or "14".
    /// </summary>
    public Hex( String text ) {
        // Text worth more than 0xFF throws OverflowException, and text that is not hex throws
        // FormatException.
        this.value = Convert.ToByte( text, 16 );
    }

    public String GetPair() {
        // X2 pads to two uppercase digits, so 10 gives 0A.
        return value.ToString( "X2" );
    }

    public byte GetByte() {
        return value;
    }

    public String ToHexStr() {
        return "0x"+ GetPair();
    }

    public override String ToString() {
        return ToHexStr();
    }

    public bool Equals( Hex h ) {
        // Compares byte values, not references; a null argument gives false.
        return h != null && h.GetByte() == value;
    }

    public static byte[] ByteArray( Hex[] hexes ) {
        byte[] bytes = new byte[hexes.Length];
        for( int i = 0; i < hexes.Length; i++ )
            bytes[i] = hexes[i].GetByte();
        return bytes;
    }
}
