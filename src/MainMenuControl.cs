/*
 * Runs the VR main menu. Each public button handler plays a click and starts ButtonInputs, which
 * blocks the hands for handDelayTime, waits buttonPressDelay, then switches pages, quits, hosts a
 * room or leaves the online session. A once-per-second loop keeps the online player count, event
 * countdown and version labels current. Quick play disconnects from Photon and loads the open
 * scene from OnDisconnected. Single player waits for the disconnect, switches Photon and the user
 * data to offline mode, then loads its own scene. Each of these scene changes and hosting a room
 * comes after a half-second fade to black.
 */
using System.Collections;
using System.Linq;
using Muffin.Data;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRTK;

[RequireComponent(typeof(VRTK_HeadsetFade))]
public class MainMenuControl : MonoBehaviourPunCallbacks {
    [Header("[UTC] Time Configuration for Event")]
    private int StartHour = 22;
    private int StartMin = 30;
    private int EndHour = 22;
    private int EndMin = 45;

    public Transform leftHandColliders;
    public Transform rightHandColliders;
    public VRTK_SDKManager sdkManager;
    public GameObject RemoveHeadset;
    public GameObject[] subMenus;
    public GameObject MainLogo;
    public float handDelayTime;
    public float buttonPressDelay;
    private AudioSource speaker;
    public RoomListUpdater roomListUpdater;
    public CustomGameSettings customSettingsScript;
    public Text TextCountDown;
    public Text TextUserCount;
    public Text TextVersion;
    private bool blueberry, cherry, banana, chocolate;
    /// <summary>
    /// Cleared by HandDelay for handDelayTime; every button handler ignores presses while it is
    /// false.
    /// </summary>
    private bool canPressButton = true;
    public enum ButtonInputTypes {
        QuickPlay,
        MainMenu,
        CustomMenu,
        HostGame,
        JoinGame,
        AreYouSure,
        Exit,
        Settings,
        CustomMatch,
        Credits,
        Discord,
        SinglePlayer
    }

    /// <summary>
    /// Set just before a quick-play disconnect so OnDisconnected knows to load the open scene; any
    /// other disconnect is only logged.
    /// </summary>
    private bool tryQuickPlay;

    private VRTK_HeadsetFade _headsetFader;
    /// <summary>
    /// Falls back to GetComponent if the cached fader is null; RequireComponent keeps one on this
    /// object.
    /// </summary>
    public VRTK_HeadsetFade HeadsetFader {
        get {
            if (_headsetFader == null) {
                Debug.Log("InstantLauncher: _headsetFader was null");
                _headsetFader = GetComponent<VRTK_HeadsetFade>();
            }

            return _headsetFader;
        }
    }

    private void Start() {
        // The menu always starts online, undoing any offline mode left by single player, and the
        // user data flag is kept in step.
        PhotonNetwork.OfflineMode = false;
        DataLoader.Instance.UserData.Offline = false;
        speaker = GetComponent<AudioSource>();
        StartCoroutine(PlayerCounts());
    }

    void Awake() {
        _headsetFader = GetComponent<VRTK_HeadsetFade>();
        // Snaps to black, then fades to clear over half a second.
        HeadsetFader.Fade(Color.black, 0f);
        HeadsetFader.Fade(Color.clear, .5f);
    }

