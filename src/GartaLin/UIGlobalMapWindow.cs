/*
 * The window type that names the global map's scene.
 */
namespace GartaLin
{
    public class UIGlobalMapWindow : UIWindow<UIGlobalMapWindow>
    {
        public static string GetMapScene()
        {
            return "globalmap";
        }
    }
}
