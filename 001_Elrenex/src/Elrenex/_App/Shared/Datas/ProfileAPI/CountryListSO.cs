using System.Collections.Generic;
using UnityEngine;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>The countries the profile forms offer, kept as an asset.</summary>
    [CreateAssetMenu(fileName = "CountryList", menuName = "ElrenexConfig/CountryList")]
    public class CountryListSO : ScriptableObject
    {
        public List<string> countries = new List<string>();
    }
}
