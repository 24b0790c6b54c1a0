/*
 * Builds a key binding, a keyboard mover and a joystick reader under one root, feeds one frame of
 * key and axis input, and checks the events and the movement. It then drives the gyro controller
 * by its attitude. The finally block clears the axes, resets the attitude and turns the gyro off,
 * so later tests see no leftover input.
 */
using Assets.Scripts.OptionalController;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class InputTests
    {
        // A bound key fires its down and up events; the move keys' axes move the target; the joystick axes move and turn;
        // the gyro's attitude turns the camera.
        [Fact]
        public void KeysAxesAndGyroMoveAndTurn()
        {
            var root = new GameObject("Input");
            try
            {
                int down = 0, up = 0;
                var item = new KeyboardInput.Item();
                // The binding's fields are private, so its key and both events are set by
                // reflection before the listeners are added.
                Set(item, "_Code", KeyCode.Space);
                Set(item, "_OnKeyDown", new UnityEvent());
                Set(item, "_OnKeyUp", new UnityEvent());
                item.OnKeyDown.AddListener(() => down++);
                item.OnKeyUp.AddListener(() => up++);
                var keys = root.AddComponent<KeyboardInput>();
                ((System.Collections.Generic.List<KeyboardInput.Item>)Get(keys, "_Items")).Add(item);
                var target = new GameObject("Target");
                target.transform.SetParent(root.transform, false);
                var move = Make<KeyboardInputMove>("Move", m => { Set(m, "_TargetObject", target); Set(m, "_MovePerSec", 2f); });
                move.transform.SetParent(root.transform, false);
                var stick = new GameObject("Stick", typeof(JoyStickInput));
                stick.transform.SetParent(root.transform, false);
                Frames(1);

                Input.keysDown.Add(KeyCode.Space);
                Input.axes["Horizontal"] = 1.5f; Input.axes["Vertical"] = 3f; Input.axes["UpDown"] = -0.75f;
                Input.axes["Vertical L"] = 1f; Input.axes["Horizontal R"] = 0.6f;
                Frames(1);
                // The axes are cleared after one frame, so each move checked below is a single
                // frame's worth.
                Input.axes.Clear();
                Assert.Equal(1, down);
                Assert.Equal(0, up);
                // At 2 units a second and a 1/60 s frame, Horizontal 1.5, UpDown -0.75 and
                // Vertical 3 give 0.05, -0.025 and 0.1.
                Assert.True((target.transform.position - new Vector3(0.05f, -0.025f, 0.1f)).magnitude < 1e-5f);
                Assert.True((stick.transform.position - new Vector3(0, 0, 2f / 60)).magnitude < 1e-5f);
                // Horizontal R at 0.6 turns the stick 0.5 degrees in that frame, which is 30
                // degrees a second at that deflection.
                Assert.Equal(0.5f, stick.transform.eulerAngles.y, 3);
                Input.keysUp.Add(KeyCode.Space);
                Frames(2);
                Assert.Equal((1, 1), (down, up));

                var gyro = SmallToolsKit.One<GyroSencor>("GyroSencor");
                Input.gyro.attitude = Quaternion.identity;
                gyro.StatusChange(true);
                Assert.True(Input.gyro.enabled);
                Frames(1);
                // With the identity attitude the gyro object looks straight down. A 90 degree turn
                // about X then brings it level, facing +Z.
                Assert.True((gyro.transform.forward - Vector3.down).magnitude < 1e-4f);
                Input.gyro.attitude = new Quaternion(Mathf.Sqrt(0.5f), 0, 0, Mathf.Sqrt(0.5f));
                Frames(1);
                Assert.True((gyro.transform.forward - Vector3.forward).magnitude < 1e-4f);
            }
            finally
            {
                Input.axes.Clear();
                Input.gyro.attitude = Quaternion.identity;
                SmallToolsKit.One<GyroSencor>("GyroSencor").StatusChange(false);
                Object.Destroy(root);
            }
        }
    }
}
