/*
 * Static catalogue of the default input actions, one get-only property per action path named in
 * its summary. Each property is typed by what its action yields: Boolean for buttons, Vector2 for
 * sticks, Single for the simulation inputs, Pose for tracking and Vibration for haptics. No
 * property has an initializer and the class has no static constructor, so every property reads as
 * null.
 */
using UnityEngine;

namespace Valve.VR
{
	public class SteamVR_Actions
	{
		/// <summary>action: /default/in/Pose</summary>
		public static SteamVR_Action_Pose default_Pose
		{
			// SteamVR_Action_Pose declares no members of its own, so this property offers only the
			// base GetCopy, which throws.
			get;
		}

		/// <summary>action: /default/in/Menu</summary>
		public static SteamVR_Action_Boolean default_Menu
		{
			// Check for null before calling GetState or GetStateUp here or on any Boolean action
			// below; both throw NotSupportedException even on a non-null instance.
			get;
		}

		/// <summary>action: /default/in/Select</summary>
		public static SteamVR_Action_Boolean default_Select
		{
			get;
		}

		/// <summary>action: /default/in/Arrow_Key_Up</summary>
		public static SteamVR_Action_Boolean default_Arrow_Key_Up
		{
			get;
		}

		/// <summary>action: /default/in/Arrow_Key_Down</summary>
		public static SteamVR_Action_Boolean default_Arrow_Key_Down
		{
			get;
		}

		/// <summary>action: /default/in/Arrow_Key_Left</summary>
		public static SteamVR_Action_Boolean default_Arrow_Key_Left
		{
			get;
		}

		/// <summary>action: /default/in/Arrow_Key_Right</summary>
		public static SteamVR_Action_Boolean default_Arrow_Key_Right
		{
			get;
		}

		/// <summary>action: /default/in/Walk_Stick</summary>
		public static SteamVR_Action_Vector2 default_Walk_Stick
		{
			// The stick can only be read through SteamVR_Action_Vector2.GetAxis, which throws, so
			// this property cannot yield a stick value.
			get;
		}

		/// <summary>action: /default/in/Solar_Simulation_Forward</summary>
		public static SteamVR_Action_Single default_Solar_Simulation_Forward
		{
			// The forward and backward simulation inputs are Single actions that would be read as
			// a float through GetAxis; that call throws as well.
			get;
		}

		/// <summary>action: /default/in/Solar_Menu</summary>
		public static SteamVR_Action_Boolean default_Solar_Menu
		{
			get;
		}

		/// <summary>action: /default/in/Teleport</summary>
		public static SteamVR_Action_Boolean default_Teleport
		{
			get;
		}

		/// <summary>action: /default/in/Color_Coordinate_Forward</summary>
		public static SteamVR_Action_Boolean default_Color_Coordinate_Forward
		{
			get;
		}

		/// <summary>action: /default/in/Solar_Simulation_Backword</summary>
		public static SteamVR_Action_Single default_Solar_Simulation_Backword
		{
			// Paired with default_Solar_Simulation_Forward; the path and property keep the
			// spelling Backword, so any code that refers to it must use that name.
			get;
		}

		/// <summary>action: /default/in/Color_Coordinate_Backward</summary>
		public static SteamVR_Action_Boolean default_Color_Coordinate_Backward
		{
			get;
		}

		/// <summary>action: /default/in/Move_Mode_Switch</summary>
		public static SteamVR_Action_Boolean default_Move_Mode_Switch
		{
			get;
		}

		/// <summary>action: /default/in/Walk_Forward</summary>
		public static SteamVR_Action_Boolean default_Walk_Forward
		{
			get;
		}

		/// <summary>action: /default/in/Walk_Backward</summary>
		public static SteamVR_Action_Boolean default_Walk_Backward
		{
			get;
		}

		/// <summary>action: /default/in/Walk_Turn_Left</summary>
		public static SteamVR_Action_Boolean default_Walk_Turn_Left
		{
			get;
		}

		/// <summary>action: /default/in/Walk_Turn_Right</summary>
		public static SteamVR_Action_Boolean default_Walk_Turn_Right
		{
			get;
		}

		/// <summary>action: /default/in/Color_Change_Forward</summary>
		public static SteamVR_Action_Boolean default_Color_Change_Forward
		{
			get;
		}

		/// <summary>action: /default/in/Color_Change_Backward</summary>
		public static SteamVR_Action_Boolean default_Color_Change_Backward
		{
			get;
		}

		/// <summary>action: /default/in/Walk_Stick_Gamepad</summary>
		public static SteamVR_Action_Vector2 default_Walk_Stick_Gamepad
		{
			// A second Vector2 stick action alongside default_Walk_Stick; both share the same
			// throwing GetAxis.
			get;
		}

		/// <summary>action: /default/in/TateguSimulation</summary>
		public static SteamVR_Action_Boolean default_TateguSimulation
		{
			get;
		}

		/// <summary>action: /default/in/HeadsetOnHead</summary>
		public static SteamVR_Action_Boolean default_HeadsetOnHead
		{
			get;
		}

		/// <summary>action: /default/in/InteractUI</summary>
		public static SteamVR_Action_Boolean default_InteractUI
		{
			get;
		}

		/// <summary>action: /default/in/SnapTurnLeft</summary>
		public static SteamVR_Action_Boolean default_SnapTurnLeft
		{
			get;
		}

		/// <summary>action: /default/in/SnapTurnRight</summary>
		public static SteamVR_Action_Boolean default_SnapTurnRight
		{
			get;
		}

		/// <summary>action: /default/in/GrabPinch</summary>
		public static SteamVR_Action_Boolean default_GrabPinch
		{
			get;
		}

		/// <summary>action: /default/in/GrabGrip</summary>
		public static SteamVR_Action_Boolean default_GrabGrip
		{
			get;
		}

		/// <summary>action: /default/in/TreasureHunt_Select</summary>
		public static SteamVR_Action_Boolean default_TreasureHunt_Select
		{
			get;
		}

		/// <summary>action: /default/in/Haptic</summary>
		public static SteamVR_Action_Vibration default_Haptic
		{
			// The only Vibration action; Execute takes a delay, duration, frequency and amplitude
			// for one input source, and it throws NotSupportedException.
			get;
		}
	}
}
