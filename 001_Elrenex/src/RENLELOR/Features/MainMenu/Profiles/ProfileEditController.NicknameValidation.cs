using System.Text.RegularExpressions;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public partial class ProfileEditController
    {
        /// <summary>
        /// A nickname is 8 to 32 letters, digits, underscores or dots once trimmed, the rule the
        /// nickname panel shows to the user.
        /// </summary>
        private static bool IsValidNickname(string nickname)
        {
            nickname = nickname?.Trim();
            if (string.IsNullOrEmpty(nickname)) return false;
            if (nickname.Length < 8 || nickname.Length > 32) return false;
            return Regex.IsMatch(nickname, @"^[A-Za-z0-9_.]+$");
        }
    }
}
