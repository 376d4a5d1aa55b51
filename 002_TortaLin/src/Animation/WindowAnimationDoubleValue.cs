/*
 * Interpolates a double linearly between start and end; with start 0, end 1 and four steps, step 1
 * gives 0.25.
 */
namespace TortaLin.Animation
{
    internal class WindowAnimationDoubleValue : WindowAnimationValue<double>
    {
        public WindowAnimationDoubleValue(WindowAnimationController controller, double currentValue) :
            base(controller, currentValue)
        {
        }

        protected override double CalculateNextValue()
        {
            return (StartValue + ((EndValue - StartValue) * Step / Steps));
        }
    }
}
