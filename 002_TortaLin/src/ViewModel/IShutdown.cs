/*
 * Contract with a settable shutting-down flag and a Shutdown method.
 */
namespace TortaLin.ViewModel
{

    public interface IShutdown
    {
        bool IsShuttingDown { get; set; }

        void Shutdown();
    }

}
