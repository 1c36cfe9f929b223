/*
 * Tests whether a TCP connection to the host and port of LTConstants.DapiUrl opens within two
 * seconds, and keeps the answer in a static flag that starts true. A component that is created on
 * first request and survives scene loads polls the check in Update.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using CYRINO.Dravalin;
using UnityEngine;

/// <summary>
/// Whether the game's server can be reached. Setting CheckNow starts a check on the next frame;
/// its result raises SVEngineNotifications.ConnectionUpdated.
/// </summary>
public class SVNetStatus : MonoBehaviour
{
	private const int CheckTimeoutMs = 2000;

	private static SVNetStatus instance;
	private static bool online = true;
	private static bool checkNow;
	private Task<bool> check;

	public static bool IsOnline()
	{
		return online;
	}

	public static bool CheckNow
	{
		get { return checkNow; }
		set
		{
			checkNow = value;
			if (value && instance == null)
			{
				var go = new GameObject("SVNetStatus");
				instance = go.AddComponent<SVNetStatus>();
				DontDestroyOnLoad(go);
			}
		}
	}

	private void Update()
	{
		// A request made while a check is running stays pending, and it starts a new check on the
		// frame after the running one completes.
		if (check == null && checkNow)
		{
			checkNow = false;
			check = Reachable(LTConstants.DapiUrl);
		}
		else if (check != null && check.IsCompleted)
		{
			online = check.Result;
			check = null;
			SVEngineNotifications.RaiseConnectionUpdated();
		}
	}

	private static async Task<bool> Reachable(string url)
	{
		Uri uri;
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			return false;
		using (var client = new TcpClient())
		{
			try
			{
				var connect = client.ConnectAsync(uri.Host, uri.Port);
				// True only if the connect finishes before the delay and the socket is connected;
				// a timeout or a faulted connect gives false.
				return await Task.WhenAny(connect, Task.Delay(CheckTimeoutMs)) == connect && client.Connected;
			}
			catch (SocketException)
			{
				return false;
			}
		}
	}

	private void OnDestroy()
	{
		instance = null;
	}
}
