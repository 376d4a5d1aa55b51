/*
 * Interpolates an int linearly with integer division: from 100 to 0 over 3 steps, step 1 gives 100
 * + (-100)/3 = 67.
 */
namespace TortaLin.Animation
{
    internal class WindowAnimationIntValue : WindowAnimationValue<int>
    {
        public WindowAnimationIntValue(WindowAnimationController controller, int currentValue) :
            base(controller, currentValue)
        {
        }

        protected override int CalculateNextValue()
        {
            return (StartValue + ((EndValue - StartValue) * Step / Steps));
        }
    }
}
