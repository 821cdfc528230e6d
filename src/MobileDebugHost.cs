/*
 * Runs a DrameMex server while this component is enabled, listening on the configured address and
 * port and pumping it once per frame.
 */
using System.Net;
using UnityEngine;
using DrameMex;

public class MobileDebugHost : MonoBehaviour {

	DrameMexServer server;

	public string listenIP = "0.0.0.0";
	public int listenPort = 19821;

	void OnEnable()
	{
		server = new DrameMexServer(this);
		server.Startup(IPAddress.Parse(listenIP), listenPort);
	}

	void OnDisable()
	{
		server.Shutdown();
		server = null;
	}

	void Update()
	{
		if (server != null)
			server.Update();
	}
}
