/*
 * Describes a rectangular map centred on the origin, mapXWidth wide on X and mapZWidth deep on Z,
 * and exposes it through a static instance set in Awake. It hands out random positions at Y = 0
 * inside the rectangle. It also clamps positions to the rectangle's edges on X and Z, leaving Y
 * unchanged.
 */
using UnityEngine;

public class BoundsManager : MonoBehaviour
{
    public static BoundsManager instance;

    public float mapXWidth;

    public float mapZWidth;

    private void Awake()
    {
        BoundsManager.instance = this;
    }

    public Vector3 RandomPos
    {
        get
        {
            return new Vector3(Random.Range(-this.mapXWidth / 2f, this.mapXWidth / 2f), 0f, Random.Range(-this.mapZWidth / 2f, this.mapZWidth / 2f));
        }
    }

    public Vector3 NoncollidingRandomPos
    {
        get
        {
            Vector3 randomPos;
            // Keeps drawing random positions until a sphere of radius 0.5 at that point overlaps
            // no collider. If no free space exists, this loop never ends.
            for (randomPos = this.RandomPos; (Physics.OverlapSphere(randomPos, 0.5f)).Length > 0; randomPos = this.RandomPos)
            {
            }
            return randomPos;
        }
    }

    public float ClampX(float a_x)
    {
        // Example: a width of 40 clamps X to the range -20 to 20.
        return Mathf.Clamp(a_x, -this.mapXWidth * 0.5f, this.mapXWidth * 0.5f);
    }

    public float ClampZ(float a_z)
    {
        return Mathf.Clamp(a_z, -this.mapZWidth * 0.5f, this.mapZWidth * 0.5f);
    }

    public Vector3 Clamp(Vector3 a_pos)
    {
        return new Vector3(this.ClampX(a_pos.x), a_pos.y, this.ClampZ(a_pos.z));
    }
}
