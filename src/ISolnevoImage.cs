/*
 * Declares an image's padded Hex pages, per-page byte checksums, 16-bit identifier fields, boot
 * address and self-verification.
 */
using System;

public interface ISolnevoImage
{
	Hex[] GetPaddedPage(int index);
	byte GetPageCksum(int index);

	int PageCount { get; }
	int RecordCount { get; }

	UInt16 AppID { get; }
	UInt16 PcbID { get; }
	UInt16 Version { get; }
	UInt16 Flags { get; }

	int BootAddr { get; }

	bool Verify();
	String ToString();
}
