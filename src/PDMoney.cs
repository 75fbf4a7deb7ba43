/*
 * A money label moved and faded with iTween. The AnimMove methods stop any running tween, then
 * fade, slide and name a completion callback. AnimMoneyBet instead tweens a number into a player's
 * bet or main money. The private player references and flags are set by AnimMoneyBet or
 * AnimMoveCom and read later by the per-frame and completion callbacks, so those calls must come
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDMoney : MonoBehaviour {

	public int iMoney;
	public Text textMoney;

	public CanvasGroup cg;
	public RectTransform rtfMoney;

	private bool isDealer;
	private bool isDealerGet;

	private PDPlayer ppDealer;
	private PDPlayer ppPlayer;

	iTween.EaseType etAlphaTo = iTween.EaseType.easeOutCubic;
	iTween.EaseType etMoveTo = iTween.EaseType.easeOutCubic;

	public void SetMoney( int money )
	{
		iMoney = money;
		textMoney.text = ToolMoney.CalTextMoney(money);
	}

	public void	AnimMoveIn( Vector2 v2From, Vector2 v2To, float fTime, float fDelay)
	{
		iTween.Stop(gameObject);

		//### Anim on pos
		AlphaTo( 0.0f, 1.0f, fTime, fDelay, etAlphaTo );
		MoveTo( v2From, v2To, fTime, fDelay, etMoveTo, "CompleteDummy" );
	}

	public void	AnimMoveOut( Vector2 v2From, Vector2 v2To, float fTime, float fDelay)
	{
		iTween.Stop(gameObject);

		//### Anim on pos
		AlphaTo( 1, 0.0f, fTime, fDelay, etAlphaTo );
		MoveTo( v2From, v2To, fTime, fDelay, etMoveTo, "CompleteDummy" );
	}

	public void AnimMoveInOff( Vector2 v2From, Vector2 v2To, float fTime, float fDelay)
	{
		iTween.Stop(gameObject);

		// Only moves; the alpha stays as it is until CompleteAlphaOff hides the label at the end.
		MoveTo( v2From, v2To, fTime, fDelay, etMoveTo, "CompleteAlphaOff" );
	}

	public void	AnimMoveCom( Vector2 v2From, Vector2 v2To, float fTime, float fDelay, PDPlayer pp)
	{
		ppPlayer = pp;

		iTween.Stop(gameObject);
		
		//### Anim on pos
		AlphaTo( 0.0f, 1.0f, fTime, fDelay, etAlphaTo );
		// ppPlayer is stored for CompletePoolBet, which runs when this move ends.
		MoveTo( v2From, v2To, fTime, fDelay, etMoveTo, "CompletePoolBet" );
	}

	public void	AnimMoveIn( Vector2 v2From, Vector2 v2To, float fTime)
	{
		AnimMoveIn( v2From,  v2To,  fTime, 0 );
	}

	public void	AnimMoveOut( Vector2 v2From, Vector2 v2To, float fTime)
	{
		AnimMoveOut( v2From,  v2To,  fTime, 0 );
	}



	public void	AnimMoveInOff( Vector2 v2From, Vector2 v2To, float fTime)
	{
		AnimMoveInOff( v2From,  v2To,  fTime, 0 );
	}




	public void AnimMoneyBet( int iFrom, int iTo, float fTime, PDPlayer pp, bool isdealer, bool isGet)
	{
		isDealer = isdealer;
		isDealerGet = isGet;

		// Only one reference is updated; UpdateMoneyTo reads isDealer to choose which one it
		// writes to.
		if(isDealer)
			ppDealer = pp;
		else
		{
			ppPlayer = pp;
		}

		MoneyTo( iFrom, iTo, fTime, iTween.EaseType.easeOutCubic );
	}

	public void AlphaTo( float fStart, float fEnd,  float fTime, float fDelay, iTween.EaseType es )
	{
		iTween.ValueTo( gameObject,
		               iTween.Hash(
			"from", fStart,
			"to",fEnd,
			"time", fTime,
			"delay", fDelay,
			"onupdatetarget", gameObject,
			"onupdate", "UpdateAlphaTo",
			"easetype", es
			));
	}

	public void UpdateAlphaTo( float alpha )
	{
		cg.alpha = alpha;
	}

	/// <summary>
	/// The onupdate and oncomplete names are called by string, so they must match existing method
	/// names exactly.
	/// </summary>
	public void MoveTo( Vector2 v2From,  Vector2 v2To,  float fTime, float fDelay, iTween.EaseType es, string sComFn )
	{
		iTween.ValueTo( gameObject,
		               iTween.Hash(
			"from", v2From,
			"to",v2To,
			"time", fTime,
			"delay", fDelay,
			"onupdatetarget", gameObject,
			"onupdate", "UpdateMoveTo",
			"oncompletetarget", gameObject,
			"oncomplete", sComFn,
			"easetype", es
			));
	}

	public void UpdateMoveTo( Vector2 position )
	{
		rtfMoney.anchoredPosition = position;
	}


	public void MoneyTo( int iStart,  int iEnd,  float fTime, iTween.EaseType es )
	{
		iTween.ValueTo( gameObject,
		               iTween.Hash(
			"from", iStart,
			"to",iEnd,
			"time", fTime,
			"onupdatetarget", gameObject,
			"onupdate", "UpdateMoneyTo",
			"easetype",es
			));
	}

	/// <summary>
	/// The value arrives as a float, and the cast truncates it, e.g. 149.8 becomes 149.
	/// </summary>
	public void UpdateMoneyTo( float money )
	{
		if(isDealer)
		{
			ppDealer.SetMoneyBet((int)money);
		}
		else
			ppPlayer.SetMoneyMain((int)money);
	}




	public void CompleteDummy()
	{
	}

	public void CompletePoolBet()
	{
		// isDealerGet holds the value last passed to AnimMoneyBet. In the other branch, the
		// player's bet is added onto its sub bet first, e.g. sub bet 100 plus bet 50 gives 150.
		// Both branches then hide and deactivate the label.
		if(isDealerGet)
		{
			cg.alpha = 0;
			gameObject.SetActive(false);
		}
		else
		{
			ppPlayer.SetMoneySubBet(ppPlayer.iMoneySubBet + ppPlayer.iMoneyBet);
			cg.alpha = 0;
			gameObject.SetActive(false);
		}
	}

	public void CompleteAlphaOff()
	{
		cg.alpha = 0;
	}

}
