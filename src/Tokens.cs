using System;
using System.Collections;

namespace PocketWOL
{
	/// <summary>
	/// The parts of a string between the given separator characters.
	/// </summary>
	public class Tokens : IEnumerable
	{
		private string[] elements;

		public Tokens(string source, char[] delimiters)
		{
			this.elements = source.Split(delimiters);
		}

		public IEnumerator GetEnumerator()
		{
			return this.elements.GetEnumerator();
		}
	}
}
