/*
 * Base for worlds: Game reads the Game singleton, and the virtual camera, stage, sim update and
 * prestige members do nothing until overridden.
 */
using UnityEngine;

public class World : MonoBehaviour
{
    public Game Game
    {
        get
        {
            return Singleton<Game>.Instance;
        }
    }

    public virtual Camera Camera
    {
        get
        {
            return null;
        }
    }

    public virtual Stage Stage
    {
        get
        {
            return null;
        }
    }

    public virtual void SimUpdate(ref SimTime dt)
    {
    }

    public virtual void Prestige()
    {
    }
}
