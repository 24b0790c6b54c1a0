/*
 * Moves the VR rig either by teleport or by walking and turning. A main-controller button switches
 * between the two, and a popup names the new mode. Walk mode is on exactly when TeleportController
 * is disabled, and this is re-read into IsOn each frame. In walk mode the main controller's
 * buttons and stick move or turn the rig, and the first matching input ends the frame. Otherwise
 * the gamepad stick can walk and turn in either mode.
 */
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SoundEffect;
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.VRMode
{
    public class WalkThrough : MonoBehaviour
    {
        /// <summary>
        /// Stick deadzone: an axis must exceed 0.3 in size, so a push of 0.25 is ignored.
        /// </summary>
        private static readonly float WalkActionThreshold = 0.3f;
        private static readonly float WalkSpeed = 0.6f;
        
        [SerializeField] private SteamVR_Input_Sources mainController;
        [SerializeField] private SteamVR_Input_Sources subController;
        [SerializeField] private SteamVR_Input_Sources gamepad;
        [SerializeField] private GameObject leadCamera;
        
        private bool IsOn = false;
        
        void Start()
        {
            IsOn = false;
            // Teleport starts enabled, so the rig begins in teleport mode.
            SingletonMonoBehaviour<TeleportController>.Instance.Enable();
        }

        void Update()
        {
            if (SteamVR_Actions.default_Move_Mode_Switch.GetStateUp(mainController))
            {
                if (SingletonMonoBehaviour<TeleportController>.Instance.IsEnabled())
                {
                    SingletonMonoBehaviour<TeleportController>.Instance.Disable();
                    SingletonMonoBehaviour<MessagePopup>.Instance.Play("ウォークスルー モード",1.0f);
                }
                else
                {
                    SingletonMonoBehaviour<TeleportController>.Instance.Enable();
                    SingletonMonoBehaviour<MessagePopup>.Instance.Play("ワープ モード",1.0f); 
                }                
            }
            IsOn = !SingletonMonoBehaviour<TeleportController>.Instance.IsEnabled();

            if (IsOn)
            {
                // Inputs take priority in the order forward, backward, right, left, then the
                // stick, where forward and back beat turning. Each acting branch returns, so the
                // gamepad is not read that frame.
                if (SteamVR_Actions.default_Walk_Forward.GetState(mainController))
                {
                    Walk(new Vector2(0f, 1f));
                    return;
                } 
                else if (SteamVR_Actions.default_Walk_Backward.GetState(mainController))
                {
                    Walk(new Vector2(0f, -1f));
                    return;
                }
                else if (SteamVR_Actions.default_Walk_Turn_Right.GetState(mainController))
                {
                    Turn(1f);
                    return;
                }
                else if (SteamVR_Actions.default_Walk_Turn_Left.GetState(mainController))
                {
                    Turn(-1f);
                    return;
                }
                else
                {
                    var vector2 = SteamVR_Actions.default_Walk_Stick.GetAxis(mainController);
                    if (Mathf.Abs(vector2.y) > WalkActionThreshold)
                    {
                        Walk(vector2);
                        return;
                    } 
                    else if(Mathf.Abs(vector2.x) > WalkActionThreshold)
                    {
                        Turn(vector2.x);
                        return;
                    }
                }
            }
            
            var vector = SteamVR_Actions.default_Walk_Stick_Gamepad.GetAxis(gamepad);
            // Unlike the main stick, both gamepad axes can apply in the same frame, so walking and
            // turning combine.
            if (Mathf.Abs(vector.y) > WalkActionThreshold)
            {
                Walk(vector);
            }
            if (Mathf.Abs(vector.x) > WalkActionThreshold)
            {
                Turn(vector.x);
            }
        }

        private void Walk(Vector2 move)
        {
            // Mathf.Deg2Rad converts degrees to radians. Only the camera's yaw is used, so looking
            // up or down does not change the ground direction.
            Vector3 direction = new Vector3(
                Mathf.Sin(leadCamera.transform.eulerAngles.y * Mathf.Deg2Rad), 
                0f, 
                Mathf.Cos(leadCamera.transform.eulerAngles.y * Mathf.Deg2Rad));
            // Speed is 0.6 units per second scaled by move.y, so a full stick walks 0.6 units/s, a
            // negative value walks backwards, and move.x is ignored. Yaw 0 walks along +z and yaw
            // 90 along +x.
            transform.position += direction * move.y * Time.deltaTime * WalkSpeed;
            // Plays on every frame in which walking happens.
            SingletonMonoBehaviour<SoundManager>.Instance.OneStepSound();
        }

        private void Turn(float direction)
        {
            Vector3 value = transform.rotation.eulerAngles;
            // Turns at 15 degrees per second times direction, so a stick x of -0.5 changes yaw by
            // -7.5 degrees per second.
            value.y += direction * Time.deltaTime * 15f;
            
            transform.rotation = Quaternion.Euler(value);
        }
    }
}
