/// <summary>
/// Plain data record describing one mission and its reward.
/// </summary>
public class missionMeta
{

    public int id;
    public string name;
    public string des;
    public int[] effect;
    public int totalNum;
    public int reward;

}
