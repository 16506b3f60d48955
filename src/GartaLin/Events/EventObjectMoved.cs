/*
 * Event payload holding only a reference to one ResourceMapEntity target.
 */
using GartaLin.Classes;

namespace GartaLin.Events
{
    public class EventObjectMoved
    {
        public ResourceMapEntity target;
    }
}
