/// <summary>
/// Declares EEPROM reads of a byte count and writes of byte arrays at an address.
/// </summary>
public interface IHttpApi
{
    byte[] ReadEeprom(int addrs, int count);
    bool WriteEeprom(int addrs, byte[] data);
}
