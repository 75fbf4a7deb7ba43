/*
 * Shows the waiting prompt for each stage of a round and, at the third-card stages, a yes/no
 * choice. Setting records the stage and whether the local player is the dealer. It then picks the
 * localized text and button captions, decides which of the panel, the background and the buttons
 * are visible, and re-enables both buttons. The click handlers act on the stored stage. For taking
 * a third card they write the choice into the shared PhoStateSync flag; for the dealer check they
 * send it to the master client by RPC. A handled click hides the buttons until the next Setting
 * call.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDUIWait : MonoBehaviour 
{
	public LocalizationManager LM;

	public PhoStateSync stSync;

	public Text textWord;
	public Image imgFillAmount;

	public GameObject goUI;
	public GameObject goUIBG;

	public GameObject goBtn;
	public Button btnYes;
	public Text textYes;
	public Button btnNo;
	public Text textNo;

	private EnumState enState;
	private bool isDealer;

	private bool isUIActive;
	private bool isBtnActive;
	private bool isUIBGActive;

	public void Clear()
	{
		goUI.SetActive(false);
	}

	public void Setting(EnumState en, bool isdealer)
	{
		enState = en;
		isDealer = isdealer;

		// The panel is shown for every stage and the buttons start out on, then each case narrows
		// them. A stage with no case keeps the buttons on and keeps the background flag from the
		// previous call.
		isUIActive = true;
		isBtnActive = true;

		switch(enState)
		{
			case EnumState.WaitBet:
				textWord.text = LM.GetWordDict("GP_UI_Text_WaitBet").ToString();
				isBtnActive = false;
				isUIBGActive = false;
				break;
			case EnumState.WaitOpenCardFirst:
				textWord.text = LM.GetWordDict("GP_UI_Text_WaitOpenCardFirst").ToString();
				isBtnActive = false;
				isUIBGActive = false;
				break;

			case EnumState.WaitDealCard3rd:
				if (isdealer)
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitDealCard3rd_Dealer").ToString();
				}
				else
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitDealCard3rd_Player").ToString();
				}
				// Here only non-dealers choose whether to take a third card; the dealer sees just
				// the wait text.
				isBtnActive = !isdealer;
				isUIBGActive = true;

				textYes.text = LM.GetWordDict("GP_UI_BTN_Get").ToString();
				textNo.text = LM.GetWordDict("GP_UI_BTN_NotGet").ToString();
				break;
			case EnumState.WaitOpenCard3rd:
				if (isdealer)
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitOpenCard3rd_Dealer").ToString();
				}
				else
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitOpenCard3rd_Player").ToString();
				}
				isBtnActive = false;
				isUIBGActive = false;
				break;

			case EnumState.WaitDealerCheck3rd:
				if (isdealer)
				{
					textWord.text = LM.GetWordDict("GP_UI_WaitDealerCheck3rd_Dealer").ToString();
				}
				else
				{
					textWord.text = LM.GetWordDict("GP_UI_WaitDealerCheck3rd_Player").ToString();
				}

				// In this stage and the next the roles swap, so only the dealer gets the buttons.
				isBtnActive = isdealer;

				textYes.text = LM.GetWordDict("GP_UI_BTN_Yes").ToString();
				textNo.text = LM.GetWordDict("GP_UI_BTN_No").ToString();

				isUIBGActive = true;
				break;

			case EnumState.WaitDealerDealCard3rd:
				if (isdealer)
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitDealerDealCard3rd_Dealer").ToString();
				}
				else
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitDealerDealCard3rd_Player").ToString();
				}

				isBtnActive = isdealer;
				textYes.text = LM.GetWordDict("GP_UI_BTN_Get").ToString();
				textNo.text = LM.GetWordDict("GP_UI_BTN_NotGet").ToString();

				isUIBGActive = true;
				break;

			case EnumState.WaitDealerOpenCard3rd:
				if (isdealer)
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitDealerOpenCard3rd_Dealer").ToString();
				}
				else
				{
					textWord.text = LM.GetWordDict("GP_UI_Text_WaitDealerOpenCard3rd_Player").ToString();
				}

				isBtnActive = false;
				isUIBGActive = false;
				break;

			case EnumState.WaitEnd:
				textWord.text = LM.GetWordDict("GP_UI_Text_WaitEnd").ToString();
				isBtnActive = false;
				isUIBGActive = false;
				break;
		}

		// Both buttons are re-enabled on every call, which undoes any SetBtnYesActive or
		// SetBtnNoActive from the previous stage.
		btnYes.interactable = true;
		btnNo.interactable = true;

		goUI.SetActive(isUIActive);
		goUIBG.SetActive(isUIBGActive);
		goBtn.SetActive(isBtnActive);
	}

	public void evOnClickYes()
	{
		switch(enState)
		{
			case EnumState.WaitDealCard3rd:
				stSync.isGetThird = true;
				goBtn.SetActive(false);
				break;
			case EnumState.WaitDealerCheck3rd:
				// Sends true to the master client as the dealer's answer to the check, instead of
				// setting a local flag.
				stSync.photonView.RPC("RPCPFDealerSendCheck3rd", PhotonTargets.MasterClient, true);
				goBtn.SetActive(false);
				break;
			case EnumState.WaitDealerDealCard3rd:
				stSync.isGetThird = true;
				goBtn.SetActive(false);
				break;
		}
	}

	public void evOnClickNo()
	{
		switch(enState)
		{
			case EnumState.WaitDealCard3rd:
				stSync.isGetThird = false;
				goBtn.SetActive(false);
				break;
			case EnumState.WaitDealerCheck3rd:
				stSync.photonView.RPC("RPCPFDealerSendCheck3rd", PhotonTargets.MasterClient, false);
				goBtn.SetActive(false);
				break;
			case EnumState.WaitDealerDealCard3rd:
				stSync.isGetThird = false;
				goBtn.SetActive(false);
				break;
		}
	}

	public void SetBtnNoActive(bool isactive)
	{
		btnNo.interactable = isactive;
	}

	public void SetBtnYesActive(bool isactive)
	{
		btnYes.interactable = isactive;
	}

	public void SetFillAmount(float fFillAmount)
	{
		imgFillAmount.fillAmount = fFillAmount;
	}
}
