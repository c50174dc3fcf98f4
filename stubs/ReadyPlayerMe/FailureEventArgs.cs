// Stand-in for Ready Player Me's FailureEventArgs: why a load failed.
using System;

namespace ReadyPlayerMe.Core
{
    public class FailureEventArgs : EventArgs
    {
        public FailureType Type { get; set; }
        public string Url { get; set; }
        public string Message { get; set; }
    }
}
