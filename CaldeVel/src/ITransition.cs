/*
 * Describes a transition to COM: how many mass-dependent parameters it has, their table as an
 * untyped object, and its start and step masses.
 */
using System;
using System.Runtime.InteropServices;

namespace CaldeVel
{
	[ComVisible(true), Guid("FD6B1C03-5592-45D4-8967-8BEBAC346231")]
	public interface ITransition
	{
		int MassDepParamCount 
		{ 
			get; 
		}
		object MassDepParamTbl 
		{ 
			get;
		}
		double QstartMass 
		{ 
			get;
		}
		double QstepMass 
		{ 
			get;
		}
	}
}
