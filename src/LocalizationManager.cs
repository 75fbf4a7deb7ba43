/*
# Lang file syntax

* New Line must use \n
* Comment must use #

e.g.
#Comment
Name=Name\nName
*/

using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour {

	public enum enLang
	{
		TH
	}
	/// <summary>
	/// Set in the Inspector; its enum name is used as the lang file name under Resources/Lang.
	/// </summary>
	public enLang enlang;

	//<sKey,sValue>
	Dictionary<string,string> wordDict;

	// System
	public Font fontSys;
	public float fSysScale;

	//### Forced System

	void Awake()
	{
		Initialize(enlang.ToString());
		// Both system keys must be in the loaded file, or the indexer throws KeyNotFoundException
		// and Awake stops. The scale is parsed with the current culture.
		fontSys = Resources.Load("Fonts/"+ wordDict["SYS_FONT_TYPE"], typeof(Font)) as Font;
		fSysScale = float.Parse(wordDict["SYS_FONT_SCALE"]);
	}

	// Initialize ##############################
	public void Initialize (string lang)
	{
		// A fresh dictionary discards any words from an earlier language when Initialize runs
		// again.
		wordDict = new Dictionary<string, string>();
		wordDict.Clear();

		//Reading Text File
		TextAsset txtFile = Resources.Load("Lang/"+lang, typeof(TextAsset)) as TextAsset;

		string sLang = string.Empty;
		// A missing lang file falls back to TH; if that is missing too, txtFile stays null and
		// reading its text throws.
		if(txtFile == null) // Default
			txtFile = Resources.Load("Lang/TH", typeof(TextAsset)) as TextAsset;

		sLang = txtFile.text;
		string[] alLang = sLang.Split( new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
		for( int i = 0 ; i < alLang.Length ; i++ ) 
		{
			//Comment
			if( alLang[i].IndexOf("=") >= 0 && !alLang[i].StartsWith("#")) {

				//Key
				string sKey = alLang[i].Substring(0, alLang[i].IndexOf("="));

				//Value
				string sValue = alLang[i].Substring( alLang[i].IndexOf("=")+1,
				                                     alLang[i].Length - alLang[i].IndexOf("=") - 1 ).Replace("\\n", System.Environment.NewLine );
				// Lines split on the first '=', so "A=b=c" gives key "A" and value "b=c". A
				// repeated key makes Add throw and ends the load.
				wordDict.Add(sKey, sValue);
			}

		}
	}


	// GetWordDict ##############################
	public string GetWordDict(string sWord)
	{
		string sReturn = string.Empty;

		try{
			// Missing keys are logged and return an empty string instead of throwing.
			sReturn = wordDict[sWord];
		}catch(KeyNotFoundException)
		{
			Debug.Log("Not Fount : " + sWord);
		}

		return sReturn;
	}
}
