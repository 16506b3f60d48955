namespace GartaLin.Interfaces
{
    public interface IPoolable
    {
        string GetPoolName();
        void OnPoolFetch();
        void OnPoolRelease();
    }
}
