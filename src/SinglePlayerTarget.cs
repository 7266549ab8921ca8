/*
 * A timed target that picks a random muffin type and point value on wake, grows in, counts down,
 * shrinks out and destroys itself. Every hit fires a damage event for the muffin's type. Only
 * muffins of the target type add points to each listed scoreboard and play a random voice line.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SinglePlayerTarget : MonoBehaviour
{
    public List<ScoreboardSync> ScoreBoards = new List<ScoreboardSync>();

    public Enums.MuffinTypes TargetType = Enums.MuffinTypes.Plain;

    public Text TargetCounterText;
    public Text TargetText;

    public float Duration = 30.0f;

    public Transform TargetTransform;

    public ParticleSystem ParticleFX;
    public AudioSource AudioSFX;

    public List<AudioClip> AudioClips = new List<AudioClip>();
    public AudioSource VoiceSFX;

    public int Points = 0;



    public void Awake()
    {
        Init();
        StartCoroutine(Appear());
    }

    public void OnHit(Vector3 position, Enums.MuffinTypes MuffinType)
    {
        // Plain and Burnt muffins both use the normal damage type.
        switch (MuffinType)
        {
            case Enums.MuffinTypes.Banana:
                Events.InvokeMuffinDamage(position, Enums.DamageTypes.Banana);
                break;

            case Enums.MuffinTypes.BlueBerry:
                Events.InvokeMuffinDamage(position, Enums.DamageTypes.BlueBerry);
                break;

            case Enums.MuffinTypes.Cherry:
                Events.InvokeMuffinDamage(position, Enums.DamageTypes.Cherry);
                break;

            case Enums.MuffinTypes.Plain:
                Events.InvokeMuffinDamage(position, Enums.DamageTypes.Normal);
                break;

            case Enums.MuffinTypes.Burnt:
                Events.InvokeMuffinDamage(position, Enums.DamageTypes.Normal);
                break;
        }

        if (MuffinType == TargetType)
        {
            foreach (ScoreboardSync scoreboard in ScoreBoards)
            {
                scoreboard.ScoreChange(Points);
            }

            // AudioClips needs at least one entry; the range's upper bound is exclusive, so any
            // clip can be picked.
            int index = Random.Range(0, AudioClips.Count);
            VoiceSFX.clip = AudioClips[index];
            VoiceSFX.Play();
        }

    }

    private void Init()
    {
        // Integer range adds 0 to 14 seconds, giving 30 to 44 with the default duration.
        Duration += Random.Range(0, 15);
        // Integer range gives 25 to 34 points.
        Points = 25 + Random.Range(0, 10);

        // Ids run from 0 to 84: each of the first four types gets 20 of 85, and Burnt only 5.
        int id = Random.Range(0, 85);
        if(id < 20)
        {
            TargetType = Enums.MuffinTypes.Plain;
        }
        else if (id < 40)
        {
            TargetType = Enums.MuffinTypes.BlueBerry;
        }
        else if (id < 60)
        {
            TargetType = Enums.MuffinTypes.Cherry;
        }
        else if (id < 80)
        {
            TargetType = Enums.MuffinTypes.Banana;
        }
        else
        {
            TargetType = Enums.MuffinTypes.Burnt;
            // Integer halving: 33 points becomes 16.
            Points /= 2;
        }

        TargetText.text = "TOSS " + TargetType.ToString().ToUpper() + " MUFFINS!" + "\r\n" + "EARN " + Points + " POINTS";
    }

   

    private IEnumerator Appear()
    {
        TargetCounterText.text = "HI";
        ParticleFX.Play();
        AudioSFX.Play();

        // Grows from zero to full scale over about one second of frame time, clamped at 1 so it
        // ends exactly at full size.
        float size = 0;
        while (size < 1.0f)
        {
            size += Time.deltaTime;

            if(size > 1.0f)
            {
                size = 1.0f;
            }

            TargetTransform.localScale = new Vector3(size, size, size);
            yield return new WaitForEndOfFrame();
        }
        StartCoroutine(CountDownDisappear());
    }

    private IEnumerator CountDownDisappear()
    {
        while (Duration > 0)
        {
            // Rounded up so the display reads whole seconds: 2.3 remaining shows 3, and the last
            // frame shows 1.
            TargetCounterText.text = Mathf.Ceil(Duration).ToString();
            Duration -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        StartCoroutine(Dissappear());
    }

    private IEnumerator Dissappear()
    {
        TargetCounterText.text = "BYE";
        ParticleFX.Stop();
        AudioSFX.Stop();

        // Mirror of Appear: shrinks from full size to zero over about one second before the object
        // is destroyed.
        float size = 1.0f;
        while (size > 0f)
        {
            size -= Time.deltaTime;

            if (size < 0.0f)
            {
                size = 0.0f;
            }

            TargetTransform.localScale = new Vector3(size, size, size);
            yield return new WaitForEndOfFrame();
        }

        Destroy(gameObject);
    }
}
