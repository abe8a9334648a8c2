/// <summary>
/// Global-namespace subclass of the namespaced UIImageItem, adding no members.
/// </summary>
public class UIImageItem : Briralix.Polygon2d.UIImageItem
{

}
