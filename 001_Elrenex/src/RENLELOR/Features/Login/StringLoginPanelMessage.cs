/*
 * Holds fixed English message strings for sign-in failures and for checks on an email's format,
 * username part and domain part, kept as static readonly fields.
 */
using Elrenex.Api;
using Elrenex.Api.Auth;
using Elrenex.Api.Id;
using UnityEngine;
using UnityEngine.UI;
using RENLELOR.Features.Notification;
using TMPro;
using UniTask = Cysharp.Threading.Tasks.UniTask;
using UnityWeld.Binding;

namespace RENLELOR.Features.Login
{
    /// <summary>
    /// Static and only fields, so messages are read by class name and never instanced.
    /// </summary>
    public static class StringLoginPanelMessage
    {
        public static readonly string AccountInvalid = "Invalid email or password";
        public static readonly string EmailCannotBeEmpty = "Email cannot be empty.";
        public static readonly string InvalidEmailFormat = "Invalid email format. Use username@domain.com";
        public static readonly string MustContainOneAtSymbol = "Email must contain exactly one '@' symbol.";
        public static readonly string UsernameCannotBeEmpty = "Username cannot be empty.";
        /// <summary>
        /// The allowed characters are only described here; no check is performed by this class.
        /// </summary>
        public static readonly string InvalidUsernameCharacters = "Username can only contain letters, numbers, dots, underscores, or hyphens.";
        public static readonly string DomainCannotBeEmpty = "Domain cannot be empty.";
        public static readonly string NoAccountMatchEmail = "No account matches this email";
    }
}
