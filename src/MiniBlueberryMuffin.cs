using System.Linq;
using UnityEngine;

/// <summary>
/// Mini muffin scattered by a BlueberryMuffin. It scores for the parent's thrower and reads its
/// chocolate state from its own children at each hit.
/// </summary>
public class MiniBlueberryMuffin : MuffinElement
{
    private int pointsAdded = 0;
    private int pointsRemoved = 0;
    private BlueberryMuffin parentMuffin;

    public void Awake()
    {


        // Must sit under a BlueberryMuffin. pointsAdded and pointsRemoved are copied once here,
        // while chocolatePoints is read from the parent at every hit.
        parentMuffin = GetComponentInParent<BlueberryMuffin>();
        pointsAdded = parentMuffin.pointsAdded;
        pointsRemoved = parentMuffin.pointsRemoved;
    }

    // Shown again each time the blueberry scatters it, since SplatPlay hides it.
    private void OnEnable()
    {
        GetComponent<MeshRenderer>().enabled = true;
    }

    private void OnTriggerEnter(Collider obj)
    {


        // Every trigger entry by a Player scores; nothing here limits a mini to one hit per
        // scatter.
        if (obj.gameObject.CompareTag("Player"))
        {

            if (gameObject.GetComponentsInChildren<Transform>().Any(ITEM => ITEM.gameObject.name.Contains("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer>().enabled == true))
            {
                PlayerPoints playerPoints = obj.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                {
                    scoreboardSync.ScoreChange(pointsRemoved - parentMuffin.chocolatePoints); //Remove points to hit player based on player points script
                }

                // The thrower is found through the parent's MuffinThrowTrigger, since the mini
                // holds no scoreboards of its own.
                foreach (ScoreboardSync ownerScoreboards in parentMuffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                {
                    ownerScoreboards.ScoreChange(pointsAdded + parentMuffin.chocolatePoints); //Add points to the player that threw muffin
                    
                }
                // display hit effect on victim
                ShowDamageEffect(transform.position, Enums.DamageTypes.MiniBlueBerry);
            }
            else
            {
                PlayerPoints playerPoints = obj.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                {
                    scoreboardSync.ScoreChange(pointsRemoved); //Remove points to hit player based on player points script   

                }

                foreach (ScoreboardSync ownerScoreboards in parentMuffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                {

                    ownerScoreboards.ScoreChange(pointsAdded); //Add points to the player that threw muffin
                    
                }
                // display hit effect on victim
                ShowDamageEffect(transform.position, Enums.DamageTypes.MiniBlueBerry);
            }



            var flash = obj.GetComponent<DamageFlash>();
            if (flash != null)
                flash.Flash();

            StartCoroutine(SplatPlay());

        }

    }

   System.Collections.IEnumerator SplatPlay()
   {
     var ps = GetComponent<ParticleSystem>();
     // The mesh is hidden only after the particle duration so the splat plays over the visible
     // muffin.
     yield return new WaitForSeconds(ps.main.duration);

     GetComponent<MeshRenderer>().enabled = false;

   }
}
