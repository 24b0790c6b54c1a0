/*
 * Plays a list of keyframed actions on the mesh, sphere and cylinder parts of one Part. The
 * actions are handled one at a time as a small state machine driven by Update and by events from
 * an ActionHandler. Initialize subscribes to the handler and starts moving forward. Each handler
 * event pauses, reverses or resumes the motion. Reaching the end of the timeline pauses on its
 * own. Rewinding to the start resets the parts and loads the next action, which then waits for an
 * event. After the last action the class unsubscribes and raises OnComplete. Motion is applied
 * each frame as a small change: mesh parts get their vertices rewritten and a new collider mesh,
 * while sphere and cylinder parts are moved through their transforms.
 */
using System;
using System.Collections.Generic;
using static Assets.Scripts.Core.JsonData.JsonActionData;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SoundEffect;
using DebugWindow;
using UnityEngine;

namespace Assets.Scripts.TateguSimulation
{
    public class TateguAction
    {
        public event Action OnComplete;

        /// <summary>
        /// Rotations in the JSON data are radians and become degrees here. Origins and translations
        /// are multiplied by Scale, so 500 becomes 0.5.
        /// </summary>
        private static readonly float RadToDeg = (180 / Mathf.PI);
        private static readonly float Scale = 0.001f;

        private ActionState currentState;

        //JsonData
        private ActionHandler actionRoot;
        private JsonActionUnit actionUnit;
        private JsonAction currentAction;

        //Action
        private int index;

        /// <summary>
        /// The constructor overwrites this default with its length argument.
        /// </summary>
        private float AnimationLength = 1.7f;

        /// <summary>
        /// This is the pivot for every rotation. ExecuteTranslate moves it along with the parts, so
        /// later rotations turn about the moved point.
        /// </summary>
        private Vector3 actionOrigin = new Vector3(0, 0, 0);

        private List<JsonKeyFrame> actionKeyFrames;

        private Part actionTarget;
        private float currentElapsedTime;
        private float currentElapsedRate;

        /// <summary>
        /// These are the action's own axes. SetActionParameter turns the world axes by vAxis_rotate
        /// to produce them.
        /// </summary>
        private Vector3 uVectorX = new Vector3(1, 0, 0);
        private Vector3 uVectorY = new Vector3(0, 1, 0);
        private Vector3 uVectorZ = new Vector3(0, 0, 1);

        /// <summary>
        /// The value is +1 while playing forward and -1 while rewinding. It multiplies deltaTime,
        /// so rewinding runs the same timeline backwards.
        /// </summary>
        private float direction = 1;

        private enum ActionState
        {
            Idle,
            AnimatingForward,
            SuspendForwardAnimation,
            AnimationgRewind,
            SuspendRewindAnimation,
            WaitingNextAnimation
        }

        /// <summary>
        /// ActionUnit must hold at least one action, because element 0 is read here.
        /// </summary>
        public TateguAction(JsonActionUnit actionUnit, float length)
        {
            this.actionUnit = actionUnit;
            index = 0;
            currentAction = actionUnit.ActionUnit[index];
            AnimationLength = length;
        }

