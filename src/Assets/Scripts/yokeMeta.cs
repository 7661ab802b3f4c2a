/// <summary>
/// Holds an id, name, description and three integer arrays, with no logic.
/// </summary>
public class yokeMeta
{
    public int id;
    public string name;
    public string des;
    public int[] yokeNum;
    public int[] effect;
    public int[] cd;
}
