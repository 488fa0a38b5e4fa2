/*
 * Declares a read-only COM contract for an experiment: scan type, polarity, and mass ranges looked
 * up by index.
 */
using System;
using System.Runtime.InteropServices;

namespace CaldeVel
{
	/// <summary>
	/// The fixed Guid is the COM interface ID that COM clients bind to.
	/// </summary>
	[ComVisible(true), Guid("C08C7C3C-42F6-4223-A0D0-15AD945A641D")]
	public interface IExperiment
	{
		short ScanType 
		{ 
			get; 
		}
		int Polarity 
		{
			get;
		}
		int MassRangesCount 
		{
			get;
		}

		/// <summary>
		/// Returns object, so the caller casts the result to the type it expects.
		/// </summary>
		object GetMassRange(int massIdx);
	}
}
