/*
 * Carries IsLocked's outcome: whether the entry is locked, the message, and the lock kind.
 */
using System;
using SecureDrive.Model.Enum;
namespace SecureDrive.Model.FileList
{
	public class LockResult
	{
		public bool IsLocked {get;set;}
		public string Message {get;set;}
		public FileLockType Type {get;set;}

		public LockResult ()
		{
		}
	}
}
