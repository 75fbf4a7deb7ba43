/*
 * Stores a label's integer into the shared settings slot picked by the first true flag, checked 1
 * then 2 then 3, when a toggle turns on.
 */
using UnityEngine; 
using UnityEngine.UI; 

public class MyToggleScript : MonoBehaviour {

	public Text text;
	public Toggle toggle;

	public bool setting1;
	public bool setting2;
	public bool setting3;

	public static AutoplaySettingScript refer;

	public void Reset () 
	{
		// Listeners are removed first so that setting isOn to false fires no handler.
		toggle.onValueChanged.RemoveAllListeners();
		toggle.isOn = false;
		setting1 = false;
		setting2 = false;
		setting3 = false;
	}
	
	void Start () 
	{
	}

	public void OnToggleChangeValue (bool value)
	{
		if(value)
		{
			if(setting1)
			{
				refer.temp.setting1_value = int.Parse(text.text);
			}
			else if(setting2)
			{
				refer.temp.setting2_value = int.Parse(text.text);
			}
			else if(setting3)
			{
				refer.temp.setting3_value = int.Parse(text.text);
			}
		}
	}
}
