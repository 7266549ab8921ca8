/*
 * Plays the hitPlayer clip once on this object's AudioSource whenever it collides with anything
 * tagged Player.
 */
using UnityEngine;

public class MuffinCollision : MonoBehaviour {

    private AudioSource impact;
    public AudioClip hitPlayer;
    void Awake () {
        impact = GetComponent<AudioSource> ();
    }

    private void OnCollisionEnter (Collision collision) {

        if (collision.gameObject.CompareTag ("Player")) {
            impact.PlayOneShot (hitPlayer);
        }
    }

}
