/*
 * Menu scene behaviour that keeps dropping randomly placed and rotated steak objects and handles
 * the start, quit and web page buttons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Menu : MonoBehaviour 
{
    public GameObject steak;
    
    static bool FirstTimeInMenu = true;

    IEnumerator Start()
    {
        FirstTimeInMenu = false;

        while (enabled)
        {
            // Every 1.5 to 4 seconds a steak appears within ±2 x, 0 to 1 y and ±1 z of this
            // object.
            yield return new WaitForSeconds(Random.Range(1.5f, 4.0f));
            Instantiate(steak, transform.position + new Vector3(Random.Range(-2.0f, 2.0f), Random.Range(0.0f,1.0f), Random.Range(-1.0f, 1.0f)), Quaternion.Euler(Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f)));
        }
    }

    public void StartGame()
    {
        // Resets EntityManager's static flags so the next level plays its intro again.
        EntityManager.EveryoneIsAngry = false;
        EntityManager.EveryoneIsLooking = false;
        EntityManager.FirstRun = true;

        Application.LoadLevel("AttackTest");
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void Greenlight()
    {
        Application.OpenURL("http://gamestudio.example/paintthetownred/greenlight");
    }
}
