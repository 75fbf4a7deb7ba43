/*
 * Loads game results from a Firebase database and shows one toggleable button per result. Start
 * creates the client and subscribes OnGet, then OnLogin requests the "results" child and starts a
 * loading animation. When the value arrives, OnGet destroys the old buttons, parses the JSON into
 * report and player objects, adds one button per report under root and hides the loader. The
 * reports list is also searched by FirebasePlayerView.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleFirebaseUnity.MiniJSON;
using SimpleFirebaseUnity;
using System;

public class FirebaseMonitor : MonoBehaviour {
    public string url = "hostname.firebaseio.com";
    public string credential;

	public List<report> reports;
    public Animator loading;
    public Transform root;
    public ReportButton prefabButton;
    public List<ReportButton> buttons;

    Firebase _firebase;

    void Start()
    {
        _firebase = Firebase.CreateNew(url, credential);
        _firebase.OnGetSuccess += OnGet;
    }

    public void OnLogin() {
        _firebase.Child("results", silence: true).GetValue();
        loading.gameObject.SetActive(true);
        loading.SetTrigger("loading");
    }

    void OnGet(Firebase sender, DataSnapshot snapshot)
    {
        // Success callbacks for any other key are ignored.
        if (sender.Key == "results") {
            // Old buttons and reports are dropped before rebuilding.
            CleanList();
            reports.Clear();

            // The top-level JSON object is keyed per result, and only its values are used, one
            // report each. If the JSON is not an object, both lists stay empty and only the loader
            // is hidden.
            var dict = Json.Deserialize(snapshot.RawJson) as Dictionary<string, object>;
            if (dict != null) {
                foreach (var item in dict) {
                    var rep = new report(item.Value as Dictionary<string, object>);
                    reports.Add(rep);

                    // Each button is named after its game id, and SetParent with
                    // worldPositionStays false keeps the prefab's layout values inside root.
                    var but = Instantiate(prefabButton);
                    but.name = rep.game_id;
                    but.Set(rep);
                    but.transform.SetParent(root, false);
                    but.gameObject.SetActive(true);
                    buttons.Add(but);
                }
            }
            loading.gameObject.SetActive(false);
        }
    }
    void CleanList() {
        foreach (var item in buttons) {
            Destroy(item.gameObject);
        }
        buttons.Clear();
    }

    [System.Serializable]
	public class report {
		public string game_id;
		public string server_time;
		public player[] player;

        public report() { }
        /// <summary>
        /// Expects game_id, server_time and a player array, and turns each array element into one
        /// player.
        /// </summary>
        public report(Dictionary<string, object> data) {
            this.game_id = data["game_id"].ToString();
            this.server_time = data["server_time"].ToString();

            var pdata = data["player"] as List<object>;
            this.player = new player[pdata.Count];
            for (int i = 0; i < this.player.Length; i++) {
                this.player[i] = new player(pdata[i] as Dictionary<string, object>);
            }
        }
	}

	[System.Serializable]
	public class player {
		public string playfab_id;
		public int hand;
		public int bet;
		public int card_1;
		public int card_2;
		public int card_3;
		public int score;
		public int deng;
		public string type;
        public int money;

        /// <summary>
        /// Integer fields go through ToString and int.Parse, so both JSON numbers and numeric
        /// strings are accepted. The money field is optional and stays 0 when it is absent.
        /// </summary>
        public player(Dictionary<string, object> data) {
            this.playfab_id = data["playfab_id"].ToString();
            this.hand = int.Parse(data["hand"].ToString());
            this.bet = int.Parse(data["bet"].ToString());
            this.card_1 = int.Parse(data["card_1"].ToString());
            this.card_2 = int.Parse(data["card_2"].ToString());
            this.card_3 = int.Parse(data["card_3"].ToString());
            this.score = int.Parse(data["score"].ToString());
            this.deng = int.Parse(data["deng"].ToString());
            this.type = data["type"].ToString();

            if (data.ContainsKey("money")) {
                this.money = int.Parse(data["money"].ToString());
            }
        }

        public override string ToString()
        {
            return playfab_id + ": " + score + " " + deng;
        }
    }
}
