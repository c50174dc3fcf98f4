// Stand-in for Ultimate Radial Menu's UltimateRadialButtonInfo, with the project's key and id fields.
using UnityEngine;

public class UltimateRadialButtonInfo
{
    public string name;
    public string key;
    public int id;
    public Sprite icon;
}