    /// <summary>
    /// Each button handler below has the same shape: ignore the press while canPressButton is
    /// false, play the click if an AudioSource exists, and pass the choice to ButtonInputs.
    /// </summary>
    public void SinglePlayer() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.SinglePlayer));
        }
    }


    public void QuickPlay() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.QuickPlay));
        }
    }

    public void LoadMainMenu() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.MainMenu));
        }
    }

    public void CustomGameMenu() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.CustomMenu));
        }
    }

    public void HostGame() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.HostGame));
        }
    }

    public void JoinGame() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.JoinGame));
        }
    }

    public void ShowDiscord() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.Discord));
        }
    }

    public void AreYouSure() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.AreYouSure));
        }
    }

    public void ExitGame() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.Exit));
        }
    }

    public void Settings() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.Settings));
        }
    }

    public void StartCustomMatch() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.CustomMatch));
        }
    }

    public void Credits() {
        if (canPressButton) {
            if (speaker != null) {
                speaker.Play();
            }
            
            StartCoroutine(ButtonInputs(ButtonInputTypes.Credits));
        }
    }

    /// <summary>
    /// Hides every page, then shows the first one whose name contains item, in array order. If
    /// nothing matches, all pages stay hidden and a warning is logged.
    /// </summary>
    void ToggleMenuItems(string item) {
        foreach (var SUBMENU in subMenus) {
            SUBMENU.SetActive(false);
        }

        var desiredMenu = subMenus.FirstOrDefault(ITEM => ITEM.name.Contains(item));
        if (desiredMenu != null) {
            desiredMenu.SetActive(true);
        } else {
            Debug.LogWarning("Could not find element " + item);
        }
    }

    /// <summary>
    /// Starts from a fixed UTC start and end and steps both forward a week at a time until the end
    /// is no longer in the past. For example, three days after an end, one step is taken and the
    /// countdown is about four days, formatted as days.hours:minutes:seconds. Between start and end
    /// it returns the live text instead.
    /// </summary>
    private string GetNextEvent () {
        // Event time is 22:30 UTC on 22/02/2021
        var eventTime = new System.DateTime (2021, 2, 22, StartHour, StartMin, 0, System.DateTimeKind.Utc);
        var eventEnded = new System.DateTime (2021, 2, 22, EndHour, EndMin, 0, System.DateTimeKind.Utc);
        var nowTime = System.DateTime.UtcNow;
        while (eventEnded < nowTime) {
            eventTime = eventTime.AddDays (7);
            eventEnded = eventEnded.AddDays (7);
        }

        if (eventTime < nowTime && eventEnded > nowTime) {
            return "EVENT IS LIVE";
        }

        return eventTime.Subtract (nowTime).ToString (@"dd\.hh\:mm\:ss");
    }

    /// <summary>
    /// Refreshes the three labels once per second while the application runs; the player count
    /// shows an ellipsis until Photon is connected and ready.
    /// </summary>
    private IEnumerator PlayerCounts() {
        while (Application.isPlaying) {
            if (PhotonNetwork.IsConnectedAndReady) {
                TextUserCount.text = "PLAYERS ONLINE: " + PhotonNetwork.CountOfPlayers;
            } else {
                TextUserCount.text = "PLAYERS ONLINE: ...";
            }

            TextCountDown.text = "NEXT EVENT @ MON 2PM MST\r\n" + GetNextEvent();
            TextVersion.text = "VERSION: " + DataLoader.Instance.SessionData.Version;
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// HandDelay runs alongside this coroutine rather than being awaited, so presses are blocked
    /// for handDelayTime while this coroutine carries on after buttonPressDelay.
    /// </summary>
    private IEnumerator ButtonInputs(ButtonInputTypes inputType) {
        Debug.Log("User selected " + inputType);

        //Delay to make sure object animations are done
        StartCoroutine(HandDelay());
        yield return new WaitForSeconds(buttonPressDelay);

        switch (inputType) {
            case ButtonInputTypes.QuickPlay:
                HeadsetFader.Fade(Color.black, .5f);
                yield return new WaitForSeconds(.5f);
                // The flag must be set before Disconnect, because the OnDisconnected callback
                // reads it to decide on loading the open scene.
                tryQuickPlay = true;
                
                PhotonNetwork.Disconnect();
                break;
            case ButtonInputTypes.MainMenu:
                // The main page shows the logo, which the Credits page hides.
                if (!MainLogo.activeInHierarchy) {
                    MainLogo.SetActive(true);
                }

                //turn off all pages then activate main menu and show logo
                ToggleMenuItems("MainMenu");
                break;
            case ButtonInputTypes.CustomMenu:
                ToggleMenuItems("Custom");
                break;
            case ButtonInputTypes.HostGame:
                ToggleMenuItems("HostGame");
                // Loads the current settings into the host page as it opens.
                customSettingsScript.SetValues();
                break;
            case ButtonInputTypes.JoinGame:
                ToggleMenuItems("JoinGame");

                break;
            case ButtonInputTypes.AreYouSure:
                ToggleMenuItems("AreYouSure");
                break;
            case ButtonInputTypes.Exit:
                Application.Quit();
                break;
            case ButtonInputTypes.Settings:
                ToggleMenuItems("Settings");
                break;
            case ButtonInputTypes.CustomMatch:
                HeadsetFader.Fade(Color.black, .5f);
                yield return new WaitForSeconds(.5f);
                // The toggles and slider may have changed since the host game menu opened.
                customSettingsScript.SetValues();
                // RoomListUpdater hosts the room once the screen is black.
                roomListUpdater.HostRoom();
                break;
            case ButtonInputTypes.Credits:
                if (MainLogo.activeInHierarchy) {
                    MainLogo.SetActive(false);
                }

                ToggleMenuItems("Credits");
                break;
            case ButtonInputTypes.Discord:
                Application.OpenURL("https://discord.gg/example");
                // The RemoveHeadset object is shown right after the link is opened.
                RemoveHeadset.gameObject.SetActive(true);
                break;
            case ButtonInputTypes.SinglePlayer:
                // Offline mode can only start once the disconnect has finished, and the user data
                // flag is kept in step with PhotonNetwork.OfflineMode.
                PhotonNetwork.Disconnect();
                while (PhotonNetwork.IsConnected) yield return null;
                PhotonNetwork.OfflineMode = true;
                DataLoader.Instance.UserData.Offline = true;
                HeadsetFader.Fade(Color.black, .5f);
                yield return new WaitForSeconds(.5f);
                SceneManager.LoadScene(DataLoader.Instance.SessionData.SceneSinglePlayer);
                break;
        }
    }

    /// <summary>
    /// Turns off every child of both hand collider roots for handDelayTime so a lingering touch
    /// cannot press another button. If either root is unassigned the colliders are left alone, but
    /// canPressButton is still blocked.
    /// </summary>
    private IEnumerator HandDelay() {
        canPressButton = false;

        //Turn off collider objects
        if (leftHandColliders != null && rightHandColliders != null) {
            foreach (Transform child in leftHandColliders.transform) {
                child.gameObject.SetActive(false);
            }

            foreach (Transform child in rightHandColliders.transform) {
                child.gameObject.SetActive(false);
            }
        }

        yield return new WaitForSeconds(handDelayTime);

        //Turn back on collider objects
        if (leftHandColliders != null && rightHandColliders != null) {
            foreach (Transform child in leftHandColliders.transform) {
                child.gameObject.SetActive(true);
            }

            foreach (Transform child in rightHandColliders.transform) {
                child.gameObject.SetActive(true);
            }
        }

        canPressButton = true;
    }

    /// <summary>
    /// Every disconnect is logged. Only one started by quick play loads the open scene, and the
    /// flag is cleared first so a later disconnect does not repeat the load.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause) {
        Debug.Log("Disconnection: " + cause);
        base.OnDisconnected(cause);
        
        
        if (tryQuickPlay) {
            Debug.Log("Attempting Quick Play...");
            tryQuickPlay = false;
            SceneManager.LoadScene(DataLoader.Instance.SessionData.SceneOpen);
        }
    }
}
