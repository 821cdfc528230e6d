/// <summary>
/// A store window listing the products; all its content is set up in the scene.
/// </summary>
public class IAPProductBrowserWindow : GUIWindow
{
}
