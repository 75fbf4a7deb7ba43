/*
 * Shows an IMGUI text field and search button that collect every loaded report in which the typed
 * PlayFab id appears as a player. It reads the reports held by the linked FirebaseMonitor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FirebasePlayerView : MonoBehaviour {

    public FirebaseMonitor monitor;
    public string playfab_id;

    public List<FirebaseMonitor.report> list;

	// Use this for initialization
	void Start () {
		
	}

    private void OnGUI()
    {
        playfab_id = GUILayout.TextField(playfab_id);
        if (GUILayout.Button("search"))
        {
            Search(playfab_id);
        }
    }

    void Search(string pfid) {
        // A report is added once per matching player, so an id listed twice in one game yields
        // that report twice.
        this.list = monitor.reports.SelectMany(report => report.player, (report, player) =>
        {
            return new { report, player };
        })
        .Where(pair => pair.player.playfab_id == pfid)
        .Select(pair => pair.report)
        .ToList();
    }

    [System.Serializable]
    public class player_report {
        public FirebaseMonitor.report game;
        public string time;
    }
}
