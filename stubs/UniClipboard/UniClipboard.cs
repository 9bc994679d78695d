// Stands in for the UniClipboard plugin (the device clipboard): it holds the text set on it.
public static class UniClipboard
{
	private static string text = string.Empty;

	public static void SetText(string str)
	{
		text = str;
	}

	public static string GetText()
	{
		return text;
	}
}
