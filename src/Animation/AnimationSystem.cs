/*
 * Plays priority-ranked montages on their own Animator layer, over the base layer. PlayMontage
 * starts a montage and moves full weight from the base layer to the montage layer. Update then
 * asks the montage for its clip every frame, swaps clips at the same normalized time, and tears
 * the layer down once the state finishes. Awake finds both layers by name, so the Animator
 * controller must contain both names. The one-frame flag set by PlayMontage is read and cleared by
 * the next Update.
 */
using UnityEngine;

namespace Animation
{
    public class AnimationSystem : MonoBehaviour
    {
        public const string BaseLayerName = "Base Layer";
        public const string MontageLayerName = "Montage Layer";

        public bool PlayingMontage { get; protected set; }

        [SerializeField]
        private AnimationClip resetState;

        private Animator _animator;
        
        /// <summary>
        /// Stay -1 until Awake resolves them from the layer names.
        /// </summary>
        private int _baseLayerIndex = -1;
        private int _montageLayerIndex = -1;
        
        private IAnimationMontage _currentMontage;
        private AnimationClip _currentAnimationClip;
        private bool _montageStartedThisFrame;
        

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            
            _baseLayerIndex = _animator.GetLayerIndex(BaseLayerName);
            _montageLayerIndex = _animator.GetLayerIndex(MontageLayerName);
        }

        /// <summary>
        /// A montage finishes once the layer state reaches normalisedTime 1; until then the clip is
        /// re-chosen every frame as conditions change. A montage started earlier in this frame is
        /// not checked, since the Animator still reports the state it replaces until it updates.
        /// </summary>
        private void Update()
        {
            bool startedThisFrame = _montageStartedThisFrame;
            _montageStartedThisFrame = false;
            if (PlayingMontage)
            {
                var animatorStateInfo = _animator.GetCurrentAnimatorStateInfo(_montageLayerIndex);
                if (animatorStateInfo.normalizedTime >= 1 && !startedThisFrame)
                {
                    DisableMontageLayer();
                    _currentAnimationClip = null;
                    _currentMontage = null;
                    return;
                }
                
                var clip = _currentMontage.GetAnimationClip(_animator);
                if (clip && clip != _currentAnimationClip)
                {
                    SwitchMontageClip(clip);
                }
            }
        }

        public bool PlayMontage(IAnimationMontage montage)
        {
            bool success = false;
            // Equal priority is enough, so a montage can restart itself or replace a peer, while a
            // lower priority is refused. _currentMontage is cleared only when Update sees the
            // state finish.
            if (_currentMontage == null || (montage.GetPriority() >= _currentMontage.GetPriority()))
            {
                AnimationClip animation = montage.GetAnimationClip(_animator);
                // If none of the montage's conditions match a clip right now, it is not started
                // and the current montage keeps playing.
                if (animation == null)
                {
                    return false;
                }
            
                EnableMontageLayer();
                // Starts the clip by state name at time 0, so the montage layer must hold a state
                // named exactly like the clip.
                _animator.Play(animation.name, _montageLayerIndex, 0);
                _currentMontage = montage;
                _currentAnimationClip = animation;
                _montageStartedThisFrame = true;
                success = true;
            }

            return success;
        }

        private void SwitchMontageClip(AnimationClip desiredClip)
        {
            var animatorStateInfo= _animator.GetCurrentAnimatorStateInfo(_montageLayerIndex);
            var progress = animatorStateInfo.normalizedTime;
            // Keeps the playback position: a switch at normalizedTime 0.4 continues the new clip
            // from 0.4 instead of restarting it.
            _animator.Play(desiredClip.name, _montageLayerIndex, progress);
            _currentAnimationClip = desiredClip;
        }

        private void EnableMontageLayer()
        {
            SetMontageLayer(true);
        }

        private void DisableMontageLayer()
        {
            SetMontageLayer(false);
        }

        private void SetMontageLayer(bool enable)
        {
            // Guards against repeated calls, for example PlayMontage while a montage is already
            // playing, so the weight changes and the reset play happen only on a real change.
            if (PlayingMontage == enable)
            {
                return;
            }
            
            _animator.SetLayerWeight(_baseLayerIndex, enable ? 0 : 1);
            _animator.SetLayerWeight(_montageLayerIndex, enable ? 1 : 0);
            if (!enable)
            {
                // Puts the montage layer back on the resetState clip by name once its weight has
                // dropped to 0.
                _animator.Play(resetState.name, _montageLayerIndex, 0);
            }
            PlayingMontage = enable;
        }
    }
}
