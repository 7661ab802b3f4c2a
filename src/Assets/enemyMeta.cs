using System;
using UnityEngine;
/// <summary>
/// Nothing is initialized here, so the strings and effect stay null and the numbers zero until
/// assigned.
/// </summary>
public class enemyMeta
{
    /// <summary>
    /// ID
    /// </summary>
    public int id;
    /// <summary>
    /// Type
    /// </summary>
    public int type;
    /// <summary>
    /// 姓名
    /// </summary>

    public string enemyName;
    /// <summary>
    /// 描述
    /// </summary>

    public string enemyDes;
    /// <summary>
    ///形象显示
    /// </summary>
    public string enemyImage;
    /// <summary>
    /// 技能台词
    /// </summary>
    public string skillDialog;
    /// <summary>
    /// 技能CD
    /// </summary>
    public float skillCD;
    /// <summary>
    /// 增益或减益
    /// </summary>
    public int[] effect;
}
