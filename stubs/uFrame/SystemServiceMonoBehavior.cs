// Stand-in for the uFrame kernel: the base of the services that live on the kernel object.
namespace uFrame.Kernel
{
    public class SystemServiceMonoBehavior : uFrameComponent
    {
        public virtual void Setup()
        {
        }
    }
}
