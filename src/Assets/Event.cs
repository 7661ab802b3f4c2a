using UnityEngine;
/// <summary>
/// answerCost and answerEffect are jagged, so each inner array may have its own length.
/// </summary>
public class eventMeta
{
    public int id;
    /// <summary>
    /// 描述
    /// </summary>
    public string eventDes;
    /// <summary>
    /// answer
    /// </summary>
    public string[] answerDes;
    /// <summary>
    /// 代价
    /// </summary>
    public int[][] answerCost;
    /// <summary>
    /// 结果
    /// </summary>
    public int[][] answerEffect;
}
