/*
 * A window type that adds nothing to the UIWindow base.
 */
namespace GartaLin
{
    public class UIMoreGamesWindow : UIWindow<UIMoreGamesWindow>
    {
    }
}
