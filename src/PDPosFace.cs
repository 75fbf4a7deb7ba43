/*
 * Seat face widget: SetLeg shows a number badge or hides it, and SetCrown toggles the crown
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDPosFace : MonoBehaviour {

	public RectTransform rtfFace;
	public RawImage rawImgFace;

	public Image imgLoad;
	public CanvasGroup cg;

	// Main Status

	public GameObject goLeg;
	public Text textLeg;

	public GameObject goCrown;

	// Sub Status

	public GameObject goUnseat;
	public GameObject goToExit;
	public GameObject goDisconnect;

	public void SetProperty( Sprite sp )
	{
	}

	public void SetLeg( int i )
	{
		// Any non-zero value, including a negative one, shows the badge with that number.
		if(i == 0)
		{ 
			goLeg.SetActive(false);
		}
		else {
			goLeg.SetActive(true);
			textLeg.text = i.ToString ();
		}
	}

	public void SetCrown( bool isCrown )
	{
		goCrown.SetActive(isCrown);
	}
}
