/// <summary>
/// Config row for one head id; headControl reads attackBase[0..2] and effect[1..3] as per-level
/// values.
/// </summary>
public class huaiMeta
{
    public int id;
    public string huaiName;
    public string huaiDes;
    public string dialog;
    public int unlock;
    public int quality;
    public int color;
    public int face;
    public string bullet;
    public int[] attackBase;
    public int attachNum;
    public int[] effect;
}
