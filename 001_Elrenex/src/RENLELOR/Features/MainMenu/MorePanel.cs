/*
 * Panel that only holds a serialized title text reference.
 */
using TORREBEX.UI.Components;
using TMPro;
using UnityEngine;

namespace RENLELOR.Features.MainMenu
{
    public class MorePanel : Panel
    {
        [SerializeField] private TextMeshProUGUI _txtTitle;
    }
}
