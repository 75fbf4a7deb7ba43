/*
 * Deals the round's cards through PlayFab cloud scripts and passes the combined result to the
 * game. On entry, the master client calls DealCardOne once per playing hand, one call after
 * another. It merges the replies' PokList strings into a single WhoPokResult JSON, stores it in
 * pokResult and moves to EndDealCard. A 16-second timer falls back to the WhoPok cloud script, but
 * skips it while waitingForRes shows a request is still pending. deal_job wraps one cloud script
 * call and reports completion through IsDone.
 */
using UnityEngine;
using PlayFab.ClientModels;
using System.Collections;
using PlayFab;
using System.Linq;
using System.Collections.Generic;

namespace Pokdeng
{
    [System.Serializable]
    public class S_DealCard
    {
        /// <summary>
        /// Results are applied only while the game is still in this state; subclasses can override
        /// the check.
        /// </summary>
        protected virtual bool IsCorrectState
        {
            get
            {
                return PokdengMain.Singleton.gameState == PokdengMain.State.DealCard;
            }
        }
        
        protected PokdengMain.State next_state
        {
            get
            {
                return PokdengMain.State.EndDealCard;
            }
        }
        
        private void DealCardToServer()
        {
            if (PokdengMain.IsMine)
            {
                // The coroutine runs on PokdengMain, so it keeps going even if the game state
                // changes, and its result is stored only when the state is still the expected one.
                PokdengMain.Singleton.StartCoroutine(run_job(result_json => {
                    if (IsCorrectState)
                    {
                        PokdengMain.Singleton.pokResult = result_json;
                        PokdengMain.Singleton.gameState = next_state;
                    }
                    waitingForRes = false;
                }));

                // Marks a request as pending so the timeout fallback does not send a second one.
                waitingForRes = true;
            }
        }
        
        IEnumerator run_job(System.Action<string> on_done)
        {
            string[] list = PokdengPlayerScript.GetHandListWithPlay();

            List<deal_job> jobs = new List<deal_job>();

            foreach (var item in list)
            {
                // Each job is started and awaited before the next one, so the cloud calls go out
                // one at a time in list order.
                var j = new deal_job();

                j.Start("DealCardOne", new dealcardone_input(){
                    SharedGroupId = PokdengMain.Singleton.groupID,
                    player = item
                });

                jobs.Add(j);

                while (!j.IsDone) yield return null;
                // A job with no result (a failed call or an empty reply) ends the run, which leaves the
                // deal to the WhoPok fallback.
                if (j.result == null) { waitingForRes = false; yield break; }
            }

            // Every job was already awaited above, so this loop ends after a single frame.
            int count = 0;

            while (count != jobs.Count)
            {
                count = 0;
                for (int i = 0; i < jobs.Count; i++)
                {
                    if (jobs[i].IsDone) count++;
                }

                yield return null;
            }

            List<string> temp_result = new List<string>();
            foreach (var job in jobs)
            {
                var who_pok = JsonUtility.FromJson<S_Result.WhoPokResult>(job.result);

                // Empty PokList values are dropped before joining: replies of "x", "" and "y"
                // become "x,y".
                if (!string.IsNullOrEmpty(who_pok.PokList)) temp_result.Add(who_pok.PokList);
            }

            var wpr = new S_Result.WhoPokResult(){
                PokList = string.Join(",", temp_result.ToArray())
            };

            on_done(JsonUtility.ToJson(wpr));
        }

        bool waitingForRes;
        
        private void RequestWhoPokFromServer()
        {
            // While a deal request is pending, the fallback does nothing.
            if (waitingForRes)
                return; // force to wait

            if(PokdengMain.IsMine)
            {
                var request = new ExecuteCloudScriptRequest() {
                    FunctionName = "WhoPok",
                    FunctionParameter = new DealCardInput(){ SharedGroupId = PokdengMain.Singleton.groupID },
                    GeneratePlayStreamEvent = true,
                };

                PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) => {
                    // A reply that arrives after the state has moved on is ignored; a null
                    // FunctionResult still advances the state but leaves pokResult as it was set
                    // on entry.
                    if(IsCorrectState)
                    {
                        if(result.FunctionResult != null)
                        {
                            PokdengMain.Singleton.pokResult = result.FunctionResult.ToString();
                        }

                        PokdengMain.Singleton.gameState = next_state;
                        waitingForRes = false;
                    }
                }, (PlayFabError error) => {
                    Debug.LogError("WhoPok: " + error);

                    // Clearing the flag on error lets a later call of this method send the request
                    // again.
                    waitingForRes = false;
                });

                waitingForRes = true;
            }
        }

        MyTimeout timeout;
        
        public void OnEnter()
        {
            // Clears any pending flag left from an earlier round before dealing starts.
            waitingForRes = false;
            MainTextUI.ShowBetUI = false;
            MainTextUI.SetText = string.Empty;
            MainTextUI.Fill = 0;

            // The master empties pokResult so a value from the previous round is not carried over.
            if (PokdengMain.IsMine)
                PokdengMain.Singleton.pokResult = string.Empty;
            
            DealCardToServer();
            
            // The fallback only runs when Update_DealCardTimeout drives the timer.
            if(timeout == null) timeout = new MyTimeout();
            // function timeout
            timeout.Reset(16f, RequestWhoPokFromServer, 5);
        }
        
        public void Update_DealCardTimeout()
        {
            if(timeout != null) timeout.Update();
        }
    }

    [System.Serializable]
    public class deal_job
    {
        public bool IsDone;
        public string result;
        string _func;
        object _para;

        public void Start(string func, object para)
        {
            _func = func;
            _para = para;

            var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest() {
                FunctionName = func,
                FunctionParameter = para,
                GeneratePlayStreamEvent = true,
            };
            PlayFabClientAPI.ExecuteCloudScript(request, OnDone, OnFailed);
        }

        public void OnDone(PlayFab.ClientModels.ExecuteCloudScriptResult result)
        {
            // With no FunctionResult the job still finishes, but result stays null, which ends
            // run_job.
            if(result.FunctionResult != null)
            {
                this.result = result.FunctionResult.ToString();
            }

            IsDone = true;
        }

        /// <summary>
        /// A failure finishes the job with no result.
        /// </summary>
        public void OnFailed(PlayFab.PlayFabError error)
        {
            IsDone = true;
        }
    }

    /// <summary>
    /// Parameter object for DealCardOne: the shared group id and one entry from
    /// GetHandListWithPlay.
    /// </summary>
    public class dealcardone_input
    {
        public string SharedGroupId;
        public string player;
    }

    [System.Serializable]
    public class DealCardInput
    {
        public string SharedGroupId;
    }
}
