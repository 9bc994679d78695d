/*
 * Wraps each tutorial server call in a static starter method. Each starter creates one request
 * object on first use and caches it on the singleton, copies any arguments into it, posts it, and
 * returns that same object so the caller can follow the request. Because the object is shared, a
 * call overwrites the arguments from any earlier call.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{

	public static ApiTutorialProgress StartApiTutorialProgress(int progress)
	{
		if (Instance.apiTutorialProgress == null)
		{
			Instance.apiTutorialProgress = new ApiTutorialProgress();
		}
		// This replaces the progress value from any previous call on the shared object.
		Instance.apiTutorialProgress.tutorial_progress = progress;
		Instance.apiTutorialProgress.Post();
		return Instance.apiTutorialProgress;
	}

	public static ApiTutorialSpot StartApiTutorialSpot(uint spot)
	{
		if (Instance.apiTutorialSpot == null)
		{
			Instance.apiTutorialSpot = new ApiTutorialSpot();
		}
		Instance.apiTutorialSpot.tutorial_spot = spot;
		Instance.apiTutorialSpot.Post();
		return Instance.apiTutorialSpot;
	}

	/// <summary>
	/// This takes no arguments, so a repeated call posts the cached object with whatever state it
	/// already holds.
	/// </summary>
	public static ApiTutorialGashaList StartApiTutorialGashaList()
	{
		if (Instance.apiTutorialGashaList == null)
		{
			Instance.apiTutorialGashaList = new ApiTutorialGashaList();
		}
		Instance.apiTutorialGashaList.Post();
		return Instance.apiTutorialGashaList;
	}

	public static ApiTutorialGashaBoxTicket StartApiTutorialGashaBoxTicket(int gasha_id, int ticket_id)
	{
		if (Instance.apiTutorialGashaBoxTicket == null)
		{
			Instance.apiTutorialGashaBoxTicket = new ApiTutorialGashaBoxTicket();
		}
		// Both ids are written before Post, so the request carries the gasha_id and ticket id from
		// this call together.
		Instance.apiTutorialGashaBoxTicket.gasha_id = gasha_id;
		Instance.apiTutorialGashaBoxTicket.gasha_ticket_id = ticket_id;
		Instance.apiTutorialGashaBoxTicket.Post();
		return Instance.apiTutorialGashaBoxTicket;
	}

	public static ApiTutorialGashaDecide StartApiTutorialGashaDecide()
	{
		if (Instance.apiTutorialGashaDecide == null)
		{
			Instance.apiTutorialGashaDecide = new ApiTutorialGashaDecide();
		}
		Instance.apiTutorialGashaDecide.Post();
		return Instance.apiTutorialGashaDecide;
	}
}