        /// <summary>
        /// currentState starts at its default, Idle, so nothing moves until Initialize is called.
        /// Only the two animating states advance time.
        /// </summary>
        public void Update(float deltaTime)
        {
            switch (currentState)
            {
                case ActionState.AnimatingForward:
                    DoAction(deltaTime);
                    break;
                case ActionState.AnimationgRewind:
                    DoAction(deltaTime);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// After subscribing, each TateguActionEventHandlers event from root steps the state
        /// through OnActionEvent.
        /// </summary>
        public void Initialize(ActionHandler root, Part target)
        {
            Logging.Debug("Action Initialized.");
            actionRoot = root;
            actionRoot.TateguActionEventHandlers += OnActionEvent;
            actionTarget = target;
            SetActionParameter();
            StateChanger(ActionState.AnimatingForward);
        }

        /// <summary>
        /// Rebuilds the frame for currentAction and restarts its timeline at rate 0, moving
        /// forward. For example, a vAxis_rotate of (0, π/2, 0) is a 90° turn about Y, which makes
        /// uVectorX (0, 0, -1).
        /// </summary>
        public void SetActionParameter()
        {
            currentElapsedTime = 0;
            currentElapsedRate = 0;
            direction = 1;

            Vector3 vOrigin = currentAction.vOrigin;
            Vector3 vAxisRotate = currentAction.vAxis_rotate;
            List<JsonKeyFrame> keyFrames = currentAction.key_frames;

            actionOrigin = vOrigin * Scale;
            float angleX = vAxisRotate.x * RadToDeg;
            float angleY = vAxisRotate.y * RadToDeg;
            float angleZ = vAxisRotate.z * RadToDeg;
            // The same rotation is applied to all three unit vectors, so the axes stay unit length
            // and at right angles to each other.
            uVectorX = Quaternion.Euler(angleX, angleY, angleZ) * new Vector3(1, 0, 0);
            uVectorY = Quaternion.Euler(angleX, angleY, angleZ) * new Vector3(0, 1, 0);
            uVectorZ = Quaternion.Euler(angleX, angleY, angleZ) * new Vector3(0, 0, 1);
            actionKeyFrames = keyFrames;
        }

        private void DoAction(float deltaTime)
        {
            // The rate from before this step is kept so that only this frame's change in rate is
            // applied below.
            float initRate = currentElapsedRate;

            // Time is clamped to [0, AnimationLength] and then expressed as a rate. With a length
            // of 1.7 and a deltaTime of 0.017, the rate moves by 0.01 per frame.
            currentElapsedTime += deltaTime * direction;
            currentElapsedRate = currentElapsedTime / AnimationLength;

            if (currentElapsedRate > 1)
            {
                currentElapsedRate = 1;
                currentElapsedTime = AnimationLength;
            }
            else if (currentElapsedRate < 0)
            {
                currentElapsedRate = 0;
                currentElapsedTime = 0;
            }

            // At rate 0 no delta is applied. The parts are reset to their stored positions
            // instead.
            if (currentElapsedRate != 0)
            {
                float deltaTimeRate = currentElapsedRate - initRate;
                // Finds the segment that holds the current rate. Frames with elapsed_rate 0 are
                // skipped without being counted, and index ends on the first later frame whose
                // rate is not passed. For keyframe rates [0, 0.5, 1], a rate of 0.3 gives index 1
                // (segment 0–0.5), and 0.7 gives index 2 (segment 0.5–1). This local index hides
                // the field.
                int index = 1;
                foreach (JsonKeyFrame frame in actionKeyFrames)
                {
                    if (frame.elapsed_rate == 0)
                    {
                        continue;
                    }

                    if (currentElapsedRate <= frame.elapsed_rate)
                    {
                        break;
                    }

                    index++;
                }

                JsonKeyFrame keyFrame = actionKeyFrames[index];

                float sumTimeRate = keyFrame.elapsed_rate;
                Vector3 sumDegreeRate = keyFrame.vRotate;
                Vector3 sumTranslatedRate = keyFrame.vTranslate;

                if (index > 0)
                {
                    sumTimeRate -= actionKeyFrames[index - 1].elapsed_rate;
                    sumDegreeRate -= actionKeyFrames[index - 1].vRotate;
                    sumTranslatedRate -= actionKeyFrames[index - 1].vTranslate;
                }

                // The step's share of the segment scales the segment's total change. For example,
                // a segment from 0 to 0.5 with a vRotate change of (0, π, 0) and a step of 0.01
                // gives a ratio of 0.02, which is about 3.6° about Y. When rewinding,
                // deltaTimeRate is negative, so the motion is undone. A step that crosses a
                // keyframe uses the later segment's slope for the whole step.
                float ratio = deltaTimeRate / sumTimeRate;

                Vector3 deltaDegree = sumDegreeRate * ratio * RadToDeg;
                Vector3 deltaTranslated = sumTranslatedRate * ratio * Scale;
                // Translation comes first, so this frame's rotation turns about the origin after
                // it has moved.
                ExecuteTranslate(deltaTranslated);
                ExecuteRotate(deltaDegree);
            }
            else
            {
                Logging.Debug("Reset Position");
                Reset();
            }

            // Reaching the end pauses forward play without an event. Reaching the start ends this
            // action and moves on through ActionCompete.
            if (currentElapsedRate == 1)
            {
                Logging.Debug("State Change : " + currentState.ToString() + " ->" + ActionState.SuspendForwardAnimation.ToString());
                StateChanger(ActionState.SuspendForwardAnimation);
            }
            else if (currentElapsedRate == 0)
            {
                Logging.Debug("State Change : " + currentState.ToString() + " ->" + ActionState.Idle.ToString());
                StateChanger(ActionState.Idle);
                ActionCompete();
            }
        }

        /// <summary>
        /// Each event moves one step around the cycle: forward, then paused, then rewinding, then
        /// paused, then forward again. A pause in the middle of forward play is followed by a
        /// rewind from that point. An event in Idle leaves the state unchanged.
        /// </summary>
        private void OnActionEvent()
        {
            ActionState nextState;
            switch (currentState)
            {
                case ActionState.AnimatingForward:
                    nextState = ActionState.SuspendForwardAnimation;
                    break;
                case ActionState.SuspendForwardAnimation:
                    nextState = ActionState.AnimationgRewind;
                    direction = -1;
                    break;
                case ActionState.AnimationgRewind:
                    nextState = ActionState.SuspendRewindAnimation;
                    break;
                case ActionState.SuspendRewindAnimation:
                    nextState = ActionState.AnimatingForward;
                    direction = 1;
                    break;
                case ActionState.WaitingNextAnimation:
                    nextState = ActionState.AnimatingForward;
                    direction = 1;
                    break;
                default:
                    nextState = currentState;
                    break;
            }
            Logging.Debug("State Change : " + currentState.ToString() + " ->" + nextState.ToString());
            StateChanger(nextState);
        }

        /// <summary>
        /// Turns states into sound requests. Entering forward play adds an opening request, and
        /// pausing it removes one. Entering rewind adds a closing request, and Idle or a rewind
        /// pause removes one.
        /// </summary>
        private void StateChanger(ActionState newState)
        {
            Logging.Debug("NewState: " + newState.ToString());
            bool forward = true;
            bool rewind = false;
            switch (newState)
            {
                case ActionState.AnimatingForward:
                    SingletonMonoBehaviour<SoundManager>.Instance.OpeningSound(forward);
                    break;
                case ActionState.SuspendForwardAnimation:
                    SingletonMonoBehaviour<SoundManager>.Instance.OpeningSound(rewind);
                    break;
                case ActionState.AnimationgRewind:
                    SingletonMonoBehaviour<SoundManager>.Instance.ClosingSound(forward);
                    break;
                case ActionState.Idle:
                case ActionState.SuspendRewindAnimation:
                    SingletonMonoBehaviour<SoundManager>.Instance.ClosingSound(rewind);
                    break;
                case ActionState.WaitingNextAnimation:
                    break;
                default:
                    break;
            }
            currentState = newState;
        }

        /// <summary>
        /// Advances the action index. With 3 actions, index becomes 3, which is greater than 2, so
        /// the unit finishes. OnComplete is set to null after it is raised, so its handlers run
        /// only once. Otherwise the Idle state just entered is replaced at once by
        /// WaitingNextAnimation until the next event.
        /// </summary>
        private void ActionCompete()
        {
            Logging.Debug("Action Completed.");

            index++;
            int actionLength = actionUnit.ActionUnit.Count;

            if (index > actionLength - 1)
            {
                actionRoot.TateguActionEventHandlers -= OnActionEvent;
                actionRoot = null;
                OnComplete?.Invoke();
                OnComplete = null;
            }
            else
            {
                currentAction = actionUnit.ActionUnit[index];
                SetActionParameter();
                StateChanger(ActionState.WaitingNextAnimation);
            }
        }

        private void ExecuteRotate(Vector3 deltaDegree)
        {
            foreach (MeshPart part in actionTarget.mesh_part)
            {
                RotateObject(part.gameObject, deltaDegree);
            }
            foreach (SpherePart part in actionTarget.sphere_part)
            {
                RotateUnityObject(part.gameObject, deltaDegree);
            }
            foreach (CylinderPart part in actionTarget.cylinder_part)
            {
                RotateUnityObject(part.gameObject, deltaDegree);
            }
        }

        /// <summary>
        /// Mesh parts are moved by rewriting vertex positions in the mesh. Each vertex is turned
        /// about the X, Y and Z action axes in that order.
        /// </summary>
        private void RotateObject(GameObject obj, Vector3 deltaDegree)
        {
            MeshFilter filter = obj.GetComponent<MeshFilter>();
            MeshCollider meshCollider = obj.GetComponent<MeshCollider>();
            Vector3[] newVertices = new Vector3[filter.mesh.vertices.Length];

            for (int i = 0; i < filter.mesh.vertices.Length; i++)
            {
                Vector3 vertex = RotateVertex(uVectorX, filter.mesh.vertices[i], deltaDegree.x);
                vertex = RotateVertex(uVectorY, vertex, deltaDegree.y);
                newVertices[i] = RotateVertex(uVectorZ, vertex, deltaDegree.z);
            }

            // Applied right to left, this turns normals about X, then Y, then Z, with the same
            // negated angles as the vertices, so normals stay lined up with their faces.
            Quaternion normalRotation = Quaternion.AngleAxis(-1 * deltaDegree.z, uVectorZ) *
                                        Quaternion.AngleAxis(-1 * deltaDegree.y, uVectorY) *
                                        Quaternion.AngleAxis(-1 * deltaDegree.x, uVectorX);
            Vector3[] newNormals = filter.mesh.normals;
            for (int i = 0; i < newNormals.Length; i++)
            {
                newNormals[i] = normalRotation * newNormals[i];
            }

            filter.mesh.vertices = newVertices;
            filter.mesh.normals = newNormals;
            // The collider mesh built on the previous frame carries the name "MyMesh" and is
            // destroyed before a new one is assigned. Collider meshes with other names are left
            // alone.
            Mesh oldColliderMesh = meshCollider.sharedMesh;
            meshCollider.sharedMesh = null;
            if (oldColliderMesh != null && oldColliderMesh.name == "MyMesh")
            {
                UnityEngine.Object.Destroy(oldColliderMesh);
            }
            meshCollider.sharedMesh = CreateMesh(filter.mesh, newVertices);
        }

        private Vector3 RotateVertex(Vector3 axis, Vector3 targetPoint, float degree)
        {
            //원점에서 actionOrigin까지의 내적
            float tmp = axis.x * (targetPoint.x - actionOrigin.x) +
                            axis.y * (targetPoint.y - actionOrigin.y) +
                            axis.z * (targetPoint.z - actionOrigin.z);
            // The point's foot on the rotation axis through actionOrigin. This assumes the axis
            // has unit length, which holds for the uVectors.
            Vector3 closestVertexOnRotationAxis = axis * tmp + actionOrigin;
            Vector3 closetVertexToTargetPoint = (targetPoint - closestVertexOnRotationAxis).normalized;
            float radii = Vector3.Distance(targetPoint, closestVertexOnRotationAxis);

            // Turns the offset from the axis and keeps its length. For example, with axis (0,1,0),
            // origin zero, point (1,2,0) and 90°, the result is (0,2,1). A point lying on the axis
            // has a zero offset and stays where it is.
            return Quaternion.AngleAxis(-1 * degree, axis) * closetVertexToTargetPoint * radii + closestVertexOnRotationAxis;
        }

        /// <summary>
        /// Sphere and cylinder parts turn through their transforms about the same pivot, in the
        /// same axis order and with the same negated angles as mesh vertices.
        /// </summary>
        private void RotateUnityObject(GameObject obj, Vector3 deltaDegree)
        {
            obj.transform.RotateAround(actionOrigin, uVectorX, -1 * deltaDegree.x);
            obj.transform.RotateAround(actionOrigin, uVectorY, -1 * deltaDegree.y);
            obj.transform.RotateAround(actionOrigin, uVectorZ, -1 * deltaDegree.z);
        }

        private void ExecuteTranslate(Vector3 distance)
        {
            // The pivot moves with the parts, so rotations in later frames stay attached to the
            // moved geometry.
            Vector3 vertex = TranslateVertex(uVectorX, actionOrigin, distance.x);
            vertex = TranslateVertex(uVectorY, vertex, distance.y);
            actionOrigin = TranslateVertex(uVectorZ, vertex, distance.z);

            foreach (MeshPart part in actionTarget.mesh_part)
            {
                TranslateObject(part.gameObject, distance);
            }
            foreach (SpherePart part in actionTarget.sphere_part)
            {
                TranslateUnityObject(part.gameObject, distance);
            }
            foreach (CylinderPart part in actionTarget.cylinder_part)
            {
                TranslateUnityObject(part.gameObject, distance);
            }
        }

        private void TranslateObject(GameObject obj, Vector3 distance)
        {
            MeshFilter filter = obj.GetComponent<MeshFilter>();
            MeshCollider meshCollider = obj.GetComponent<MeshCollider>();
            Vector3[] newVertices = new Vector3[filter.mesh.vertices.Length];

            for (int i = 0; i < filter.mesh.vertices.Length; i++)
            {
                Vector3 vertex = TranslateVertex(uVectorX, filter.mesh.vertices[i], distance.x);
                vertex = TranslateVertex(uVectorY, vertex, distance.y);
                newVertices[i] = TranslateVertex(uVectorZ, vertex, distance.z);
            }

            filter.mesh.vertices = newVertices;
            Mesh oldColliderMesh = meshCollider.sharedMesh;
            meshCollider.sharedMesh = null;
            if (oldColliderMesh != null && oldColliderMesh.name == "MyMesh")
            {
                UnityEngine.Object.Destroy(oldColliderMesh);
            }
            meshCollider.sharedMesh = CreateMesh(filter.mesh, newVertices);
        }

        private void TranslateUnityObject(GameObject obj, Vector3 distance)
        {
            // This is the same offset as three chained TranslateVertex calls, applied to the
            // transform position.
            obj.transform.position += uVectorX * distance.x + uVectorY * distance.y + uVectorZ * distance.z;
        }

        private Vector3 TranslateVertex(Vector3 axis, Vector3 targetPoint, float distance)
        {
            return targetPoint + axis * distance;
        }

        /// <summary>
        /// Each part returns to its stored position through ResetPosition. Mesh colliders are then
        /// rebuilt from the vertices the mesh filter holds after that call.
        /// </summary>
        private void Reset()
        {
            foreach (MeshPart part in actionTarget.mesh_part)
            {
                part.ResetPosition();
                MeshFilter filter = part.gameObject.GetComponent<MeshFilter>();
                MeshCollider meshCollider = part.gameObject.GetComponent<MeshCollider>();
                meshCollider.sharedMesh = null;
                meshCollider.sharedMesh = CreateMesh(filter.mesh, filter.mesh.vertices);
            }
            foreach (SpherePart part in actionTarget.sphere_part)
            {
                part.ResetPosition();
            }
            foreach (CylinderPart part in actionTarget.cylinder_part)
            {
                part.ResetPosition();
            }
        }

        /// <summary>
        /// UV and normal data come from the source mesh, and RotateObject has already stored its
        /// rotated normals there before calling this. The 32-bit index format allows more than
        /// 65535 vertices.
        /// </summary>
        private Mesh CreateMesh(Mesh original, Vector3[] newVertices)
        {
            //Mesh setting
            Mesh mesh = new Mesh
            {
                name = "MyMesh",
                vertices = newVertices,
                uv = original.uv,
                normals = original.normals,
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            // Only submesh 0's indices are copied, and they are read as triangles.
            mesh.SetIndices(original.GetIndices(0), MeshTopology.Triangles, 0);
            return mesh;
        }
    }
}
