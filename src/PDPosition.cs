using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class PDPosition : MonoBehaviour
{
	public RectTransform rtfPos;
	public RectTransform rtfSit;

	public PDPosFace pf;
	public PDPosStatus ps;
	public PDPosMoney pm;
	public PDPosCard pc;

	public CanvasGroup cgseat;
	public CanvasGroup cgsit;

	public CanvasGroup cg;

	public PDPlayer psPlayer;

	public Text textTest;

	private bool isSetProfile;

	public Texture2D t2dFace;

	public void SetProperty(Sprite sp, string name, int money)
	{
		pf.SetProperty(sp);
		ps.SetName(name);
		ps.SetMoneyMain(money);
	}

	void Awake()
	{
	}

	/// <summary>
	/// Polls until the player view has a Facebook ID, then requests the 200x200 profile picture
	/// once for each player who sits here.
	/// </summary>
	void Update()
	{
		if (!isSetProfile && psPlayer != null)
		{
			if (psPlayer.pv != null && psPlayer.pv.FacebookID != string.Empty && t2dFace == null)
			{
				// Set before the request so later frames do not send it again for this player, even
				// when not logged in or the request returns no texture.
				isSetProfile = true;

				if (FB.IsLoggedIn)
				{
					FB.API(
						psPlayer.pv.FacebookID + "/picture?width=200&height=200", HttpMethod.GET, 
						result => 
						{
							if (result.Texture != null)
							{
								t2dFace = result.Texture;
								pf.rawImgFace.texture = t2dFace;
								pf.rawImgFace.color = Color.white;
							}
						});
				}
			}
		}
	}

	public void SetReset()
	{
	}

	public void SetClear()
	{
		SetState(EnumPlayType.Emply, EnumSeatType.None, EnumConType.Connected);
		ps.SetName(string.Empty);
		ps.SetMoneyMain(0);
		// The next player to sit here gets their own picture; no picture is asked for meanwhile.
		isSetProfile = false;
		t2dFace = null;
		psPlayer.pv = null;
	}

	/// <summary>
	/// Face, status and cards are shown only for seated play states; the unseat and exit markers
	/// are hidden while disconnected, so the disconnect marker never overlaps them.
	/// </summary>
	public void SetState(EnumPlayType enumPlay, EnumSeatType enumSeat, EnumConType enumCon)
	{
		bool isInSit = ToolPhoState.InSitSeat(enumPlay);

		pf.gameObject.SetActive(isInSit);
		ps.gameObject.SetActive(isInSit);
		pc.gameObject.SetActive(isInSit);

		pf.goUnseat.SetActive(enumSeat == EnumSeatType.Unseat && enumCon == EnumConType.Connected);
		pf.goToExit.SetActive(enumSeat == EnumSeatType.ToExit && enumCon == EnumConType.Connected);

		pf.goDisconnect.SetActive(enumCon == EnumConType.Disconnect);

		// The load ring is either full or empty here; partial fill is left to other callers.
		if (ToolPhoState.InSitPlay(enumPlay))
		{
			pf.imgLoad.fillAmount = 1;
		}
		else
		{
			pf.imgLoad.fillAmount = 0;
		}
	}

	public void ShowWin()
	{
		if (psPlayer != null)
		{
			ps.ShowWin(psPlayer.enWin);
		}
	}
}
