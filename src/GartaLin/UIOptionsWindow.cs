namespace GartaLin
{
    public class UIOptionsWindow : UIWindow<UIOptionsWindow>
    {
    }
}
