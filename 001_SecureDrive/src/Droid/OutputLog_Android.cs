/*
 * Writes each log line to the process console through System.Console.WriteLine.
 */
using System;
using SecureDrive.Api.Interfaces;

namespace SecureDrive.Droid
{
	internal class OutputLog_Android : IOutputLog
	{
		public void WriteLine(string log)
		{
			System.Console.WriteLine(log);
		}
	}
}
