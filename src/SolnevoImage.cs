/*
 * Loads a firmware image description from a directory by reading params.txt through Config and
 * then loading the Intel HEX file it names through IntelHex. The constructor does all parsing up
 * front, so the IDs, packed version and boot address are set only there and are read afterwards.
 * Page queries pass through to the IntelHex instance, and GetPaddedPage fills short pages out to
 * 256 entries.
 */
using System;

public class SolnevoImage : ISolnevoImage
{
    private IntelHex iHex;

    public Config config;

    private string dir;

    private string paramsPath;
    private string hexPath;

    private string verstr;

    public int PageCount { get { return iHex.PageCount; } }
    public int RecordCount { get { return iHex.RecordCount; } }

    private int boot_addr;

    private string hexName;

    private ushort app_id;
    private ushort pcb_id;
    private ushort version;
    private ushort flags;

    public ushort AppID { get { return app_id; } }
    public ushort PcbID { get { return pcb_id; } }
    public ushort Version { get { return version; } }
    public ushort Flags { get { return flags; } }
    public int BootAddr { get { return boot_addr; } }

    public SolnevoImage(string dir)
    {
        this.dir = dir;
        this.paramsPath = this.dir + "/params.txt";

        // params.txt must exist, and the keys path, app, pcb and ver are all read unconditionally,
        // while addr is optional and defaults to 0.
        if (!Reader.FileExists(paramsPath))
            throw new Exception("cannot open: " + paramsPath);

        config = new Config(paramsPath);
        hexName = config.GetStr("path");

        this.hexPath = this.dir + "/" + hexName;
        iHex = new IntelHex(hexPath);


        // The cast keeps only the low 16 bits, so 70000 becomes 4464.
        app_id = (ushort)Int32.Parse(config.GetStr("app"));
        pcb_id = (ushort)Int32.Parse(config.GetStr("pcb"));

        verstr = config.GetStr("ver");
        version = ParseVersion(verstr);



        // Nothing in this class sets flags to anything other than zero.
        flags = 0x0000;

        if (config.Has("addr"))
            boot_addr = config.GetInt("addr");
        else
            boot_addr = 0;
    }

    public bool Verify()
    {
        // 0x1d4 is 468 pages, and 468 × 256 = 119808, which matches the byte count in the message.
        if (PageCount > 0x1d4)//maximum possible # of pages
        {
            Console.WriteLine("exceeds 119808 bytes!");
            return false;
        }
        else
            return true;
    }

    public override string ToString()
    {
        return
            "app-id: " + app_id + "\n" +
            "pcb-id: " + pcb_id + "\n" +
            "version: " + verstr + " [" + version + "]\n" +
            hexName + ":\n " + iHex.PageCount + " pages\n " +
            iHex.RecordCount + " records\n " + iHex.ByteCount + " bytes";
    }

    private ushort ParseVersion(string ver)
    {
        const int maxmajor = 255;
        const int maxminor = 9;
        const int maxrev = 9;

        // Exactly the first three dot-separated parts are used, so extra parts are ignored and
        // fewer than three makes words[n] throw.
        string[] words = ver.Split(new[] { '.' });
        int major = Int32.Parse(words[0]);
        int minor = Int32.Parse(words[1]);
        int rev = Int32.Parse(words[2]);

        if (major > maxmajor || minor > maxminor || rev > maxrev)
            throw new Exception("incorrect version format: " + ver);

        // Major takes the high byte and minor and rev take one nibble each, so "2.3.4" gives 0x234
        // (564).
        return (ushort)((major << 8) | (minor << 4) | rev);
    }

    private Hex[] GetPage(int index)
    {
        return iHex.GetPage(index);
    }

    public Hex[] GetPaddedPage(int index)
    {
        var preHex = GetPage(index);

        // A full page is returned as the same array, not a copy.
        if (preHex.Length == 256)
            return preHex;

        Hex[] postHex = new Hex[256];

        int i = 0;
        for (; i < preHex.Length; i++)
            postHex[i] = preHex[i];

        // The loop continues from where the copy stopped, filling the remaining slots with zero
        // bytes.
        for (; i < postHex.Length; i++)
            postHex[i] = new Hex((byte)0x00);

        return postHex;
    }

    public byte GetPageCksum(int index)
    {
        return iHex.GetPageCksum(index);
    }
}
