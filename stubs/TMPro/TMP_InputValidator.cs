// Stand-in for TextMesh Pro's TMP_InputValidator: a custom check each typed character goes through.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
