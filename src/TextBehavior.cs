using System;
using UnityEngine;

// For text that needs to be localized,
public class TextBehavior : MonoBehaviour
{
    public string TextID;
    [HideInInspector]
    public String tempText = "";
    public OnLocalize onLocalize = null;   

    tk2dTextMesh textMesh = null;   
    
    /// <summary>
    /// Registers in Globals.ListLocalizeText so a language change can refresh this text. Start then
    /// fills it in once.
    /// </summary>
    void Awake()
    {
        Globals.ListLocalizeText.Add(this);
        textMesh = GetComponent<tk2dTextMesh>();
    }

    // Use this for initialization
    void Start()
    {
        SetLocalizedText();
    }
    	
	public void SetLocalizedText()
	{
        // Get original
        tempText = Globals.textManager.GetText(TextID);

        // Localize change event
        if (onLocalize != null)
        {
            onLocalize(this);
        }

        // Set value
        if (textMesh != null)
        {
            textMesh.text = tempText;
            textMesh.maxChars = textMesh.text.Length;
            textMesh.Commit();
        }
    }   
}
