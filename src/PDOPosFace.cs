/*
 * Inspector-grouped references for a seat's face picture, loading image, leg text, crown and
 * seat-status markers; it holds data only.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDOPosFace : MonoBehaviour {

	[Header("Face")]
	public RectTransform rtfFace;
	public RawImage rimgFace;

	public Image imgLoad;
	public CanvasGroup cg;

	// Main Status
	[Header("Main Status")]

	public Text textLeg;
	public GameObject goLeg;
	public GameObject goCrown;

	// Sub Status
	[Header("Sub Status")]
	public GameObject goUnseat;
	public GameObject goToExit;
	public GameObject goDisconnect;

}
