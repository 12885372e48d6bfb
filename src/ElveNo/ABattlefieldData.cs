using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;

namespace ElveNo
{
	public class ABattlefieldData : MonoBehaviour
	{
        #region Variables

        public Camera MainBattleCam;

        /// <summary>
        /// Scaling and spacing values for how units are laid out on the battlefield; 1.0 keeps the
        /// default size.
        /// </summary>
        public float GlobalScaleFactor = 1.0f;
		public float MemberOffsetScalarX = 0.75f;
		public float MemberOffsetScalarZ = 0.75f;
		public float MemberSizeScalar = 1.0f;
		public bool ShowSlotObjects = true;

		[Header ("Unit Layout")]
		public GameObject Offense_Column_01;
		public GameObject Offense_Column_02;
		public GameObject Offense_Air;
		public GameObject Offense_NavyBomb_01;		// Front Line
		public GameObject Offense_NavyBomb_02;		// Back Line
		public GameObject Offense_AnimatedAirAnchor;

		public GameObject Defense_Column_00;		// Ship Units Column SB
		public GameObject Defense_Column_01;        // Ground Unit Column PS
		public GameObject Defense_Column_02;		// Ground Unit Column SB
		public GameObject Defense_Structures;
		public GameObject Defense_Air;
		public GameObject Defense_AnimatedAirAnchor;

		[Header ("Timeline Cameras")]
        public Camera CineBattleCamera;
		public GameObject LandGroundVCam;       // VCam for LandBattlefields Ground TimeLines
		public GameObject LandBattlefieldGap;   // Follow GroundUnitsColumns from Offense to Defense
		public GameObject SeaGroundVCam;		// VCam for SeaBattlefields Ground TimeLines
		public GameObject SeaBattlefieldGap;
		public CinemachineTargetGroup GroundTargetGroup;	// All Units on Offense and Defense Columns
		public CinemachineTargetGroup NavalBombardmentTargetGroup;   // Closest Units to Naval Bombardment

		[Header ("Offense Timelines")]
		public PlayableDirector OffAirToGroundStrike;		// Side View, Planes Approach, Bomb, Exit
		public PlayableDirector OffAirToAirStrike;			// Side View, Planes Approach, Dog Fight
		public PlayableDirector OffAirToAirStrikeKill;		// Side View, Planes Approach, Dog Fight, Kill
		public PlayableDirector OffGroundToAirStrike;		// Top View, Anti Air, Turn, Missiles, Exit
		public PlayableDirector OffGroundToAirStrikeKill;	// Top View, Anti Air, Turn, Missiles, Kill
		public PlayableDirector OffNavalBombardment;		// Side View, Planes Approach, Groud Units

		[Header ("Defense Timelines")]
		public PlayableDirector DefAirToGroundStrike;
		public PlayableDirector DefAirToAirStrike;
		public PlayableDirector DefAirToAirStrikeKill;
		public PlayableDirector DefGroundToAirStrike;
		public PlayableDirector DefGroundToAirStrikeKill;
		public PlayableDirector Reset;

		/// <summary>
		/// Hidden from the Inspector because it is meant to be set from code at runtime; it is not
		/// read in this class.
		/// </summary>
		[HideInInspector] public bool AreAirUnitsPresent = false;
		/// <summary>
		/// Set at runtime rather than in the Inspector; while it is null, every timeline event
		/// method below does nothing.
		/// </summary>
		[HideInInspector] public ABattlefieldManager BattlefieldManager = null;

		#endregion

		#region CutsceneMethods

		/// <summary>
		/// Deactivates the GameObject of every offense, defense and reset director, so none of
		/// those cutscenes can keep playing. Offense naval bombardment has no defense counterpart.
		/// </summary>
		public void DisableCutScenes()
        {
			DisableBattlefieldCutScene(OffAirToGroundStrike);
			DisableBattlefieldCutScene(OffAirToAirStrike);
			DisableBattlefieldCutScene(OffAirToAirStrikeKill);
			DisableBattlefieldCutScene(OffGroundToAirStrike);
			DisableBattlefieldCutScene(OffGroundToAirStrikeKill);
			DisableBattlefieldCutScene(OffNavalBombardment);

			DisableBattlefieldCutScene(DefAirToGroundStrike);
			DisableBattlefieldCutScene(DefAirToAirStrike);
			DisableBattlefieldCutScene(DefAirToAirStrikeKill);
			DisableBattlefieldCutScene(DefGroundToAirStrike);
			DisableBattlefieldCutScene(DefGroundToAirStrikeKill);

			DisableBattlefieldCutScene(Reset);
		}

		/// <summary>
		/// Null fields are skipped, so an unassigned director is allowed. Objects already inactive
		/// are left alone.
		/// </summary>
		protected void DisableBattlefieldCutScene(PlayableDirector scene)
        {
			if (scene != null && scene.gameObject.activeSelf == true)
				scene.gameObject.SetActive(false);
		}

		/// <summary>
		/// Meant to be called from a timeline signal or event; it only forwards the call to the
		/// manager.
		/// </summary>
		public void SpawnProjectile()
		{
			if (BattlefieldManager != null)
			{
				BattlefieldManager.TimelineSpawnProjectile();
			}
		}

		/// <summary>
		/// Passes true so the manager plays the sound at the attacker; the target variant passes
		/// false.
		/// </summary>
		public void PlayAudioFromAttacker( string soundName )
        {
            if ( BattlefieldManager != null )
            {
                BattlefieldManager.TimelinePlayAudio( soundName, true );
            }
        }

        public void PlayAudioFromTarget(string soundName)
        {
            if (BattlefieldManager != null)
            {
                BattlefieldManager.TimelinePlayAudio(soundName, false);
            }
        }

        /// <summary>
        /// Passes true so the effect spawns at the attacker; the target variant passes false.
        /// </summary>
        public void SpawnFXFromAttacker(string fxName)
        {
            if (BattlefieldManager != null)
            {
                BattlefieldManager.TimelineSpawnFX(fxName, true);
            }
        }

        public void SpawnFXFromTarget(string fxName)
        {
            if (BattlefieldManager != null)
            {
                BattlefieldManager.TimelineSpawnFX(fxName, false);
            }
        }

		#endregion
	}	// Class
}	// Namespace
