/*
 * A UI button that starts CircleMoveMode's orbit and tints its own Image while the orbit runs.
 * Awake stores the original tint and subscribes to the mode's change event. When an orbit ends,
 * its end time is recorded. OnClick ignores clicks while an orbit is active and for RestartSpan
 * seconds after one ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CircleMove
{
    public sealed class CircleMoveButton : MonoBehaviour
    {
        [SerializeField]
        private Color _SelectedColor;

        [SerializeField]
        private float _MoveSpan;

        private Color _OrgColor;
        private float _EndTime;
        /// <summary>
        /// Cooldown in seconds, measured on Time.timeSinceLevelLoad; an orbit ending at 10.0 blocks
        /// clicks until 10.5.
        /// </summary>
        private const float RestartSpan = 0.5f;

        private Image IconImage => GetComponent<Image>();

        private void Awake()
        {
            _OrgColor = IconImage.color;
            CircleMoveMode.OnActiveChange += OnActiveChange;
        }

        private void OnActiveChange(bool isActive)
        {
            IconImage.color = isActive ? _SelectedColor : _OrgColor;

            if (!isActive)
            {
                _EndTime = Time.timeSinceLevelLoad;
            }
        }

        // Unity Button Event
        public void OnClick()
        {
            // すでに動いているなら動作しない
            if (CircleMoveMode.IsActive())
            {
                return;
            }

            // 再開までのクールタイム
            if (Time.timeSinceLevelLoad - _EndTime < RestartSpan)
            {
                return;
            }

            // 周回中に画面を操作した際に止まる処理は
            // CircleMoveMode の静的コンストラクタに存在する
            CircleMoveMode.Start(_MoveSpan);
        }
    }
}
