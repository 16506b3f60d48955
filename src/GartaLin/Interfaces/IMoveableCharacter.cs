namespace GartaLin.Interfaces
{
    /// <summary>
    /// What a Mover asks of the character it moves.
    /// </summary>
    public interface IMoveableCharacter
    {
        float GetCurrentSpeed();
        float GetAnimatorSpeed();
        void SetMapLayer(int layer);
    }
}
