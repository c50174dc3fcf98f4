/*
 * Carries the alert type, message, optional title and button text, and OK callback to the alert
 * dialog.
 */
using System;

namespace RENLELOR.Features.Screens
{
    public class AlertDialogScreenConfig
    {
        public AlertType Type { get; set; }

        public string Message { get; set; }

        public string CustomTitle { get; set; } = null;

        public string CustomButtonText { get; set; } = null;

        public System.Action OnClickOkButton { get; set; }
    }
}
