/*
 * Exposes hex data as indexed pages and records of Hex values, with counts of each.
 */
using System;

public interface IIntelHex
{
	Hex[] GetPage(int index);
	Hex[] GetRecord(int index);

	int PageCount { get; }
	int RecordCount { get; }

	String ToString();
}
