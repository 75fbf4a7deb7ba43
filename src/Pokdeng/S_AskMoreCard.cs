/*
 * Groups the four sub-states of the extra-card phase as serialized fields, along with the input
 * shape for a call-card cloud script request.
 */
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab;

namespace Pokdeng
{
    [System.Serializable]
    public class S_AskMoreCard
    {
        public class CallCardInput
        {
            public string SharedGroupId;
            public string[] PlayerList;
        }

        public SS_CallCard sCallCard;

        public SS_DealerCallCard sDealerCallCard;
        
        public SS_DealCallCard sDealCallcard;

        public SS_DealerGetCallCard sDealerGetCallcard;
    }
}
