/*
 * Holds the RequestProduct enumeration, whose one value is RISK.
 */
namespace FT.Constant
{
    public static class Constants
    {
        public enum RequestProduct
        {
            RISK
        }
    }
}
