/*
 * Provides a Create and Start pair for each puzzle request (normal, score attack and bingo: start,
 * result and retire). Create builds the request object on first use and caches it on the
 * singleton. Start gets the object through Create, posts it, and returns it. Calling Create first
 * lets a caller fill in fields before Start sends them. The Get*Response methods read the cached
 * result objects without creating them.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
	/// <summary>
	/// This is a plain static flag; none of the methods in this class read it or write it.
	/// </summary>
	public static bool IsInPuzzle {get;set;}
	/// <summary>
	/// Returns the cached request without posting it, so fields set on it here are still present
	/// when StartApiPuzzleStart posts.
	/// </summary>
	public static ApiPuzzleStart CreateApiPuzzleStart()
	{
		if (Instance.apiPuzzleStart == null)
		{
			Instance.apiPuzzleStart = new ApiPuzzleStart();
		}
		return Instance.apiPuzzleStart;
	}
	/// <summary>
	/// Create returns the cached object, so this returns the same instance as api, including any
	/// fields set earlier.
	/// </summary>
	public static ApiPuzzleStart StartApiPuzzleStart()
	{
		ApiPuzzleStart api = CreateApiPuzzleStart();
		api.Post();
		return Instance.apiPuzzleStart;
	}

	public static ApiPuzzleResult CreateApiPuzzleResult()
	{
		if (Instance.apiPuzzleResult == null)
		{
			Instance.apiPuzzleResult = new ApiPuzzleResult();
		}
		return Instance.apiPuzzleResult;
	}
	public static ApiPuzzleResult StartApiPuzzleResult()
	{
		ApiPuzzleResult api = CreateApiPuzzleResult();
		api.Post();
		return Instance.apiPuzzleResult;
	}
	/// <summary>
	/// Returns null when no result request exists, instead of creating one, so reading a response
	/// never builds a request.
	/// </summary>
	public static ApiPuzzleResult.Response GetPuzzleResultResponse()
	{
		return Instance.apiPuzzleResult != null ? Instance.apiPuzzleResult.ResponseData : null;
	}

	public static ApiPuzzleRetire CreateApiPuzzleRetire()
	{
		if (Instance.apiPuzzleRetire == null)
		{
			Instance.apiPuzzleRetire = new ApiPuzzleRetire();
		}
		return Instance.apiPuzzleRetire;
	}
	public static ApiPuzzleRetire StartApiPuzzleRetire()
	{
		ApiPuzzleRetire api = CreateApiPuzzleRetire();
		api.Post();
		return Instance.apiPuzzleRetire;
	}
    /// <summary>
    /// The score attack variants keep their own cached fields, so they never share request state
    /// with the normal puzzle calls.
    /// </summary>
    public static ApiPuzzleStartScoreAttack CreateApiPuzzleStartScoreAttack()
    {
        if (Instance.apiPuzzleStartScoreAttack == null)
        {
            Instance.apiPuzzleStartScoreAttack = new ApiPuzzleStartScoreAttack();
        }
        return Instance.apiPuzzleStartScoreAttack;
    }
    public static ApiPuzzleStartScoreAttack StartApiPuzzleStartScoreAttack()
    {
        ApiPuzzleStartScoreAttack api = CreateApiPuzzleStartScoreAttack();
        api.Post();
        return Instance.apiPuzzleStartScoreAttack;
    }

    public static ApiPuzzleResultScoreAttack CreateApiPuzzleResultScoreAttack()
    {
        if (Instance.apiPuzzleResultScoreAttack == null)
        {
            Instance.apiPuzzleResultScoreAttack = new ApiPuzzleResultScoreAttack();
        }
        return Instance.apiPuzzleResultScoreAttack;
    }
    public static ApiPuzzleResultScoreAttack StartApiPuzzleResultScoreAttack()
    {
        ApiPuzzleResultScoreAttack api = CreateApiPuzzleResultScoreAttack();
        api.Post();
        return Instance.apiPuzzleResultScoreAttack;
    }
    /// <summary>
    /// This returns null until CreateApiPuzzleResultScoreAttack or StartApiPuzzleResultScoreAttack
    /// has run at least once.
    /// </summary>
    public static ApiPuzzleResultScoreAttack.Response GetPuzzleResultScoreAttackResponse()
    {
        return Instance.apiPuzzleResultScoreAttack != null ? Instance.apiPuzzleResultScoreAttack.ResponseData : null;
    }

    public static ApiPuzzleRetireScoreAttack CreateApiPuzzleRetireScoreAttack()
    {
        if (Instance.apiPuzzleRetireScoreAttack == null)
        {
            Instance.apiPuzzleRetireScoreAttack = new ApiPuzzleRetireScoreAttack();
        }
        return Instance.apiPuzzleRetireScoreAttack;
    }
    public static ApiPuzzleRetireScoreAttack StartApiPuzzleRetireScoreAttack()
    {
        ApiPuzzleRetireScoreAttack api = CreateApiPuzzleRetireScoreAttack();
        api.Post();
        return Instance.apiPuzzleRetireScoreAttack;
    }
    /// <summary>
    /// The bingo variants follow the same lazy create-then-post pattern, each with its own cached
    /// object.
    /// </summary>
    public static ApiPuzzleStartBingo CreateApiPuzzleStartBingo()
    {
        if (Instance.apiPuzzleStartBingo == null)
        {
            Instance.apiPuzzleStartBingo = new ApiPuzzleStartBingo();
        }
        return Instance.apiPuzzleStartBingo;
    }
    public static ApiPuzzleStartBingo StartApiPuzzleStartBingo()
    {
        ApiPuzzleStartBingo api = CreateApiPuzzleStartBingo();
        api.Post();
        return Instance.apiPuzzleStartBingo;
    }

    public static ApiPuzzleResultBingo CreateApiPuzzleResultBingo()
    {
        if (Instance.apiPuzzleResultBingo == null)
        {
            Instance.apiPuzzleResultBingo = new ApiPuzzleResultBingo();
        }
        return Instance.apiPuzzleResultBingo;
    }
    public static ApiPuzzleResultBingo StartApiPuzzleResultBingo()
    {
        ApiPuzzleResultBingo api = CreateApiPuzzleResultBingo();
        api.Post();
        return Instance.apiPuzzleResultBingo;
    }
    /// <summary>
    /// As with the other getters, this never creates the request, and the result is null until a
    /// bingo result request exists.
    /// </summary>
    public static ApiPuzzleResultBingo.Response GetPuzzleResultBingoResponse()
    {
        return Instance.apiPuzzleResultBingo != null ? Instance.apiPuzzleResultBingo.ResponseData : null;
    }

    public static ApiPuzzleRetireBingo CreateApiPuzzleRetireBingo()
    {
        if (Instance.apiPuzzleRetireBingo == null)
        {
            Instance.apiPuzzleRetireBingo = new ApiPuzzleRetireBingo();
        }
        return Instance.apiPuzzleRetireBingo;
    }
    /// <summary>
    /// Each retire call posts the one shared bingo retire object, so repeated calls send whatever
    /// state it currently holds.
    /// </summary>
    public static ApiPuzzleRetireBingo StartApiPuzzleRetireBingo()
    {
        ApiPuzzleRetireBingo api = CreateApiPuzzleRetireBingo();
        api.Post();
        return Instance.apiPuzzleRetireBingo;
    }
}
