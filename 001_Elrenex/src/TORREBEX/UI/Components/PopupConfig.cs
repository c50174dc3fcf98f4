/*
 * Settings object passed to Popup.ApplyConfig, which reads Message, Content, Duration and Position
 * from it.
 */
using System;
using UnityEngine;

namespace TORREBEX.UI.Components
{
    public class PopupConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public object Content { get; set; }
        public float Duration { get; set; }
        public Vector2 Position { get; set; }
        public Sprite Icon { get; set; }
        public Action OnClick { get; set; }
        public Color32 Color { get; set; }
    }
}
