namespace GartaLin
{
    /// <summary>
    /// One instance covers one resource type and its changed amount.
    /// </summary>
    public class EventResourcesChanged
    {
        public Resource.eType Type; //тип ресурса
        public int Count; //количество добавленных/отнятых
    }
}
