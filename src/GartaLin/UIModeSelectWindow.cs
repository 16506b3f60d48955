namespace GartaLin
{
    public class UIModeSelectWindow : UIWindow<UIModeSelectWindow>
    {
    }
}
