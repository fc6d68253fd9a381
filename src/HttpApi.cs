using System;
using System.Net.Http;

/// <summary>
/// The board's EEPROM over HTTP: each request is sent up to tries times before it counts as failed.
/// </summary>
public class HttpApi : IHttpApi {
    private static HttpClient client = new HttpClient();
    private String ip;
    private int tries;

    public HttpApi( String ip, int tries ) {
        this.ip = ip;
        this.tries = tries;
    }

    /// <summary>
    /// The board answers the 8-bit sum of the bytes it wrote, in decimal.
    /// </summary>
    public bool WriteEeprom( int addrs, byte[] data ) {
        int sum = 0;
        foreach( byte b in data ) sum += b;
        for( int i = 0; i < tries; i++ ) {
            try {
                HttpResponseMessage res = client.PostAsync( "http://"+ ip +"/eeprom?addr="+ addrs, new ByteArrayContent( data ) ).Result;
                if( res.IsSuccessStatusCode && Int32.Parse( res.Content.ReadAsStringAsync().Result.Trim() ) == ( sum & 0xFF ) )
                    return true;
            } catch { }
        }
        return false;
    }

    public byte[] ReadEeprom( int addrs, int count ) {
        for( int i = 1; ; i++ ) {
            try {
                HttpResponseMessage res = client.GetAsync( "http://"+ ip +"/eeprom?addr="+ addrs +"&len="+ count ).Result;
                res.EnsureSuccessStatusCode();
                return res.Content.ReadAsByteArrayAsync().Result;
            } catch {
                if( i >= tries ) throw;
            }
        }
    }
}
