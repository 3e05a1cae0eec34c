/// <summary>
/// Called by a TextBehavior after it has read its text and before it shows it, so the text can be
/// changed in sender.tempText.
/// </summary>
public delegate void OnLocalize(TextBehavior sender);
