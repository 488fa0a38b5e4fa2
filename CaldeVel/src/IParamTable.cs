/*
 * Looks up a parameter by name. The parameter comes back as object and its index comes back
 * through an out short.
 */
using System;
using System.Runtime.InteropServices;


namespace CaldeVel
{

	[ComVisible(true), Guid("14047FCE-9A57-4D92-9238-8677663D6BF5")]
	public interface IParamTable
	{
		object FindParameter(string bstrName, out short sIdx);
	}

}
