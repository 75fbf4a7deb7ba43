/*
 * Fetches up to 5 PlayFab title news items and routes each one by what its title contains. An item
 * becomes either a scrolling text line, an image shown in the news panel, or a JSON banner shown
 * in the lobby. Update moves the text root left each frame and wraps it back to the area's right
 * edge.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using PlayFab;
using PlayFab.ClientModels;

public class NewsUI : MonoBehaviour {
	public RawImage image;
	public Text prefab;
	public RectTransform root;
	public RectTransform area;
	public List<Text> runningTexts;

	public float speed = 3;

	public void GetNews() {
		// Skipped when the game version state is Higher.
		if (GameVersion.Singleton.state == GameVersion.Version.Higher) {
			return;
		}

		// Starts the ticker just past the right edge, at 110% of the area's width.
		root.anchoredPosition = new Vector2 (area.sizeDelta.x * 1.1f, 0);

		PlayFab.ClientModels.GetTitleNewsRequest request = new PlayFab.ClientModels.GetTitleNewsRequest ();
		request.Count = 5;
		PlayFabClientAPI.GetTitleNews (request, (result) =>{
			foreach (TitleNewsItem item in result.News) {
				// Checks run in order, so a title containing both text and image is treated as
				// text.
				if (item.Title.Contains("text")) {
					CreateRunningText(item.Body);
				} else if (item.Title.Contains("image")) {
					LoadImage(item.Body);
				} else if (item.Title.Contains("banner")) {
					LoadBanner(item.Body);
				}
			}
		},
		(error) => {
		});
	}
	void Update() {
		if (runningTexts.Count > 0) {
			root.Translate(speed * Vector3.left * Time.deltaTime);
			// Wraps once the root has moved its full width left of the origin, restarting at the
			// area's right edge.
			if (root.anchoredPosition.x < -root.sizeDelta.x) {
				this.root.anchoredPosition = new Vector2 (area.sizeDelta.x, 0);
			}
		}
	}

	private void CreateRunningText(string message) {
		if (runningTexts == null) {
			runningTexts = new List<Text> ();
		}
		Text t = Instantiate (prefab);
		t.transform.SetParent (this.root, false);
		t.text = message;
		t.gameObject.SetActive (true);
		runningTexts.Add (t);
	}

	private void LoadImage(string key) {
		GetContentDownloadUrlRequest request = new GetContentDownloadUrlRequest ();
		request.Key = key;

		PlayFabClientAPI.GetContentDownloadUrl (request, (result) => {
			DownloadImage.Load(result.URL, ( image )=> {
				this.image.texture = image;
				// ShowTranslate receives false while the player is in a Photon room.
				news.GetComponent<CanvasGroupFunction>().ShowTranslate(!PhotonNetwork.inRoom);
			}, (image_error) => {
				Debug.Log(image_error);
			});

		}, (error) => {
		});
	}

	[Serializable]
	public class BannerData {
		public string img;
		public string url;

		Texture2D texture;
		public Texture2D Tex {
			get {
				return texture;
			}
			set {
				texture = value;
			}
		}
	}

	public BannerData banner;
	public GameObject news;
	private void LoadBanner(string json) {
		// The body must be JSON with img, a content key, and url.
		banner = JsonUtility.FromJson<BannerData> (json);

		GetContentDownloadUrlRequest request = new GetContentDownloadUrlRequest ();
		request.Key = banner.img;
		PlayFabClientAPI.GetContentDownloadUrl (request, (r) => {
			DownloadImage.Load(r.URL, ( img )=> {
				banner.Tex = img;
				LobbyUI.Singleton.banner.texture = banner.Tex;
			}, (error) => {
			});
		}, (e) => {
		});
	}
}
