/// <summary>
/// Localization row: a lookup key plus text columns sch, tch, en and jp.
/// </summary>
public class localMeta
{
    public string key;
    public string sch;
    public string tch;
    public string en;
    public string jp;
}
