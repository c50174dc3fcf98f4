/*
 * Holds a message and two optional callbacks; Confirm and Cancel run the matching callback and do
 * nothing when it is unset.
 */
using System;

namespace TORREBEX.UI.Components
{
    public class Modal : UIBase
    {
        public string Message { get; protected set; }


        public Action OnConfirm { get; protected set; }
        public Action OnCancel { get; protected set; }

        public virtual void Confirm()
        {
            OnConfirm?.Invoke();
        }

        public virtual void Cancel()
        {
            OnCancel?.Invoke();
        }
    }
}
