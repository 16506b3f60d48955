/*
 * Availability states, from UNAVAILABLE through PENDING to ORDER.
 */
namespace GartaLin
{
    public enum eAvailableStatus
    {
        UNAVAILABLE,
        PENDING,
        ORDER
    }
}
