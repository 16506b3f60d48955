/*
 * Event message that carries the resource map object that was hit.
 */
using GartaLin.Classes;

namespace GartaLin.Services
{
    public class OnResourceHitEvent
    {
        public ResourceMapEntity target;
    }
}
