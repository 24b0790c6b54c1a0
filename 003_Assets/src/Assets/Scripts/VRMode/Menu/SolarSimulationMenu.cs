/*
 * Keeps a solar simulation menu attached to an anchor and lets the gamepad's left and right arrows
 * cycle the simulation mode. Each frame Update follows the anchor. On a released arrow it reads
 * SolarOperation's mode and starts the neighbouring one.
 */
using UnityEngine;
using Assets.Scripts.Core;
using System;
using Valve.VR;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SolarSimulation;

namespace Assets.Scripts.VRMode.Menu
{
    public class SolarSimulationMenu : MonoBehaviour
    {
        [SerializeField] private GameObject anchorObject;
        [SerializeField] private SteamVR_Input_Sources Gamepad;
        
        System.Array _solarModes;

        private void Start(){
            // Only its Length is used, as the number of modes.
            _solarModes = Enum.GetValues(typeof(SolarSimulator.MODE));
        }
        
        private void Update() {
            float floorHeight = Assets.Scripts.Core.CurrentSelfPosition.CurrentFloorLevel(transform.position);
            float px = anchorObject.transform.position.x;
            float pz = anchorObject.transform.position.z;
            // The menu sits at 71.5% of the anchor's height above the floor, so a floor at 0 and
            // an anchor at 1.4 give py 1.001.
            float py = (anchorObject.transform.position.y - floorHeight) * 0.715f + floorHeight;

            transform.position = new Vector3(px, py, pz);

            // Keeps only the y and w quaternion parts of the anchor's rotation, dropping x and z,
            // then adds a -90 degree turn about up.
            transform.rotation = new Quaternion(0, anchorObject.transform.rotation.y, 0f, anchorObject.transform.rotation.w) * Quaternion.AngleAxis(-90, Vector3.up);

             if (SteamVR_Actions.default_Arrow_Key_Right.GetStateUp(Gamepad))
             {
                 var currentMode = SingletonMonoBehaviour<SolarOperation>.Instance.GetCurrentMode();
                 var nextMode = GetNextMode(currentMode);
                 
                 SingletonMonoBehaviour<SolarOperation>.Instance.OnStarted(nextMode);
             }
             if (SteamVR_Actions.default_Arrow_Key_Left.GetStateUp(Gamepad))
             {
                 var currentMode = SingletonMonoBehaviour<SolarOperation>.Instance.GetCurrentMode();
                 var prevMode = GetPreviousMode(currentMode);
                 
                 SingletonMonoBehaviour<SolarOperation>.Instance.OnStarted(prevMode);
             }             
         }
                
        private SolarSimulator.MODE GetNextMode(SolarSimulator.MODE currentMode)
        {
            var currentModeIndex = (int)currentMode;
            int modesCount = _solarModes.Length;
            // Mode values double as positions, so this relies on MODE being numbered 0 to Count-1.
            // With three modes, the next mode after 2 is (2+1)%3 = 0.
            int nextModeIndex = (currentModeIndex + 1) % modesCount;
            
            return (SolarSimulator.MODE)Enum.ToObject(typeof(SolarSimulator.MODE), nextModeIndex);
        }
        
        private SolarSimulator.MODE GetPreviousMode(SolarSimulator.MODE currentMode)
        {
            var currentModeIndex = (int)currentMode;
            int modesCount = _solarModes.Length;
            // Adding modesCount keeps % non-negative, so with three modes the mode before 0 is
            // (0-1+3)%3 = 2.
            int prevModeIndex = (currentModeIndex - 1 + modesCount) % modesCount;
            
            return (SolarSimulator.MODE)Enum.ToObject(typeof(SolarSimulator.MODE), prevModeIndex);
        }        
        
    }
}
