// Stand-in for Ready Player Me's CompletionEventArgs: the loaded avatar.
using System;
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar { get; set; }
        public string Url { get; set; }
        public AvatarMetadata Metadata { get; set; }
    }
}
