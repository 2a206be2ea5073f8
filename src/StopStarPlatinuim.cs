/*
 * Stops the punching three seconds after Awake, quarters every child AudioSource's volume, and
 * plays Loader.clip3 once. It then destroys the object named LastOra and this game object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SLMAcore;
namespace OBNETO
{
    public class StopStarPlatinuim : MonoBehaviour
    {
        private void Awake() { StartCoroutine(StopStarplat()); }

        private IEnumerator StopStarplat()
        {
            yield return new WaitForSeconds(3f);

            GetComponent<ContinuesPunchs>().Stoppunchs= true;

            AudioSource[] ASs = GetComponentsInChildren<AudioSource>();
            foreach (AudioSource AS in ASs) { AS.volume /= 4f; }

            AudioSource c = gameObject.AddComponent<AudioSource>();
            c.clip = Loader.clip3;
            c.playOnAwake = false;
            c.Play();

            // Waiting the clip's full length lets it finish before its own source is destroyed
            // with the object.
            yield return new WaitForSeconds(Loader.clip3.length);
            Destroy(GameObject.Find("LastOra"));
            Destroy(gameObject);
        }
    }
}
