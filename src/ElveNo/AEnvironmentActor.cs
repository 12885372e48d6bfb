/*
 * Moves an object each frame at Speed along its normalized direction and destroys it once it is
 * offscreen. An object that has been seen is destroyed as soon as it leaves the screen. One that
 * never appeared is kept until TimeAlive reaches LifeTime seconds, so an object spawned just
 * offscreen is not destroyed on its first frame.
 */
using ElveNo;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
public class AEnvironmentActor : MonoBehaviour
{
    public float Speed = 5;
    public Vector3 MovementDirection = Vector3.left;
    public float LifeTime = 60;

    private bool WasOnScreen;
    private float TimeAlive;
    
    public void Update()
    {
        // Move the object immediately based on speed, direction, and frame-time
        TimeAlive += Time.deltaTime;
        Vector3 moveDist = MovementDirection.normalized * Time.deltaTime * Speed;
        transform.position += moveDist;

        // Destroy the object once it is offscreen
        bool isOnScreen = AGame.IsOnScreen(transform.position);
        if (!isOnScreen)
        {
            if (WasOnScreen || TimeAlive >= LifeTime)
            {
                ALogger.LogSpamStatus( "UPDATE AEnvironmentActor A" );
                Destroy(gameObject);
                ALogger.LogSpamStatus( "UPDATE AEnvironmentActor B" );
            }
        }
        if (isOnScreen && !WasOnScreen)
        {
            WasOnScreen = true;
        }
    }
}

}
