using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.IO;

namespace ElveNo
{
    /// <summary>
    /// This class manages the spawning of environment actors: visual effects actors that
    /// exist independently of entities or objects, and that aren't calving, theater, or otherwise regulated
    /// by GDD rules.
    /// </summary>
    public class AEnvironmentActorManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the last instance to wake is the one used.
        /// </summary>
        public static AEnvironmentActorManager Instance;

        /// <summary>
        /// XML file of environment actor data
        /// </summary>
        public TextAsset EnvironmentActorXML;

        /// <summary>
        /// Contains param data in terms of wind force params and wave spawn params. It is applied to the tree materials on awake.
        /// </summary>
        [SerializeField]
        public AWindData WindData = new AWindData();

        /// <summary>
        /// The container containing information on where the waves should spawn and how to handle tracking the current
        /// spawned instances.
        /// </summary>
        [SerializeField]
        public AWaveSpawnParams WaveSpawnParams = new AWaveSpawnParams();

        /// <summary>
        /// A list of all the materials that use the tree wind shader. They need to have the wind data set on them
        /// on awake.
        /// </summary>
        public List<Material> TreeMaterials;

        /// <summary>
        /// Filled from EnvironmentActorXML in Awake. Update and SpawnBird read it without a null
        /// check, so the XML must deserialize.
        /// </summary>
        private AEnvironmentActorData EnvironmentActorData;
        /// <summary>
        /// Holds every actor spawned through SpawnEnvironmentActor, birds included. Update caps its
        /// count at MaxEnvironmentActors.
        /// </summary>
        private List<GameObject> EnvironmentActors = new List<GameObject>();
        /// <summary>
        /// Holds birds only, which are also in EnvironmentActors. SpawnBird caps this list
        /// separately at MaxBirdActors.
        /// </summary>
        private List<GameObject> BirdActors = new List<GameObject>();
        /// <summary>
        /// Viewport-space margin handed to the off-screen position helper, so birds start just
        /// outside the view.
        /// </summary>
        public Vector3 OffscreenSpawnExtension = new Vector3(0.05f, 0.05f, 0.05f);
        private float LastBirdSpawnTime;
        /// <summary>
        /// Starts at one second, so the first bird can appear once Time.time reaches 1. After each
        /// spawn it is re-rolled between the min and max delay.
        /// </summary>
        private float BirdSpawnDelay = 1;

        private void Awake()
        {
            Instance = this;
            // Loading must come before the first Update, which reads EnvironmentActorData.
            LoadEnvironmentActorData();
            SetWindData();
        }

        /// <summary>
        /// Updates the environment actor manager. Spawns birds moving across the screen.
        /// </summary>
        private void Update()
        {
            // Make sure we don't try to spawn more than the max on screen at a time.
            if(EnvironmentActors.Count >= EnvironmentActorData.MaxEnvironmentActors)
            {
                // The total cap is checked here, before the bird cap in SpawnBird.
                return;
            }

            // LastBirdSpawnTime only moves on a successful spawn, so while birds are at their cap
            // this retries every frame.
            if (Time.time - LastBirdSpawnTime >= BirdSpawnDelay)
            {
                ALogger.LogSpamStatus("AEnvironmentActorManager SpawnBird BEGIN");
                SpawnBird();
                ALogger.LogSpamStatus("AEnvironmentActorManager SpawnBird END");
            }
        }

        /// <summary>
        /// Removes destroyed environment actors and birds from the lists of currently existing actors.
        /// </summary>
        private void LateUpdate()
        {
            for (int i = 0; i < EnvironmentActors.Count; i++)
            {
                // A destroyed Unity object compares equal to null, which is how actors that
                // destroyed themselves are found.
                if (EnvironmentActors[i] == null)
                {
                    EnvironmentActors.RemoveAt(i);
                }
            }

            for (int i = 0; i < BirdActors.Count; i++)
            {
                if (BirdActors[i] == null)
                {
                    BirdActors.RemoveAt(i);
                }
            }
        }

