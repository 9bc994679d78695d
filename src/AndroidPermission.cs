/// <summary>
/// Android permission name (after "android.permission.")
/// </summary>
public enum AndroidPermission
{
	WRITE_EXTERNAL_STORAGE,
}
