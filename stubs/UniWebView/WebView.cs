// Stands in for the UniWebView-based web view component: it keeps the address it was asked to show, the header fields, and the pages it went through.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebView : MonoBehaviour
{
	private readonly List<string> history = new List<string>();
	private Dictionary<string, string> headerFields;
	private Action closeAction;

	public string Url
	{
		get { return history.Count > 0 ? history[history.Count - 1] : null; }
	}

	public bool IsOpen { get; private set; }

	public IDictionary<string, string> HeaderFields
	{
		get { return headerFields ?? new Dictionary<string, string>(); }
	}

	public bool CanGoBack
	{
		get { return history.Count > 1; }
	}

	public void SetHeaderField(string key, string value)
	{
		if (headerFields == null)
		{
			headerFields = new Dictionary<string, string>();
		}
		if (value == null)
		{
			headerFields.Remove(key);
		}
		else
		{
			headerFields[key] = value;
		}
	}

	public void Open(string url, Action closeAction)
	{
		history.Add(url);
		this.closeAction = closeAction;
		IsOpen = true;
	}

	public void GoBack()
	{
		if (CanGoBack)
		{
			history.RemoveAt(history.Count - 1);
		}
	}

	// Closes the page; the close action runs once.
	public void Close()
	{
		IsOpen = false;
		history.Clear();
		var action = closeAction;
		closeAction = null;
		if (action != null)
		{
			action();
		}
	}
}
