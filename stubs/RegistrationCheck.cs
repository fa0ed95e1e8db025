// Stand-in for the maker's registration-code check, which is not part of this source.
// It refuses every code.
using System;

namespace PocketWOL
{
	/// <summary>
	/// The registration-code check.
	/// </summary>
	public class RegistrationCheck
	{
		public static bool IsValid(string code)
		{
			return false;
		}
	}
}
