/*
 * Serializable user settings and records: four volume levels that start at full, two grab-hold
 * flags, two best scores and an offline flag.
 */
using System;

namespace Muffin.Data
{
	[Serializable]
	public class User
	{
		public float MasterVolume = 1f;
		public float MusicVolume  = 1f;
		public float SFXVolume    = 1f;
		public float VoiceVolume  = 1f;

		public bool HoldGrabLong  = false;
		public bool HoldGrabShort = false;

		public int BestMultiplayerScore  = 0;
		public int BestSingleplayerScore = 0;

		public bool Offline = false;
	}
}
