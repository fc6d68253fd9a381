using System;

public interface IHex
{
	/// <summary>
	/// Get the Intel hex string for this hex file instance (ie: "0123")
	/// </summary>
	String GetPair();

	/// <summary>
	/// Get the value of this hex value as a little endian byte.
	/// </summary>
	byte GetByte();

    /// <summary>
    /// Almost an exact copy of GetPair except it returns the hex value as a
    /// string, but with the preceding "0x".  Used for verification as it
    /// displays the string in C array format with comma delimeters
    /// </summary>
    String ToHexStr();

	/// <summary>
	/// Overrides the object string form; implementations may return the same text as GetPair or
	/// ToHexStr.
	/// </summary>
	String ToString();
	/// <summary>
	/// Compares against the concrete Hex type rather than IHex.
	/// </summary>
	bool Equals(Hex h);
}
