using UnityEngine;
using VRTK;

public class SpatulaAudio : MonoBehaviour
{
    AudioSource muffinHit;
    public AudioClip hit;

    void Awake()
    {
        muffinHit = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Muffin"))
        {
            // PlayOneShot lets hits overlap without cutting off the sound already playing.
            muffinHit.PlayOneShot(hit); //plays the muffin hit sound each time muffin hit spatula
        }
    }
}
