/// <summary>
/// Holds scene-name constants and scene checks; IsBuiltInScene is false for every name, so
/// NeedsCommonResourcesScene also returns false for any scene.
/// </summary>
public static class AppScene
{
    public const string Test = "Test";

    public static bool IsBuiltInScene( string sceneName )
    {
        return false;
    }

    public static bool NeedsCommonResourcesScene( string sceneName )
    {
        if( IsBuiltInScene( sceneName ) )
            return true;

        return false;
    }
}
