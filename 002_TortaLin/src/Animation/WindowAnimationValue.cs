/*
 * Holds one animated value for the controller's timer. StartAnimation sets the start, the end and
 * the step count and tells the controller to start ticking, and each GetNextValue call then
 * advances one step. The final step returns the end value exactly, so with Steps 4 successive
 * calls give a quarter, a half, three quarters, then the end.
 */
namespace TortaLin.Animation
{
    internal abstract class WindowAnimationValue<T>
    {
        private readonly WindowAnimationController controller;

        public WindowAnimationValue(WindowAnimationController controller, T currentValue)
        {
            this.controller = controller;
            // A value other than default(T) starts a zero-step animation, so the controller's
            // timer starts and the first tick snaps the value and stops it.
            SetValue(currentValue);
        }

        public bool Active
        {
            get;
            private set;
        }

        public T StartValue
        {
            get;
            private set;
        }

        public T EndValue
        {
            get;
            private set;
        }

        public T CurrentValue
        {
            get;
            private set;
        }

        public int Steps
        {
            get;
            private set;
        }

        public int Step
        {
            get;
            private set;
        }

        public void SetValue(T value)
        {
            if (!Equals(value, GetValue()))
            {
                StartAnimation(value, value, 0);
            }
        }

        public T GetValue()
        {
            return EndValue;
        }

        public T GetNextValue()
        {
            if (Active)
            {
                if (Equals(StartValue, EndValue))
                {
                    StopAnimation();
                }
                else if (Step > (Steps - 2))
                {
                    StopAnimation();
                }
                else
                {
                    ++Step;

                    CurrentValue = CalculateNextValue();
                }
            }

            return CurrentValue;
        }

        public void StartAnimation(T value, int steps)
        {
            StartAnimation(CurrentValue, value, steps);
        }

        public void StartAnimation(T startValue, T endValue, int steps)
        {
            // A change in the current position, the start or the target restarts from step 0; a
            // call matching all three changes nothing.
            if ((!Equals(CurrentValue, endValue)) || (!Equals(StartValue, startValue)) || (!Equals(EndValue, endValue)))
            {
                Step = 0;
                CurrentValue = startValue;

                StartValue = startValue;
                EndValue = endValue;

                Steps = steps;
                Active = true;

                controller.OnAnimationStarted();
            }
        }

        public void StopAnimation()
        {
            if (Active)
            {
                Active = false;

                Step = Steps;
                CurrentValue = EndValue;
            }
        }

        protected abstract T CalculateNextValue();
    }
}
