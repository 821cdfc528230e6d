/// <summary>
/// A store window for one product; all its content is set up in the scene.
/// </summary>
public class IAPProductWindow : GUIWindow
{
}
