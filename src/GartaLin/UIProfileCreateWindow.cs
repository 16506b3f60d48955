namespace GartaLin
{
    public class UIProfileCreateWindow : UIWindow<UIProfileCreateWindow>
    {
    }
}
