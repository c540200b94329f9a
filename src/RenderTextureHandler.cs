/// <summary>
/// Holder that MainUI imports statically; the scene panel's render texture is the gizmo camera's.
/// </summary>
public static class RenderTextureHandler
{
}
