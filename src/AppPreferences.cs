/*
 * Holds the server base URL that page paths get appended to.
 */
namespace LordeNex
{
    public class AppPreferences
    {
        public string ServerURL { get; set; } = "http://localhost";
    }
}
