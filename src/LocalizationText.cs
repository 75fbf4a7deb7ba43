/*
 * On Start it replaces the sibling Text's font and scales its font size by the manager's factor,
 * e.g. 20 × 0.75 gives 15. It then fills the text with the string for KeyID.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizationText : MonoBehaviour {
	public LocalizationManager LM;

	private float fFontSize;
	public string KeyID;

	//### Forced Text Font

	Text textWord;

	void Start()
	{
		textWord = gameObject.GetComponent<Text>();
		fFontSize = textWord.fontSize;

		textWord.font = LM.fontSys;
		textWord.fontSize = (int)Mathf.Floor(fFontSize * LM.fSysScale);

		textWord.text = LM.GetWordDict(KeyID).ToString();
	}
}
