/*
 * Exposes five GBAAPI-prefixed names as public static string fields, which can be read without an
 * instance; the constructor does nothing.
 */
namespace Galsarix.Ics.Client.Api.Mamut;

public class MamutApi
{
    public MamutApi()
    {
    }

    public static string Gba = "GBAAPI.Gba";
    public static string ConnectInfo = "GBAAPI.Connectinfo";
    public static string Trans = "GBAAPI.Trans";
    public static string TransLine = "GBAAPI.TransLine";
    public static string Contact = "GBAAPI.Contact";
}
