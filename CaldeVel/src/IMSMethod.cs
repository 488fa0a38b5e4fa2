/*
 * Exposes a mass-spec method to COM. Its description and XML texts are read-only strings, and its
 * configuration values come back through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace CaldeVel
{

	[ComVisible(true), Guid("2D321EB6-0FE4-4145-A1F9-43C9C1DD7726")]
	public interface IMSMethod
	{
		string Description
		{
			get;
		}
		
		string MethodXML
		{ 
			get;
		}	

		string SampleInfoXML
		{ 
			get;
		}	

		void GetMassSpecConfigInfo(out int pNumQuads, out int pModel, out string configVer);
	}

}
