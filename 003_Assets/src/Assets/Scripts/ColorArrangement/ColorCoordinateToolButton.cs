/*
 * Step button for color coordinate schemes: the inspector fields choose direction and side. A
 * click steps ColorCoordinate's shared list when side is None, and the outside or inside list
 * otherwise.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.ColorArrangement
{

    public class ColorCoordinateToolButton : MonoBehaviour
    {
        internal enum Operation
        {
            Forward,
            Back
        }

        internal enum Side
        {
            //屋内外共用
            None,

            //屋外用
            Outside,

            //屋内用
            Inside,
        }

        [SerializeField]
        private Operation operation;

        [SerializeField]
        private Side side;

        public void OnClick()
        {
            var flag = operation == Operation.Forward ? true : false;

            if (side == Side.None)
            {
                ColorCoordinate.Instance.ChangeCoordinate(flag);
            }
            else
            {
                // Inside passes false, which selects slot 1 in ChangeCoordinate_Naigai.
                ColorCoordinate.Instance.ChangeCoordinate_Naigai(flag, side == Side.Outside ? true : false);
            }
        }
    }
}
