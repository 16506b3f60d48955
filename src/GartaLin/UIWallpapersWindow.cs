using GartaLin.Classes;
using UnityEngine;

namespace GartaLin
{
    /// <summary>
    /// Sets the desktop wallpaper to the picture a button names, from StreamingAssets/Wallpapers.
    /// </summary>
    public class UIWallpapersWindow : UIWindow<UIWallpapersWindow>
    {
        public void SetWallpaper(string picture)
        {
            WallpapersWin32.Set(System.IO.Path.Combine(Application.streamingAssetsPath, "Wallpapers", picture), WallpapersWin32.Style.Stretched);
        }
    }
}
