/*
 * LOOP_ON and LOOP_OFF are aliases with the same values as LOOP and ONE_SHOT.
 */
namespace GartaLin
{
    public enum eSoundMode
    {
        LOOP,
        ONE_SHOT,
        LOOP_ON = LOOP,
        LOOP_OFF = ONE_SHOT
    }
}
