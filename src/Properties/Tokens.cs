/*
 * Holds token-name constants; HEAVY_TAP is the only skill token so far.
 */
namespace CalraTec.Properties
{
    public static class Tokens
    {
        // Skills
        public const string HEAVY_TAP = "HEAVY_TAP";
    }
}
