// Stand-in for Unity's WWWForm: url-encoded form fields for UnityWebRequest.Post.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        /// <summary>
        /// Spaces in keys and values become %20 here, while Unity's WWWForm writes them as +.
        /// </summary>
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
            _fields.Select(f => System.Uri.EscapeDataString(f.Key) + "=" + System.Uri.EscapeDataString(f.Value))));
    }
}
