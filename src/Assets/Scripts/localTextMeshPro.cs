/*
 * Sets its TextMeshProUGUI text from key through Tools.tools.getLocalString at Start; setLanguage
 * can be called again to refresh it.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class localTextMeshPro : MonoBehaviour
{
    private TextMeshProUGUI text;
    public string key;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        setLanguage();
    }

    public void setLanguage(string[] zhuanyiKey = null, string[] zhuanyiText = null)
    {
        text.text = Tools.tools.getLocalString(key, zhuanyiKey, zhuanyiText);
    }
}
