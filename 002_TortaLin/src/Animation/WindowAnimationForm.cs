/*
 * Extends the control wrapper for forms with an animated opacity. Bounds animate only while
 * AnimatedSize is true; otherwise only opacity counts toward Active and is written each tick.
 */
using System.Windows.Forms;

namespace TortaLin.Animation
{
    internal class WindowAnimationForm : WindowAnimationControl
    {
        public WindowAnimationForm(WindowAnimationController controller, Form form) : base(controller, form)
        {
            Form = form;
            Opacity = new WindowAnimationDoubleValue(controller, form.Opacity);
        }

        public Form Form
        {
            get;
            private set;
        }

        /// <summary>
        /// False by default, so a new form item animates only its opacity until this is set.
        /// </summary>
        public bool AnimatedSize
        {
            get;
            set;
        }

        public WindowAnimationDoubleValue Opacity
        {
            get;
            private set;
        }

        protected override bool ActiveInt()
        {
            if (!IsDisposed)
            {
                if (AnimatedSize)
                {
                    return ((base.ActiveInt()) || (Opacity.Active));
                }

                return (Opacity.Active);
            }
            return false;
        }

        protected override void AnimateInt()
        {
            Form.Opacity = Opacity.GetNextValue();

            if (AnimatedSize)
            {
                base.AnimateInt();
            }
        }

        protected override void StopAnimationInt()
        {
            Opacity.StopAnimation();

            if (AnimatedSize)
            {
                // The base stop calls AnimateInt, which dispatches to this override, so the
                // snapped opacity and bounds are both written to the form.
                base.StopAnimationInt();
            }
        }
    }
}
