namespace GartaLin
{
    /// <summary>
    /// One instance covers one resource type and its stock after the change.
    /// </summary>
    public class EventResourcesChanged
    {
        public Resource.eType Type; //тип ресурса
        public int Count; //количество после изменения
    }
}
