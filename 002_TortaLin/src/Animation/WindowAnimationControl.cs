/*
 * Moves and resizes one WinForms control a step per controller tick, using an animated int value
 * for each of its left, top, width and height, each seeded from the control's current bounds. The
 * controller calls Animate on every timer tick, and each call writes the next value of all four
 * into the control. A control flagged by DisposeWhenFinished is removed from its parent and
 * disposed on the tick its last value stops, or when StopAnimation is called.
 */
using System;
using System.Windows.Forms;

namespace TortaLin.Animation
{
    internal class WindowAnimationControl : IDisposable
    {
        public WindowAnimationControl(WindowAnimationController controller, Control control)
        {
            Control = control;
            Left = new WindowAnimationIntValue(controller, control.Left);
            Top = new WindowAnimationIntValue(controller, control.Top);
            Width = new WindowAnimationIntValue(controller, control.Width);
            Height = new WindowAnimationIntValue(controller, control.Height);
        }

        #region IDisposable Members

        /// <summary>
        /// Set only by DisposeWhenFinished; makes the end or stop of the animation dispose the
        /// wrapped control as well.
        /// </summary>
        private bool dispose;

        public void Dispose()
        {
            if (!IsDisposed)
            {
                // Set before StopAnimation runs, so that call's own re-entry into Dispose finds
                // IsDisposed true and returns at once.
                IsDisposed = true;

                StopAnimation();

                if (dispose)
                {
                    dispose = false;

                    try
                    {
                        if (Control != null)
                        {
                            if (Control.Parent != null)
                            {
                                Control.Parent.Controls.Remove(Control);
                            }
                            Control.Dispose();
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Debug(string.Format("WindowAnimationControl::Dispose reports {0}", exception.Message), "Dispose");
                    }
                }
            }
        }

        #endregion

        public bool IsDisposed
        {
            get;
            private set;
        }

        public Control Control
        {
            get;
            private set;
        }

        public bool Active
        {
            get
            {
                return (ActiveInt());
            }
        }

        public WindowAnimationIntValue Left
        {
            get;
            private set;
        }

        public WindowAnimationIntValue Top
        {
            get;
            private set;
        }

        public WindowAnimationIntValue Width
        {
            get;
            private set;
        }

        public WindowAnimationIntValue Height
        {
            get;
            private set;
        }

        public void Animate()
        {
            if (Active)
            {
                AnimateInt();
            }
            // Active is read again after the step, so the tick that ends the last value also
            // disposes a flagged item.
            if ((!Active) && (dispose))
            {
                Dispose();
            }
        }

        public void StopAnimation()
        {
            StopAnimationInt();
            if (dispose)
            {
                Dispose();
            }
        }

        public void DisposeWhenFinished()
        {
            dispose = true;
        }

        protected virtual bool ActiveInt()
        {
            return ((!IsDisposed) && ((Left.Active) || (Top.Active) || (Width.Active) || (Height.Active)));
        }

        protected virtual void AnimateInt()
        {
            // Inactive values return their held current value, so all four bounds are rewritten on
            // every call.
            Control.Left = Left.GetNextValue();
            Control.Top = Top.GetNextValue();
            Control.Width = Width.GetNextValue();
            Control.Height = Height.GetNextValue();
        }

        protected virtual void StopAnimationInt()
        {
            Left.StopAnimation();
            Top.StopAnimation();
            Width.StopAnimation();
            Height.StopAnimation();

            // Writes the snapped end values to the control, so stopping lands it on its targets at
            // once.
            AnimateInt();
        }
    }
}
