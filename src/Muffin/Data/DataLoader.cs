/*
 * Keeps a single persistent instance that loads user settings and best scores from PlayerPrefs on
 * Awake and writes them back after a short delay. SaveData only marks the data dirty and starts a
 * 0.1 second countdown. Update lowers that countdown by frame time and then calls SaveDataRecord
 * once, so a burst of SaveData calls ends in one write. Loading and saving both check the shared
 * Instance's SessionData.DummyAutoPlay: when it is set, saving is skipped and loading zeroes the
 * four volumes instead of reading stored values.
 */
using UnityEngine;

namespace Muffin.Data
{
	public class DataLoader: MonoBehaviour
	{
		#region Public & Serialized Fields
		public static DataLoader Instance;
		[SerializeField] public User UserData;
		public Session SessionData;
		#endregion

		private float _dataWrite;
		private bool  _dataDirty;

		public void Awake()
		{
			// A later copy destroys its whole GameObject, so the first instance and its data stay
			// in place.
			if(Instance != null && Instance != this)
			{
				Destroy(gameObject);
			}
			else
			{
				// The root is kept across scene loads, since DontDestroyOnLoad acts on root
				// objects.
				DontDestroyOnLoad(transform.root.gameObject);
				// Instance must be set before LoadData, which reads Instance.SessionData.
				Instance = this;
				LoadData();
			}
		}
    
		public void SaveData()
		{
			_dataDirty = true;
			// Each call restarts the countdown, so calls 0.05 s apart keep pushing the write
			// later.
			_dataWrite = 0.1f;
		}

		void Update()
		{
			if (_dataDirty)
			{
				if (_dataWrite > 0f)
				{
					_dataWrite -= Time.deltaTime;
				}
				else
				{
					_dataDirty = false;
					SaveDataRecord();
				}
			}
		}

		public void SaveDataRecord()
		{
			if (Instance.SessionData.DummyAutoPlay)
			{
				return;
			}
			
			Debug.Log("Saving user data");

			// User data
			PlayerPrefs.SetFloat("_masterVolume",       UserData.MasterVolume);
			PlayerPrefs.SetFloat("_musicVolume",        UserData.MusicVolume);
			PlayerPrefs.SetFloat("_sfxVolume",          UserData.SFXVolume);
			PlayerPrefs.SetFloat("_voiceVolume",        UserData.VoiceVolume);
			// The booleans are stored as "True" or "False" through ToString, and LoadData reads
			// them back with bool.Parse.
			PlayerPrefs.SetString("_holdLong",          UserData.HoldGrabLong.ToString());
			PlayerPrefs.SetString("_holdShort",         UserData.HoldGrabShort.ToString());
			PlayerPrefs.SetInt("_bestMultiplayerScore", UserData.BestMultiplayerScore);
			PlayerPrefs.SetInt("_bestSingleplayerScore", UserData.BestSingleplayerScore);
			PlayerPrefs.Save();
		}

		public void LoadData()
		{
			Debug.Log("Loading user data");

			if (Instance.SessionData.DummyAutoPlay)
			{
				UserData.MasterVolume = 0;
				UserData.MusicVolume  = 0;
				UserData.SFXVolume    = 0;
				UserData.VoiceVolume  = 0;
				
				return;
			}
			
			// A missing key leaves that field of UserData at its serialized default.
			if (PlayerPrefs.HasKey("_masterVolume"))
			{
				UserData.MasterVolume = PlayerPrefs.GetFloat("_masterVolume");
			}
			if (PlayerPrefs.HasKey("_musicVolume"))
			{
				UserData.MusicVolume = PlayerPrefs.GetFloat("_musicVolume");
			}
			if (PlayerPrefs.HasKey("_sfxVolume"))
			{
				UserData.SFXVolume = PlayerPrefs.GetFloat("_sfxVolume");
			}
			if (PlayerPrefs.HasKey("_voiceVolume"))
			{
				UserData.VoiceVolume = PlayerPrefs.GetFloat("_voiceVolume");
			}
			
			if (PlayerPrefs.HasKey("_holdLong"))
			{
				UserData.HoldGrabLong = bool.Parse(PlayerPrefs.GetString("_holdLong"));
			}
			if (PlayerPrefs.HasKey("_holdShort"))
			{
				UserData.HoldGrabShort = bool.Parse(PlayerPrefs.GetString("_holdShort"));
			}
			if (PlayerPrefs.HasKey("_bestMultiplayerScore"))
			{
				UserData.BestMultiplayerScore = PlayerPrefs.GetInt("_bestMultiplayerScore");
			}
			if (PlayerPrefs.HasKey("_bestSingleplayerScore"))
			{
				UserData.BestSingleplayerScore = PlayerPrefs.GetInt("_bestSingleplayerScore");
			}
		}
	}
}
