using System.Linq;
using UnityEngine;
using System.Collections.Generic;


namespace ElveNo {

    /// <summary>
    /// Holds the odds, turn window and attached conditions that decide whether one of its events
    /// fires.
    /// </summary>
    public class AGameEventTrigger : MonoBehaviour
    {
        public GameEventTriggerPhase TriggerPhase = GameEventTriggerPhase.ETP_Manual;
        public List<AGameEvent> PossibleEvents = new List<AGameEvent>();

        //chance the event will execute at, from 0 to 1
        public float ActivationChance;

        //what turns the event can be triggered on, start/end. -1 to skip an end turn bound.
        public Vector2 GameTurn;

        //call this function to test if the conditions match, if so it will return an IGameEventTargetable that should be targeted by any effects
        public IGameEventTargetable CheckTrigger()
        {
            if (PossibleEvents.Count == 0)
            {
                //this generally means that the event should be triggered manually amond the event managers. ETP_Manual
                return null;
            }

            if(ActivationChance <= 0.0)
            {
                return null;
            }

            // The random roll happens before the turn and condition checks, so it uses up a random
            // number even when those then fail.
            if (ActivationChance < 1.0f)
            {
                if (AMath.GetRandomRange(AGame.Instance.GameRand,0,1) > ActivationChance)
                    return null;
            }

            int currentTurn = AGame.Instance.TurnCount;
            if ( currentTurn < GameTurn.x)
            {
                return null;
            }
            
            // A GameTurn.y of zero or below means no upper turn bound.
            if (GameTurn.y > 0 && currentTurn > GameTurn.y)
            {
                return null;
            }



            // The first valid condition component chooses the target; later ones are not
            // consulted.
            foreach(IGameEventTriggerCondition condition in gameObject.GetComponents<IGameEventTriggerCondition>())
            {
                if (condition.IsValid())
                {

                    return condition.SelectTarget();
                }
            }
            return null;
        }

        public AGameEvent SelectEvent()
        {
            //if there is just one event, return that, otherwise return a randomly selected one
            //use the deterministic rand

            int index = AMath.GetRandomRangeInt(AGame.Instance.GameRand, 0, PossibleEvents.Count);
            return PossibleEvents[index];
        }
    }
}
