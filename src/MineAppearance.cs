/*
 * Draws an upgrade's frames over a mine's sprite renderer and raises the mine and an optional pool
 * wheel one sorting step above the orders they had. SetTier binds the renderers, worker animator
 * and frames, then runs LateUpdate at once. LateUpdate then sets the sort orders and picks a frame
 * each frame while the component is enabled. Restore undoes the sprite and sort changes that still
 * hold this component's values, then disables it.
 */
using System.Runtime.CompilerServices;
using SuperFantasyKingdom.Buildings;
using UnityEngine;

namespace MineshaftUpgrades
{
    public sealed class MineAppearance : MonoBehaviour
    {
        SpriteRenderer mineRenderer;
        SpriteRenderer poolWheel;

        BuildingAnimator worker;
        /// <summary>
        /// Time the current work cycle began; null until an active worker is seen, and reset so the
        /// cycle restarts at frame 0.
        /// </summary>
        float? workStarted;

        int nativeOrder;

        int wheelOrder;

        Sprite nativeFrame;
        Sprite displayedFrame;

        Sprite[] frames;

        internal void SetTier(SpriteRenderer target, Sprite[] sprites, BuildingAnimator animator,
                              SpriteRenderer wheel)
        {
            // Switching to another renderer or wheel first restores the old ones, so none keeps a
            // raised order or a foreign frame.
            if (mineRenderer != target || poolWheel != wheel)
            {
                Restore();
                mineRenderer = target;
                poolWheel = wheel;
            }

            // Orders are read only while no frames are bound, so a second SetTier cannot capture
            // the raised values and raise them again.
            if (frames == null && poolWheel != null)
            {
                nativeOrder = mineRenderer.sortingOrder;
                wheelOrder = poolWheel.sortingOrder;
            }

            // Restart the frame cycle for a new upgrade or worker.
            if (frames != sprites || worker != animator)
            {
                workStarted = null;
            }

            worker = animator;
            frames = sprites;
            enabled = true;
            LateUpdate();
        }

        void LateUpdate()
        {
            if (mineRenderer == null || frames == null)
            {
                return;
            }

            if (poolWheel != null)
            {
                if (mineRenderer.sortingOrder != nativeOrder + 1)
                {
                    mineRenderer.sortingOrder = nativeOrder + 1;
                }

                if (poolWheel.sortingOrder != wheelOrder + 1)
                {
                    poolWheel.sortingOrder = wheelOrder + 1;
                }
            }

            // A sprite other than the last written frame was set by the game, so it becomes the
            // sprite Restore puts back.
            if (mineRenderer.sprite != displayedFrame || displayedFrame == null)
            {
                nativeFrame = mineRenderer.sprite;
            }

            int index = 0;

            if (frames.Length == 2)
            {
                // Two-frame sets toggle every third of a second whether or not anyone works: at
                // 1.5 s, (int)4.5 is 4 and 4 & 1 gives 0; at 1.7 s, 5 & 1 gives 1.
                index = (int)(Time.time * 3.0f) & 1;
            }
            else if (worker != null && worker.isActiveAndEnabled)
            {
                workStarted ??= Time.time;
                // Five frames per second from the worker's start: 1.9 s in gives (int)9.5 = 9, and
                // 9 % 8 = 1.
                index = (int)((Time.time - workStarted.Value) * 5.0f) % frames.Length;
            }
            else
            {
                // With no active worker the first frame shows, and the worker's next start begins
                // the cycle again.
                workStarted = null;
            }

            displayedFrame = frames[index];

            if (mineRenderer.sprite != displayedFrame)
            {
                mineRenderer.sprite = displayedFrame;
            }
        }

        internal void Restore()
        {
            // The native sprite goes back only if the renderer still shows this component's frame,
            // so a sprite the game set later stays.
            if (mineRenderer != null &&
                displayedFrame != null &&
                mineRenderer.sprite == displayedFrame)
            {
                mineRenderer.sprite = nativeFrame;
            }

            if (frames != null && poolWheel != null)
            {
                if (mineRenderer != null && mineRenderer.sortingOrder == nativeOrder + 1)
                {
                    mineRenderer.sortingOrder = nativeOrder;
                }

                if (poolWheel.sortingOrder == wheelOrder + 1)
                {
                    poolWheel.sortingOrder = wheelOrder;
                }
            }

            nativeFrame = null;
            displayedFrame = null;
            workStarted = null;
            frames = null;
            enabled = false;
        }

        void OnDestroy()
        {
            Restore();
            MineArt.Forget(this);
        }
    }
}
