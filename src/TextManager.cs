/*
 * Loads a language's text resource into a dictionary keyed by upper-case ID and serves those
 * strings with brace markup converted. Refresh reads the current language's file, then updates
 * every registered on-screen text. ReadFile must run before GetText or ReplaceOnAll, since the
 * dictionary starts null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TextCoreItem
{
    public String ID = "";
    public String text = "";
}

public class TextManager
{
	public const string NEWLINE = "\r\n";
    Dictionary<string, TextCoreItem> textList = null;
    
    public void Refresh()
    {
        ReadFile(Globals.GetLanguageString());

        // Update all text on screen after loading from file
        Globals.UpdateAllLocalizedText();
    }

    /// <summary>
    /// Splits the file on CRLF. A line "[HELLO]" gives the ID HELLO, and the lines up to the next
    /// one starting with "[" are joined with CRLF as its text, so "[HELLO]", "Hi", "there", "[BYE]"
    /// stores "Hi\r\nthere". A repeated ID makes Add throw.
    /// </summary>
    public void ReadFile(string file)
    {
        string[] list = null;
        String temp = "";

        TextAsset textAsset = Resources.Load("text/" + file) as TextAsset;
        list = textAsset.text.Split(new string[] { NEWLINE }, StringSplitOptions.None);

        Int32 lpCount = 0;
        // The outer loop runs only while the index is below this last index, so an ID on the final
        // line is not read.
        Int32 totalCount = list.GetUpperBound(0);

        textList = new Dictionary<string, TextCoreItem>(list.Length / 2 + 10);

        // Store word in dictionary
        while (lpCount < totalCount)
        {
            TextCoreItem textCoreItem = new TextCoreItem();

            // Set ID
            temp = list[lpCount];
            textCoreItem.ID = temp.Substring(1, temp.Length - 2).ToUpper();
            
            lpCount++;

            // May not have text, or could be multiple lines
            temp = list[lpCount];
            
            while (temp.StartsWith("[") == false)
            {
                if (textCoreItem.text != "")
                {
                    textCoreItem.text += NEWLINE;
                }
                textCoreItem.text += temp;
                lpCount++;

                if (lpCount > totalCount)
                {
                    temp = "";
                    break;
                }
                temp = list[lpCount];
            }
            
            while (textCoreItem.text.EndsWith("\r") || textCoreItem.text.EndsWith("\n"))
            {
                textCoreItem.text = textCoreItem.text.Remove(textCoreItem.text.Length - 1);
            }

            // Add
            textList.Add(textCoreItem.ID, textCoreItem);
        }
    }

    public string GetText(string ID, string requireLastCharacter = "")
    {
        TextCoreItem result = null;
        try
        {
            // A missing ID or a null ID throws; either is caught and logged, and an empty string
            // is returned.
            result = textList[ID.ToUpper()];
        }
        catch
        {
            Globals.Log("Missing Text ID: " + ID);
        }

        if (result != null)
        {
            // "{FF0000FF}Red" comes back as "^cFF0000FFRed".
            String newText = result.text.Replace("{", "^c").Replace("}", "");

            // Must add last character for speech bubbles because the motion limit requires it
            if ( requireLastCharacter != "" && newText.EndsWith(requireLastCharacter) == false)
            {
                newText += requireLastCharacter;                
            }

            return newText;
        }

        return "";
    }


    /// <summary>
    /// Changes the stored text in place, so later GetText calls see it until Refresh reloads the
    /// file. Labels already shown are not updated.
    /// </summary>
    public void ReplaceOnAll(string find, string replace)
    {
        foreach(KeyValuePair<string, TextCoreItem> pair in textList)
        {
            TextCoreItem textCoreItem = pair.Value;

            if (textCoreItem != null)
            {
                textCoreItem.text = textCoreItem.text.Replace(find, replace);
            }
        }
    }
}
