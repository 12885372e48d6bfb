using System;
using UnityEngine;

namespace ElveNo {
    [Serializable]
    public class AMemberStageData {
      // e.g. Healthy, Damaged, Destroyed, etc.
      public AMemberHealthStage HealthStage;
      /// <summary>
      /// Object shown while the member is in this health stage.
      /// </summary>
      public GameObject StageObject;
      // ChanceToSwitch tells us whether to switch to this stage when its time,
      // in case there are multiple options for healthy/damaged stages on a model.
      public float ChanceToSwitch = 0.5f;
    }
}
