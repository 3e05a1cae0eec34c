/*
 * A text input that normalizes values assigned to Text and places the cursor beside the label's
 * rendered text.
 */
using System;
using UnityEngine;

public class Keytk2dUITextInput : tk2dUITextInput
{
	public bool isKey;

	public bool isName;

	public override string Text
	{
		get
		{
			return text;
		}
		set
		{
			// An unchanged value returns early, so no reformatting or cursor move happens.
			if (text == value)
			{
                return;
			}
			text = value;
			if (isKey)
			{
				// Key mode strips spaces, upper-cases and truncates, so "ab c" becomes "ABC".
				text = text.Replace(" ", "");
				text = text.ToUpper();
				if (text.Length > maxCharacterLength)
				{
					text = text.Substring(0, maxCharacterLength);
				}
				FormatTextForDisplay(text);
			}
			else if (isName)
			{
				if (text.Length > maxCharacterLength)
				{
					text = text.Substring(0, maxCharacterLength);
				}
				FormatTextForDisplay(text);
			}
			if (isSelected)
			{
				SetCursorPosition();
			}
		}
	}

	public override void SetCursorPosition()
	{
		// The offset is the label's renderer extent plus a gap. Left anchors double it to the
		// right; right anchors double it to the left with a wider gap; other anchors use one
		// extent. With extent 0.5 and a left anchor, the cursor sits 1.004 right of the label.
		float extentsFactor = 1f;
		float gap = 0.002f;
		if (inputLabel.anchor == TextAnchor.MiddleLeft || inputLabel.anchor == TextAnchor.LowerLeft || inputLabel.anchor == TextAnchor.UpperLeft)
		{
			extentsFactor = 2f;
		}
		else if (inputLabel.anchor == TextAnchor.MiddleRight || inputLabel.anchor == TextAnchor.LowerRight || inputLabel.anchor == TextAnchor.UpperRight)
		{
			extentsFactor = -2f;
			gap = 0.012f;
		}
		cursor.transform.localPosition = new Vector3(inputLabel.transform.localPosition.x + (inputLabel.GetComponent<Renderer>().bounds.extents.x + gap) * extentsFactor, cursor.transform.localPosition.y, cursor.transform.localPosition.z);
	}
}
