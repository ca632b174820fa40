/*
 * Holds integer identifiers for operating systems and one product as compile-time constants.
 */
namespace MineDor.Data;

public static class Constants
{
    public const int OPERATINGSYSTEM_ID_WINDOWS = 3;
    public const int OPERATINGSYSTEM_ID_MAC = 4;
    public const int OPERATINGSYSTEM_ID_LINUX = 5;
    public const int OPERATINGSYSTEM_ID_UNKNOWN = 6;

    public const int PRODUCT_ID_PROMEDIALUMINA = 41;
}
