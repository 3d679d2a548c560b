/// <summary>
/// Shows tutorials: the text ids HudManager passes on the first time they are seen. They queue and
/// open one at a time like story popups, titled like the Help replay ("X_FORMAT" is titled
/// "X_TITLE").
/// </summary>
public class TutorialManager : StoryManager
{
    protected override string Title(string text)
    {
        return text.Contains("_FORMAT") ? text.Substring(0, text.Length - 7) + "_TITLE" : text;
    }
}
