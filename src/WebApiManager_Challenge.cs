using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;
public partial class WebApiManager : EngineSingleton<WebApiManager>
{
}
