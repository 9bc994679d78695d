/// <summary>
/// Text lookup by key: the built-in table (shipped with the app) and the common table (master data)
/// </summary>
public class TextDatabase
{
	private TextTable builtInTable = new TextTable();

	private TextTable commonTable = new TextTable();

	public void SetupBuiltIn(string json)
	{
		builtInTable = new TextTable(json);
	}

	public void SetupCommon(string json)
	{
		commonTable = new TextTable(json);
	}

	public string GetBuiltInText(string key)
	{
		return builtInTable.GetText(key) ?? key;
	}

	public string GetCommonText(string key)
	{
		return commonTable.GetText(key) ?? builtInTable.GetText(key) ?? key;
	}

	public string TryGetCommonText(string key)
	{
		return commonTable.GetText(key) ?? string.Empty;
	}

	public bool HasCommonText(string key)
	{
		return commonTable.GetText(key) != null;
	}
}
