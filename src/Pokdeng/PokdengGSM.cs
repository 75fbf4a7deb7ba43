/*
 * Pokdeng's networked state manager, reachable through a static Singleton set in Awake. It takes
 * PokdengMain.State values and passes their names to the string-based base.
 */
using UnityEngine;

namespace Pokdeng
{
    public class PokdengGSM : PhotonGameStateManager
    {
        public static PokdengGSM Singleton;

        public PokdengMain.State default_state;

        void Awake()
        {
            Singleton = this;
        }

        public override void Start()
        {
            defaultState = default_state.ToString();
            base.Start();
        }

        public void SetState(PokdengMain.State state) {
            SetState(state.ToString());
        }
    }
}
