/*
 * Shows a skip control for the pre-match view; its button switches the game camera to aircraft
 * control. Visibility follows the base class's hiding state through UpdateRenderers. The button's
 * visual-state callbacks show, hide and rescale the optional arrow and highlight images.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class SkipPreMatchUI : UIBaseObject
    {
        [SerializeField] GameObject _uiObjectBase;
        
        public override void UpdateRenderers()
        {
            _uiObjectBase.SetActive(!_state_Hiding);
        }

        [SerializeField] ButtonWithCallback _button;
        [SerializeField] Image _arrow;
        [SerializeField] Image _highlight;
        protected override void Start()
        {
            // Base setup runs first, then the click and graphic callbacks are attached once; the
            // images begin hidden to match the normal look.
            base.Start();
            _button.onClick.AddListener( () => ScrambleEngineManager.ScrambleCam_Game.SetControlMode(ControlMode.Aircraft));
            _button.ApplyDisabledGraphic += ApplyDisabledLook;
            _button.ApplyHighlightedGraphic += ApplyHighlightedLook;
            _button.ApplyNormalGraphic += ApplyNormalLook;
            _button.ApplyPressedGraphic += ApplyPressedLook;
            _button.ApplySelectedGraphic += ApplySelectedLook;

            _arrow?.gameObject.SetActive(false);
            _highlight?.gameObject.SetActive(false);
        }

        /// <summary>
        /// Disabled and normal looks are identical, with both images hidden.
        /// </summary>
        private void ApplyDisabledLook(bool instant)
        {
            _arrow?.gameObject.SetActive(false);
            _highlight?.gameObject.SetActive(false);
        }
        private void ApplyHighlightedLook(bool instant)
        {
            _arrow?.gameObject.SetActive(true);
            _highlight?.gameObject.SetActive(true);
            if(_arrow != null) _arrow.transform.localScale = Vector3.one;
            if(_highlight != null) _highlight.transform.localScale = Vector3.one;
        }
        private void ApplyNormalLook(bool instant)
        {
            _arrow?.gameObject.SetActive(false);
            _highlight?.gameObject.SetActive(false);
        }
        /// <summary>
        /// Pressed squashes the arrow to 75% width and 90% depth and shrinks the highlight to 99%,
        /// while highlighted and selected restore full scale.
        /// </summary>
        private void ApplyPressedLook(bool instant)
        {
            _arrow?.gameObject.SetActive(true);
            _highlight?.gameObject.SetActive(true);
            if(_arrow != null) _arrow.transform.localScale = new Vector3(0.75f,1,0.9f);
            if(_highlight != null) _highlight.transform.localScale = 0.99f * Vector3.one;
        }
        private void ApplySelectedLook(bool instant)
        {
            _arrow?.gameObject.SetActive(true);
            _highlight?.gameObject.SetActive(true);
            if(_arrow != null) _arrow.transform.localScale = Vector3.one;
            if(_highlight != null) _highlight.transform.localScale = Vector3.one;
        }

        void Update()
        {
            // Nothing is polled while this object or any of its parents is inactive.
            if(_uiObjectBase.activeInHierarchy == false) return;

            BrInput.Player.GetButtonDown((int)InputConsts.Actions.Cancel);
        }
    }
}
