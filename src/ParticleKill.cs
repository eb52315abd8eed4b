/*
 * Each time the object is enabled it waits time seconds, calls the UIHandler pop method matched by
 * its object name, then deactivates itself.
 */
using UnityEngine;

public class ParticleKill : MonoBehaviour
{
    public UIHandler ui;
    public float time;

    private void OnEnable()
    {
        // Invoke finds Kill by its name string, so renaming Kill silently stops the timer.
        Invoke("Kill", time);
    }

    private void Kill()
    {
        if(gameObject.name == "cashParticle")
        {
            ui.PopCashParticle();
        }
        else if(gameObject.name == "schoolParticle")
        {
            ui.PopSchoolParticle();
        }
        gameObject.SetActive(false);
    }
}
