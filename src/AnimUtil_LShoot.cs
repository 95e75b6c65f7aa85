/*
 * Fires one bullet from the pivot at the given index into the Bullets batch, then replays every
 * muzzle-flash particle system at that pivot and plays the fire sound.
 */
using UnityEngine;

public class AnimUtil_LShoot : MonoBehaviour
{
    public Transform[] Pivots;
    public BulletBatch Bullets;
    public ParticleSystem[] PART_MuzzleFlash;
    public AudioSourceRandomizer Sound_Fire;
    public float BulletSize = 0.1f;
    public float BulletSpeed = 10f;

    public void Shoot(int id)
    {
        Transform pivot = Pivots[id];
        Transform bp = Bullets.transform;

        // The bullet's target is the enemy of the nearest parent ETower, or null when there is no
        // such tower or enemy.
        ETower accessTower = this.GetComponentInParent<ETower>();
        Enemy accessEnemy = (accessTower == null ? null : accessTower.GetEnemy());

        // Position and velocity go into the batch's local space; velocity is the pivot's forward
        // times BulletSpeed.
        Bullets.AddItem(bp.InverseTransformPoint(pivot.position), BulletSpeed * bp.InverseTransformDirection(pivot.forward), BulletSize, -1f, -1f,
            (accessEnemy != null ? accessEnemy.transform : null), null);

        for (int i = 0; i < PART_MuzzleFlash.Length; i++)
        {
            ParticleSystem it = PART_MuzzleFlash[i];
            it.transform.position = pivot.position;
            it.Play();
        }
        Sound_Fire.PlayOrNull();
    }
}
