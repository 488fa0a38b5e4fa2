namespace chromeleon2mcds
{
	/// <summary>
	/// The codes the program returns (listed by --display-output-codes).
	/// </summary>
	internal enum EResult
	{
		NonCriticalError = 2,
		Canceled = 1,
		NoError = 0,
		Error = -1,
		IoError = -11,
		FatalError = -111
	}
}
