/*
 * Keyboard key button that only adds an inspector-set key type to the shared button base. Every
 * pointer handler forwards straight to the base class, so hover, press and release behaviour all
 * come from there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public class StateButton : BaseButton
    {
        [SerializeField] private TypeKey typeKey;

        protected override void Awake()
        {
            // The type is assigned before base.Awake runs, so any setup in the base already sees
            // this key's type.
            this.TypeKey = typeKey;

            base.Awake();
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
        }
    }
}
