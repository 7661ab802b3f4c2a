/// <summary>
/// Plain data row for a guide step, holding only public fields and no behavior.
/// </summary>
public class guideMeta
{
    public int id;
    public string dialog;
    public string attachUI;
    public int[] pos;
    public int[] size;
    public int next;
    public int[] talkPos;
    public string talkButtonText;
    public string effect;
}
