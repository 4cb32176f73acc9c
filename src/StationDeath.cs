using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StationDeath : MonoBehaviour 
{
    public float radius = 5f;
    public GameObject SmallExplosion;
    public GameObject LargeExplosion;
    public Vector2 sizeRange;
    public Vector2 distVariance;
    public Vector2 timeingRange;
    public GameObject StationModel;

    void Start()
	{
    }

    public void OnDeathPlay()
    {
        // The small-explosion phase lasts 2.5 seconds before the lull and final blast.
        StartCoroutine(RunForDuration(2.5f));
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, radius);
    }

    IEnumerator RunForDuration(float time)
    {
        float elapsed = 0f;
        // The first small explosion also waits a random delay, so it does not fire on the very
        // first frame.
        float nextOn = Random.Range(timeingRange.x, timeingRange.y);
        //Run the bulk of the division
        while (elapsed < time)
        {
            yield return null; // Wait until the next frame

            elapsed += Time.deltaTime; // Add time since last frame to elapsed time
            nextOn -= Time.deltaTime; // Also smack a bit of time off the next particle spawn

            if (nextOn <= 0)
            {
                nextOn = Random.Range(timeingRange.x, timeingRange.y);
                // Its distance from the station is radius times a factor from distVariance, e.g.
                // radius 5 and factor 0.8 give 4.
                Vector3 spawnPoint = transform.position + Random.onUnitSphere * radius * Random.Range(distVariance.x, distVariance.y);

                float expSize = Random.Range(sizeRange.x, sizeRange.y);

                GameObject newExplosion = Instantiate(SmallExplosion);
                newExplosion.transform.localScale = Vector3.one * expSize;
                newExplosion.transform.position = spawnPoint;
            }
        }

        // elapsed carries over, so this raises the deadline by one second and the lull lasts about
        // 1 s while spawned explosions keep playing.
        time++;
        //Stop spawning exp but keep them going
        while(elapsed < time)
        {
            yield return null;

            elapsed += Time.deltaTime;

        }

        //One final larger explosion and death
        GameObject death = Instantiate(LargeExplosion);
        death.transform.localScale = Vector3.one * (2.0f);
        death.transform.position = transform.position;
        StationModel.SetActive(false);


        // Another five seconds of lingering, so the whole sequence takes roughly 8.5 s.
        time += 5.0f;
        //Linger explosion effect then next scene
        while (elapsed < time)
        {
            yield return null;

            elapsed += Time.deltaTime;

        }

        // The scene is loaded by build index, so the scene order in the build settings decides
        // where this leads.
        SceneManager.LoadScene(3);
    }
}
