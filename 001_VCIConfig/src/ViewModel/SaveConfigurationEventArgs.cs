/*
 * Carries a save handler's outcome back to the raiser; Success starts true, Handled false.
 */
using System;
using LorreLor;

namespace VCIConfig.ViewModel
{
    public class SaveConfigurationEventArgs : EventArgs
    {
	    public bool Handled { get; set; }
	    public bool Success { get; set; } = true;
	    public string Message { get; set; }

	    public LocateApiResult Result { get; set; }
    }
}
