/*
 * Forwards a spawn request to the formation, which spawns a projectile for Member. ProjModel is
 * used unless a non-null object is passed. Nothing happens when Formation is null.
 */
using UnityEngine;

namespace ElveNo
{
    public class AUnitProjectileSpawner : MonoBehaviour
    {
        public AUnitFormation Formation = null;
        public AUnitMember Member = null;
        public GameObject ProjModel = null;

        public void SpawnProjectile(int unused)
        {
            GameObject toSpawn = ProjModel;
            if (Formation != null)
            {
                Formation.SpawnProjectile(Member, toSpawn);
            }
        }

        public void SpawnProjectile(UnityEngine.Object projectileObj)
        {
            GameObject toSpawn = ProjModel;
            if (projectileObj != null)
            {
                // The passed object must be a GameObject; any other Unity object type makes the
                // cast throw.
                toSpawn = (GameObject)projectileObj;
            }

            if (Formation != null)
            {
                Formation.SpawnProjectile(Member, toSpawn);
            }
        }
    }
}