        private void LoadEnvironmentActorData()
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(AEnvironmentActorData));

            using (Stream reader = AGame.GenerateStreamFromString(EnvironmentActorXML.text))
            {
                EnvironmentActorData = mySerializer.Deserialize(reader) as AEnvironmentActorData;
            }
        }

        /// <summary>
        /// Sets the wind data of all materials on the actor manger.
        /// </summary>
        private void SetWindData()
        {
            SetWindDataOnMaterials(TreeMaterials);
        }

        /// <summary>
        /// Sets the wind data on all materials passed to it.
        /// </summary>
        /// <param name="materials"></param>
        private void SetWindDataOnMaterials(List<Material> materials)
        {
            foreach (Material mat in materials)
            {
                WindData.SetMaterialProperties(mat);
            }
        }

        /// <summary>
        /// Spawns a bird
        /// </summary>
        public bool SpawnBird()
        {
            // Don't spawn a bird if we're already at the maximum on screen at a time.
            if (BirdActors.Count >= EnvironmentActorData.MaxBirdActors)
            {
                return false;
            }

            string birdPath = GetRandomBirdPath();
            Vector3 pos;
            Vector3 dir;

            // Get a random off-screen position, and spawn the bird just above the terrain height.
            GetRandomOffScreenPositionAndDirection(OffscreenSpawnExtension, out pos, out dir);
            // The off-screen y is raised by the terrain height plus one unit.
            pos.y += AMeshTerrain.Instance.TerrainHeight + 1f;

            GameObject theBird = SpawnEnvironmentActor(birdPath, pos);
            // Facing and MovementDirection use the same vector, so a bird flies the way it looks.
            theBird.transform.forward = dir;
            AEnvironmentActor environment = theBird.GetComponent<AEnvironmentActor>();

            if (environment == null)
            {
                // Prefabs without the component get one, so every bird has a movement direction.
                environment = theBird.AddComponent<AEnvironmentActor>();
            }
            
            environment.MovementDirection = dir;

            BirdActors.Add(theBird);

            LastBirdSpawnTime = Time.time;
            // The float overload of Random.Range includes both ends of the range.
            BirdSpawnDelay = UnityEngine.Random.Range(EnvironmentActorData.MinBirdSpawnDelaySeconds,
                                                      EnvironmentActorData.MaxBirdSpawnDelaySeconds);
            return true;
        }

        /// <summary>
        /// Returns a random bird string, which is the sub path of a bird in Resources.
        /// </summary>
        /// <returns></returns>
        private string GetRandomBirdPath()
        {
            // The int overload excludes the max, so the index stays inside the list. An empty
            // BirdPaths would throw on the lookup.
            int index = UnityEngine.Random.Range(0, EnvironmentActorData.BirdPaths.Count);
            string retVal = EnvironmentActorData.BirdPaths[index];

            return EnvironmentActorData.BirdRoot + "/" + retVal;
        }

        /// <summary>
        /// Spawns the given environment actor at the given path and the given point.
        /// </summary>
        /// <param name="entityPath"></param>
        /// <param name="spawnPos"></param>
        protected GameObject SpawnEnvironmentActor(string entityPath, Vector3 spawnPos)
        {
            // Spawned actors are parented to this manager.
            GameObject theEnv = Instantiate(Resources.Load(entityPath), transform) as GameObject;

            theEnv.transform.position = spawnPos;
            EnvironmentActors.Add(theEnv);

            return theEnv;
        }

        /// <summary>
        /// Returns a random off-screen position and the direction that the off-screen actor should move towards when spawned.
        /// </summary>
        /// <param name="viewPortExtension"></param>
        /// <param name="offScreenPos"></param>
        /// <param name="screenDirection"></param>
        protected void GetRandomOffScreenPositionAndDirection(Vector3 viewPortExtension, out Vector3 offScreenPos, out Vector3 screenDirection)
        {
            offScreenPos = AGame.GetRandomPositionOffScreen(viewPortExtension);
            screenDirection = AGame.GetRandomDirectionAcrossScreen(offScreenPos);
        }
    }
}
