namespace GartaLin.Classes
{
    /// <summary>
    /// Where workers come back from the additional location. Each direct child is a state; the
    /// last one is the blocked look.
    /// </summary>
    public class SimpleExit : MapEntity
    {
        public void Blocked()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i == transform.childCount - 1);
            }
        }
    }
}
