/*
 * Moves a focus highlight over rows of ToolButtons with the gamepad's arrow and select actions.
 * The five serialized lists are rows in a fixed top-to-bottom order. currentStage and
 * currentButtonIndex name the focused cell, and targetButton holds its button. The first arrow
 * press only focuses the first button of the upper thumbnail row. Later presses move between rows
 * or columns with wrap-around and skip inactive or unselectable buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Valve.VR;

namespace Assets.Scripts.VRMode.Menu
{
    public class MenuButtonPanel : SingletonMonoBehaviour<MenuButtonPanel>
    {
        /// <summary>
        /// Up and left are -1 and down and right are +1, because each move adds the direction to a
        /// row or column index.
        /// </summary>
        private static readonly int MoveUp = -1;
        private static readonly int MoveDown = 1;
        private static readonly int MoveLeft = -1;
        private static readonly int MoveRight = 1;

        [SerializeField] private List<ToolButton> toolStage;
        [SerializeField] private List<ToolButton> tabStage;
        [SerializeField] private List<ToolButton> thumbnailUpperStage;
        [SerializeField] private List<ToolButton> thumbnailMiddleStage;
        [SerializeField] private List<ToolButton> thumbnailLowerStage;
        [SerializeField] private SteamVR_Input_Sources gamepad;
        
        private List<List<ToolButton>> stageList;
        private List<ToolButton> currentStage;
        /// <summary>
        /// Stays -1 until the first arrow press sets focus.
        /// </summary>
        private int currentButtonIndex;

        private ToolButton targetButton;
        
        void Start()
        {
            stageList = new List<List<ToolButton>>{toolStage, tabStage, thumbnailUpperStage, thumbnailMiddleStage, thumbnailLowerStage};
            currentStage = thumbnailUpperStage;
            currentButtonIndex = -1;
        }

        void Update()
        {
            // GetStateUp fires when an action is released, and each action is checked on its own,
            // so releases in one frame run in the order up, down, right, left, select.
            if (SteamVR_Actions.default_Arrow_Key_Up.GetStateUp(gamepad))
            {
                UpOrDown(MoveUp);
            }
            if (SteamVR_Actions.default_Arrow_Key_Down.GetStateUp(gamepad))
            {
                UpOrDown(MoveDown);
            }
            if (SteamVR_Actions.default_Arrow_Key_Right.GetStateUp(gamepad))
            {
                LeftOrRight(MoveRight);
            }
            if (SteamVR_Actions.default_Arrow_Key_Left.GetStateUp(gamepad))
            {
                LeftOrRight(MoveLeft);
            }
            if (SteamVR_Actions.default_Select.GetStateUp(gamepad))
            {
                targetButton?.OnClicked();
            }
        }

        private void UpOrDown(int direction)
        {
            if (direction != MoveUp && direction != MoveDown)
            {
                return;
            }

            if (!IsAnyoneFocused())
            {
                return;
            }

            var prevStage = currentStage;
            // With five rows, up from row 0 gives -1 and wraps to row 4, and down from row 4 gives
            // 5 and wraps to row 0.
            var currentStagePosition = stageList.IndexOf(currentStage);
            var max = stageList.Count;
            var stagePosition = currentStagePosition + direction;
            DebugWindow.Logging.Debug("Next stage index : " + stagePosition);
            if (stagePosition < 0)
            {
                stagePosition = max - 1;
            } 
            else if (stagePosition >= max)
            {
                stagePosition = 0;
            }
            DebugWindow.Logging.Debug("Next stage index (modified) : " + stagePosition);
            currentStage = stageList[stagePosition];

            // Entering or leaving toolStage restarts at column 0, while other row moves keep the
            // column index.
            if (prevStage == toolStage || currentStage == toolStage)
            {
                currentButtonIndex = 0;
            }
            
            // Scans forward from that column for the first active and selectable button, wrapping
            // to 0, in at most Count tries.
            for (int i = 0; i < currentStage.Count; i++)
            {
                if (!currentStage[currentButtonIndex].gameObject.activeSelf ||
                    !currentStage[currentButtonIndex].selectable)
                {
                    currentButtonIndex++;
                    if (currentButtonIndex >= currentStage.Count)
                    {
                        currentButtonIndex = 0;
                    }
                    continue;
                }
                // 前回と同じボタンならスキップ
                if (targetButton == currentStage[currentButtonIndex])
                {
                    // Repeats the move in the same direction, so focus passes on to the next row.
                    UpOrDown(direction);
                }
                // ボタンの焦点移動
                else
                {
                    targetButton.OnReleased();
                    targetButton = currentStage[currentButtonIndex];
                    targetButton.OnFocused();
                }
                // If no button qualifies, currentStage has still changed while targetButton keeps
                // its focus.
                break;
            }
        }

        private void LeftOrRight(int direction)
        {
            if (direction != MoveLeft && direction != MoveRight)
            {
                return;
            }

            if (!IsAnyoneFocused())
            {
                return;
            }
            
            // Steps one column per try with wrap-around, so in a row of four, left from 0 gives 3.
            // After Count tries with no match the index is back where it started and focus stays
            // put.
            for (int i = 0; i < currentStage.Count; i++)
            {
                currentButtonIndex += direction;
                if (currentButtonIndex < 0)
                {
                    currentButtonIndex = currentStage.Count - 1;
                } 
                else if (currentButtonIndex >= currentStage.Count)
                {
                    currentButtonIndex = 0;
                }
                if (!currentStage[currentButtonIndex].gameObject.activeSelf ||
                    !currentStage[currentButtonIndex].selectable)
                {
                    continue;
                }
                
                targetButton.OnReleased();
                targetButton = currentStage[currentButtonIndex];
                targetButton.OnFocused();
                break;
            }
        }

        /// <summary>
        /// Returns false right after setting the first focus, so that press moves nothing.
        /// </summary>
        private bool IsAnyoneFocused()
        {
            // 第一フォーカス設定
            if (currentButtonIndex == -1)
            {
                currentButtonIndex = 0;
                targetButton = currentStage[currentButtonIndex];
                targetButton.OnFocused();
                return false;
            }

            return true;
        }
    }
}
