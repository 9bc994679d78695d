/*
 * Holds one server URL in a class Unity can serialize.
 */
using UnityEngine;

[System.Serializable]
public class ApiServerInfo
{
  public string url;
}
