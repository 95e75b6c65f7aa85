/*
 * Plays one of the assigned particle systems, chosen by array index.
 */
using UnityEngine;

public class Anim_TowerHelper : MonoBehaviour
{
    public ParticleSystem[] Particles;

    public void PlayParticles(int index)
    {
        Particles[index].Play();
    }
}
