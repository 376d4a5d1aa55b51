/*
 * Drives the animated controls from one WinForms timer that ticks every 20 ms on the UI thread.
 * GetItem creates items on demand, giving a Form the opacity-aware wrapper, and keys them by their
 * control. A value that begins animating starts the timer through OnAnimationStarted. Each tick
 * steps every item inside a suspended layout of the parent, stops the timer on the first tick that
 * finds no item active, and then drops items that have disposed themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TortaLin.Animation
{
    internal class WindowAnimationController : IDisposable
    {
        private Control parent;
        private Timer animationTimer;
        /// <summary>
        /// Keyed by the wrapped control, so one control has at most one wrapper; GetItem checks
        /// first because Dictionary.Add would throw on a duplicate.
        /// </summary>
        private Dictionary<Control, WindowAnimationControl> items;

        public event EventHandler ItemAdded;
        public event EventHandler ItemRemoved;
        public event EventHandler AnimationStarted;
        public event EventHandler AnimationStopped;

        public WindowAnimationController(Control parent)
        {
            this.parent = parent;

            items = new Dictionary<Control, WindowAnimationControl>();

            animationTimer = new Timer();
            // 20 ms gives about 50 steps a second, so a value animated over 25 steps takes about
            // half a second.
            animationTimer.Interval = 20;
            animationTimer.Tick += AnimationTimer_Tick;
        }

        public void Dispose()
        {
            if (animationTimer != null)
            {
                animationTimer.Dispose();
                animationTimer = null;
            }

            if (items != null)
            {
                foreach (WindowAnimationControl item in items.Values)
                {
                    item.Dispose();
                }

                items.Clear();
                items = null;
            }

            parent = null;
        }

        public bool HasItem(Control control)
        {
            return (items.ContainsKey(control));
        }

        public WindowAnimationControl GetItem(Control control, bool createIfNotExists = true)
        {
            if (items.ContainsKey(control))
            {
                return items[control];
            }

            if (createIfNotExists)
            {
                return AddItem(control);
            }

            return null;
        }

        /// <summary>
        /// Called by each value that starts animating; the Enabled check makes the timer start and
        /// the event fire once per run, not once per value.
        /// </summary>
        internal void OnAnimationStarted()
        {
            if (!animationTimer.Enabled)
            {
                animationTimer.Start();

                if (AnimationStarted != null)
                {
                    AnimationStarted(this, new EventArgs());
                }
            }
        }

        internal void OnAnimationStopped()
        {
            if (animationTimer.Enabled)
            {
                animationTimer.Stop();

                if (AnimationStopped != null)
                {
                    AnimationStopped(this, new EventArgs());
                }
            }
        }

        private WindowAnimationControl AddItem(Control control)
        {
            // A Form gets WindowAnimationForm, which adds opacity; any other control gets the
            // plain bounds wrapper.
            WindowAnimationControl item = ((control is Form) ? (new WindowAnimationForm(this, (Form)control)) : new WindowAnimationControl(this, control));
            items.Add(control, item);

            if (ItemAdded != null)
            {
                ItemAdded(this, new EventArgs());
            }

            return item;
        }

        private void RemoveItem(WindowAnimationControl item)
        {
            items.Remove(item.Control);

            if (ItemRemoved != null)
            {
                ItemRemoved(this, new EventArgs());
            }
        }

        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            if (items.Values.Any(item => item.Active))
            {
                // Layout is suspended so the parent lays out once after all items move, not after
                // each bound change.
                parent.SuspendLayout();

                foreach (WindowAnimationControl item in items.Values.ToArray())
                {
                    item.Animate();
                }

                parent.ResumeLayout();
            }
            else
            {
                OnAnimationStopped();
            }

            // Always let being disposed controls be removed...
            foreach (WindowAnimationControl item in items.Values.ToArray().Where(searchItem => searchItem.IsDisposed))
            {
                // Items are taken from a copied array because RemoveItem changes the dictionary;
                // this also removes items flagged by DisposeWhenFinished whose animation ended
                // earlier in this tick.
                RemoveItem(item);
            }
        }
    }
}
