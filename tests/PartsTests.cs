/*
 * Checks smaller arena and lobby parts one at a time. DataLoader reads stored PlayerPrefs into a
 * single instance that outlives scene loads. It delays writes so that only the last of several
 * quick SaveData calls saves, and it writes nothing in demo runs. Other tests cover muffin and
 * spatula sounds, StaticLocation's locked axes, the vacuum's pull, ScaleView's round trip through
 * a PhotonStream, and the debug keys that work only when Application.isEditor is set. Saves counts
 * the "Saving user data" log line, one line per real write.
 */
using System.Linq;
using Muffin.Data;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PartsTests
{
    static int Saves => Debug.Messages.Count(m => m == "Saving user data");

    /// <summary>
    /// Compares positions or angles within 0.01 and prints both values when they differ.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{expected} != {actual}");

    [Fact]
    public void TheFirstLoaderLoadsStoredSettingsAndOutlivesTheArenaOne()
    {
        Harness.Load(1);
        PlayerPrefs.SetFloat("_masterVolume", 0.25f);
        PlayerPrefs.SetString("_holdLong", "True");
        PlayerPrefs.SetInt("_bestSingleplayerScore", 42);
        PlayerPrefs.Save();
        // Resets the engine so that loading scene 1 again starts fresh and reads the stored prefs.
        EngineLoop.Reset(); // the next start of the game, with those settings stored
        SceneManager.LoadScene(1);
        EngineLoop.Frame();

        var first = Scenes.Lobby.dataLoader;
        Assert.Same(first, DataLoader.Instance);
        // Stored keys are read back; the unset music volume and short-hold setting fall back to 1
        // and false.
        Assert.Equal((0.25f, 1f, true, false, 42), (first.UserData.MasterVolume, first.UserData.MusicVolume,
            first.UserData.HoldGrabLong, first.UserData.HoldGrabShort, first.UserData.BestSingleplayerScore));
        string id = first.SessionData.SessionID;
        Assert.Matches("^session[0-9]+$", id);

        // Scene 4 brings its own loader, but the first one survives and the arena's copy is
        // destroyed, so Unity reports it as false.
        SceneManager.LoadScene(4);
        EngineLoop.Run(0.1f);
        Assert.True(first);
        Assert.Same(first, DataLoader.Instance);
        Assert.False(Scenes.Arena.dataLoader);
        Assert.Equal(id, DataLoader.Instance.SessionData.SessionID);
    }

    [Fact]
    public void SaveDataWritesOnceATenthOfASecondAfterTheLastCall()
    {
        Harness.Load(1);
        var loader = DataLoader.Instance;
        loader.UserData.BestSingleplayerScore = 7;
        loader.UserData.SFXVolume = 0.5f;
        loader.SaveData();
        // The second call comes 0.06 s after the first, and 0.08 s after it nothing is written
        // yet, so the delay restarts on every call.
        EngineLoop.Run(0.06f);
        loader.SaveData();
        EngineLoop.Run(0.08f);
        Assert.Equal(0, Saves);
        Assert.False(PlayerPrefs.HasKey("_bestSingleplayerScore"));

        EngineLoop.Run(0.5f);
        // One write in total, storing both values; the bool setting is saved as the string
        // "False".
        Assert.Equal(1, Saves);
        Assert.Equal(7, PlayerPrefs.GetInt("_bestSingleplayerScore"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("_sfxVolume"));
        Assert.Equal("False", PlayerPrefs.GetString("_holdShort"));
    }

    [Fact]
    public void ADemoRunMutesEveryVolumeAndWritesNothing()
    {
        Harness.Load(1);
        PlayerPrefs.SetFloat("_musicVolume", 0.5f);
        var loader = DataLoader.Instance;
        loader.SessionData.DummyAutoPlay = true;
        // With DummyAutoPlay set, LoadData zeroes all four volumes even though a music volume is
        // stored.
        loader.LoadData(); // as the results panel reloads it

        var u = loader.UserData;
        Assert.Equal((0f, 0f, 0f, 0f), (u.MasterVolume, u.MusicVolume, u.SFXVolume, u.VoiceVolume));
        u.BestSingleplayerScore = 50;
        loader.SaveData();
        EngineLoop.Run(0.5f);
        // Even after 0.5 s, SaveData writes nothing in a demo run.
        Assert.Equal(0, Saves);
        Assert.False(PlayerPrefs.HasKey("_bestSingleplayerScore"));
    }

    [Fact]
    public void MuffinAndSpatulaSoundOnlyOnAPlayerOrAMuffin()
    {
        Harness.Load(4);
        EngineLoop.Frame();
        var arena = Scenes.Arena;
        var pooler = arena.pooler;
        // One muffin is dropped 2.3 units above the player and one onto the floor.
        var onPlayer = pooler.SpawnMuffinFromPool("regularMuffin", arena.LocalPlayer.transform.position + new Vector3(0, 2.3f, 0), Quaternion.identity);
        var onFloor = pooler.SpawnMuffinFromPool("regularMuffin", new Vector3(0, 0.5f, -3), Quaternion.identity);
        onPlayer.SetActive(true);
        onFloor.SetActive(true);
        EngineLoop.Run(1);
        // The first one rests on the player, staying above 1.9, and only that one plays its sound.
        Assert.True(onPlayer.transform.position.y > 1.9f);
        Assert.True(onPlayer.GetComponent<AudioSource>().isPlaying);
        Assert.False(onFloor.GetComponent<AudioSource>().isPlaying);

        var spatula = arena.spatula.GetComponent<AudioSource>();
        var ingredient = arena.Spawned("cherry");
        ingredient.SetActive(true);
        // An ingredient touching the spatula stays silent, while a muffin touching it plays the
        // spatula's sound.
        Hands.Move(ingredient, arena.spatula.transform.position);
        EngineLoop.Frame();
        Assert.False(spatula.isPlaying);
        Hands.Move(onFloor, arena.spatula.transform.position);
        EngineLoop.Frame();
        Assert.True(spatula.isPlaying);
    }

    // Turns and shifts the door handle in Update, before StaticLocation's LateUpdate.
    class Nudge : MonoBehaviour
    {
        void Update()
        {
            transform.localPosition += new Vector3(0.1f, 0.1f, 0);
            transform.localEulerAngles = new Vector3(30, 40, 50);
        }
    }

    [Fact]
    public void StaticLocationHoldsTheLockedAxesAndLetsXTurn()
    {
        Harness.Load(4);
        var arena = Scenes.Arena;
        var handle = arena.doorHandle.transform;
        var start = handle.localPosition;
        handle.gameObject.AddComponent<Nudge>();
        EngineLoop.Frame();
        // After one frame the handle's position is back at its start and only the X rotation of 30
        // is kept.
        Near(start, handle.localPosition);
        Near(new Vector3(30, 0, 0), handle.localEulerAngles);

        arena.door.transform.position = arena.doorClosed;
        EngineLoop.Frame();
        // Moving the door carries the handle along, keeping its locked offset from the door.
        Near(arena.doorClosed + start, handle.position);
    }

    [Fact]
    public void AVacuumPullsAnIngredientToItsNozzleAndHoldsItThere()
    {
        Harness.Load(4);
        var arena = Scenes.Arena;
        Assert.True(EngineLoop.RunUntil(() => arena.IngredientsShown, 10));
        var (mine, other) = (arena.stations[1], arena.stations[0]);
        var cherry = arena.Spawned("cherry");
        // The cherry is placed at station 1's vacuum trigger.
        Hands.Move(cherry, mine.vacuum.vacuumTrigger.transform.position);
        float before = Vector3.Distance(cherry.transform.position, mine.nozzle.position);
        EngineLoop.Run(0.04f);
        // Within 0.04 s the cherry must move more than 0.05 units closer to the nozzle.
        Assert.True(Vector3.Distance(cherry.transform.position, mine.nozzle.position) < before - 0.05f);

        Assert.True(EngineLoop.RunUntil(() => mine.obtained.CarryingIngredient, 1));
        EngineLoop.Run(1);
        Near(mine.nozzle.position, cherry.transform.position);
        // Once holding, the cherry stays at the nozzle and that station's trigger is turned off.
        // Station 0 is unaffected.
        Assert.False(mine.vacuum.vacuumTrigger.activeSelf);
        Assert.False(other.obtained.CarryingIngredient);
        Assert.True(other.vacuum.vacuumTrigger.activeSelf);
    }

    [Fact]
    public void ScaleViewSendsTheScaleToAReader()
    {
        Harness.Load(4);
        var view = Scenes.Arena.LocalPlayer.GetComponent<ScaleView>();
        view.transform.localScale = new Vector3(1, 2, 3);
        // A writing stream; its contents are fed to a reading stream so the scale makes a round
        // trip.
        var writer = new PhotonStream(true, null);
        view.OnPhotonSerializeView(writer, new PhotonMessageInfo());
        var data = writer.ToArray();

        view.transform.localScale = Vector3.one;
        view.OnPhotonSerializeView(new PhotonStream(false, data), new PhotonMessageInfo());
        Assert.Equal(new Vector3(1, 2, 3), view.transform.localScale);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EditorKeysMoveTheRigAndSpawnMuffinsOnlyInTheEditor(bool editor)
    {
        Harness.Load(4);
        var arena = Scenes.Arena;
        var pd = arena.playerDebug;
        var start = pd.VRTK.transform.position;
        var parts = new[]
        {
            new[] { pd.redHead, pd.redR, pd.redL }, new[] { pd.blueHead, pd.blueR, pd.blueL },
            new[] { pd.greenHead, pd.greenR, pd.greenL }, new[] { pd.yellowHead, pd.yellowR, pd.yellowL }
        };
        var spawns = new[] { pd.p1, pd.p2, pd.p3, pd.p4 };
        Application.isEditor = editor;
        try
        {
            // Keys 1 to 4 are pressed out of order, so each key must select its own station rather
            // than step through them.
            foreach (int i in new[] { 1, 3, 2, 0 })
            {
                Input.PressKey((i + 1).ToString());
                EngineLoop.Frame();
                Near(editor ? spawns[i].position : start, pd.VRTK.transform.position);
                for (int c = 0; c < 4; c++)
                {
                    // In the editor only the chosen colour's head and hands show; outside it the
                    // rig stays put and the red parts stay on.
                    Assert.All(parts[c], p => Assert.Equal(editor ? c == i : c == 0, p.activeSelf));
                }
            }

            var above = arena.oven.transform.position + Vector3.up;
            // I, O and P spawn a muffin of the listed type above the oven, but only in the editor.
            foreach (var (key, type) in new[] { (KeyCode.I, Enums.MuffinTypes.Banana), (KeyCode.O, Enums.MuffinTypes.Cherry), (KeyCode.P, Enums.MuffinTypes.BlueBerry) })
            {
                Input.PressKey(key);
                EngineLoop.Frame();
                var muffin = arena.Muffins.FirstOrDefault(m => m.activeSelf && m.GetComponent<MuffinElement>().MuffinType == type);
                Assert.Equal(editor, muffin != null);
                if (editor)
                {
                    Assert.True(Vector3.Distance(above, muffin.transform.position) < 0.05f);
                    // The muffin's base mesh is hidden, its chocolate top shows, and it scores for
                    // the oven's scoreboards.
                    Assert.False(muffin.GetComponent<MeshRenderer>().enabled);
                    Assert.True(muffin.transform.Find("Chocolate Top").GetComponent<MeshRenderer>().enabled);
                    Assert.Same(arena.oven.stationScoreboards, muffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards);
                }
            }
        }
        finally
        {
            Application.isEditor = false;
        }
    }
}
