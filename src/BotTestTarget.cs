/*
 * Moves Target along a spline to pace Bot, easing toward minSpeed while Bot is farther than
 * targetDistance and toward maxSpeed once it is close.
 */
using UnityEngine;

public partial class BotTestTarget : MonoBehaviour
{
    public Transform Bot;
    public Transform Target;
    public Spline Spline;
    public float targetDistance;
    public float minSpeed;
    public float maxSpeed;
    public float acc;
    private float speed;
    private float t;
    public float currDist;

    private void Update()
    {
        currDist = Vector3.Distance(Bot.position, Target.position);
        
        if (currDist > targetDistance)
        {
            speed = Mathf.MoveTowards(speed, minSpeed, acc * Time.deltaTime);
        }
        else
        {
            speed = Mathf.MoveTowards(speed, maxSpeed, acc * Time.deltaTime);
        }
        
        // Dividing by arc length turns world units per second into spline parameter per second,
        // e.g. length 200 at speed 10 advances t by 0.05 each second; t % 1 wraps the loop.
        var inverseArcLength = 1f / Spline.GetArcLength();
        t += inverseArcLength * speed * Time.deltaTime;

        Target.position = Spline.GetPosition(t % 1);
    }
}
