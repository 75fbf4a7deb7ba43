/*
 * Groups the sub-states used while cards are viewed: two cards, three cards, and the dealer's
 * three cards, plus payloads for a bot's third-card decision.
 */
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Pokdeng {
    [System.Serializable]
    public class S_ViewCard {

        [Serializable]
        public class BotCallCardInput {
            public string player_id;
        }
        [Serializable]
        public class BotCallCardResult {
            public bool Call3rdCard;
        }

        public SS_View2Card sView2Card;
        public SS_View3Card sView3Card;
        public SS_View3CardDealer sView3CardDealer;
    }
}
