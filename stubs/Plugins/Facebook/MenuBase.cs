// Stand-in for the Facebook SDK example scenes' MenuBase (Facebook.Unity.Example), as far as src's Pay screen uses
// it: OnGUI draws the screen's GetGui, with a labelled text field, a button and the last result shown below it.
using UnityEngine;

namespace Facebook.Unity.Example
{
	internal abstract class MenuBase : MonoBehaviour
	{
		protected string LastResponse = string.Empty;

		protected abstract void GetGui();

		protected void OnGUI()
		{
			GetGui();
			GUILayout.Box(LastResponse);
		}

		protected void LabelAndTextField(string label, ref string text)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Box(label);
			text = GUILayout.TextField(text);
			GUILayout.EndHorizontal();
		}

		protected bool Button(string label) { return GUILayout.Button(label); }

		protected void HandleResult(IResult result)
		{
			LastResponse = result == null ? "Null Response" : result.Error != null ? "Error Response: " + result.Error : "Success Response: " + result.RawResult;
		}
	}
}
