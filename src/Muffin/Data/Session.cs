/*
 * Holds per-run settings: the auto-play flag that DataLoader checks, scene indices, a version
 * string and a session identifier that is created lazily.
 */
using System;
using UnityEngine;

namespace Muffin.Data
{
	[Serializable]
	public class Session
	{
		public bool   DummyAutoPlay = false;
		public int    SceneIntro    = 0;

		public string SessionID
		{
			get
			{
				if (string.IsNullOrEmpty(_sessionID))
				{
					// The identifier is made on first read and then cached, with a number from 0
					// to 999999.
					_sessionID = "session" + UnityEngine.Random.Range(0, 1000000);
				}

				return _sessionID;
			}
		}

		public string Version = "4.0.3.0";
		private string _sessionID = "";
		public int SceneLobby        = 1;
		public int SceneOpen         = 2;
		public int SceneCustom       = 3;
		public int SceneSinglePlayer = 4;
	}
}
