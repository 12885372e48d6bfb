using System;

namespace ElveNo
{
    [Serializable]
    public class APendingEventInfo
    {
        // card name of the pending event
        public string CardName;

        // which turn the event will be processed on
        public int TurnNumber = 0;

        // default constructor
        public APendingEventInfo()
        {

        }

        // copy constructor
        public APendingEventInfo(APendingEventInfo otherInfo)
        {
            // items
            CardName = otherInfo.CardName;
            // Both fields are a string and an int, so the copy shares nothing mutable with
            // otherInfo.
            TurnNumber = otherInfo.TurnNumber;
        }
    }
}
