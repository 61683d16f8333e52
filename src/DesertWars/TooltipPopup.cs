/*
 * Popup that places itself beside a UI element, points an arrow back at it and shows rich text.
 * Awake builds arrow rotations and arrow offsets indexed in the order of Tooltip.Side. DoShow uses
 * the side to place the popup in root space and to pick the arrow pose. The popup is closed
 * through the Gui, either by its close button or by any left mouse press.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class TooltipPopup : MonoBehaviour
    {
        [SerializeField] private Button _close;
        [SerializeField] private RectTransform _popup;
        [SerializeField] private RectTransform _arrow;
        [SerializeField] private TMP_Text _text;

        [Inject] private LordaraLib.UI.Gui _gui;

        private List<Quaternion> _angles;
        private List<Vector3> _positions;
        private int _side;

        void Awake()
        {
            // Fills the [Inject] fields, so _gui is set before any Close call.
            ContainerHolder.Container.BuildUp(this);
            _close.onClick.AddListener(Close);
            // Indexed by (int)Tooltip.Side (Up, Down, Left, Right), the same index used for
            // _positions.
            _angles = new List<Quaternion>()
            {
                Quaternion.Euler(0f, 0f, 0f),
                Quaternion.Euler(0f, 0f, 180f),
                Quaternion.Euler(0f, 0f, 90f),
                Quaternion.Euler(0f, 0f, -90f)
            };
            // Arrow offsets come from the popup's rect at Awake time, pushed 10 units past its
            // edge. A later resize of the popup does not update them.
            _positions = new List<Vector3>()
            {
                new Vector3(0f,-_popup.rect.height / 2 - 10, 0f),
                new Vector3(-_popup.rect.height / 2 - 10, 0f, 0f),
                new Vector3(_popup.rect.width / 2 + 10, 0f, 0f),
                new Vector3(-_popup.rect.width / 2 - 10, 0f, 0f)
            };
        }

        void OnDestroy()
        {
            _close.onClick.RemoveAllListeners();
        }

        public void DoShow(Tooltip.Side side, RectTransform parentRectTransform, Vector3 offset)
        {
            _side = (int) side;
            // The parent's world position is converted into the root canvas space, so the popup's
            // localPosition can be set in the same space.
            var parentRootPos = parentRectTransform.root.InverseTransformPoint(parentRectTransform.position);
            switch (side)
            {
                case Tooltip.Side.Up:
                    // The popup centre sits above the parent by half of each height plus a 50 gap.
                    // For example, parent height 100 and popup height 200 give 50 + 100 + 50 = 200
                    // above the parent centre. The offset moves the popup and is taken off the
                    // arrow, so the arrow keeps pointing at the same spot.
                    _popup.localPosition = new Vector3(parentRootPos.x,
                        parentRootPos.y + parentRectTransform.rect.height / 2 + _popup.rect.height / 2 + 50,
                        parentRootPos.z) + offset;
                    _arrow.anchoredPosition = _positions[_side] - offset;
                    break;
                case Tooltip.Side.Down:
                    throw new NotImplementedException("side " + side + " is not implemented");
                case Tooltip.Side.Left:
                    _popup.localPosition = new Vector3(
                        parentRootPos.x - parentRectTransform.rect.width / 2 - _popup.rect.width / 2 -50,
                        parentRootPos.y, 
                        parentRootPos.z);
                    _arrow.anchoredPosition = _positions[_side];
                    break;
                case Tooltip.Side.Right:
                    throw new NotImplementedException("side " + side + " is not implemented");
                default:
                    throw new ArgumentOutOfRangeException("side", side, null);
            }
            // Rotation is applied after positioning. Sides that throw never reach this line.
            _arrow.localRotation = _angles[_side];
        }

        public void SetText(System.Text.StringBuilder stringBuilder)
        {
            _text.SetText(stringBuilder);
        }

        public void Close()
        {
            _gui.Close(gameObject);
        }

        void Update()
        {
            // Any left press closes the popup, including presses outside it.
            if (Input.GetMouseButtonDown(0))
            {
                Close();
            }
        }
    }
}
