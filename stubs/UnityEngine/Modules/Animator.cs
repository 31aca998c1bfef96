// Stand-in for UnityEngine.Animator and its state types: keeps the parameters, speed and layer weights it is given; plays no animation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public float normalizedTime { get; set; }
        public bool IsName(string name) => m_Name == name;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();
        readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isInitialized => isActiveAndEnabled;
        /// <summary>
        /// Returns 1 whenever a controller is set; Unity returns the number of layers the
        /// controller defines.
        /// </summary>
        public int layerCount => runtimeAnimatorController == null ? 0 : 1;
        /// <summary>
        /// Lists only the names set through this stub; Unity lists the parameters the controller
        /// declares.
        /// </summary>
        public AnimatorControllerParameter[] parameters => m_Params.Keys.Select(n => new AnimatorControllerParameter { name = n }).ToArray();

        public void SetBool(string name, bool value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out object v) && v is bool b && b;
        /// <summary>
        /// The trigger stays true until ResetTrigger or Rebind; in Unity, a transition that
        /// consumes it resets it.
        /// </summary>
        public void SetTrigger(string name) => m_Params[name] = true;
        public void ResetTrigger(string name) => m_Params[name] = false;
        public void SetFloat(string name, float value) => m_Params[name] = value;
        public float GetFloat(string name) => m_Params.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => m_Params[name] = value;
        public int GetInteger(string name) => m_Params.TryGetValue(name, out object v) && v is int i ? i : 0;
        public void SetLayerWeight(int layerIndex, float weight) => m_Weights[layerIndex] = weight;
        /// <summary>
        /// The state is recorded at once, with no check on the name, and its normalizedTime never
        /// advances; in Unity, the change applies at the next animator update.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_States[Mathf.Max(0, layer)] = new AnimatorStateInfo { m_Name = stateName, normalizedTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_States.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;

        public void Rebind()
        {
            m_Params.Clear();
            m_States.Clear();
        }
    }
}
