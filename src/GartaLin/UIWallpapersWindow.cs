namespace GartaLin
{
    public class UIWallpapersWindow : UIWindow<UIWallpapersWindow>
    {
    }
}
