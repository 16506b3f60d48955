/*
 * Kinds of hint, of which NORMAL is the only one.
 */
namespace GartaLin.Services
{
    public enum eHintType
    {
        NORMAL
    }
}
