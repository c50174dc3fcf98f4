/*
 * Shows a one-button popup: SetData fills in the message, colours it by notification type and
 * keeps an optional callback, and pressing OK reports true to that callback and then destroys the
 * popup's GameObject.
 */
using System;
using Elrenex.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex.POPUP_NOTIFICATION
{
    public class UINotification : UIController
    {
        [SerializeField]
        TMP_Text _notificationMSG;
        [SerializeField] 
        Button _btnActionOK;
        NotificationType notificationType;
        Action<bool> _cb;

        public override void Setup()
        {
            
        }
        
        public void SetData(string message, NotificationType notificationType, Action<bool> cb = null)
        {
            // Every SetData call adds another OK listener, and none is ever removed. Since a click
            // destroys the popup, one SetData call per instance gives exactly one callback per
            // click.
            _btnActionOK.onClick.AddListener(OnClickActionOK);
            
            // Only SUCCESS and ERROR change the colour; any other type keeps whatever colour the
            // text already had.
            switch (notificationType)
            {
                case NotificationType.SUCCESS:
                    _notificationMSG.color = Color.white;
                    
                    break;
                case NotificationType.ERROR:
                    _notificationMSG.color = Color.red;
                    break;
            }

            _notificationMSG.text = message;
            
            // A null cb leaves an earlier callback in place rather than clearing it.
            if (cb != null)
            {
                _cb = cb;
            }
        }

        void OnClickActionOK()
        {
            if (_cb != null)
            {
                _cb?.Invoke(true);
            }
            // Destroys the whole popup object, not just this component.
            Destroy(this.gameObject);
        }
    }
}
