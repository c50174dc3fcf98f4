/*
 * Input validators for TextMeshPro fields. Each one receives the current text, caret position and
 * typed character, appends what it accepts and moves the caret. It returns the accepted character,
 * or a zero char when the input is refused. One validator accepts digits only. The other builds a
 * "(000) 000-0000" phone mask by inserting punctuation according to how long the text already is.
 */
using System;
using UnityEngine;


namespace TMPro
{

    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Only ASCII '0' to '9' pass; the character is appended at the end regardless of pos.
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }


    [Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            // Non-digits are refused before the text is touched.
            if (ch < '0' || ch > '9') return (char)0;

            int length = text.Length;
            // Only the case equal to the current length appends anything; earlier cases just
            // overwrite pos. The final pos therefore comes from the case matching the length.
            // Example: "(12" has length 3, case 3 appends "3) " giving "(123) ", and pos ends at
            // 6.
            for (int i = 0; i < length + 1; i++)
            {
                switch (i)
                {   // (000) 000-0000
                    case 0:
                        if (i == length)
                            text += "(" + ch;
                        pos = 2;
                        continue;
                    case 1:
                        if (i == length)
                            text += ch;
                        pos = 2;
                        continue;
                    case 2:
                        if (i == length)
                            text += ch;
                        pos = 3;
                        continue;
                    case 3:
                        if (i == length)
                            text += ch + ") ";
                        pos = 6;
                        continue;
                    case 4:
                        // Covers text that already has the area code but lacks the closing ") ",
                        // so the separator is inserted before the digit.
                        if (i == length)
                            text += ") " + ch;
                        pos = 7;
                        continue;
                    case 5:
                        if (i == length)
                            text += " " + ch;
                        pos = 7;
                        continue;
                    case 6:
                        if (i == length)
                            text += ch;
                        pos = 7;
                        continue;
                    case 7:
                        if (i == length)
                            text += ch;
                        pos = 8;
                        continue;
                    case 8:
                        // After the third local digit the dash is added straight away, so the next
                        // digit lands at index 10.
                        if (i == length)
                            text += ch + "-";
                        pos = 10;
                        continue;
                    case 9:
                        if (i == length)
                            text += "-" + ch;
                        pos = 11;
                        continue;
                    case 10:
                        if (i == length)
                            text += ch;
                        pos = 11;
                        continue;
                    case 11:
                        if (i == length)
                            text += ch;
                        pos = 12;
                        continue;
                    case 12:
                        if (i == length)
                            text += ch;
                        pos = 13;
                        continue;
                    case 13:
                        if (i == length)
                            text += ch;
                        pos = 14;
                        continue;
                }
            }

            return ch;
        }
    }
}
