/*
 * Declares a read-only COM contract for a spectrum. Counts, title, step size and the centroid flag
 * are properties, while values for each point come back through out parameters selected by point
 * number.
 */
using System;
using System.Runtime.InteropServices;


namespace CaldeVel
{
	[ComVisible(true), Guid("85C8411C-15A1-4E84-A4BC-13C9AFF2EA5E")]
	public interface ISpectrum
	{
		int GetNumberOfDataPoints 
		{ 
			get; 
		}
		string DataTitle 
		{
			get;
		}
		/// <summary>
		/// A flag typed as int, not bool.
		/// </summary>
		int IsCentroided 
		{
			get;
		}

		double StepSize 
		{
			get;
		}

		int GetNumberOfMassRanges 
		{
			get;
		}
		void GetDataPoint(int pointNumber, out double xValue, out double yValue);
		void GetQ1Mass(int pointNumber, out double theMass);
		void GetQ3Mass(int pointNumber, out double theMass);
		/// <summary>
		/// Even this single value comes back through an out parameter, not a return value.
		/// </summary>
		void CollisionEnergy(out double collisionEnergy);
		/// <summary>
		/// The level argument chooses which parent m/z is returned.
		/// </summary>
		void ParentMZ(int level, out double parentMZ);
	}

}
